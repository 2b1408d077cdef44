/*
 * Drives the lab through taps, drags and pad presses, and checks the screen text, the war fund in
 * Game.data.score and the saved loadout. ToLab sets the fund after ToMap and before the lab opens,
 * so each test starts from a known amount. The research, build, develop, sell and slot-swap paths
 * are each followed to what they show. Results that must be kept are checked again after
 * AppMain.Initialize reads the save back.
 */
using Xunit;

namespace PuzzleGameDemo.Tests
{
	public class LabTests : Play
	{
		// The lab's buttons at y 64: RESEARCH or BUILD/DEVELOP/GO STORE (left), MAP or CANCEL (right).
		const string Left = "tap 690 90", Right = "tap 880 90";
		// Drags slot 0 (208, 96) out of the grid.
		static readonly string[] DragOut = { "touch 208 96", "touch 720 200", "release", "wait 15" };

		void ToLab(int score = 1000)
		{
			ToMap();
			Game.data.score = score;
			Run(Lab, "wait 80");
		}

		/// <summary>Research, then the pad held Right until weapon n shows.</summary>
		void Research(int n)
		{
			// Right is held for 17 frames per weapon: Research(3) holds it 51 frames, then
			// releases and waits 5.
			Run(Left, "wait 2", "hold Right", "wait " + 17 * n, "hold", "wait 5");
		}

		[Fact]
		public void LabShowsTheScoreAndArmorInSlotZero()
		{
			ToLab();
			Assert.Equal("POINT:1000 | RESEARCH | MAP", Screen);
			// Press Right picks slot 0, which shows the armor and its cost.
			Run("press Right", "wait 2");
			Assert.Equal("POINT:1000 | COST:500 | ARMOR | RESEARCH | MAP", Screen);
		}

		[Fact]
		public void ResearchShowsTheSevenWeaponsScrolledByPadAndDrag()
		{
			ToLab();
			// The text Run returns is searched for each of the seven weapons' descriptions, shown
			// in turn while Right is held for 120 frames.
			string shown = Run(Left, "wait 2", "hold Right", "wait 120", "hold", "wait 40");
			foreach (string s in new[] { "COST:500 PHOTON DAMAGE UP COLLECTED[HOLD] INJECTED[FLICK] | PHOTON POWER UP | PHOTON POWER UP | BUILD",
				"COST:400 EXTENDS BOOST UPTIME FIRES[FLICK] | CORSAIR", "COST:600 PHOTON EXTEND THE RANGE", "DEVELOP COST:2500 ARMOR POWER UP | ARMOR",
				"DEVELOP COST:5000 SPEED UP | SPEED", "DEVELOP COST:4500 SHOT POWER UP FIRE[TAP] | SHOT", "DEVELOP COST:10000 MISSILE POWER UP" })
				Assert.Contains(s, shown);
			// A 400-pixel drag to the right scrolls the list back to the SHOT weapon.
			Run("touch 300 300", "touch 700 300", "release", "wait 40");
			Assert.Contains("| SHOT | SHOT | DEVELOP | CANCEL", Screen);
		}

		[Fact]
		public void BuildBuysIntoTheFirstFreeSlotAndSavesIt()
		{
			ToLab();
			// Two taps on the left button, RESEARCH and then BUILD, buy the first weapon shown for
			// 500 of the 1000. Weapon 0 lands in slot 1, the first free one, because slot 0 holds
			// weapon 3.
			Run(Left, "wait 2", Left, "wait 5");
			Assert.Contains("POINT:500 | COST:500 PHOTON DAMAGE UP COLLECTED[HOLD] INJECTED[FLICK] | NEW WEAPON", Screen);
			Run("wait 105");
			Assert.Equal("POINT:500 | RESEARCH | MAP", Screen);
			AppMain.Initialize();
			Assert.Equal(500, Game.data.score);
			Assert.Equal(new[] { 3, 0, -1, -1, -1, -1 }, Game.data.No);
		}

		[Fact]
		public void BuildRefusesTooLittleWarFund()
		{
			ToLab(499);
			Run(Left, "wait 2", Left, "wait 5");
			// 499 is one short of 500, so the build is refused and neither the score nor slot 1
			// changes.
			Assert.Equal("POINT:499 | COST:500 PHOTON DAMAGE UP COLLECTED[HOLD] INJECTED[FLICK] | NOT ENOUGH WAR FUND | PHOTON POWER UP | OK", Screen);
			Run(No, "wait 2");
			Assert.EndsWith("| PHOTON POWER UP | PHOTON POWER UP | BUILD | CANCEL", Screen);
			Assert.Equal(499, Game.data.score);
			Assert.Null(Shop.MyShipList[1]);
		}

		[Fact]
		public void DevelopRefusesLessThanFiveTimesTheCost()
		{
			// Developing weapon 3 needs five times its 500 cost, which is 2500. With 2499 it fails
			// and the weapon stays locked.
			ToLab(2499);
			Research(3);
			Run(Left, "wait 5");
			Assert.Contains("NOT ENOUGH WAR FUND | ARMOR | OK", Screen);
			Assert.Equal(2499, Game.data.score);
			Assert.True(Board.Ship[3].Lock);
		}

		[Fact]
		public void DevelopUnlocksForFiveTimesTheCost()
		{
			// Exactly 2500 unlocks it, leaves a fund of 0 and turns the button from DEVELOP to
			// BUILD.
			ToLab(2500);
			Research(3);
			Assert.Contains("| ARMOR | ARMOR | DEVELOP | CANCEL", Screen);
			Run(Left, "wait 5");
			Assert.Contains("POINT:0 | DEVELOP COST:2500 ARMOR POWER UP | UNLOCK", Screen);
			Run(No, "wait 5");
			Assert.EndsWith("COST:500 ARMOR POWER UP | ARMOR | ARMOR | BUILD | CANCEL", Screen);
			AppMain.Initialize();
			Assert.False(Board.Ship[3].Lock);
			Assert.Equal(0, Game.data.score);
		}

		[Fact]
		public void SixFullSlotsChargeNothing()
		{
			// Five builds of 500 take 3000 down to 500 and fill all six slots; a sixth build is
			// refused and charges nothing.
			ToLab(3000);
			for (int i = 0; i < 5; i++)
				Run(Left, "wait 2", Left, "wait 105");
			Assert.Equal("POINT:500 | RESEARCH | MAP", Screen);
			Run(Left, "wait 2", Left, "wait 5");
			Assert.Contains("WEAPON IS FULL DRAG WEAPON TO TRASH.SALE OF THE WEAPON. | PHOTON POWER UP | OK", Screen);
			Assert.Equal(500, Game.data.score);
		}

		[Fact]
		public void TrialLockedWeaponOffersTheStoreAfterCancelToo()
		{
			// Weapon 4 stays locked in the trial, and its button offers the store both before and
			// after Cancel.
			ToLab(10000);
			Research(4);
			Assert.Contains("| SPEED | SPEED | GO STORE | CANCEL", Screen);
			Run(Right, "wait 2");
			Assert.Equal("POINT:10000 | RESEARCH | MAP", Screen);
			Run(Left, "wait 5");
			Assert.Contains("| SPEED | SPEED | GO STORE | CANCEL", Screen);
			Run(Left, "wait 5");
			Assert.Equal("PLEASE BUY THE FULL VERSION | BUY | BACK", Screen);
			Assert.True(Board.Ship[4].Lock);
		}

		[Fact]
		public void DragOntoAnotherSlotSwapsThemAndMapSavesIt()
		{
			ToLab();
			// Slot 1's centre is 240 pixels right of slot 0's. Dropping slot 0 there moves weapon
			// 3 into slot 1, and going to the map saves that.
			Run("touch 208 96", "touch 448 96", "release", "wait 15");
			Run(Right, "wait 80");
			Assert.EndsWith("POINT:1000 | -TRAINING | LAB | PAUSE", Screen);
			AppMain.Initialize();
			Assert.Equal(new[] { -1, 3, -1, -1, -1, -1 }, Game.data.No);
		}

		[Fact]
		public void DragOutAsksToSellForHalfTheCost()
		{
			ToLab();
			// Selling the armor offers half its 500 cost, 250.
			Run(DragOut);
			Assert.Equal("POINT:1000 | DO YOU SELL THE ARMOR  250 | SELL | CANCEL", Screen);
			Run(No, "wait 15");
			Assert.Equal("POINT:1000 | RESEARCH | MAP", Screen);
			Assert.NotNull(Shop.MyShipList[0]);
			Run(DragOut);
			Run(Yes, "wait 5");
			Assert.Equal("POINT:1250 | RESEARCH | MAP", Screen);
			// The slot is empty now: dragging it out offers nothing.
			Run(DragOut);
			Assert.Equal("POINT:1250 | RESEARCH | MAP", Screen);
			AppMain.Initialize();
			Assert.Equal(1250, Game.data.score);
			Assert.Equal(-1, Game.data.No[0]);
		}

		[Fact]
		public void PadPicksASlotAndSquareSendsItToSell()
		{
			ToLab();
			Run("press Right", "wait 2", "press Square", "wait 20");
			Assert.Equal("POINT:1000 | DO YOU SELL THE ARMOR  250 | SELL | CANCEL", Screen);
			Run(Yes, "wait 5");
			Assert.Equal("POINT:1250 | RESEARCH | MAP", Screen);
		}

		[Fact]
		public void APadPickedSlotDraggedFromEmptySpaceMovesAfterASale()
		{
			ToLab();
			Run(Left, "wait 2", Left, "wait 105");
			Run(DragOut);
			// After the sale, slot 0 is empty. The pad picks a slot, and a drag that starts at
			// (330, 180), off any slot, still ends with weapon 0 in slot 0.
			Run(Yes, "wait 5", "press Right", "wait 2", "touch 330 180", "touch 208 96", "release", "wait 15", Right, "wait 80");
			AppMain.Initialize();
			Assert.Equal(new[] { 0, -1, -1, -1, -1, -1 }, Game.data.No);
		}

		[Fact]
		public void TheNextBattleUsesTheNewLoadout()
		{
			ToLab();
			Run(Left, "wait 2", Left, "wait 105");
			Run(DragOut);
			// With only weapon 0 loaded the battle starts at life 1000 rather than the armor's
			// 1120, and prtDamage is 1.
			Run(Yes, "wait 5", Right, "wait 80", "tap 80 244", "wait 120");
			Assert.Contains("SCORE:0   LIFE:1000", Run(No, "wait 5"));
			Assert.Equal(1, Board.prtDamage);
		}
	}
}
