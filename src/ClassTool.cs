/*
 * Shared helpers for random and angle maths, sprite loading, sound playback, touch and pad
 * buttons, and a pooled particle system. Buttons sit in a static table keyed by the node they were
 * added to, and UpdateButton only considers those whose topmost ancestor is the director's current
 * scene. The particle manager reuses a fixed pool of 700 sprites and schedules its own Tick, which
 * reads Board state every frame and damages crystals. Rnd and the particle code use
 * Game.Instance.Random, so Game.Instance must exist before they run.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace PuzzleGameDemo
{
	public delegate void delegateButton(int index);
	public delegate void delegateAction();

	// 兵装
	public enum Weapon
	{
		GATLING, CANNON, BIGCANNON, ROUND, LASER, REPAIR, SHIELD, MLASER, MISSILE, TORPEDO,
		KAITEN, PHOTON, BOM, AIRCRAFT, PARALYSIS, KAMIKAZE, BOOST, GUN, MISSILE2,
	}

	// 動き
	public enum MovePattern { STOP, CONTACT, TAIRETU, FLY }

	// 艦載機は Board.Ship[1]
	public enum PlayerTypeCD { AIR = 1 }

	public enum ButtonType { }

	// 乱数の拡張
	public static class RandomExtensions
	{
		// 0..1
		public static float NextFloat(this Random random)
		{
			return (float)random.NextDouble();
		}

		// -1..1
		public static float NextSignedFloat(this Random random)
		{
			return (float)random.NextDouble() * 2f - 1f;
		}

		// ランダムな向きの単位ベクトル
		public static Vector2 NextVector2(this Random random)
		{
			// The angle is uniform over 0..2π, so the result has length 1 and points anywhere.
			return ClassTool.AddArrow(random.NextFloat() * ClassTool.wPi, 1f);
		}

		public static Vector2 NextVector2(this Random random, float length)
		{
			return random.NextVector2() * length;
		}

		// 各成分 -1..1
		public static Vector2 NextVector2Variable(this Random random)
		{
			// Each axis is drawn separately, so the point lies in a square and its length can
			// reach about 1.41.
			return new Vector2(random.NextSignedFloat(), random.NextSignedFloat());
		}
	}

	public static class ClassTool
	{
		public const float pi = FMath.PI;
		public const float wPi = FMath.PI * 2f;

		// 0..255 の色
		public static Vector4 Color(int r, int g, int b, int a)
		{
			// Each channel is divided by 255, so 255 gives 1 and 128 gives about 0.502.
			return new Vector4(r / 255f, g / 255f, b / 255f, a / 255f);
		}

		public static int Rnd(int n)
		{
			// Returns 0..n-1 from the game's shared generator; Random.Next throws for negative n.
			return Game.Instance.Random.Next(n);
		}

		public static float Rnd(float f)
		{
			return Game.Instance.Random.NextFloat() * f;
		}

		// 角度と長さからベクトル
		public static Vector2 AddArrow(float angle, float length)
		{
			return new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle)) * length;
		}

		// from から to への角度
		public static float GetArrow(Vector2 from, Vector2 to)
		{
			// Atan2 gives -π..π, measured from the positive X axis.
			return (float)System.Math.Atan2(to.Y - from.Y, to.X - from.X);
		}

		// angle を target へ rate の割合だけ近づける差分
		public static float Sabun(float angle, float target, float rate)
		{
			// C# % keeps the sign of the dividend, so d starts in (-2π, 2π); the two folds bring
			// it into -π..π so the turn takes the short way. Example: angle 0.1, target 6.2, rate
			// 0.5 gives d = 6.1, folded to about -0.18, and returns about -0.09.
			float d = (target - angle) % wPi;
			if (d > pi) d -= wPi;
			if (d < -pi) d += wPi;
			return d * rate;
		}

		public static Vector2 Limit(Vector2 v, float max)
		{
			// A longer vector keeps its direction at length max: (6, 8) with max 5 becomes (3, 4).
			if (v.Length() > max)
			{
				return v.Normalize() * max;
			}
			return v;
		}

		#region スプライト
		public static TextureInfo TiledTexture(string path, int cols, int rows)
		{
			// cols and rows set how many tiles the texture is split into; every call builds a new
			// texture from the file.
			return new TextureInfo(new Texture2D(path, false), new Vector2i(cols, rows));
		}

		public static SpriteTile TiledSpriteFromFile(string path, int cols, int rows)
		{
			return new SpriteTile(TiledTexture(path, cols, rows));
		}

		public static SpriteTileEx TiledSpriteFromFileEx(string path, int cols, int rows)
		{
			return new SpriteTileEx() { TextureInfo = TiledTexture(path, cols, rows) };
		}

		public static SpriteList TiledSpriteListFromFile(string path, int cols, int rows)
		{
			return new SpriteList(TiledTexture(path, cols, rows));
		}

		// 単色スプライト
		public static SpriteTile UnicolorSprite(string name, int r, int g, int b, int a)
		{
			var sprite = new SpriteTile(new TextureInfo(new Texture2D(1, 1, false, PixelFormat.Rgba)));
			sprite.Color = Color(r, g, b, a);
			return sprite;
		}
		#endregion

		#region 効果音・BGM
		public class SoundSystem
		{
			public static SoundSystem Instance = new SoundSystem();
			public static bool StopFlag;
			/// <summary>
			/// One player per file name, created on first use and reused afterwards.
			/// </summary>
			Dictionary<string, SoundPlayer> players = new Dictionary<string, SoundPlayer>();
			List<string> played = new List<string>();   // このフレームで鳴らした音

			public void Play(string name)
			{
				// A sound already played since the last Tick is skipped, as is every sound while
				// StopFlag is set.
				if (StopFlag || played.Contains(name)) return;
				SoundPlayer player;
				if (!players.TryGetValue(name, out player))
				{
					player = new Sound("/Application/assets/" + name).CreatePlayer();
					players[name] = player;
				}
				player.Play();
				played.Add(name);
			}

			// 同じ音はフレームに一度だけ
			public void Tick()
			{
				// Must run once a frame; without it each sound would play only once for the whole
				// run.
				played.Clear();
			}
		}

		public class MusicSystem
		{
			public static MusicSystem Instance = new MusicSystem();
			string playing;
			BgmPlayer player;

			public void PlayNoClobber(string name)
			{
				// Asking for the track already playing leaves it running; any other name stops the
				// current player and loops the new file.
				if (name == playing) return;
				if (player != null) player.Stop();
				player = new Bgm("/Application/assets/" + name).CreatePlayer();
				player.Loop = true;
				player.Play();
				playing = name;
			}
		}
		#endregion

		#region ボタン
		/// <summary>
		/// Static, so buttons stay registered across scene changes until ClearButton is called for
		/// their node.
		/// </summary>
		static Dictionary<Node, List<ButtonData>> buttons = new Dictionary<Node, List<ButtonData>>();
		static bool wasTouch;
		static GamePadButtons oldPad;

		public static void AddButton(Node node, int x, int y, int w, int h, delegateButton button, int index, int tx, int ty, GamePadButtons padButton)
		{
			AddButton(node, x, y, w, h, button, index, tx, ty, null, "", padButton);
		}

		public static void AddButton(Node node, int x, int y, int w, int h, delegateButton button, int index, int tx, int ty, FontMap fontMap, string text, GamePadButtons padButton)
		{
			var b = new ButtonData { x = x, y = y, width = w, height = h, button = button, index = index, tx = tx, ty = ty, padButton = padButton };
			b.SpriteButton = TiledSpriteFromFile("/Application/assets/button.png", 2, 2);
			b.SpriteButton.TileIndex2D = new Vector2i(tx, ty);
			b.SpriteButton.Position = new Vector2(x, y);
			b.NameLabel = new Sce.PlayStation.HighLevel.GameEngine2D.Label() { Text = text, FontMap = fontMap };
			// The label sits 8 to the right of the button, offset 12 from its vertical centre (h /
			// 2 is integer division).
			b.NameLabel.Position = new Vector2(x + w + 8, y + h / 2 - 12);
			node.AddChild(b.SpriteButton);
			node.AddChild(b.NameLabel);
			if (!buttons.ContainsKey(node)) buttons[node] = new List<ButtonData>();
			buttons[node].Add(b);
		}

		public static void ClearButton(Node node)
		{
			List<ButtonData> list;
			// A node with no buttons is left alone.
			if (!buttons.TryGetValue(node, out list)) return;
			foreach (var b in list)
			{
				node.RemoveChild(b.SpriteButton, true);
				node.RemoveChild(b.NameLabel, true);
			}
			buttons.Remove(node);
		}

		// 表示中のシーンのボタンだけ：ボタン上で押して離すか、パッドのボタンを押すと一つだけ呼ぶ
		public static void UpdateButton(int x, int y, bool isTouch, GamePadData padData)
		{
			// Climbs from each registered node to its root, so only buttons whose tree is the
			// current scene take part.
			var list = new List<ButtonData>();
			foreach (var pair in buttons)
			{
				Node root = pair.Key;
				while (root.Parent != null) root = root.Parent;
				if (root == Director.Instance.CurrentScene) list.AddRange(pair.Value);
			}
			// fresh holds only pad buttons pressed since the previous call; down and up mark the
			// calls where the touch starts and ends. These records update even when no button is
			// on screen.
			GamePadButtons fresh = padData.Buttons & ~oldPad;
			bool down = isTouch && !wasTouch;
			bool up = !isTouch && wasTouch;
			wasTouch = isTouch;
			oldPad = padData.Buttons;
			foreach (var b in list)
			{
				// A touch fires a button only if it began inside and ends inside: down stores
				// inside for every listed button, up fires one still marked and still under the
				// finger. A newly pressed matching pad button fires too; the first match in list
				// order wins and the rest wait.
				bool inside = x >= b.x && x < b.x + b.width && y >= b.y && y < b.y + b.height;
				if (down) b.push = inside;
				if ((up && b.push && inside) || (fresh & b.padButton) != 0)
				{
					b.push = false;
					b.button(b.index);
					return;
				}
			}
		}
		#endregion

		// 爆発のパーティクルとフォトン（雪）：フォトンは Board.Keep の間プレイヤーに集まり、BreakOut で撃ち出す
		public class ParticleEffectsManager : Node
		{
			class Particle
			{
				public SpriteTile st;
				public Vector2 position;
				public Vector2 velocity;
				public Vector4 color;
				public float size;
				public float time;
				public float lifetime;
				public bool photon;   // 雪＝フォトン
				public bool kept;     // 集めたフォトン
				public bool fired;    // 撃ち出したフォトン
			}

			/// <summary>
			/// Particles[0..ActiveParticles) are live; the rest are hidden and wait for reuse.
			/// </summary>
			List<Particle> Particles = new List<Particle>();
			public int ActiveParticles;
			SpriteList SpriteList;
			private int max_particles { get { return 700; } }

			public ParticleEffectsManager()
			{
				SpriteList = TiledSpriteListFromFile("/Application/assets/shot.png", 8, 10);
				SpriteList.BlendMode = BlendMode.Additive;
				for (int i = 0; i < max_particles; i++)
				{
					var p = new Particle { st = new SpriteTile(SpriteList.TextureInfo) };
					p.st.Visible = false;
					p.st.CenterSprite();
					SpriteList.AddChild(p.st);
					Particles.Add(p);
				}
				AddChild(SpriteList);
				// Registered with the scheduler, so Tick runs on each engine update without a
				// caller.
				Scheduler.Instance.Schedule(this, Tick);
			}

			Particle AddParticle(Vector2 position, Vector2 velocity, Vector4 color, float scale, float lifetime, int tile)
			{
				// When the pool is full the particle is dropped and null returned; AddParticleSnow
				// checks for that, AddParticlesBurst does not need the result.
				if (ActiveParticles >= Particles.Count)
					return null;
				Particle p = Particles[ActiveParticles++];
				p.position = position;
				p.velocity = velocity;
				p.color = color;
				p.size = scale;
				p.time = 0;
				p.lifetime = lifetime;
				p.photon = p.kept = p.fired = false;
				// The sheet has 8 columns and the row is counted back from 9: tile 8 gives (0, 8),
				// tile 17 gives (1, 7).
				p.st.TileIndex2D = new Vector2i(tile % 8, 9 - tile / 8);
				p.st.Visible = true;
				return p;
			}

			public void AddParticlesBurst(int count, Vector2 position, Vector2 velocity, Vector4 color, float jitter, float scale_multiplier)
			{
				for (int i = 0; i < count; ++i)
				{
					// Each particle gets the shared velocity plus a random push of length 0..4,
					// and starts up to jitter away from position.
					Vector2 vel = velocity + Game.Instance.Random.NextVector2() * Game.Instance.Random.NextFloat() * 4f;
					AddParticle(position + Game.Instance.Random.NextVector2() * jitter, vel, color, scale_multiplier, 0.5f, 8);
				}
			}

			public void AddParticleSnow(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier)
			{
				Particle p = AddParticle(position, velocity, color, scale_multiplier, 20f, 17);
				if (p != null) p.photon = true;
			}

			// フォトンブラスト：集めたフォトンを v の向きに撃ち出す（持続は prtLevel で伸びる）
			public void BreakOut(Vector2 v)
			{
				// Only held photons launch; each gets v plus a random spread of length 2 and a new
				// lifetime, 2 at prtLevel 2.
				for (int i = 0; i < ActiveParticles; i++)
				{
					Particle p = Particles[i];
					if (!p.kept) continue;
					p.kept = false;
					p.fired = true;
					p.velocity = v + Game.Instance.Random.NextVector2() * 2f;
					p.time = 0;
					p.lifetime = 1f + 0.5f * Board.prtLevel;
				}
			}

			public void Tick(float dt)
			{
				// While paused nothing moves, ages or expires.
				if (Board.pauseFlag) return;
				Crystal player = Board.player;
				// At prtLevel 2 photons are captured within 1500; at prtDamage 1 a hit deals 45.
				float range = 1000f + 250f * Board.prtLevel;     // 吸収範囲
				int damage = 30 + 15 * Board.prtDamage;        // フォトンのダメージ
				for (int i = 0; i < ActiveParticles; i++)
				{
					Particle p = Particles[i];
					p.time += dt;
					if (p.photon && !p.fired && player != null)
					{
						// A free photon is captured only while Board.Keep is true and it is within
						// range; once captured it stays held even after Keep turns false, until
						// BreakOut fires it.
						if (!p.kept && Board.Keep && (player.pos - p.position).Length() < range)
						{
							p.kept = true;
						}
						if (p.kept)
						{
							// Held photons never age and each frame close an eighth of the gap to
							// the player: 80 away moves 10.
							p.time = 0;
							p.velocity = (player.pos - p.position) / 8;
						}
					}
					// Velocity is added once per call, not scaled by dt.
					p.position += p.velocity;
					if (p.fired)
					{
						foreach (Crystal c in Game.Instance.Board.Crystals)
						{
							// A fired photon hits the first living crystal other than the player
							// within that crystal's hitSize, then expires by setting time to
							// lifetime.
							if (c != player && c.life > 0 && (c.pos - p.position).Length() < c.Ship.hitSize)
							{
								c.AddLife(-damage, p.velocity);
								p.time = p.lifetime;
								break;
							}
						}
					}
					p.st.Position = p.position - Board.Disp;
					p.st.Scale = new Vector2(p.size, p.size);
					p.st.Color = p.color;
					if (p.time < p.lifetime) continue;
					p.st.Visible = false;
					// Swap-remove: the last live particle moves into slot i and --i processes it
					// this same frame, since the loop had not reached it yet.
					Particles[i] = Particles[ActiveParticles - 1];
					Particles[ActiveParticles - 1] = p;
					--ActiveParticles;
					--i;
				}
			}
		}
	}
}
