/*
 * Represents one ship on the board, either the board's player or an enemy, holding its world
 * position, velocity, heading, life and lock-on target. RandomizeType prepares it from its Ship
 * data and picks a movement delegate from the ship's move pattern. Each frame, CpuTick runs that
 * delegate, adds acc to pos and places the life bar on the screen edge when the ship is off
 * screen. AttackTick handles smoke, backfire, hit-combo decay and firing through Ship.Action, and
 * AddLife applies damage, death effects, score and knockback. Once life is zero or below, AddLife,
 * CpuTick and AttackTick return at once.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Math = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math;

namespace PuzzleGameDemo
{
	public class Crystal : Node
	{
		public Label LifeLabel;

		public int Turn;
		public int life;
		public int Type;
		public int WpnNo;
		public int Attack;
		public int SubType;
		public SpriteTile Sprite;
		public SpriteTile LifeBar;
		public int FallQueue;
		public int ShuffleSteps;
		/// <summary>
		/// Current target. While it is null, the action methods may lock onto Board.player and pick
		/// a random weapon index.
		/// </summary>
		public Crystal lockonGear;
		public Ship Ship;
		public float r;
		public bool Shield;
		public int Amer;
		/// <summary>
		/// Countdown for the red hit tint. AddLife restarts it at 10 only once it is negative, and
		/// InitColor restores white while it is between 1 and 4.
		/// </summary>
		public int hitRed;
		public int interCount;
		public int backfireCount;
		public Vector2 pos;
		/// <summary>
		/// Per-tick velocity that CpuTick adds to pos. It moves the world position, not
		/// Sprite.Position.
		/// </summary>
		public Vector2 acc;
		public int thinkCount;
		public int thinkPattern;
		public bool buy;
		public int ShipNo;
		public Vector2 goPos;
		public Vector2 AttackPos;
		public bool Para;
		public bool KaihiFlag;
		public int interKaihi;
		public int No;
		/// <summary>
		/// Hits in the current combo. Each hit sets hitTime to 30, and AttackTick clears the count
		/// once hitTime drops below zero.
		/// </summary>
		public int hitCount;
		public int hitTime;

		/// <summary>
		/// Set in CpuTick before the action runs. ActionTairetu reads other crystals' values, which
		/// may still be from the previous frame.
		/// </summary>
		float playerDistance;

		public delegateAction action;


		public Crystal(FontMap map)
		{
			// The sheet has 3 by 7 tiles, and SetType picks the tile (subtype / 7, subtype % 7).
			Sprite = ClassTool.TiledSpriteFromFile("/Application/assets/crystals.png", 3, 7);
			this.SetType(0, 0);
			
			Sprite.CenterSprite();

			LifeBar = ClassTool.TiledSpriteFromFile("/Application/assets/life.png", 1, 1);
			LifeBar.CenterSprite();
			// Tints the life bar toward blue over 0.1s, then back to near white over 0.5s,
			// repeating forever.
			var blink = new Sequence();
			blink.Add(new TintTo(ClassTool.Color(0, 0, 200, 155), 0.1f) { Tween = (t)=> FMath.Sin(t * Math.Pi*0.5f) });
			blink.Add(new TintTo( ClassTool.Color(250,250,250,255), 0.5f) { Tween=(t)=> FMath.Sin(t * Math.Pi*0.5f) });
			LifeBar.RunAction(new RepeatForever {
					InnerAction = blink
				});
			LifeLabel = new Label();
			LifeLabel.FontMap = map;
			LifeLabel.Position = new Vector2 (100, 100);
			LifeLabel.Color = ClassTool.Color(255, 255, 255, 155);
			LifeLabel.HeightScale = 1;
		}
		

		public void AddLife(int a)
		{
			AddLife(a, Vector2.Zero);
		}
		
		/// <summary>
		/// Negative amounts are damage reduced by armor, e.g. a = -10 with Armor 3 gives -7, and a
		/// = -2 with Armor 5 floors to -1. A shield cancels damage to 0, and positive amounts are
		/// added unchanged.
		/// </summary>
		public void AddLife(int a, Vector2 velocity)
		{
			if (life <= 0)
			{
				// Returning here means death effects and score are granted only once.
				return;
			}

			if (a < 0)
			{
				if (Ship.Armor < -a)
				{
					a += Ship.Armor;
				}
				else
				{
					a = -1;
				}
				if (Shield){a=0;}
			}

			life += a;
			LifeLabel.Text = life.ToString();
			if (life < Ship.Life / 3)
			{
				LifeLabel.Color = ClassTool.Color(255, 55, 55, 255);
			}

			hitCount++;
			hitTime = 30;

			if (life <= 0) 
			{
				if (this.Type == 0)
				{
					Game.Save();
				}
				else
				{
					// Integer division, e.g. Kane 100 and hitCount 5 give 20 + 2 = 22 points.
					var sc=Ship.Kane / 5 + hitCount/2;
					Game.Instance.Board.PlusScore += sc;
					Game.Instance.Board.PlusScoreLabels[No].Set( sc.ToString() + "P " + hitCount.ToString() + "HIT",this.Sprite.Position);
				}

				ClassTool.SoundSystem.Instance.Play("se_bal.wav");

				Hidden();

				Game.Instance.Board.ParticleEffectsManager.AddParticlesBurst(30, pos, Vector2.UnitY*0, ClassTool.Color(255,255,255,155), 5, 5);
				
				if (Ship.hitSize > 48 || Board.player == this) {
					Game.Instance.Board.ShotManager.AddParticleWind(pos, Vector2.UnitY*0, ClassTool.Color(255,255,255,255), 2.8f);
					Game.Instance.Board.ShotManager.AddParticlesBurst(30, pos, Vector2.UnitY*0, ClassTool.Color(255,140,140,255), 15, 5);
				}
				else
				{
					Game.Instance.Board.ShotManager.AddParticleMiniExp(pos, Vector2.UnitY*0, ClassTool.Color(255,255,255,255), 8.8f);
					Game.Instance.Board.ShotManager.AddParticleMiniExp(pos, Vector2.UnitY*0, ClassTool.Color(255,255,255,255), 8.8f);
				}
				// Zeroing a skips the knockback below on the killing hit.
				a = 0;
			}

			if (a < 0) {
				if (a < -200) {
					a = -200;
				}

				// Knockback applies to any hit with a velocity; a zero velocity gives no push.
				if (velocity.X != 0f || velocity.Y != 0f) {
					velocity = velocity.Normalize();
					// a is negative, so pos moves along velocity, e.g. a = -40 pushes 10 units.
					// The clamp above caps the push at 50.
					pos -= velocity * a/4;
				}
			}

			// Checking for a negative value keeps a running red flash from restarting on every
			// hit.
			if (hitRed < 0)
			{
				Sprite.Color = ClassTool.Color(255, 40, 40, 255);
				hitRed = 10;
			}

		}
		
		public void Hidden()
		{
			LifeBar.Visible = false;
			Sprite.Visible = false;
			LifeLabel.Visible = false;
			// Zero life makes the tick methods and AddLife ignore this crystal and leaves it out
			// of formations.
			life = 0;
		}
		
		public void Reset()
		{
			lockonGear = null;
			Shield = false;
			Para = false;
			KaihiFlag = false;
			interKaihi = 0;
			action = null;
			hitRed = 0;
			hitCount = 0;
			Sprite.Color = ClassTool.Color(255, 255, 255, 255);
			Ship.Init();
		}

		public void RandomizeType(int type, int subtype)
		{
			Turn = Ship.Turn;
			// Unary minus binds before %, and the C# remainder keeps the dividend's sign, so the
			// result is -9..0 minus 2, giving -11..-2.
			Attack = -Game.Instance.Random.Next() % 10 - 2;
			SetType(type, subtype);
			// Reset must run after SetType and before life is read, because it calls Ship.Init,
			// which may refresh Ship.Life and Turn.
			Reset();
			WpnNo = 0;

			Sprite.Visible = true;
			LifeBar.Visible = false;
			life = Ship.Life;
			LifeLabel.Visible = false;
			LifeLabel.Text = life.ToString();
			LifeLabel.Color = ClassTool.Color(255, 255, 255, 155);

			r = 0;
			acc = Vector2.Zero;
			// Any other pattern leaves action null after Reset, and acc is zero, so the crystal
			// stays still.
			switch (Ship.movePattern) {
			case MovePattern.STOP:
				action = new delegateAction(ActionNoMove);
				break;
			case MovePattern.CONTACT:
				action = new delegateAction(ActionContact);
				break;
			case MovePattern.TAIRETU:
				action = new delegateAction(ActionTairetu);
				break;
			case MovePattern.FLY:
				action = new delegateAction(ActionFly);
				break;
			}
		}

		public void SetType(int type, int subtype)
		{
			this.Type = type;
			SubType = subtype;
			Sprite.TileIndex2D = new Vector2i(subtype / 7, subtype % 7);
		}
		
		public void CpuTick()
		{
			if (life <= 0)
			{
				return;
			}

			// subVec starts as the offset from the player and is later reused as the life bar's
			// screen position.
			Vector2 subVec = pos - Board.player.pos;
			playerDistance = subVec.Length();

			if (action != null) {
				action ();
			}

			pos += acc;

			if (lockonGear != null) {
				if (subVec.X != 0 || subVec.Y != 0) {
					subVec = pos + ClassTool.AddArrow (360 * ShipNo / 6, 160) - Board.player.pos;
					subVec = subVec.Normalize();
				}
			}

			LifeBar.Visible = true;
			// The margin is the width outside the aspect-scaled area, e.g. aspect 1.5 gives (960 -
			// 816) / 2 = 72. Off the left edge the bar goes to X 72 at the ship's screen Y, off
			// the right to X 888, and above or below it pins Y. On screen the bar is hidden.
			if (Board.Disp.X + ((960f - (544f * AppMain.aspect)) / 2) > pos.X) {
				subVec.X = ((960f - (544f * AppMain.aspect)) / 2f);
				subVec.Y = pos.Y - Board.Disp.Y;
			} else if (Board.Disp.X + 960f - ((960f - (544f * AppMain.aspect)) / 2) < pos.X) {
				subVec.X = 960f - ((960f - (544f * AppMain.aspect)) / 2f);
				subVec.Y = pos.Y - Board.Disp.Y;
			} else if (Board.Disp.Y > pos.Y) {
				subVec.X = pos.X - Board.Disp.X;
				subVec.Y = AppMain.rectScreen.Y;
			} else if (Board.Disp.Y + 544 < pos.Y) {
				subVec.X = pos.X - Board.Disp.X;
				subVec.Y = 544;
			} else {
				LifeBar.Visible = false;
			}
			// Keeps the bar between rectScreen.Y and 544 vertically.
			if (subVec.Y < AppMain.rectScreen.Y) {
				subVec.Y = AppMain.rectScreen.Y;
			}
			if (subVec.Y > 544f) {
				subVec.Y = 544f;
			}

			LifeBar.Position = subVec;
		}


		public void AttackTick() {
			if (life <= 0) {
				return;
			}

			if (life < Ship.Life / 3) {
				// Below a third of max life, this fires once every 36 ticks, because it resets to
				// 35 and is decremented the same tick.
				if (interCount < 0) {
					Game.Instance.Board.ShotManager.AddParticleSmoke(pos + RandomExtensions.NextVector2(Game.Instance.Random)*20, new Vector2(0, 0), ClassTool.Color(255,255,255,255), 4, null);
					interCount = 35;
				}
				interCount--;
			}

			// Only the player gets backfire, every 9 ticks by the same counting.
			if ((backfireCount < 0) && (Board.player == this)) {
				Game.Instance.Board.ShotManager.AddParticleBackfire(pos + ClassTool.AddArrow(r, -24), ClassTool.AddArrow(r, -1), ClassTool.Color(255,255,255,255), 4, r);
				backfireCount = 8;
			}
			backfireCount--;

			float wlt = 1f * Turn / Ship.Turn;

			if (wlt < 0.1f) {
				wlt = 0.1f;
			}
			if (wlt > 1f) {
				wlt = 1f;
			}

			hitTime--;
			if (hitTime < 0) {
				hitCount = 0;
			}

			// lockonGear is passed by ref, so the ship's weapon logic can replace or clear the
			// target.
			Ship.Action(this, ref lockonGear, WpnNo, AttackPos);

			// GameEngine2D stores rotation as a direction vector, so the heading r is converted to
			// a unit vector.
			Sprite.Rotation = ClassTool.AddArrow(r, 1);
		}		

		public void InitColor() {
			if ((hitRed < 5) && (hitRed > 0)) {
				Sprite.Color = ClassTool.Color(255, 255, 255, 255);
			}
			hitRed--;
		}

		public void AutoMove() {
			// Closes a tenth of the remaining gap per call, e.g. 100 units away moves 10.
			Sprite.Position += (goPos - Sprite.Position) / 10;
		}

		/// <summary>
		/// Animates Sprite.Quad.T on the scene rather than pos.
		/// </summary>
		public void MoveTo(Vector2 position, float duration) {
			Game.Instance.GameScene.RunAction(new MoveTo(position, duration) {
				Set = (value) => Sprite.Quad.T = value,
				Get = () => Sprite.Quad.T
			});
		}
		
		public void FailMoveTo(Vector2 position, float duration) {
			Game.Instance.GameScene.RunAction(new MoveTo(position, duration) {
				Set = (value) => Sprite.Quad.T = value,
				Get = () => Sprite.Quad.T,
				Tween =(t)=> Math.Impulse(t, 1)
			});
		}

		public void ScaleTo(float scale, float duration)
		{
		}

		public void QueueFallAction()
		{
			FallQueue++;
		}

		public Vector4 GetTypeColor()
		{
			switch (Type)
			{
				case 0: return ClassTool.Color(116, 218, 36, 255);
				case 1: return ClassTool.Color(60, 109, 221, 255);
				case 2: return ClassTool.Color(113, 23, 216, 255);
				case 3: return ClassTool.Color(255, 41, 180, 255);
				case 4: return ClassTool.Color(11, 39, 171, 255);
				case 5: return ClassTool.Color(219, 189, 48, 255);
				case 6: return ClassTool.Color(216, 23, 25, 255);
				default: return ClassTool.Color(255, 0, 0, 255);
			}
		}

		public void GoMove(Vector2 go, float lm) {
			// Steers acc a tenth of the way toward (target - pos - 2 * acc), where the acc term
			// damps overshoot. The result then goes through ClassTool.Limit with lm, e.g. pos 0,
			// go 100 and acc 0 give 10 before limiting.
			acc += (go - pos - acc * 2.0f) / 10;
			acc = ClassTool.Limit(acc, lm);
		}

		public void ThinkChange(int pt) {
			// After 231 ticks, it draws up to four times for a pattern that differs from the
			// current one and keeps the current one if all four match. The counter then restarts
			// at 1.
			if (thinkCount > 230) {
				int i = 0;
				for(i=0; i<4; i++) {
					int a = ClassTool.Rnd(pt);
					if (thinkPattern != a) {
						thinkPattern = a;
						break;
					}
				}
				thinkCount = 0;
			}
			thinkCount++;
		}

		public void ActionAttack1() {
			ThinkChange(3);
		}

		public void ActionFly() {
			ThinkChange(2);

			// At tick 60 it picks a new goal 380 units from the player.
			if (thinkCount == 60) {
				goPos = Board.player.pos + ClassTool.AddArrow(ClassTool.Rnd(ClassTool.wPi), 380);
			}

			if (lockonGear == null) {
				WpnNo = Game.Instance.Random.Next() % Ship.WpnNo.Count;
				lockonGear = Board.player;
			}

			if ((thinkCount > 130 ) && (playerDistance < 900)) {
				switch(thinkPattern) {
				case 0:
					break;
				case 1:
					break;
				}

				// Within 900 units after tick 130 the ship dashes straight along its heading;
				// higher Turn means slower movement.
				acc = ClassTool.AddArrow(r, 30f / Turn);
			}else{
				// This branch also runs after tick 130 when the player is 900 or more away. From
				// ticks 61 to 130 the ship turns faster (0.12) at half the speed limit, and before
				// that it turns slowly (0.05) at the full limit.
				if (thinkCount > 60) {
					if (lockonGear != null) {
						r += ClassTool.Sabun(r, ClassTool.GetArrow(pos, lockonGear.pos), 0.12f);
					}
					GoMove(goPos, 0.5f * 30f / Turn);
				}else{
					if (lockonGear != null) {
						r += ClassTool.Sabun(r, ClassTool.GetArrow(pos, lockonGear.pos), 0.05f);
					}
					GoMove(goPos, 1f * 30f / Turn);
				}
			}
		}

		public void ActionStop() {
			acc = Vector2.Zero;

			// Locks on only when the player is within 900 and the ship has weapons, restarting the
			// ship's attack count.
			if ((lockonGear == null) && (playerDistance < 900) && (Ship.WpnNo.Count > 0)) {
				WpnNo = Game.Instance.Random.Next() % Ship.WpnNo.Count;
				lockonGear = Board.player;
				Ship.AttackCount = 0;
			}			
		}

		public void ActionNoMove() {
			ActionStop();

			if (lockonGear != null) {
				// Laser weapons keep the heading fixed while locked on.
				switch (Ship.WpnNo[WpnNo]) {
				case  Weapon.LASER:
				case  Weapon.MLASER:
					break;
				default:
					r += ClassTool.Sabun(r, ClassTool.GetArrow(pos, lockonGear.pos), 0.03f);
					break;
				}
			}
		}

		public void ActionContact() {
			ActionStop();

			if (lockonGear != null) {
				switch (Ship.WpnNo[WpnNo]) {
				case Weapon.LASER:
				case Weapon.MLASER:
					break;
				default:
					r += ClassTool.Sabun(r, ClassTool.GetArrow(pos, lockonGear.pos), 0.03f);
					acc = ClassTool.AddArrow(r, 30f / Turn);
					break;
				}
			}
		}

		public void ActionTairetu() {
			// The leader is the first living non-player crystal within 900 of the player. The loop
			// stops at this crystal, so it only considers earlier crystals and this one, and j
			// counts the living non-player crystals before it.
			Crystal leader = null;
			int j = 0;
			foreach (Crystal cry in Game.Instance.Board.Crystals) {
				if (cry.life > 0 && Board.player != cry) {
					if ((leader == null) && (cry.playerDistance < 900)) {
						leader = cry;
					}
					if (cry == this) {
						break;
					}
					j++;
				}
			}
			
			if (leader != null) {
				if(leader == this) {
					ActionStop();
					if (lockonGear != null) {
						switch (Ship.WpnNo[WpnNo]) {
						case Weapon.LASER:
						case Weapon.MLASER:
							acc = Vector2.Zero;
							break;
						default:
							r += ClassTool.Sabun(r, ClassTool.GetArrow(pos, lockonGear.pos), 0.224f / Turn);
							acc = ClassTool.AddArrow(r, 30f / Turn);
							break;
						}
					}
				}else{
					
					if (lockonGear == null) {
						lockonGear = leader.lockonGear;
						Ship.InterCount = 0;
						// Followers copy the leader's target and weapon index, wrapped to their
						// own weapon count.
						WpnNo = leader.WpnNo % Ship.WpnNo.Count;
					}
					switch (Ship.WpnNo[WpnNo]) {
					case Weapon.LASER:
					case Weapon.MLASER:
						acc = Vector2.Zero;
						break;
					default:
						r = leader.r;
						// Slots alternate sides, e.g. j = 0 sits at -100 and angle r + π/2 - π/16,
						// j = 1 at 200 and r + π/2 + π/16, j = 2 at -200, and j = 3 at 300.
						goPos = leader.pos + ClassTool.AddArrow(leader.r + (ClassTool.pi / 2) + ((ClassTool.pi / 8) * (j%2)) - (ClassTool.pi/16), ((j%2*200)-100) * (((j+1)/2) + 1));
						GoMove(goPos, 40f / Turn);
						break;
					}
				}
			}else{
				ActionStop();
			}
		}

		/// <summary>
		/// Aims ahead of the target by distance / 12 ticks of its velocity, e.g. 120 units away
		/// leads it by 10 ticks. Without a target it returns the current heading.
		/// </summary>
		public float Fcs() {
			float fcs = 1f;
			if (lockonGear != null) {
				fcs = (pos - lockonGear.pos).Length() / 12;
				Vector2 mix = lockonGear.pos + (lockonGear.acc * fcs);
				return ClassTool.GetArrow(pos, mix);
			}else{
				return r;
			}
		}
	}
}
