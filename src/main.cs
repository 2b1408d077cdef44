/*
 * Holds save data, a parallax background tile and button state. Data stores ships, stages and
 * unlock flags as plain arrays and rebuilds them as object lists through its properties. It is
 * saved and loaded through ISerializable: GetObjectData writes each field under a string key, and
 * the special constructor reads the fields back by the same keys. SpriteTileEx wraps its position
 * around the view and scales it by depth. ButtonData only holds one button's fields.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.UI;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


namespace PuzzleGameDemo
{
		#region セーブデータ
		[Serializable]//セーブするには必要
		/// <summary>
		/// セーブデータ
		/// </summary>
		public class Data : ISerializable
		{
			public int Version;
			public int score;//所持金
			public int[] No=new int[6];
			public bool fullVersion;//フルバージョンを買ったか
			/// <summary>
			/// ステージデータ
			/// </summary>
			public int[] Seisan=new int[Game.STAGE_COUNT];
			public int[] Type=new int[Game.STAGE_COUNT];
			/// <summary>
			/// ロック状態
			/// </summary>
			public bool[] Lock=new bool[Game.MAX_SHIP_COUNT];
			/// <summary>
			/// 解説読んだかどうか
			/// </summary>
			public bool[] Info=new bool[Game.MAX_INFO_COUNT];
			public int[] Level=new int[21];
			public bool AllClear;
			public Data()
			{
			}
			/// <summary>
			/// 所持品セット
			/// </summary>
			public List<MyShip> MyShipList{
				get{
					// Each get builds a new list, so changes to it are kept only if the list is
					// assigned back through the setter.
					List<MyShip> tmpList=new List<MyShip>();
					tmpList.Clear();
					for(int i=0;i<6;i++)
					{
						// A slot holding -1 becomes a null entry, so the list always has six
						// entries and list index i matches slot i.
						if(No[i]==-1)
						{
							tmpList.Add(null);
						}else{
							tmpList.Add(new MyShip(No[i]));
						}
					}
					return tmpList;
				}
				set{
					// Reads value[0] to value[5], so the list needs at least six entries; a null
					// entry is stored back as -1.
					for(int i=0;i<6;i++)
					{
						if(value[i]==null)
						{
							No[i]=-1;
						}else{	
							No[i]=value[i].No;						
						}
					}
				}
			}
			/// <summary>
			/// ステージ用
			/// </summary>
			public List<Stage> MyStageList{
				get{
					List<Stage> tmpList=new List<Stage>();
					tmpList.Clear();
					// Builds new Stage objects from the parallel Seisan and Type arrays at the
					// same index.
					for(int i=0;i<Game.STAGE_COUNT;i++)
					{
						Stage data=new Stage();
						data.Seisan=Seisan[i];
						data.Type=Type[i];
						tmpList.Add(data);
					}
					return tmpList;
				}
				set{
					// The list must hold at least STAGE_COUNT entries.
					for(int i=0;i<Game.STAGE_COUNT;i++)
					{
						Seisan[i]=value[i].Seisan;
						Type[i]=value[i].Type;
					}
				}
			}
			/// <summary>
			/// 商品用
			/// </summary>
			public Ship[] ShipList{
				set{
					// Write-only; it copies only each ship's Lock flag into an array sized
					// MAX_SHIP_COUNT, so SHIP_COUNT must not exceed it.
					for(int i=0;i<Game.SHIP_COUNT;i++)
					{
						Lock[i]=value[i].Lock;
					}
				}
			}
			/// <summary>
			/// Keys must match those in GetObjectData.
			/// </summary>
			public Data (SerializationInfo info, StreamingContext context)
			{
				score = (int)info.GetValue ("score", typeof(int));
				No = (int[])info.GetValue ("No", typeof(int[]));
				fullVersion = (bool)info.GetValue ("fullVersion", typeof(bool));
				Seisan = (int[])info.GetValue ("Seisan", typeof(int[]));
				Type = (int[])info.GetValue ("Type", typeof(int[]));
				Lock = (bool[])info.GetValue ("Lock", typeof(bool[]));
				Info = (bool[])info.GetValue ("Info", typeof(bool[]));
				Level = (int[])info.GetValue ("Level", typeof(int[]));
				// AllClear is read inside try, so a save without that key still loads and AllClear
				// stays false.
				try{
					AllClear = (bool)info.GetValue ("AllClear", typeof(bool));
				}catch(Exception){

				}
			}
			public void GetObjectData (SerializationInfo info, StreamingContext context)
			{
				try{
					info.AddValue ("score", score, typeof(int));
					info.AddValue ("No", No, typeof(int[]));
					info.AddValue ("fullVersion", fullVersion, typeof(bool));
					info.AddValue ("Seisan", Seisan, typeof(int[]));
					info.AddValue ("Type", Type, typeof(int[]));
					info.AddValue ("Lock", Lock, typeof(bool[]));
					info.AddValue ("Info", Info, typeof(bool[]));
					info.AddValue ("Level", Level, typeof(int[]));
					info.AddValue ("AllClear", AllClear, typeof(bool));
				}catch(Exception e){
					System.Console.WriteLine(e.Message);
				}
			}
		}
		#endregion
		/// <summary>
		/// クラスをスプライトにコンバート
		/// </summary>
		public class SpriteTileEx : SpriteTile
		{
			public Vector2 Pos;
			public float depth;
			public SpriteTileEx()
			{
				// The 0.5 offset raises the smallest depth, and Tick divides by depth.
				depth=Game.Instance.Random.NextFloat()+0.5f;
			}
			public void Tick()
			{

                // With depth 2, the window is Disp.X±500; a tile past the left edge moves right by
                // (2000 + Rnd(200))/2, landing near the far edge with some random jitter.
                if (Pos.X < Board.Disp.X - 1000 / depth) Pos.X += (2000 + ClassTool.Rnd(200)) / depth;
                if (Pos.X > Board.Disp.X + 1000 / depth) Pos.X -= (2000 + ClassTool.Rnd(200)) / depth;
                if (Pos.Y < Board.Disp.Y - 500 / depth) Pos.Y += (1000 + ClassTool.Rnd(200)) / depth;
                if (Pos.Y > Board.Disp.Y + 500 / depth) Pos.Y -= (1000 + ClassTool.Rnd(200)) / depth;
				
				// The offset from the view is multiplied by depth, so tiles with larger depth move
				// faster and are drawn larger, giving parallax.
				Position=(Pos-Board.Disp)*depth;
				Scale=new Vector2(depth,depth);
			}

		}
		/// <summary>
		/// ボタンさくせい
		/// </summary>
		public class ButtonData
		{
			#region Public Data
			public SpriteTile SpriteButton;
			public int index;
			public float x;
			public float y;
			public float width;
			public float height;
			public int tx;
			public int ty;
			public string key;
			public bool push;
			bool enable;
			public ButtonType type;
			public bool visible;
			public int status;
			public float power;
			public Vector2 startPos;
			public Vector2 endPos;
			public int group;
            /// <summary>
            /// 押せるかどうか
            /// </summary>  
			public bool Enable{
				get{return enable;}
				set{enable=value;
				}
			}
			public delegateButton button;

			public Sce.PlayStation.HighLevel.GameEngine2D.Label NameLabel;
			public SpriteTile SelectRing;
			public GamePadButtons padButton;
			#endregion

		}



}
