/*
 * Walks the routes to the purchase screen (the title's GO STORE, a locked star's prompt and a
 * trial-locked lab weapon) and reads the printed screen after each tap. Each test starts from
 * Play's fresh state, with no save file and a dialog that answers unpaid, so BUY fails unless a
 * test sets AnswerPaid first. The last tests cover the scoreboard and the Japanese texts.
 */
using System.Globalization;
using Sce.PlayStation.Core.Services;
using Xunit;

namespace PuzzleGameDemo.Tests
{
	public class PurchaseTests : Play
	{
		// The purchase screen's buttons (top-Y 320..384), a locked star (7), the lab's RESEARCH and weapon 4 (SPEED).
		const string Buy = "tap 300 192", Back = "tap 600 192", LockedStar = "tap 362 118";
		const string Prompt = "PLEASE BUY THE FULL VERSION | BUY | BACK", Unpaid = "THE PURCHASE DID NOT GO THROUGH | BUY | BACK";

		/// <summary>
		/// Opens LAB and taps RESEARCH, then holds Right for 68 frames before releasing, which
		/// moves the selection to weapon 4; the waits let each screen appear.
		/// </summary>
		void ToWeapon4()
		{
			Run(Lab, "wait 80", "tap 690 90", "wait 10", "hold Right", "wait 68", "hold", "wait 60");
		}

		[Fact]
		public void TitleGoStoreShowsThePurchaseScreenBuyIsUnpaidBackReturns()
		{
			Run("wait 125", GoStore, "wait 2");
			Assert.Equal(Prompt, Screen);
			Run(Buy, "wait 2");
			Assert.Equal(Unpaid, Screen);
			Assert.False(Game.data.fullVersion);
			Run(Back, "wait 2");
			Assert.Equal("START | HARD | GO STORE | MORE GAME", Screen);
		}

		[Fact]
		public void LockedStarGoStoreOpensThePromptEachTimeAndBackLeavesTheMapAsItWas()
		{
			ToMap();
			Run(LockedStar, "wait 2");
			Assert.EndsWith("PLEASE BUY THE FULL VERSION | GO STORE | CANCEL", Screen);
			// Stripping \r lets the check work with either line ending, and no frame between the
			// prompt and the purchase screen may print an empty screen.
			Assert.DoesNotContain(": \n", Run(Yes, "wait 2").Replace("\r", ""));
			// An unpaid BUY followed by BACK returns to the star's prompt, not the map.
			Run(Buy, "wait 2", Back, "wait 2");
			Assert.EndsWith("PLEASE BUY THE FULL VERSION | GO STORE | CANCEL", Screen);
			Run(Yes, "wait 2");
			Assert.Equal(Prompt, Screen);
			Run(Back, "wait 2", No, "wait 2");
			Assert.EndsWith("-TRAINING | LAB | PAUSE", Screen);
		}

		[Fact]
		public void TrialLockedWeaponGoStoreShowsThePurchaseScreenAndBackReturnsToTheLab()
		{
			ToMap();
			ToWeapon4();
			Assert.EndsWith("SPEED | SPEED | GO STORE | CANCEL", Screen);
			// Here the point used for RESEARCH hits the prompt's GO STORE.
			Run("tap 690 90", "wait 2");
			Assert.Equal(Prompt, Screen);
			Run(Back, "wait 2");
			Assert.EndsWith("SPEED | SPEED | GO STORE | CANCEL", Screen);
		}

		[Fact]
		public void APaidAnswerSavesTheFullVersionAndOpensTheTrialLocks()
		{
			InAppPurchaseDialog.AnswerPaid = true;
			Run("wait 125", GoStore, "wait 2", Buy, "wait 2");
			Assert.Equal("THANK YOU FOR BUYING THE FULL VERSION | BUY | BACK", Screen);
			// Running Initialize again must keep fullVersion set.
			AppMain.Initialize();
			Assert.True(Game.data.fullVersion);
			ToMap();
			ToWeapon4();
			Assert.EndsWith("SPEED | SPEED | DEVELOP | CANCEL", Screen);
			// Once paid, the star that asked for the full version starts a battle.
			Run("tap 880 90", "wait 20", "tap 880 90", "wait 80", LockedStar, "wait 80");
			Assert.StartsWith("SCORE:0", Screen);
		}

		[Fact]
		public void ButtonScoreShowsTheScoreboardUntilBack()
		{
			Run("wait 125");
			Game.Instance.buttonScore(0);
			Run("wait 2");
			Assert.Equal("SCOREBOARD | OFFLINE: NO SCORES | BACK", Screen);
			Run("tap 480 112", "wait 2");
			Assert.Equal("START | HARD | GO STORE | MORE GAME", Screen);
		}

		[Fact]
		public void JapaneseTextsFromTheTitleToABattle()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			// The culture is set before Initialize so the texts load in Japanese, and finally
			// restores it so later tests see English.
			CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
			try
			{
				AppMain.Initialize();
				Run("wait 125");
				Assert.Equal("戦闘開始 | ハード | 購入画面へ | サイト", Screen);
				Run(GoStore, "wait 2");
				Assert.Equal("フルバージョンを購入すると遊べます | 購入する | 戻る", Screen);
				Run(Back, "wait 2", Start, "wait 65");
				Assert.EndsWith("ポイント:1000 | ←練習 | ラボ | 一時停止", Screen);
				Run("tap 80 244", "wait 80");
				Assert.Equal("SCORE:0 | 赤い点滅の方向に敵がいます。 | 了解", Screen);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
