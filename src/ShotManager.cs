/*
 * Runs every projectile and small visual effect from one fixed pool of Shot objects. Each Shot
 * owns a sprite in a single SpriteList, and the list sits under a ScissorNode sized to the screen.
 * An Add method claims the slot at index ActiveParticles, resets it with Init, sets its motion,
 * look, lifetime and hit kind (burst), then raises the count; if the pool is full the request is
 * dropped. Each frame, Tick moves and ages the live shots, tests them against the board's
 * crystals, applies the hit result and retires finished shots. DrawParticles copies each live
 * shot's state onto its sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace PuzzleGameDemo
{
    /// <summary>
    /// Holds the rule that Particles[0..ActiveParticles) are exactly the live shots; Tick,
    /// DrawParticles and every Add method depend on it.
    /// </summary>
    public class ShotManager : Node
    {
		
		/// <summary>
		/// Filled once in the constructor with max_particles entries and never resized, so
		/// Particles.Count is the pool capacity every Add method checks against.
		/// </summary>
		public List<Shot> Particles;
		
		/// <summary>
		/// Number of live shots and also the index of the next free slot; Add methods raise it by
		/// one and Tick lowers it as shots expire.
		/// </summary>
		public int ActiveParticles;
		
		public VertexData[] VertexDataArray;
		/// <summary>
		/// Pool capacity; once 268 shots are live, further Add calls return without effect until
		/// Tick frees a slot.
		/// </summary>
		private int max_particles { get { return 268; } }		
		
		/// <summary>
		/// Every shot's sprite is a child of this list, so all shots share its texture grid and its
		/// blend mode.
		/// </summary>
		public SpriteList	SpriteList;
		
		private ScissorNode	ScissorNode;
		
		//-------------------------------------------------------------------------
        public ShotManager()
        {
			Particles = new List<Shot>();
			// The texture is cut into an 8 by 10 tile grid; the tile arithmetic in DrawParticles
			// assumes exactly these dimensions.
			SpriteList = ClassTool.TiledSpriteListFromFile("/Application/assets/shot.png", 8, 10);
			
			for (int i=0; i<max_particles; i++)
			{
				Particles.Add(new Shot(this));
				Shot p = Particles[i];
				SpriteList.AddChild(p.st);
				// A zero quad size means a pooled sprite covers no area until something else gives
				// it a size.
				p.st.Quad.S = Vector2.Zero;
			}
			// Clips drawing to the AppMain.rectScreen width and height, so shots moving off screen
			// are cut rather than drawn outside it.
			ScissorNode = new ScissorNode(0, 0, AppMain.rectScreen.Width, AppMain.rectScreen.Height);
			ScissorNode.AddChild(SpriteList);
			// Applies to every sprite in the list; a per-shot blend value set by an Add method
			// does not change how the list is drawn here.
			SpriteList.BlendMode = BlendMode.Additive;
			AddChild(ScissorNode);

			// Tick runs once per scheduler update, and DrawParticles runs during this node's draw,
			// so moving and drawing are separate passes.
			Scheduler.Instance.Schedule(this, Tick);		
            AdHocDraw += DrawParticles;
        }
		
		public void Tick(float dt)
		{
			// While paused, nothing moves, ages, collides or expires; DrawParticles is not gated,
			// so drawing continues.
			if(Board.pauseFlag){
				return;
			}
			
			// Fraction of the pool in use, from 0 to 1. Shots age faster when the pool is busy:
			// with 134 of 268 live, skip_rate is 0.5 and each shot ages 1.5·dt per tick, and a
			// full pool ages them at 2·dt.
			float skip_rate = (float)ActiveParticles / (float)Particles.Count;
			
			// the active particles are filled in from the left, so they will all be at the beginning of the array
			for (int i=0; i<ActiveParticles; i++)
			{
				Shot p = Particles[i];
				
				// Velocity is added once per tick and not scaled by dt, so speeds are per tick.
				// Friction multiplies componentwise, and Vector2.One, used by every Add method,
				// keeps speed constant.
				p.position += p.velocity;
				p.velocity *= p.friction;
				p.time += dt;
				p.time+= dt*skip_rate;
				// Size changes linearly per tick. With AddParticle's delta of -0.041666668 (about
				// -1/24), a scale 1 shot reaches zero after 24 ticks, and the size check below
				// then ends it.
				p.size += p.size_delta;
				// Per-shot hook chosen by the Add method; it runs after motion and ageing, so it
				// sees this tick's updated position and size.
				if(p.effect!=null){
					p.effect();
				}
				
				
				// A negative alpha ends the shot by pushing its time up to its lifetime, which the
				// removal loop below then acts on.
				if(p.color.A<0){
					p.time = p.lifetime;
				}
				
			}
			
			// remove any inactive particles
			for (int i=0; i<ActiveParticles; i++)
			{
				Shot p = Particles[i];
				Crystal hitCrystal = null;
				// A zero or negative size on either axis ends the shot, so shrinking shots expire
				// by size before their lifetime runs out.
				if(p.size.X<=0 || p.size.Y<=0){
					p.time = p.lifetime;
				}
				// A burst of -1 means the shot never collides; any other value is both the
				// collision switch and the case chosen on a hit.
				if(p.burst!=-1){
					// With no target crystal the shot tests every board crystal except
					// Board.player. A hit means the centres are closer than the sum of both hit
					// sizes and the crystal still has life. If several overlap, the last one
					// enumerated is kept.
					if(p.crystal==null){
						foreach(Crystal crys in Game.Instance.Board.Crystals){
							if(crys!=Board.player){
								//距離感をはかる
								Vector2 v = (crys.pos - p.position);
								if( v.Length() < p.hitSize + crys.Ship.hitSize){
									if(crys.life > 0){
										hitCrystal = crys;
									}
								}
								// Any live non-player crystal within 160 units of the shot gets
								// KaihiFlag set, whether or not it is hit; this happens only on
								// the untargeted path.
								if( v.Length() < 160){
									if(crys.life > 0){
										crys.KaihiFlag = true;
									}
								}
							}
						}
					}else{
						// A targeted shot can hit only its own crystal, and that crystal is not
						// excluded even when it is the player.
						if( (p.crystal.pos - p.position).Length() < p.hitSize + p.crystal.Ship.hitSize){
							if(p.crystal.life > 0){
								hitCrystal = p.crystal;
							}
						}
					}
				}
				// A hit ends the shot this tick, then burst selects the effect, sound and change
				// to life; a burst value with no case ends the shot with no effect.
				if(hitCrystal!=null){
					p.time = p.lifetime;
					switch(p.burst){
						case 0:
							Game.Instance.Board.ParticleEffectsManager.AddParticlesBurst(7, p.position, Vector2.UnitX*0, ClassTool.Color(255, 255, 255, 128), 9, 2);	
							ClassTool.SoundSystem.Instance.Play("se_expl.wav");
							hitCrystal.AddLife(-60, p.velocity);
						break;
						case 1:
							Game.Instance.Board.ParticleEffectsManager.AddParticlesBurst(2, p.position, Vector2.UnitX*0, ClassTool.Color(255, 255, 255, 128), 3, 1);	
							hitCrystal.AddLife(-9, p.velocity);
						break;
						case 2:
							// AddParticleBomEf, AddParticleFlash and AddParticleStageEf add to
							// this same pool. Because ActiveParticles rises at once, this loop
							// still reaches the new shot in this pass, and the swap below can move
							// it into slot i.
							AddParticleBomEf(p.position, Vector2.UnitX*0, ClassTool.Color(255, 255, 255, 255), 7);
							ClassTool.SoundSystem.Instance.Play("bom35.wav");
							hitCrystal.AddLife(-100, p.velocity);
						break;
						case 3:
							ClassTool.SoundSystem.Instance.Play("se_kid.wav");
							// This case does no damage; it sets Para and clears the crystal ship's
							// AttackCount2.
							hitCrystal.Para = true;
							hitCrystal.Ship.AttackCount2 = 0;
						break;
						case 4:
							Game.Instance.Board.ParticleEffectsManager.AddParticlesBurst(7, p.position, Vector2.UnitX*0, ClassTool.Color(255, 255, 255, 128), 6, 1);	
							ClassTool.SoundSystem.Instance.Play("se_expl.wav");
							hitCrystal.AddLife(-10, p.velocity);
						break;
						case 5:
							AddParticleFlash(p.position, Vector2.UnitX*0, ClassTool.Color(200, 200, 200, 255), 13);
							ClassTool.SoundSystem.Instance.Play("se_expl.wav");
							hitCrystal.AddLife(-30, p.velocity);
						break;
						case 6:
							AddParticleFlash(p.position, Vector2.UnitX*0, ClassTool.Color(200, 200, 250, 255), 18);
							ClassTool.SoundSystem.Instance.Play("se_expl.wav");
							hitCrystal.AddLife(-32, p.velocity);
						break;
						case 7:
							AddParticleStageEf(p.position, Vector2.UnitX*0, ClassTool.Color(200, 200, 200, 255), 13);
							ClassTool.SoundSystem.Instance.Play("se_expl.wav");
							// Damage grows with Board.boostLevel: at level 2 the crystal receives
							// -56.
							hitCrystal.AddLife(-50-Board.boostLevel*3, p.velocity);
						break;
						case 8:
							Game.Instance.Board.ParticleEffectsManager.AddParticlesBurst(7, p.position, Vector2.UnitX*0, ClassTool.Color(155, 155, 255, 228), 10, 2);	
							ClassTool.SoundSystem.Instance.Play("se_expl.wav");
							hitCrystal.AddLife(-70, p.velocity);
						break;
					}
				}
				
				// A finished shot's sprite is hidden and its quad and scale reset before the slot
				// goes back to the pool, so the next user starts from a blank sprite.
				if(p.time>=p.lifetime){
					p.st.Quad.S = Vector2.Zero;
					p.st.Visible = false;
					p.st.Scale = Vector2.One;
				}
				
				if(p.time < p.lifetime)
					continue;
				
				// Swap-with-last removal: with 5 live shots and slot 1 expiring, slot 1 receives
				// the shot from slot 4, the dead one moves to slot 4, the count drops to 4, and i
				// steps back so the moved shot is checked in this pass. Live shots do not keep
				// their order.
				Particles[i] = Particles[ActiveParticles-1];
				Particles[ActiveParticles-1] = p;
				
				--ActiveParticles;
				--i;
			}
			
		}

        public void DrawParticles() 
		{
			for( int i=0; i<ActiveParticles; ++i )
			{
				Shot p = Particles[i];
				int tileNow = p.tile;
				// Animated shots step through tiles tile to tile+anm-1, advancing once per draw,
				// not per Tick, so the frames keep cycling while paused. With AddParticle's tile 8
				// and anm 8 the frames run 8 to 15.
				if(p.anm>0){
					tileNow += p.anmNow;
					p.anmNow++;
					if(p.anmNow>= p.anm){
						p.anmNow = 0;
					}
				}
				// Tiles are numbered 8 per row with the row counted from the other end of the
				// 10-row grid: tile 60 gives column 4, row 9-7=2, and tiles 0 to 7 land in row 9.
				p.st.TileIndex2D = new Sce.PlayStation.HighLevel.GameEngine2D.Base.Vector2i( tileNow%8, 9-tileNow/8);
				// The stored rotation is offset by pi/2 before it reaches the sprite, so Add
				// methods can keep rotation in their own reference direction.
				p.st.Angle = p.rotation - (ClassTool.pi / 2.0f);
				// World position minus Board.Disp gives the sprite position, so changing
				// Board.Disp shifts every shot together.
				p.st.Position = p.position - Board.Disp;
				// Scale comes straight from size, so Tick's size changes show up here as growing
				// or shrinking sprites.
				p.st.Scale = p.size;
			}
		}

        /// <summary>
        /// Spawns count basic shots around position, each offset by a random vector times jitter,
        /// with velocity plus a random vector times a random factor times 10. Each one goes through
        /// AddParticle, so shots past the pool limit are silently skipped.
        /// </summary>
        public void AddParticlesBurst( int count, Vector2 position, Vector2 velocity, Vector4 color, float jitter=0.0f, float scale_multiplier=1.0f )
		{
			for( int i=0; i<count; ++i )
			{
				Vector2 pos	= position + (Game.Instance.Random.NextVector2() * jitter);
				Vector2 vel = velocity + Game.Instance.Random.NextVector2() * Game.Instance.Random.NextFloat() * 10.0f;
				AddParticle( pos, vel, color, scale_multiplier );
			}			
		}
		
        /// <summary>
        /// Places each shot at a random point along velocity from position. Its velocity is
        /// velocity plus a copy rotated by a random signed value times spread, offset by half of
        /// spread.
        /// </summary>
        public void AddParticlesCone( int count, Vector2 position, Vector2 velocity, Vector4 color, float spread, float scale_multiplier=1.0f )
		{
			for( int i=0; i<count; ++i )
			{
				Vector2 pos	= position + velocity * Game.Instance.Random.NextFloat();
				Vector2 vel = velocity + velocity.Rotate( Game.Instance.Random.NextSignedFloat() * spread + spread*0.500f );
				AddParticle( pos, vel, color, scale_multiplier );
			}			
		}
		
        /// <summary>
        /// Pattern shared by every single-shot Add method: check capacity, take slot
        /// ActiveParticles, Init it, overwrite the fields, then raise the count last, so a rejected
        /// call changes nothing. Here the rotation is a random integer from 0 to 9, and a delta of
        /// -0.09375 shrinks a scale 1 shot to zero in about 11 ticks.
        /// </summary>
        public void AddParticleWindEf(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier)
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			
			p.position = position;
			p.velocity = velocity;
			
			p.friction = Vector2.One;
			p.rotation = (Game.Instance.Random.Next()%10);
			p.color = color;
			p.time = 0.0f;
			p.lifetime = 8.5f;
			p.color_delta = ClassTool.Color(1,1,1,5);

			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(-0.09375f);
			p.gravity = 0.000f;
			p.tile = 60;
			p.effect = p.RandomRotation;
			
			ActiveParticles++;
		}
		
        /// <summary>
        /// Spawned by Tick's burst 2 hit. anm 1 gives a one-frame animation, so the tile stays 67;
        /// the lifetime of 18.5 is longer than the shrink at scale 7, which takes about 75 ticks.
        /// </summary>
        public void AddParticleBomEf(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier)
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			
			p.position = position;
			p.velocity = velocity;
			
			p.friction = Vector2.One;
			p.rotation = (Game.Instance.Random.Next()%10);
			p.color = color;
			p.time = 0.0f;
			p.lifetime = 18.5f;
			p.color_delta = ClassTool.Color(1,1,1,5);

			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(-0.09375f);
			p.gravity = 0.000f;
			p.tile = 67;
			p.anm = 1;
			p.effect = p.RandomRotation;
			
			ActiveParticles++;
		}
		
        /// <summary>
        /// Same setup as AddParticleBomEf, but with tile 63 and a faster shrink of 0.15 per tick.
        /// </summary>
        public void AddParticleTame(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier)
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			
			p.position = position;
			p.velocity = velocity;
			
			p.friction = Vector2.One;
			p.rotation = (Game.Instance.Random.Next()%10);
			p.color = color;
			p.time = 0.0f;
			p.lifetime = 18.5f;
			p.color_delta = ClassTool.Color(1,1,1,5);

			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(-0.15f);
			p.gravity = 0.000f;
			p.tile = 63;
			p.anm = 1;
			p.effect = p.RandomRotation;
			
			ActiveParticles++;
		}
        /// <summary>
        /// Spawned by Tick's burst 7 hit. A shrink of 0.25 per tick takes a scale 13 effect to zero
        /// in 52 ticks.
        /// </summary>
        public void AddParticleStageEf(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier)
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			
			p.position = position;
			p.velocity = velocity;
			
			p.friction = Vector2.One;
			p.rotation = (Game.Instance.Random.Next()%10);
			p.color = color;
			p.time = 0.0f;
			p.lifetime = 3.5f;
			p.color_delta = ClassTool.Color(1,1,1,5);

			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(-0.25f);
			p.gravity = 0.000f;
			p.tile = 3;
			p.effect = p.RandomRotation;
			
			ActiveParticles++;
		}
		
		
        /// <summary>
        /// Basic shot used by both burst helpers. Rotation is derived from the velocity through
        /// GetArrow, and the frames cycle through tiles 8 to 15. burst is not set here, so whether
        /// it collides depends on the value Init leaves.
        /// </summary>
        public void AddParticle( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier )
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			
			p.position = position;
			p.velocity = velocity;
			
			p.friction = Vector2.One;
			p.rotation = ClassTool.GetArrow(velocity, Vector2.Zero);
			p.color = color;
			p.time = 0.0f;
			p.lifetime = 1.5f;
			p.color_delta = ClassTool.Color(1,1,1,7);

			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(-0.041666668f);
			p.gravity = 0.000f;
			p.tile = 8;
			p.anm = 8;
			
			
			ActiveParticles++;
		}
		
        /// <summary>
        /// Same as AddParticle but with the fixed tile 17 and no animation.
        /// </summary>
        public void AddParticleLight( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier )
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			
			p.position = position;
			p.velocity = velocity;
			
			p.friction = Vector2.One;
			p.rotation = ClassTool.GetArrow(velocity, Vector2.Zero);
			p.color = color;
			p.time = 0.0f;
			p.lifetime = 1.5f;
			p.color_delta = ClassTool.Color(1,1,1,7);

			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(-0.041666668f);
			p.gravity = 0.000f;
			p.tile = 17;
			
			
			ActiveParticles++;
		}
		
        /// <summary>
        /// This shot grows 0.75 per tick instead of shrinking, so only its 1.9 lifetime or a
        /// negative alpha ends it.
        /// </summary>
        public void AddParticleWind( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier )
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			
			p.position = position;
			p.velocity = velocity;
			
			p.friction = Vector2.One;
			p.rotation = ClassTool.GetArrow(velocity, Vector2.Zero);
			p.color = color;
			p.time = 0.0f;
			p.lifetime = 1.9f;
			p.color_delta = ClassTool.Color(6,1,1,7);

			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(0.75f);
			p.gravity = 0.000f;
			p.tile = 56;
			
			
			ActiveParticles++;
		}
		
		
        /// <summary>
        /// Shrinks about 0.0536 per tick, so a scale 1 shot lasts about 19 ticks, and the MiniExp
        /// effect runs every tick.
        /// </summary>
        public void AddParticleMiniExp( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier )
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			
			p.position = position;
			p.velocity = velocity;
			
			p.friction = Vector2.One;
			p.rotation = ClassTool.GetArrow(velocity, Vector2.Zero);
			p.color = color;
			p.time = 0.0f;
			p.lifetime = 1.5f;
			p.color_delta = ClassTool.Color(1,1,1,7);

			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(-0.05357143f);
			p.gravity = 0.000f;
			
			p.effect = p.MiniExp;
			
			p.tile = 39;
			
			
			ActiveParticles++;
		}
		
        /// <summary>
        /// Lifetime 0.2 is short, so the shot ends by age within a few ticks unless dt is very
        /// small; the Blood effect runs every tick until then.
        /// </summary>
        public void AddParticleBlood( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier )
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			
			p.position = position;
			p.velocity = velocity;
			
			p.friction = Vector2.One;
			p.rotation = ClassTool.GetArrow(velocity, Vector2.Zero);
			p.color = color;
			p.time = 0.0f;
			p.lifetime = 0.2f;
			p.color_delta = ClassTool.Color(1,1,1,7);

			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(-0.05357143f);
			p.gravity = 0.25f;
			p.effect = p.Blood;
			
			p.tile = 63;
			
			ActiveParticles++;
		}
		
        /// <summary>
        /// Convenience overload that passes a null me.
        /// </summary>
        public void AddParticleShot( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
        {
			AddParticleShot( position, velocity, color, scale_multiplier, crystal, null);
		}
		
        /// <summary>
        /// Burst 0: on a hit it bursts effects, plays a sound and applies -60 life. A size delta of
        /// 0 means only the 5 lifetime, a hit or a negative alpha ends it. A null crystal lets it
        /// hit any non-player crystal.
        /// </summary>
        public void AddParticleShot( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier , Crystal crystal, Crystal me )
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			p.rotation = ClassTool.GetArrow(velocity, Vector2.Zero);
			p.position = position;
			p.velocity = velocity;
			
			p.friction = Vector2.One;
			p.color = color;
			p.blend = BlendMode.Additive;
			p.crystal = crystal;
			p.hitFlag = true;
			p.time = 0.0f;
			p.tile = 7;
			p.meCrystal = me;
			p.lifetime = 5;
			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(0f);
			p.burst = 0;
			p.gravity = 0.000f;
			
			ActiveParticles++;
		}
		
        /// <summary>
        /// Burst 8 hits apply -70 life with a blue-tinted burst; the lifetime of 3 is shorter than
        /// the normal shot's.
        /// </summary>
        public void AddParticleBigShot( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
        {

			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			p.rotation = ClassTool.GetArrow(velocity, Vector2.Zero);
			p.position = position;
			p.velocity = velocity;
			
			p.friction = Vector2.One;
			p.color = color;
			p.blend = BlendMode.Additive;
			p.hitFlag = true;
			p.crystal = crystal;
			p.time = 0.0f;
			p.tile = 1;
			p.lifetime = 3;
			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(0f);
			p.burst = 8;
			p.gravity = 0.000f;
			ActiveParticles++;
		}
		
        public void AddParticleGatling( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier)
        {
			// The player's shot has no target, so it can hit any crystal but the player.
			AddParticleGatling( position, velocity, color, scale_multiplier , null, null);
		}
		
        /// <summary>
        /// Targeted overload with a null me.
        /// </summary>
        public void AddParticleGatling( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
        {
			AddParticleGatling( position, velocity, color, scale_multiplier , crystal, null);
		}
		
        /// <summary>
        /// Burst 4 applies -10 life per hit with a lifetime of 2, so this is a weak, short-lived
        /// shot.
        /// </summary>
        public void AddParticleGatling( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier , Crystal crystal, Crystal me)
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			p.rotation = ClassTool.GetArrow(velocity, Vector2.Zero);
			p.position = position;
			p.velocity = velocity;
			
			p.friction = Vector2.One;
			p.color = color;
			p.blend = BlendMode.Additive;
			p.crystal = crystal;
			p.meCrystal = me;
			p.time = 0.0f;
			p.tile = 31;
			p.lifetime = 2;
			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(0f);
			p.burst = 4;
			p.gravity = 0.000f;
			ActiveParticles++;
		}
	
        /// <summary>
        /// Visual only: it never sets burst, and cycles frames 24 to 26.
        /// </summary>
        public void AddParticleParalysisEf(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier)
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			
			p.position = position;
			p.velocity = velocity;
			
			p.friction = Vector2.One;
			p.rotation = (Game.Instance.Random.Next()%10);
			p.color = color;
			p.time = 0.0f;
			p.lifetime = 12.5f;
			p.color_delta = ClassTool.Color(1,1,1,5);

			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(-0.09375f);
			p.gravity = 0.000f;
			p.tile = 24;
			p.anm = 3;
			p.effect = p.RandomRotation;
			
			ActiveParticles++;
		}
		
		
        /// <summary>
        /// Burst 3 paralyses the target crystal instead of damaging it, and uses the same tiles as
        /// AddParticleParalysisEf.
        /// </summary>
        public void AddParticleParalysis( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier , Crystal crystal)
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			p.rotation = ClassTool.GetArrow(velocity, Vector2.Zero);
			p.position = position;
			p.velocity = velocity;
			
			p.friction = Vector2.One;
			p.color = color;
			p.crystal = crystal;
			p.anm = 3;
			p.time = 0.0f;
			p.tile = 24;
			p.lifetime = 10;
			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(0f);
			p.burst = 3;
			p.effect = p.RandomRotation;
			p.gravity = 0.000f;
			ActiveParticles++;
		}
		
		
        /// <summary>
        /// Overload with a null me.
        /// </summary>
        public void AddParticleBom( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
        {
			AddParticleBom( position, velocity, color, scale_multiplier , crystal, null);
		}
		
        /// <summary>
        /// Burst 2 applies -100 life and spawns AddParticleBomEf at the hit point. gravity is not
        /// set here, so it keeps whatever Init left.
        /// </summary>
        public void AddParticleBom( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier , Crystal crystal, Crystal me)
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			p.position = position;
			p.velocity = velocity;
			p.rotation = ClassTool.GetArrow(velocity, Vector2.Zero);
			p.friction = Vector2.One;
			p.color = color;
			p.crystal = crystal;
			p.time = 0.0f;
			p.tile = 28;
			p.lifetime = 20;
			p.meCrystal = me;
			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(0f);
			p.burst = 2;
			p.effect = p.RandomRotation;
			ActiveParticles++;
		}
		
		
        /// <summary>
        /// Never collides: crystal is forced to null and burst to -1 whatever target is passed in.
        /// A shrink of 0.3 per tick ends it quickly.
        /// </summary>
        public void AddParticleFlick( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier , Crystal crystal)
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			p.position = position;
			p.velocity = velocity;
			p.rotation = ClassTool.GetArrow(velocity, Vector2.Zero);
			p.friction = Vector2.One;
			p.color = color;
			p.crystal = null;
			p.time = 0.0f;
			p.tile = 58;
			p.hitFlag = false;
			p.lifetime = 1.2f;
			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(-0.3f);
			p.burst = -1;
			p.effect = p.RandomRotation;
			ActiveParticles++;
		}
		
		
        /// <summary>
        /// Never collides. A shrink of 0.3 per tick limits life by size: at scale 13, used by burst
        /// 5, it lasts 44 ticks, and at scale 18, used by burst 6, it lasts 60.
        /// </summary>
        public void AddParticleFlash( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier)
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			p.position = position;
			p.velocity = velocity;
			p.rotation = ClassTool.GetArrow(velocity, Vector2.Zero);
			p.friction = Vector2.One;
			p.color = color;
			p.time = 0.0f;
			p.tile = 16;
			p.lifetime = 12;
			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(-0.3f);
			p.burst = -1;
			ActiveParticles++;
		}		
		
        /// <summary>
        /// Burst 5: on a hit it flashes and applies -30 life. The rotation from velocity gets a
        /// random offset of -5 to 4, and KinesisSmoke runs every tick.
        /// </summary>
        public void AddParticleMissile( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier , Crystal crystal)
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			p.position = position;
			p.velocity = velocity;
			
			p.friction = Vector2.One;
			p.color = color;
			p.effect = p.KinesisSmoke;
			p.crystal = crystal;
			p.time = 0.0f;
			p.tile = 4;
			p.anm = 2;
			p.hitFlag = true;
			p.lifetime = 5;
			p.rotation = ClassTool.GetArrow(velocity, Vector2.Zero);
			p.rotation += Game.Instance.Random.Next()%10 - 5 ;
			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(0f);
			p.burst = 5;
			ActiveParticles++;
		}
		
        /// <summary>
        /// Burst 7, which adds Board.boostLevel to the damage; the torpedo's rotation is supplied
        /// by the caller instead of being derived.
        /// </summary>
        public void AddParticleTorpedo( Vector2 position, float rotation, Vector4 color, float scale_multiplier , Crystal crystal)
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			// No velocity is assigned here, so it stays at whatever Init set. Movement comes only
			// from that value and the BreakSmoke effect.
			p.position = position;
			p.friction = Vector2.One;
			p.color = color;
			p.effect = p.BreakSmoke;
			p.crystal = crystal;	
			p.time = 0.0f;	
			p.tile = 32;
			p.hitFlag = true;
			p.anm = 2;
			p.lifetime = 10;
			p.rotation = rotation;
			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(0f);
			p.burst = 7;
			ActiveParticles++;
		}	
		
        /// <summary>
        /// Burst 6 applies -32 life with a bluish flash, and the Photon effect runs every tick.
        /// </summary>
        public void AddParticlePhoton( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier , Crystal crystal, Crystal me)
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			p.position = position;
			p.velocity = velocity;
			p.friction = Vector2.One;
			p.color = color;
			p.effect = p.Photon;
			p.crystal = crystal;	
			p.time = 0.0f;	
			p.tile = 18;
			p.meCrystal = me;
			p.anm = 2;
			p.lifetime = 3.8f;
			p.rotation = ClassTool.GetArrow(velocity, Vector2.Zero);
			p.rotation += Game.Instance.Random.Next()%10 - 5 ;
			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(0f);
			p.burst = 6;
			ActiveParticles++;
		}
			
        /// <summary>
        /// Overload with a null me.
        /// </summary>
        public void AddParticleLaser( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
        {
			AddParticleLaser( position, velocity, color, scale_multiplier , crystal, null);
		}
		
        /// <summary>
        /// Burst 1 is the weakest hit, -9 life with a small burst, and the lifetime of 1 keeps the
        /// shot brief.
        /// </summary>
        public void AddParticleLaser( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier , Crystal crystal, Crystal me)
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
			p.position = position;
			p.velocity = velocity;
			p.friction = Vector2.One;
			p.color = color;
			p.crystal = crystal;	
			p.time = 0.0f;
			p.tile = 0;
			p.lifetime = 1;
			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(0f);
			p.meCrystal = me;
			p.gravity = 0.0001f;
			p.burst = 1;
			p.rotation = ClassTool.GetArrow(velocity, Vector2.Zero);
			ActiveParticles++;
		}	
					
        /// <summary>
        /// Starts at half of scale_multiplier and picks a random tile from 72 to 79, the last row
        /// of the grid. burst is not set here.
        /// </summary>
        public void AddParticleSmoke( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal )
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
				
			p.position = position;			
			p.velocity = velocity;			
			p.friction = Vector2.One;
			p.color = color;			
			p.color_delta = ClassTool.Color(1,1,1,2);	
			p.crystal = crystal;
			p.time = 0.0f;
			p.blend = BlendMode.Normal;			
			p.lifetime = 20;
			p.size = Vector2.One * (scale_multiplier/2);
			p.size_delta = new Vector2(-0.03f);			
			p.rotation = (Game.Instance.Random.Next()%10);	
			p.tile = 72+Game.Instance.Random.Next()%8;
			ActiveParticles++;
		}
		
        /// <summary>
        /// Smoke-like trail with a caller-given rotation r and no target crystal; it starts at half
        /// scale.
        /// </summary>
        public void AddParticleBackfire( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, float r )
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
				
			p.position = position;			
			p.velocity = velocity;			
			p.friction = Vector2.One;
			p.color = color;			
			p.color_delta = ClassTool.Color(1,1,1,2);	
			p.crystal = null;
			p.time = 0.0f;
			p.blend = BlendMode.Normal;			
			p.lifetime = 10;
			p.size = Vector2.One * (scale_multiplier/2);
			p.size_delta = new Vector2(-0.03f);			
			p.rotation = r;	
			p.tile = 57;
			ActiveParticles++;
		}
		
        /// <summary>
        /// Starts at half scale and shrinks slowly, 0.01 per tick, so its 20 lifetime or shrinking
        /// usually ends it.
        /// </summary>
        public void AddParticlePhotonEf( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal )
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
				
			p.position = position;			
			p.velocity = velocity;			
			p.friction = Vector2.One;
			p.color = color;			
			p.color_delta = ClassTool.Color(1,1,1,2);	
			p.crystal = crystal;
			p.time = 0.0f;
			p.lifetime = 20;
			p.size = Vector2.One * (scale_multiplier/2);
			p.size_delta = new Vector2(-0.01f);			
			p.rotation = (Game.Instance.Random.Next()%10);	
			p.tile = 19;
			ActiveParticles++;
		}
		
        /// <summary>
        /// Never collides. It grows 0.2 per tick with rotation 0, so only its 0.8 lifetime or a
        /// negative alpha ends it.
        /// </summary>
        public void AddParticleShield( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal )
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
				
			p.position = position;			
			p.velocity = velocity;			
			p.friction = Vector2.One;
			p.color = color;			
			p.blend = BlendMode.Normal;	
			p.color_delta = ClassTool.Color(0,0,0,8);		
			p.time = 0.0f;
			p.lifetime = 0.8f;
			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(0.2f);			
			p.gravity = 0.0001f;		
			p.burst = -1;		
			p.tile = 64;
			p.rotation = 0;
			ActiveParticles++;
		}	
		
        /// <summary>
        /// This call has no velocity parameter and forces crystal to null even though one is
        /// passed. Because burst is 7, it hits any live non-player crystal within 32 plus that
        /// crystal's hit size. A shrink of 0.6 per tick takes a scale 6 boost to zero in 10 ticks.
        /// </summary>
        public void AddParticleBoost( Vector2 position, float rotation, Vector4 color, float scale_multiplier, Crystal crystal )
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
				
			p.position = position;			
			p.friction = Vector2.One;
			p.color = color;		
			p.color_delta = ClassTool.Color(8,8,8,8);	
			p.crystal = null;
			p.time = 0.0f;		
			p.hitSize = 32;
			p.lifetime = 5.2f;
			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(-0.6f);			
			p.gravity = 0.0001f;	
			p.burst = 7;
			p.tile = 44;
			p.rotation = rotation;
			ActiveParticles++;
		}
		
        /// <summary>
        /// Never collides; a shrink of 0.5 per tick usually ends it before its 10 lifetime.
        /// </summary>
        public void AddParticleCall( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal )
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
				
			p.position = position;			
			p.velocity = velocity;			
			p.friction = Vector2.One;
			p.color = color;			
			p.color_delta = ClassTool.Color(0,0,0,7);		
			p.time = 0.0f;
			p.lifetime = 10;
			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(-0.5f);			
			p.gravity = 0.0001f;		
			p.burst = -1;		
			p.tile = 6;
			p.rotation = 0;
			ActiveParticles++;
		}
		
        /// <summary>
        /// Never collides; it grows 0.5 per tick, and its 0.2 lifetime ends it within a few ticks.
        /// </summary>
        public void AddParticleRepair( Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal )
        {
			if( ActiveParticles >= Particles.Count )
				return;
			
			Shot p = Particles[ActiveParticles];
			p.Init();
				
			p.position = position;			
			p.velocity = velocity;			
			p.friction = Vector2.One;
			p.color = color;			
			p.color_delta = ClassTool.Color(0,0,0,7);		
			p.time = 0.0f;
			p.lifetime = 0.2f;
			p.size = Vector2.One * scale_multiplier;
			p.size_delta = new Vector2(0.5f);			
			p.gravity = 0.0001f;		
			p.burst = -1;		
			p.tile = 2;
			p.rotation = 0;
			ActiveParticles++;
		}
		
        public struct VertexData
        {
            public Vector2	position;
            public Vector2	uv;
            public Vector4	color;
        };
		
		
    }
}
