/*
 * Holds each ship's stats and runs its weapons one frame at a time for the crystal that carries
 * it. Action is meant to be called once per frame with that crystal, a by-ref target and an index
 * into WpnNo. It first advances the paralysis and shield effects using InterCount2 and
 * AttackCount2. It then steps the chosen weapon's timeline using AttackCount and InterCount,
 * spawning shots and effects through Game.Instance.Board.ShotManager. When a weapon's time runs
 * out it resets AttackCount and sets the caller's target to null; MyShip only stores a number.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace PuzzleGameDemo
{
	//==================================================
	// 艦船クラス
	//==================================================
	public class Ship
	{
		public string Name;
		public string Comment;
		public int Type;
		public int Life;      // 艦船体力
		public int Turn;      // 行動時間
		/// <summary>
		/// InterCount is a countdown reload: a weapon fires only when it is below zero, sets it to
		/// a reload value, and the same frame's decrement makes the period reload+1 frames
		/// (InterCount 3 fires every 4 frames). AttackCount counts frames into the current attack
		/// and ends it at a per-weapon limit.
		/// </summary>
		public int InterCount;  // 攻撃間隔
		/// <summary>
		/// InterCount2 and AttackCount2 are kept apart from the weapon counters and time only the
		/// paralysis and shield effects handled at the top of Action.
		/// </summary>
		public int InterCount2; // 攻撃間隔
		public int AttackCount;  // 攻撃間隔
		public int AttackCount2; // 攻撃間隔
		public int Kane;      // 艦船金額
		public int Cost;	  // Coin
		public int Armor; // アーマー
		public bool Lock;     // ロック
		public bool TrialLock;     // トライアルロック
		/// <summary>
		/// Action reads this list by the index it is given, so the order of AddAttack calls fixes
		/// which weapon each index means.
		/// </summary>
		public List<Weapon> WpnNo;    // 兵装
		/// <summary>
		/// Holds a direction or point across frames: MLASER keeps its sweep direction between
		/// re-aims, and AIRCRAFT keeps the spawn point picked at AttackCount 0 until the spawn.
		/// </summary>
		Vector2 tpoint;	// ベクトル２
		public int Tai;		// 砲台  -1 = なし、0 = 中央、1=左右

		public int hitSize;

		public MovePattern movePattern;		// 動き

		//==================================
		// 艦船クローン
		//==================================
		public Ship Clone()
		{
			// MemberwiseClone is a shallow copy: the int and bool stats and counters become
			// independent, but the clone shares the same WpnNo list, so AddAttack on a clone also
			// changes the source ship.
			return (Ship)MemberwiseClone();
		}

		//==================================
		// コンストラクタ
		//==================================
		public Ship()
		{
			// Type, Cost, Armor-like extras and the counters keep their zero defaults; a new ship
			// starts locked with no weapons, so Action on it only clears the target until
			// AddAttack is called.
			hitSize = 6 * 8;

			Turn = 10;
			Life = 1000;
			Kane = 100;
			Armor = 0;
			Lock = true;

			movePattern = MovePattern.CONTACT;
			WpnNo = new List<Weapon> ();
		}

		//==================================
		// 攻撃の追加
		//==================================
		public void AddAttack(Weapon no)
		{
			WpnNo.Add(no);
		}

		//==================================
		// 初期化
		//==================================
		public void Init()
		{
			// Zeroes the weapon and effect counters. With InterCount at 0 the first shot waits one
			// frame, because the < 0 check runs before the decrement.
			InterCount = 0;
			InterCount2 = 0;
			AttackCount = 0;
			AttackCount2 = 0;
		}

		//==================================
		// 艦船アクション
		//==================================
		public void Action(Crystal crystal, ref Crystal TargetCrystal, int no, Vector2 attackPos)
		{
			// Paralysis shows one spark every 21 frames (reset to 20, fire again at -1). It clears
			// once AttackCount2 passes 150.
			if ( crystal.Para )
			{
				if ( InterCount2 < 0 )
				{
					Game.Instance.Board.ShotManager.AddParticleParalysisEf( crystal.pos + Game.Instance.Random.NextVector2() * 40f,Vector2.Zero, 
					                                                       ClassTool.Color( 222,222,220,196),3f);
					InterCount2 = 20;
				}
				InterCount2--;
				if ( AttackCount2 > 150 )
				{
					crystal.Para = false;
				}
			}
			// Shield shows its effect on the same 21-frame rhythm and drops once AttackCount2
			// passes 100; the SHIELD weapon resets AttackCount2 to restart this window.
			if ( crystal.Shield )
			{
				if ( InterCount2 < 0 )
				{
					Game.Instance.Board.ShotManager.AddParticleShield( crystal.pos,Vector2.Zero, 
					                                    ClassTool.Color( 222,222,220,196),2.5f,crystal);
					InterCount2 = 20;
				}
				InterCount2--;
				if ( AttackCount2 > 100 )
				{
					crystal.Shield = false;
				}
			}
			// Advances before the target check, so status effects run out even while the ship has
			// no target.
			AttackCount2++;

			// A null target means no attack in progress; only the status effects above run.
			if ( TargetCrystal == null )	return;
			// With no weapons the target is cleared so the caller stops asking this ship to
			// attack.
			if ( WpnNo.Count == 0 )
			{
				TargetCrystal = null;
				return;
			}

			Vector2 work;
		
			// In hard mode, adds 2 to the shot speed of CANNON, BIGCANNON, ROUND, BOM and
			// PARALYSIS.
			int hardSpeed =0;
			if ( Game.hard )
			{
				hardSpeed = 2;
			}


			switch (WpnNo[no])
			{
			case Weapon.GATLING:	// 機関砲
				// Fires only in two bursts, while AttackCount % 30 is 8 to 29 and AttackCount is
				// below 50: counts 8–29 and 38–49, one shot every 4 frames.
				if (InterCount < 0 && AttackCount % 30 > 7 && AttackCount < 50)
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("gun00.wav");
					work  = TargetCrystal.pos + Game.Instance.Random.NextVector2(16f) - crystal.pos;

					// Shots travel along the crystal's facing crystal.r at speed 9 to 12 (Next() %
					// 4 + 9), starting 32 units ahead with up to 10 units of jitter.
					work = ClassTool.AddArrow( crystal.r, 1f);
					Game.Instance.Board.ShotManager.AddParticleGatling( crystal.pos + ClassTool.AddArrow( crystal.r, 32f ) + Game.Instance.Random.NextVector2(10f),
					                                                   work * (Game.Instance.Random.Next()%4+9),ClassTool.Color( 192,192,220,196),1f, TargetCrystal);
					InterCount = 3;
				}
				if ( AttackCount > 140 )
				{
					// After a reset the increment below makes the next attack start at AttackCount
					// 1, not 0, unless Init is called.
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				InterCount--;
				break;
			case Weapon.CANNON:
				// One shot every 15 frames during the first 60 frames, along the angle returned by
				// crystal.Fcs(), at speed 7 to 11 plus hardSpeed.
				if (InterCount < 0 && AttackCount <  60)
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("tai.wav");

					work = ClassTool.AddArrow( crystal.Fcs(),1f);

					Game.Instance.Board.ShotManager.AddParticleShot( crystal.pos + Game.Instance.Random.NextVector2(16f),
					                                                   work * (Game.Instance.Random.Next()%5+7+hardSpeed),ClassTool.Color( 192,192,220,196),1f, TargetCrystal);
					InterCount = 14;
				}
				if ( AttackCount > 150 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				InterCount--;
				break;
			case Weapon.BIGCANNON:
				// Like CANNON but with a big shot every 18 frames at speed 6 to 10, and a longer
				// attack that ends past 170.
				if (InterCount < 0 && AttackCount < 60)
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("tai.wav");
					work = ClassTool.AddArrow( crystal.Fcs(),1f);

					Game.Instance.Board.ShotManager.AddParticleBigShot( crystal.pos + Game.Instance.Random.NextVector2(15f),
					                                                 work * (Game.Instance.Random.Next()%5+6+hardSpeed),ClassTool.Color( 192,192,220,196),1f, TargetCrystal);
					InterCount = 17;
				}
				if ( AttackCount > 170 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				InterCount--;
				break;
			case Weapon.ROUND:
				if (InterCount < 0 && AttackCount < 60)
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("tai.wav");
					// Sixteen shots at angles i*pi/8, one every 22.5 degrees around the full
					// circle, each starting 32 units out; one ring every 25 frames while
					// AttackCount is below 60.
					for ( int i=0;i<16;i++)
					{
						work = ClassTool.AddArrow( FMath.PI*i/8f,1f);
						                                
						Game.Instance.Board.ShotManager.AddParticleShot( crystal.pos + work* (32),
						                                                 work *(7+hardSpeed),ClassTool.Color( 192,192,220,196),1f, TargetCrystal);

					}
					InterCount = 24;
				}
				if ( AttackCount > 150 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				InterCount--;
				break;
			case Weapon.LASER:
				// Timeline: a charge effect at AttackCount 0, a beam segment every frame from 30,
				// and the end once the count passes 60.
				if ( AttackCount == 0 )
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("se_puu.wav");
						Game.Instance.Board.ShotManager.AddParticleTame( crystal.pos + ClassTool.AddArrow( crystal.r, 48f),
						                                                Vector2.UnitY * 0f,	ClassTool.Color( 255,255,255,255),9f);
				}

				// Recomputed every frame so the beam follows the crystal as it turns.
				tpoint = ClassTool.AddArrow( crystal.r, 1f);


				if ( AttackCount >= 30)
				{
					if ( AttackCount == 30 )
					{
						if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("se_ray.wav");
					}

					Game.Instance.Board.ShotManager.AddParticleLaser( crystal.pos + ClassTool.AddArrow( crystal.r, 32f),
					                                                 tpoint * 32f,
					                                                 ClassTool.Color( 192,192,220,96),1f, TargetCrystal);
				}

				if ( AttackCount > 60 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}

				AttackCount++;
				break;
			case Weapon.REPAIR:

				// A repair heals 50 once at its start. If the crystal's life already reaches
				// crystal.Ship.Life, the attack ends at once with no effect.
				if ( AttackCount == 0 )
				{
					if ( crystal.life >= crystal.Ship.Life )
					{
						AttackCount = 0;
						TargetCrystal = null;
						return;
					}
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("se_tame.wav");
					crystal.AddLife( 50);
				}

				// Repair sparks appear every 6 frames, but only during the first 20 frames; the
				// attack then idles until it passes 200.
				if ( AttackCount < 20 && InterCount < 0 )
				{

					Game.Instance.Board.ShotManager.AddParticleRepair( crystal.pos + Game.Instance.Random.NextVector2() * 60f,
					                                                Vector2.Zero,	ClassTool.Color( 192,192,220,155),1f,crystal);


					InterCount = 5;
				}
				InterCount--;
				if ( AttackCount > 200 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				break;
			case Weapon.SHIELD:
				if ( AttackCount == 0 )
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("power.wav");

					// Raises the shield and restarts the AttackCount2 of crystal.Ship, the counter
					// the shield expiry at the top of Action compares with 100.
					crystal.Shield = true;
					crystal.Ship.AttackCount2 = 0;
				}

				// Incremented before the limit check, so this weapon ends after passing 170 and
				// restarts at AttackCount 0.
				AttackCount++;
				if ( AttackCount > 170 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				break;
			case Weapon.MLASER:
				if ( AttackCount == 0 )
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("se_puu.wav");
					Game.Instance.Board.ShotManager.AddParticleTame( crystal.pos + ClassTool.AddArrow( crystal.r, 48f),
					                                                	Vector2.UnitY * 0f,	ClassTool.Color( 255,255,255,255),9f);
				}
				if ( AttackCount >= 30)
				{
					// The first beam frame and every 20th frame set the sweep direction, stepping
					// through offsets of -1, 0 and +1 times pi/5 from facing; for example
					// AttackCount 30 gives 30/20%3-1 = 0 and AttackCount 40 gives 40/20%3-1 = 1.
					if ( AttackCount == 30 || AttackCount%20 == 0)
					{
						if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("se_ray.wav");
						tpoint = ClassTool.AddArrow( crystal.r + (AttackCount/20%3-1 )*ClassTool.pi/5f, 1f);
					}

					Game.Instance.Board.ShotManager.AddParticleLaser( crystal.pos + ClassTool.AddArrow( crystal.r, 32f),
					                                                 tpoint * 32f,
					                                                 ClassTool.Color( 192,192,220,96),1f, TargetCrystal);
				}
				// Uses >= 90, so the sweep lasts counts 30 to 89 and re-aims at 30, 40, 60 and 80.
				if ( AttackCount >= 90 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				break;
			case Weapon.MISSILE:
				if ( InterCount < 0 && AttackCount < 40)
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("se_miss.wav");
					// Aimed at the target's position with up to 16 units of random spread,
					// normalized, at speed 5 or 6; one missile every 19 frames while AttackCount
					// is below 40.
					work     = TargetCrystal.pos + Game.Instance.Random.NextVector2( 16f) - crystal.pos;
					work     = work.Normalize();

					Game.Instance.Board.ShotManager.AddParticleMissile( crystal.pos,
					                                                work * (Game.Instance.Random.Next()%2+5),ClassTool.Color( 255,255,255,255),1f, TargetCrystal);
					InterCount = 18;
				}
				if ( AttackCount > 230 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				InterCount--;
				break;
			case Weapon.TORPEDO:
				if ( InterCount < 0 && AttackCount < 100)
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("se_miss.wav");

					// Each volley launches two torpedoes, with 0 and 180 as the angle argument,
					// every 66 frames while AttackCount is below 100.
					for (int h=0;h<2;h++)
					{
						work     = TargetCrystal.pos + Game.Instance.Random.NextVector2(16f) - crystal.pos;
						work     = work.Normalize();
						Game.Instance.Board.ShotManager.AddParticleTorpedo( crystal.pos,h*180,ClassTool.Color( 255,255,255,255),1f, TargetCrystal);
					}
					InterCount = 65;
				}
				if ( AttackCount > 255 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				InterCount--;
				break;
			case Weapon.KAITEN:
				if ( InterCount < 0 && AttackCount < 100)
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("se_miss.wav");

					work     = TargetCrystal.pos + Game.Instance.Random.NextVector2(16f) - crystal.pos;
					work     = work.Normalize();
					// A single torpedo with angle argument 180, every 36 frames while AttackCount
					// is below 100.
					Game.Instance.Board.ShotManager.AddParticleTorpedo( crystal.pos,180,ClassTool.Color( 255,255,255,255),1f, TargetCrystal);
					InterCount = 35;
				}
				if ( AttackCount > 250 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				InterCount--;
				break;

			case Weapon.PHOTON:
				// One photon every 16 frames during the first 30 frames, homing on TargetCrystal,
				// with null as the last argument.
				if ( InterCount < 0 && AttackCount < 30)
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("noise08.wav");
					work     = TargetCrystal.pos + Game.Instance.Random.NextVector2( 16f) - crystal.pos;
					work     = work.Normalize();

					Game.Instance.Board.ShotManager.AddParticlePhoton( crystal.pos,
					                                                 work * (Game.Instance.Random.Next()%2+5),ClassTool.Color( 255,255,255,255),1f, TargetCrystal, null );
					InterCount = 15;
				}
				if ( AttackCount > 100 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				InterCount--;
				break;
			case Weapon.BOM:
				// Triggers at AttackCount 1, which a cycle reaches both after Init and after the
				// reset below. It throws 7 bombs spread from -3pi/7 to +3pi/7 around the facing,
				// at speed 4 plus hardSpeed.
				if ( AttackCount == 1 )
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("ShotB11.wav");
					for ( int i=0;i<7;i++)
					{
						tpoint = ClassTool.AddArrow( crystal.r + (i-3) * ClassTool.pi/7f,1f);
						Game.Instance.Board.ShotManager.AddParticleBom( crystal.pos, tpoint*(4+hardSpeed),
						                                                ClassTool.Color( 255,255,255,255),1f, TargetCrystal);
					}
				}
				if ( AttackCount >= 60 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				break;
			case Weapon.AIRCRAFT:
				if ( AttackCount == 0 )
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("warp02.wav");
					// Picks a spawn point: a random vector scaled by 240, added to the crystal's
					// position.
					tpoint = crystal.pos + Game.Instance.Random.NextVector2() * 240f;

				}
				// A call effect appears at the spawn point every 6 frames until AttackCount
				// reaches 40.
				if (InterCount < 0 && AttackCount < 40)
				{
					Game.Instance.Board.ShotManager.AddParticleCall( tpoint,
					                                                Vector2.Zero,	ClassTool.Color( 192,192,220,155),5f, crystal);
					InterCount = 5;
				}
				InterCount--;
				if ( AttackCount > 40 )
				{
					// Once AttackCount passes 40, the first dead AIR-type crystal in the board
					// list is revived at the spawn point with a fresh clone of the AIR ship. If
					// none is dead, nothing spawns.
					foreach( Crystal crys in Game.Instance.Board.Crystals )
					{
						if ( crys.life <= 0 && crys.Type == (int)PlayerTypeCD.AIR )
						{
							crys.Ship = Board.Ship[ (int)PlayerTypeCD.AIR ].Clone();
							crys.RandomizeType( crystal.Type, (int)PlayerTypeCD.AIR );
							crys.pos = tpoint;
							break;
						}
					}
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				break;
			case Weapon.PARALYSIS:
				if (InterCount < 0 && AttackCount < 80)
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("ShotB11.wav");
					work     = TargetCrystal.pos + Game.Instance.Random.NextVector2( 16f) - crystal.pos;
					work     = work.Normalize();

					Game.Instance.Board.ShotManager.AddParticleParalysis( crystal.pos + Game.Instance.Random.NextVector2( 6f),
					                                                 work * (Game.Instance.Random.Next()%5+(5+hardSpeed)),ClassTool.Color( 192,192,220,196), 
					                                                     1f, TargetCrystal );
					InterCount = 50;
				}
				if ( AttackCount > 140 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				InterCount--;
				break;
			case Weapon.KAMIKAZE:
				// Spawns nothing; it only holds the attack for about 40 frames before clearing the
				// target.
				if ( AttackCount > 40 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				break;
			case Weapon.BOOST:
				if ( AttackCount == 0 )
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("eco00.wav");
				}

				// Emits boost and burst particles every frame. The burst size grows with
				// Board.boostLevel.
				Game.Instance.Board.ShotManager.AddParticleBoost( crystal.pos,crystal.r,
				                                                 ClassTool.Color( 222,222,220,196),8f,crystal);

				Game.Instance.Board.ParticleEffectsManager.AddParticlesBurst(7, 
				                                                             crystal.pos,
				                                                             Vector2.UnitY * 0f,
				                                                             ClassTool.Color( 255,20,20,128),
				                                                             6f + Board.boostLevel,1f);

				// The duration also grows with Board.boostLevel: at level 2 the attack ends once
				// AttackCount passes 12.
				if ( AttackCount > 8+Board.boostLevel*2 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				break;
			case Weapon.GUN:
				// Waits until AttackCount passes 28, then fires every 4 frames toward attackPos
				// (angle tr), not along the facing; the base shot speed is 12 to 18.
				if (InterCount < 0 && AttackCount > 28)
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("gun00.wav");

					float tr = ClassTool.GetArrow( crystal.pos, attackPos );
					                        
					Game.Instance.Board.ShotManager.AddParticleGatling( crystal.pos + ClassTool.AddArrow( crystal.r, 32f ) + Game.Instance.Random.NextVector2(16f),
					                                                   ClassTool.AddArrow( tr, Game.Instance.Random.Next()%7+12),
					                                                   ClassTool.Color( 192,192,220,196),1f);
					
					// Board.shotLevel adds shots. Level 2 adds a slower shot (4–10) on the same
					// angle. Level 3 adds two at ±pi/3 at speed 5–11. Level 4 uses the same spread
					// at 12–18. Any other level fires only the base shot.
					switch ( Board.shotLevel )
					{
					case 2:
						Game.Instance.Board.ShotManager.AddParticleGatling( crystal.pos + ClassTool.AddArrow( crystal.r, 32f ) + Game.Instance.Random.NextVector2(16f),
						                                                   ClassTool.AddArrow( tr, Game.Instance.Random.Next()%7+4),
						                                                   ClassTool.Color( 192,192,220,196),1f);
						break;
					case 3:
						Game.Instance.Board.ShotManager.AddParticleGatling( crystal.pos + ClassTool.AddArrow( crystal.r, 32f ) + Game.Instance.Random.NextVector2(16f),
						                                                   ClassTool.AddArrow( tr + ClassTool.pi/3, Game.Instance.Random.Next()%7+5),
						                                                   ClassTool.Color( 192,192,220,196),1f);

						Game.Instance.Board.ShotManager.AddParticleGatling( crystal.pos + ClassTool.AddArrow( crystal.r, 32f ) + Game.Instance.Random.NextVector2(16f),
						                                                   ClassTool.AddArrow( tr - ClassTool.pi/3, Game.Instance.Random.Next()%7+5),
						                                                   ClassTool.Color( 192,192,220,196),1f);
						break;
						case 4:
						Game.Instance.Board.ShotManager.AddParticleGatling( crystal.pos + ClassTool.AddArrow( crystal.r, 32f ) + Game.Instance.Random.NextVector2(16f),
						                                                   ClassTool.AddArrow( tr + ClassTool.pi/3, Game.Instance.Random.Next()%7+12),
						                                                   ClassTool.Color( 192,192,220,196),1f);

						Game.Instance.Board.ShotManager.AddParticleGatling( crystal.pos + ClassTool.AddArrow( crystal.r, 32f ) + Game.Instance.Random.NextVector2(16f),
						                                                   ClassTool.AddArrow( tr - ClassTool.pi/3, Game.Instance.Random.Next()%7+12),
						                                                   ClassTool.Color( 192,192,220,196),1f);
						break;
					}

					InterCount = 3;
				}

				// Turns Board.player, not the crystal passed in, toward Board.player.AttackPos
				// every frame, using ClassTool.Sabun with 0.3.
				Board.player.r += ClassTool.Sabun( Board.player.r, ClassTool.GetArrow( Board.player.pos, Board.player.AttackPos),0.3f);
				if ( AttackCount > 48 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				InterCount--;
				break;
			case Weapon.MISSILE2:
				if (InterCount < 0 && AttackCount < 40)
				{
					if ( Game.SeFlag )	ClassTool.SoundSystem.Instance.Play("se_miss.wav");
					// Picks the living crystal, other than the player, closest to the player's
					// AttackPos within 200 units; if none qualifies, the missiles get a null
					// target.
					Crystal missileTarget = null;
					float targetDistance = 200f;


					foreach( Crystal crys in Game.Instance.Board.Crystals )
					{
						if ( crys != Board.player )
						{
							if ( ( crys.pos - Board.player.AttackPos).Length() < targetDistance && crys.life>0)
							{
								missileTarget = crys;
								targetDistance = (crys.pos - Board.player.AttackPos).Length();
							}
						}
					}
					
					// Board.missLevel sets the number of missiles per volley; a level of 0 or less
					// launches none. The launch direction still comes from TargetCrystal, not from
					// the chosen missile target.
					for (int h=0;h<Board.missLevel;h++)
					{
						work     = TargetCrystal.pos + Game.Instance.Random.NextVector2( 16f) - crystal.pos;
						work     = work.Normalize();

						Game.Instance.Board.ShotManager.AddParticlePhoton( crystal.pos,
						                                                 work * (Game.Instance.Random.Next()%2+5),ClassTool.Color( 255,255,255,255),1f,missileTarget, null );
					}
					InterCount = 18;
				}
				if ( AttackCount > 180 )
				{
					AttackCount = 0;
					TargetCrystal = null;
				}
				AttackCount++;
				InterCount--;
				break;
			}
		}
	}

	//==================================================
	// 味方船クラス
	//==================================================
	public class MyShip
	{
		/// <summary>
		/// Stores the number given to the constructor, with no other state or behaviour.
		/// </summary>
		public int No;

		//==================================
		// コンストクラタ
		//==================================
		public MyShip(int no)
		{
			No = no;
		}
	}	
}
