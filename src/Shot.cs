/*
 * Holds one shot's sprite, motion, colour, size, timing and target state. The constructor loads a
 * hidden tile sprite, and Init shows it and resets the motion, timing and target fields before
 * each use. The other methods each advance one behaviour step, recomputing velocity or rotation
 * and spawning particles through the board's shot manager, with interCount as their timer.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;

using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sample;


namespace PuzzleGameDemo
{
	/// <summary>
	/// 弾
	/// </summary>
	public class Shot
	{
		//　テクスチャ
		public Node		node;
		//　ブレンディングモード
		public BlendMode	blend;
		//　位置
		public Vector2	position;
		//　速度
		public Vector2	velocity;
		//　減速
		public Vector2	friction;
		//　表示色
		public Vector4	color;
		//　表示色変化
		public Vector4	color_delta;
		//　共有変数
		public float	time;
		//　有効時間
		public float	lifetime;
		//　大きさ(アクセサリー）
		public Vector2	size;
		//　衝突判定用サイズ
		public int	hitSize;
		//　大きさ変化(アクセサリー）
		public Vector2 size_delta;
		//　重力
		public float	gravity;
		//　弾の角度
		public float	rotation;
		//　バースト用
		public int		burst;
		//　コマ
		public int		tile;
		//　マルチコマフレーム数
		public int		anm;
		//　当りかどうか
		public bool		hitFlag;
		//　処理タイプ
		public delegateAction	effect;
		//　放出毎タイマー初期値
		public int		interCount;
		//　マルチコマ現在値
		public int		anmNow;
		//　エネミー識別
		public Crystal	crystal;
		//　敵の識別
		public Crystal	meCrystal;
		
		public SampleSprite sprite;

		//　画像を貼り付ける為のスプライト
		public SpriteTile st;

		//　コンストラクタ
		public Shot(Node n)
		{
			// The sheet is split into an 8 by 10 tile grid and stays hidden until Init.
			st = ClassTool.TiledSpriteFromFile("/Application/assets/shot.png", 8, 10);
			st.BlendMode = BlendMode.Normal;
			st.CenterSprite();
			st.Visible = false;
			node = n;
			// burst starts at -1 here, and Init restores it.
			burst = -1;
		}
		//　初期パラメーター
		public void Init()
		{
			anm = 0;
			anmNow = 0;
			st.Visible = true;
			st.Quad.S = new Vector2(32.0f, 32.0f);
			position = Vector2.Zero;	
			velocity = Vector2.Zero;
			friction = Vector2.One;	
			blend = BlendMode.Additive;
			color_delta = ClassTool.Color(0,0,0,0);	
			crystal		= null;//敵の識別
			time	    = 0.0f;
			lifetime	= 1.0f;
			hitSize     = 10;
			hitFlag     = false;
			size		= Vector2.One;
			size_delta	= new Vector2(0.0f);	
			gravity		= 0.0f;
			burst		= -1;
			rotation    = 0.0f;
			meCrystal	= null;
			tile		= 0;
			effect		= null;		
			interCount	= 0;
	}
		// キネシス・スモーク
		public void KinesisSmoke()
		{
			// interCount is 0 after Init, so smoke first appears on the second call and then every
			// six calls.
			if ( interCount < 0 )
			{
				Game.Instance.Board.ShotManager.AddParticleSmoke( 
					position + Game.Instance.Random.NextVector2() * 2- velocity, 
					-velocity/10, ClassTool.Color( 192,192,220, 155), 2.4f, null );
				interCount = 5;
			}
			interCount--;
			// Homing runs only while the target exists and is alive, with Sabun applied at rate
			// 0.04.
			if ( crystal != null && crystal.life > 0 && time < 4.5f )
			{
				rotation += ClassTool.Sabun( rotation, ClassTool.GetArrow( position, crystal.pos ) , 0.04f );
			}
			// Speed stays at 6, and homing stops after time 4.5 or once the crystal's life is
			// gone.
			velocity = ClassTool.AddArrow(rotation, 6.0f );
		}
		// ブレイク・スモーク
		public void BreakSmoke()
		{
			if ( interCount < 0 )
			{
				Game.Instance.Board.ShotManager.AddParticleSmoke( 
					position + Game.Instance.Random.NextVector2() * 2- velocity, 
					-velocity/10, ClassTool.Color( 192,192,220, 155), 3.0f, null );
				// The reset to 6 makes puffs come every seven calls.
				interCount = 6;
			}
			interCount--;
			if ( crystal != null && crystal.life > 0 )
			{
				rotation += ClassTool.Sabun( rotation, ClassTool.GetArrow( position, crystal.pos ) , 0.028f );
			}
			velocity = ClassTool.AddArrow( rotation, 5.0f );
		}
		//　フォトン
		public void Photon()
		{
			if ( interCount < 0 )
			{
				Game.Instance.Board.ShotManager.AddParticlePhotonEf( 
					position + Game.Instance.Random.NextVector2() * 2, 
					-velocity/10, ClassTool.Color( 192,192,220, 155), 2.0f , null);
				interCount = 5;
			}
			interCount--;
			if ( crystal != null && crystal.life > 0 && time > 0.2f )
			{
				rotation += ClassTool.Sabun( rotation, ClassTool.GetArrow( position, crystal.pos ) , 0.1f );
			}
			// The shot halts between time 0.2 and 0.5 while homing, which starts at 0.2, turns it,
			// and then it moves at 7.
			if ( time < 0.2f || time > 0.5f )
			{
				velocity = ClassTool.AddArrow( rotation, 7.0f );
			}
			else
			{
				velocity = Vector2.Zero;
			}
		}
		//　ランダム回転
		public void RandomRotation()
		{
			// Next() is non-negative, so the change ranges from -5 to 4.
			rotation += Game.Instance.Random.Next() % 10 - 5;
		}
		//　ミニ・エクスプロージョン
		public void MiniExp()
		{
			// interCount counts up here, so after Init the burst fires once, on the second call,
			// and only if size.X is positive.
			if ( interCount == 1 && size.X > 0 )
			{
				Game.Instance.Board.ShotManager.AddParticleMiniExp( position 
					+ Game.Instance.Random.NextVector2() * size.X * 10, 
					-velocity/10, ClassTool.Color( 192,192,220, 155), size.X );
			}
			interCount++;
		}
		//　ブラッド・スモーク
		public void Blood()
		{		
			// As in MiniExp, one blood particle appears on the second call.
			if ( interCount == 1 && size.X > 0 )
			{
				Game.Instance.Board.ShotManager.AddParticleBlood( position, 
					velocity/1.001f ,ClassTool.Color( 192,192,220, 155), size.X );
			}
			interCount++;
		}
	}
}
