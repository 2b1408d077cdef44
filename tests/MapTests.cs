/*
 * Checks the star map: starting battles by touch or pad, the trial lock, the pause menu with its
 * title and give-up paths, and the save that Game.Save writes and AppMain.Initialize reads back.
 * The last two tests call a Stage directly, with no input, to check its durability rules and its
 * wave lists.
 */
using System.IO;
using Xunit;

namespace PuzzleGameDemo.Tests
{
	public class MapTests : Play
	{
		/// <summary>
		/// Taps on the first star and on star 7, which the trial keeps locked.
		/// </summary>
		const string Star0 = "tap 80 244", Star7 = "tap 362 118";

		/// <summary>In the lab, drags slot 0 out of the grid and sells it, then goes back to the map.</summary>
		void SellSlot0()
		{
			// Opens the lab, drags slot 0 off the grid, sells it with Yes, then taps the lab's
			// right button to return to the map.
			Run(Lab, "wait 80", "touch 208 96", "touch 720 200", "release", "wait 15", Yes, "wait 5", "tap 880 90", "wait 80");
		}

		[Fact]
		public void TouchingAStarFliesToItsBattle()
		{
			ToMap();
			Run(Star0, "wait 80");
			Assert.Same(Game.Instance.GameScene, Sce.PlayStation.HighLevel.GameEngine2D.Director.Instance.CurrentScene);
			Assert.StartsWith("SCORE:0", Screen);
			Assert.Equal(0, Game.Instance.Map.SelectStage.No);
		}

		[Fact]
		public void PadRightThenEnterFliesToTheNextStar()
		{
			ToMap();
			// Pad Right moves the choice from star 0 to star 1.
			Run("press Right", "press Enter", "wait 80");
			Assert.StartsWith("SCORE:0", Screen);
			Assert.Equal(1, Game.Instance.Map.SelectStage.No);
		}

		[Fact]
		public void ATrialLockedStarAsksForTheFullVersionAndCancelReturns()
		{
			ToMap();
			Run(Star7, "wait 2");
			Assert.EndsWith("PLEASE BUY THE FULL VERSION | GO STORE | CANCEL", Screen);
			Run(No, "wait 2");
			Assert.EndsWith("LAB | PAUSE", Screen);
		}

		[Fact]
		public void WithNoWeaponTheBattleIsRefused()
		{
			ToMap();
			SellSlot0();
			Run(Star0, "wait 5");
			// Selling the only weapon leaves no loadout, so the star refuses the battle; the fund
			// is 1000 plus the 250 from the sale.
			Assert.EndsWith("POINT:1250 | PLEASE SET A WEAPON | OK", Screen);
		}

		[Fact]
		public void LabOpensTheLab()
		{
			ToMap();
			Run(Lab, "wait 80");
			Assert.Equal("POINT:1000 | RESEARCH | MAP", Screen);
		}

		[Fact]
		public void PauseOffersTitleGiveUpAndCancel()
		{
			ToMap();
			Run(Pause, "wait 2");
			Assert.EndsWith("PAUSE | GO TITLE | GIVE UP | CANCEL", Screen);
			Run(No, "wait 2");
			Assert.EndsWith("LAB | PAUSE", Screen);
			// L opens the pause menu too; Back closes it, and Enter leads to the give-up question.
			Run("press L", "wait 2", "press Back", "wait 2");
			Assert.EndsWith("LAB | PAUSE", Screen);
			Run("press L", "wait 2", "press Enter", "wait 2");
			Assert.Contains("DO YOU GIVE UP?", Screen);
			// The tap at (500, 190) picks GO TITLE.
			Run(No, "wait 2", Pause, "wait 2", "tap 500 190", "wait 140");
			Assert.Equal("START | HARD | GO STORE | MORE GAME", Screen);
		}

		[Fact]
		public void GivingUpResetsScoreLoadoutAndStarsSavesAndShowsTheTitle()
		{
			ToMap();
			SellSlot0();
			// Giving up must undo both the sale and this damage: score 1000, weapon 3 in slot 0,
			// and star 3 back at Type 1 with durability 95.
			Map.Stages[3].AddLife(-200, 0);
			Run(Pause, "wait 2", Yes, "wait 2");
			Assert.Contains("DO YOU GIVE UP?", Screen);
			Run(Yes, "wait 140");
			Assert.Equal("START | HARD | GO STORE | MORE GAME", Screen);
			AppMain.Initialize();
			Assert.Equal(1000, Game.data.score);
			Assert.Equal(3, Shop.MyShipList[0].No);
			Assert.Equal(1, Map.Stages[3].Type);
			Assert.Equal(95, Map.Stages[3].Seisan);
		}

		[Fact]
		public void ARestartKeepsWhatWasSaved()
		{
			// Each saved field gets a value unlike a new game's, is saved, and is then read back.
			Game.data.score = 4321;
			Game.data.No = new int[] { -1, 5, -1, -1, 0, -1 };
			Game.data.Seisan[2] = 33;
			Game.data.Type[2] = 0;
			Game.data.Lock[4] = false;
			Game.data.Info[1] = true;
			Game.data.AllClear = true;
			Game.Save();
			AppMain.Initialize();
			Assert.Equal(4321, Game.data.score);
			Assert.Null(Shop.MyShipList[0]);
			Assert.Equal(5, Shop.MyShipList[1].No);
			Assert.Equal(0, Shop.MyShipList[4].No);
			Assert.Equal(33, Map.Stages[2].Seisan);
			Assert.Equal(0, Map.Stages[2].Type);
			Assert.False(Board.Ship[4].Lock);
			Assert.True(Board.Ship[5].Lock);
			Assert.True(Game.data.Info[1]);
			Run("wait 125", Hard, "wait 80");
			Assert.True(Game.hard);
			Assert.Contains("POINT:4321", Screen);
		}

		[Fact]
		public void AnUnreadableSaveStartsANewGame()
		{
			// A save that cannot be read starts a new game.
			File.WriteAllText(SaveFile, "not a save");
			AppMain.Initialize();
			ToMap();
			Assert.Contains("POINT:1000", Screen);
			Assert.Equal(3, Shop.MyShipList[0].No);
		}

		[Fact]
		public void AStarKeepsItsDurabilityWithinItsMaximumAndPassesToTheAttackerAtZero()
		{
			Stage star = Map.Stages[0];
			Assert.Equal(80, star.Seisan);
			// Durability is capped at 80, so adding 30 changes nothing and records no difference.
			// A loss of 50 keeps the star at Type 1 and records -50, and one Tick moves the shown
			// number one step, from 80 to 79. The second loss of 50 takes more than remains:
			// durability stops at 0, and the star passes to the attacker given as the second
			// argument, 0, and shows its flag.
			star.AddLife(30, 1);
			Assert.Equal(80, star.Seisan);
			Assert.Equal(0, star.ScoreSabun);
			star.AddLife(-50, 0);
			Assert.Equal(1, star.Type);
			Assert.Equal(-50, star.ScoreSabun);
			star.Tick();
			Assert.Equal("79", star.ScoreLabel.Text);
			star.AddLife(-50, 0);
			Assert.Equal(0, star.Seisan);
			Assert.Equal(0, star.Type);
			Assert.True(star.Flag.Visible);
		}

		[Fact]
		public void WaveListsKeepTheirEndMarks()
		{
			// The -1 entries stay in both lists as end marks instead of being dropped.
			Stage star = new Stage();
			star.SetEnemyShip(3, 1, -1, -1, -1, -1);
			star.SetEncountList(2, 1, 0, 0, 0, 0);
			Assert.Equal(new[] { 3, 1, -1, -1, -1, -1 }, star.EnemyShipList.ConvertAll(s => s.No));
			Assert.Equal(2, star.EncountList[0]);
		}
	}
}
