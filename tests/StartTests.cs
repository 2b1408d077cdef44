/*
 * Checks the game from launch: the loading count down to the title, HARD refused before every star
 * is cleared, MORE GAME handing the site to the browser, and START reaching the map.
 */
using Xunit;

namespace PuzzleGameDemo.Tests
{
	public class StartTests : Play
	{
		[Fact]
		public void LoadingCountsDownThenTheTitleShowsItsButtons()
		{
			Run("wait 5");
			// Output holds every frame since construction, and the count of 4 drops by one per
			// frame until the title prints on frame 5.
			Assert.Equal("frame 1: NOW LOADING:4\nframe 2: NOW LOADING:3\nframe 3: NOW LOADING:2\nframe 4: NOW LOADING:1\n"
				+ "frame 5: START | HARD | GO STORE | MORE GAME\n", Output.Replace("\r", ""));
		}

		[Fact]
		public void HardIsRefusedUntilEveryStarIsCleared()
		{
			Run("wait 125", Hard, "wait 70");
			Assert.StartsWith("I CAN PLAY AFTER CLEARING | START", Screen);
		}

		[Fact]
		public void MoreGameAsksTheBrowserForTheSite()
		{
			Assert.Contains("browser: http://www.games.example/psp.html", Run("wait 125", MoreGame));
		}

		[Fact]
		public void StartShowsTheStarMap()
		{
			ToMap();
			Assert.Contains("POINT:1000", Screen);
			Assert.EndsWith("LAB | PAUSE", Screen);
			Assert.False(Game.hard);
		}
	}
}
