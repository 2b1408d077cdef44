/*
 * Drives whole battles through the host's input commands and checks both the text screen and the
 * game's state. Most tests rewrite the save with Restart, enter a star's battle with a fixed
 * random seed, then steer, shoot or hand out killing hits until Game.StopFlag is set. The helpers
 * read positions from Board and turn them into stick or tap commands, so the input follows the
 * enemies as they move. Results that must outlast a restart are checked again after
 * AppMain.Initialize reads the save back.
 */
using System;
using System.Globalization;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.Core.Services;
using Xunit;

namespace PuzzleGameDemo.Tests
{
	public class BattleTests : Play
	{
		/// <summary>
		/// Screen pixel taps in the host's 960 by 544 coordinates: the first two stars on the map
		/// and the battle's pause button. Each tap takes two frames, finger down and then finger
		/// up.
		/// </summary>
		const string Star0 = "tap 80 244", Star1 = "tap 120 164", BattlePause = "tap 110 500";
		Board board { get { return Game.Instance.Board; } }

		/// <summary>A saved game past the battle tutorial with this loadout (these weapons developed), then the start.</summary>
		void Restart(params int[] loadout)
		{
			// Info[1] marks the battle tutorial as seen, so Enter meets no tutorial message;
			// TheTutorialShowsOncePerSave skips Restart to see it.
			Game.data.Info[1] = true;
			// Six loadout slots, with -1 for an empty one. Loadout entry i goes into slot i and
			// its weapon is unlocked, so Restart(6, 6) fills slots 0 and 1 with weapon 6 and
			// leaves the other four empty.
			Game.data.No = new int[] { -1, -1, -1, -1, -1, -1 };
			for (int i = 0; i < loadout.Length; i++)
			{
				Game.data.No[i] = loadout[i];
				Game.data.Lock[loadout[i]] = false;
			}
			// Saved before AppMain.Initialize starts the program over from the save, so the battle
			// uses this loadout.
			Game.Save();
			AppMain.Initialize();
		}

		/// <summary>From the map into the battle at that star, past the tutorial's first message.</summary>
		void Enter(string star)
		{
			// A fixed seed, set before the star is tapped, so the battle's random draws repeat
			// from run to run.
			Game.Instance.Random = new Random(2);
			// 80 frames cover the move from the map into the battle.
			Run(star, "wait 80");
			// Only the first message is dismissed; press takes one frame down and one up, and one
			// more frame lets the board react.
			if (board.Message.Visible)
				Run("press Enter", "wait 1");
		}

		Crystal NearestEnemy()
		{
			Crystal enemy = null;
			// Skips the player and any crystal with no life left. The strict comparison keeps the
			// first crystal found on a tie, and the result is null once every enemy is down.
			foreach (Crystal c in board.Crystals)
				if (c != Board.player && c.life > 0 && (enemy == null || (c.pos - Board.player.pos).Length() < (enemy.pos - Board.player.pos).Length()))
					enemy = c;
			return enemy;
		}

		string StickTo(Vector2 to)
		{
			// A unit vector toward the target, with Y negated to match the board's vertical axis.
			Vector2 n = (to - Board.player.pos).Normalize();
			return string.Format(CultureInfo.InvariantCulture, "stick {0} {1}", n.X, -n.Y);
		}

		/// <summary>Steers at the enemy until it is that near, then lets go of the stick.</summary>
		void Approach(Crystal enemy, float distance)
		{
			// One frame of steering per pass, re-aimed at the enemy's current position. After 600
			// frames it stops without failing and leaves the decision to the test's own
			// assertions.
			for (int t = 0; t < 600 && (enemy.pos - Board.player.pos).Length() > distance; t++)
				Run(StickTo(enemy.pos));
			// Centres the stick so the player stops moving before the next input.
			Run("stick 0 0", "wait 1");
		}

		/// <summary>A tap on the screen where that crystal is shown.</summary>
		static string TapOn(Crystal crystal)
		{
			// The crystal's screen point is its board position minus the display offset
			// Board.Disp.
			Vector2 at = crystal.pos - Board.Disp;
			return string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", at.X, at.Y);
		}

		/// <summary>As a player: steers at the nearest enemy (collecting photons), fires the photon blast with Circle
		/// when near it, and dismisses messages, until the battle ends.</summary>
		void Fight()
		{
			// Capped at 6000 passes so a battle that never ends still returns; each pass runs at
			// least one frame.
			for (int t = 0; t < 6000 && !Game.StopFlag; t++)
			{
				// Chosen again on each pass, so the player turns to the next enemy once one falls.
				// A message is dismissed before anything else. Within 400 pixels the blast fires:
				// Circle is held for one frame, a bare hold with no buttons releases it, and ten
				// frames pass before the next choice.
				Crystal enemy = NearestEnemy();
				if (board.Message.Visible)
					Run("press Enter");
				else if (enemy == null)
					Run("wait 1");
				else if ((enemy.pos - Board.player.pos).Length() < 400)
					Run(StickTo(enemy.pos), "hold Circle", "hold", "stick 0 0", "wait 10");
				else
					Run(StickTo(enemy.pos));
			}
			// 300 frames let the result screen come up.
			Run("stick 0 0", "wait 300");
		}

		/// <summary>Every enemy on the board takes a killing hit each frame until the battle ends; the player too
		/// with the last wave, if asked.</summary>
		void DestroyEveryWave(bool thePlayerWithTheLastWave = false)
		{
			// 100 frames let the first wave appear before the hits start.
			Run("wait 100");
			// Each frame every crystal but the player takes 100000 damage, so each wave falls as
			// soon as it shows. Because && binds tighter than ||, the player is hit only when
			// asked and only once EncountCount has reached the star's wave count.
			for (int t = 0; t < 3000 && !Game.StopFlag; t++)
			{
				foreach (Crystal c in board.Crystals)
					if (c != Board.player || thePlayerWithTheLastWave && board.EncountCount >= Game.Instance.Map.SelectStage.EnemyShipList.Count)
						c.AddLife(-100000);
				Run(board.Message.Visible ? "press Enter" : "wait 1");
			}
			Run("wait 300");
		}

		[Fact]
		public void WinningTheTrainingStarWithThePhotonBlast()
		{
			ToMap();
			Enter(Star0);
			// Once the tutorial message is dismissed, only the HUD is shown.
			Assert.Equal("SCORE:0   LIFE:1120", Screen);
			Fight();
			// PlusScore is read after the battle, so the expected text follows whatever military
			// gains the fight earned.
			Assert.EndsWith("POINT:1000 | POINT +REVENUE0 +MILITARY GAINS" + board.PlusScore + " | OK", Screen);
			Assert.Equal(35, Map.Stages[0].Seisan);
			// The star's durability of 35 must be the same after a restart, which shows it was
			// saved with the result.
			AppMain.Initialize();
			Assert.Equal(35, Map.Stages[0].Seisan);
		}

		[Fact]
		public void WavesComeInTheStarsOrderAndTheBattleEndsAtTheEndMark()
		{
			Restart(3);
			ToMap();
			Enter(Star0);
			Run("wait 1");
			// Two Type 1 enemies make the first wave; killing both brings one more, and killing
			// that one ends the battle with the victory sprite.
			Assert.Equal(2, board.Crystals.FindAll(c => c.Type == 1 && c.life > 0).Count);
			NearestEnemy().AddLife(-100000);
			NearestEnemy().AddLife(-100000);
			Run("wait 1");
			Assert.Single(board.Crystals.FindAll(c => c.Type == 1 && c.life > 0));
			Assert.False(Game.StopFlag);
			NearestEnemy().AddLife(-100000);
			Run("wait 1");
			Assert.True(Game.StopFlag);
			Assert.True(board.King.SpriteVictory.Visible);
		}

		[Fact]
		public void AHitAlongOneAxisPushesTheShip()
		{
			Restart(3);
			ToMap();
			Enter(Star0);
			Crystal enemy = NearestEnemy();
			Vector2 before = enemy.pos;
			// A push of (5, 0) must move the ship along X only.
			enemy.AddLife(-100, new Vector2(5, 0));
			Assert.True(enemy.pos.X > before.X);
			Assert.Equal(before.Y, enemy.pos.Y);
		}

		[Fact]
		public void TheMultiLaserBeamFliesFromItsFirstFrame()
		{
			Restart(3);
			ToMap();
			Enter(Star0);
			Crystal enemy = NearestEnemy(), target = Board.player;
			// The enemy gets a clone of ship 9 and is driven by hand through 31 calls of Action.
			// The newest shot, the last active particle, must already fly at speed 32, checked to
			// two decimal places.
			enemy.Ship = Board.Ship[9].Clone();
			enemy.Ship.Init();
			for (int t = 0; t <= 30; t++)
				enemy.Ship.Action(enemy, ref target, 0, Vector2.Zero);
			Assert.Equal(32f, board.ShotManager.Particles[board.ShotManager.ActiveParticles - 1].velocity.Length(), 2);
		}

		[Fact]
		public void EnemyShotsLowerTheLifeShown()
		{
			Restart(3);
			ToMap();
			Enter(Star1);
			// 1500 frames at the second star give its enemies time to hit the player.
			Run("wait 1500");
			Assert.True(Board.player.life < 1120);
			Assert.Equal("SCORE:0   LIFE:" + Board.player.life, Screen);
		}

		[Fact]
		public void ThePlayerSteersByStickPadAndDrag()
		{
			Restart(3);
			ToMap();
			Enter(Star0);
			Vector2 start = Board.player.pos;
			// Each move lasts 10 frames and must cover more than 40 pixels: stick right, pad Up
			// (which raises Y), then a drag from the screen's centre (480, 272) to 80 pixels left
			// of it.
			Run("stick 1 0", "wait 10", "stick 0 0");
			Assert.True(Board.player.pos.X > start.X + 40);
			start = Board.player.pos;
			Run("hold Up", "wait 10", "hold");
			Assert.True(Board.player.pos.Y > start.Y + 40);
			start = Board.player.pos;
			Run("touch 480 272", "touch 400 272", "wait 10", "release");
			Assert.True(Board.player.pos.X < start.X - 40);
		}

		[Fact]
		public void TheShotFiresAtATapAndWithSquare()
		{
			// Weapon 5 fires at a tap and with Square. Enemies start with 400 life, so any hit
			// shows as less.
			Restart(5);
			ToMap();
			Enter(Star0);
			Crystal enemy = NearestEnemy();
			Approach(enemy, 200);
			Run(TapOn(enemy), "wait 60");
			Assert.True(enemy.life < 400);
			int life = enemy.life;
			Run("press Square", "wait 60");
			Assert.True(enemy.life < life);
		}

		[Fact]
		public void MissilesFlyAtTheTappedEnemy()
		{
			// Both of the first slots hold the missile weapon 6.
			Restart(6, 6);
			ToMap();
			Enter(Star0);
			Crystal enemy = NearestEnemy();
			Approach(enemy, 300);
			Run(TapOn(enemy), "wait 120");
			Assert.True(enemy.life < 400);
		}

		[Fact]
		public void TheBoostDashesOnlyWithItsItem()
		{
			Restart(3);
			ToMap();
			Enter(Star0);
			Vector2 start = Board.player.pos;
			// Triangle is held with the stick pushed right for one frame, then both are let go.
			// Weapon 3 alone moves under 100 pixels in that time; weapon 1 must move more than
			// 300.
			Run("hold Triangle", "stick 1 0", "hold", "stick 0 0", "wait 5");
			Assert.True(Board.player.pos.X < start.X + 100);
			Restart(1);
			ToMap();
			Enter(Star0);
			start = Board.player.pos;
			Run("hold Triangle", "stick 1 0", "hold", "stick 0 0", "wait 5");
			Assert.True(Board.player.pos.X > start.X + 300);
		}

		[Fact]
		public void PhotonsHeldByTouchHurtAnEnemyOnlyWhenFlicked()
		{
			Restart(3);
			ToMap();
			Enter(Star0);
			Crystal enemy = NearestEnemy();
			Approach(enemy, 30);
			// Holding a touch at the screen's centre for 30 frames must leave the enemy's 400 life
			// untouched.
			Run("touch 480 272", "wait 30");
			Assert.Equal(400, enemy.life);
			// The flick is a touch 200 pixels from the centre toward the enemy, then a release.
			Vector2 flick = new Vector2(480, 272) + (enemy.pos - Board.player.pos).Normalize() * 200;
			Run(string.Format(CultureInfo.InvariantCulture, "touch {0} {1}", flick.X, flick.Y), "release", "wait 30");
			Assert.True(enemy.life < 400);
		}

		[Fact]
		public void AKillGivesPointsAndThePopup()
		{
			Restart(5);
			ToMap();
			Enter(Star1);
			Crystal fighter = NearestEnemy();
			// Taps the fighter every 10 frames, up to 600 times, until the first kill adds to
			// PlusScore.
			for (int t = 0; t < 600 && board.PlusScore == 0; t++)
				Run(TapOn(fighter), "wait 10");
			Assert.Equal("10P 1HIT | SCORE:10   LIFE:" + Board.player.life, Screen);
		}

		[Fact]
		public void ASecondWinConquersTheStarAndItsTaxIsPaid()
		{
			Restart(3);
			ToMap();
			Enter(Star0);
			// The first cleared battle leaves the star at Type 1. The second makes it Type 0 with
			// durability 5, and its revenue of 5 raises the score from 1000 to 1005.
			DestroyEveryWave();
			Assert.Equal(1, Map.Stages[0].Type);
			// No closes the result screen, and 200 frames bring back the map.
			Run(No, "wait 200");
			Enter(Star0);
			DestroyEveryWave();
			Assert.Equal(0, Map.Stages[0].Type);
			Assert.Equal(5, Map.Stages[0].Seisan);
			Assert.Contains("POINT +REVENUE5 +MILITARY GAINS0", Screen);
			Assert.Equal(1005, Game.data.score);
		}

		[Fact]
		public void ConqueringEveryStarClearsTheGame()
		{
			// Every other star is set to Type 0, so this battle's win is the last conquest needed.
			for (int i = 1; i < Game.STAGE_COUNT; i++)
				Game.data.Type[i] = 0;
			Game.data.Seisan[0] = 10;
			Restart(3);
			ToMap();
			Enter(Star0);
			DestroyEveryWave();
			Assert.Contains("CONGRATULATIONS I CONQUERED ALL STARS!", Screen);
			AppMain.Initialize();
			Assert.True(Game.data.AllClear);
			Assert.Equal(1, Map.Stages[5].Type);
		}

		[Fact]
		public void ALostBattleCostsThePlayersStarsDurability()
		{
			// Star 2 is made Type 0 with durability 30. Losing at the second star must lower that
			// to 25, and the value must survive a restart.
			Game.data.Type[2] = 0;
			Game.data.Seisan[2] = 30;
			Restart(3);
			ToMap();
			Enter(Star1);
			Run("wait 100");
			// One killing hit on the player loses the battle.
			Board.player.AddLife(-100000);
			Run("wait 300");
			Assert.Contains("POINT +REVENUE25", Screen);
			AppMain.Initialize();
			Assert.Equal(25, Map.Stages[2].Seisan);
		}

		[Fact]
		public void PauseResumesOrEscapesToTheMap()
		{
			Restart(3);
			ToMap();
			Enter(Star0);
			// Pause shows RESUME and ESCAPE. No resumes the battle, and Yes returns to the map.
			Run(BattlePause, "wait 2");
			Assert.Equal("SCORE:0   LIFE:1120 | PAUSE | RESUME | ESCAPE", Screen);
			Run(No, "wait 2");
			Assert.Equal("SCORE:0   LIFE:1120", Screen);
			Run(BattlePause, "wait 2", Yes, "wait 80");
			Assert.EndsWith("POINT:1000 | -TRAINING | LAB | PAUSE", Screen);
		}

		[Fact]
		public void TheTutorialShowsOncePerSave()
		{
			ToMap();
			Run(Star0, "wait 80");
			Assert.Equal("SCORE:0 | THERE ARE ENEMY IN RED | OK", Screen);
			Run("press Enter", BattlePause, "wait 2", Yes, "wait 80", Star0, "wait 80");
			Assert.DoesNotContain("THERE ARE ENEMY IN RED", Screen);
		}

		[Fact]
		public void TheFirstScoreCountEndsInTheTaxTutorialOnce()
		{
			Restart(3);
			ToMap();
			Enter(Star1);
			DestroyEveryWave();
			Run("press Enter", "wait 200");
			Assert.EndsWith("I GET THE TAX AND CONTROL | CANCEL", Screen);
			Run("press Back", "wait 2");
			Enter(Star1);
			DestroyEveryWave();
			Run("press Enter", "wait 300");
			Assert.EndsWith("LAB | PAUSE", Screen);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void TheLastWaveWinsTheBattleOnceEvenWithThePlayerFallingWithIt(bool thePlayerFalls)
		{
			// The purchase dialog answers as paid before the store taps. The theory runs once with
			// the player surviving and once with the player falling along with the last wave;
			// either way the win counts once and star 8 ends at durability 75.
			InAppPurchaseDialog.AnswerPaid = true;
			Run("wait 125", GoStore, "wait 2", "tap 300 190", "tap 600 190", "wait 2", Start, "wait 65");
			Enter("tap 469 288");
			DestroyEveryWave(thePlayerFalls);
			Assert.Equal(thePlayerFalls, Board.player.life <= 0);
			Assert.Contains("+MILITARY GAINS" + board.PlusScore + " | OK", Screen);
			Assert.Equal(1000 + board.PlusScore, Game.data.score);
			Assert.Equal(75, Map.Stages[8].Seisan);
		}
	}
}
