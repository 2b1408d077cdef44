/*
 * A planet: a sprite from a 13-tile sheet, a value label, a flag shown while Type is 0, and three
 * six-entry lists for the enemy waves. AddLife clamps the value to 0..MaxSeisan and at 0 hands
 * ownership to the given side; the label then counts toward the new value one step per Tick.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace PuzzleGameDemo
{
	/// <summary>
	/// 星：持ち主（Type 0 自軍、1 敵軍）、耐久力と税収（Seisan）、出現する敵の一覧
	/// </summary>
	public class Stage
	{
		public SpriteTile Sprite;
		public Label ScoreLabel;
		public SpriteTile Flag;
		public int No;
		public int Type;
		public int Seisan;      // 耐久力・税収
		public int MaxSeisan;
		public int ScoreSabun;  // 表示がまだ追いついていない変化分
		public bool Lock;       // トライアル版では選べない
		public List<MyShip> EnemyShipList = new List<MyShip>();     // 各ウェーブ最初の艦
		public List<MyShip> EnemySubShipList = new List<MyShip>();  // 各ウェーブ二隻目以降の艦
		public List<int> EncountList = new List<int>();             // 各ウェーブの隻数

		public Stage()
		{
			Sprite = ClassTool.TiledSpriteFromFile("/Application/assets/stage.png", 1, 13);
			Sprite.CenterSprite();
			ScoreLabel = new Label() { Text = "0" };
			// Game.UIFontMap must already be loaded when a Stage is built.
			ScoreLabel.FontMap = Game.UIFontMap;
			Flag = ClassTool.TiledSpriteFromFile("/Application/assets/flag.png", 1, 1);
			Flag.CenterSprite();
			MaxSeisan = 100;
		}

		public void SetTile(int i)
		{
			Sprite.TileIndex2D = new Vector2i(0, i);
		}

		static List<MyShip> ShipList(int a, int b, int c, int d, int e, int f)
		{
			var list = new List<MyShip>();
			foreach (int no in new int[] { a, b, c, d, e, f })
			{
				list.Add(new MyShip(no));   // -1 はウェーブの終わり
			}
			return list;
		}

		public void SetEnemyShip(int a, int b, int c, int d, int e, int f)
		{
			EnemyShipList = ShipList(a, b, c, d, e, f);
		}

		public void SetSubEnemyShip(int a, int b, int c, int d, int e, int f)
		{
			EnemySubShipList = ShipList(a, b, c, d, e, f);
		}

		public void SetEncountList(int a, int b, int c, int d, int e, int f)
		{
			EncountList = new List<int> { a, b, c, d, e, f };
		}

		// 耐久力を a だけ増減（0..MaxSeisan）、0 になると type の星になる
		public void AddLife(int a, int type)
		{
			int old = Seisan;
			// Example: Seisan 90, MaxSeisan 100 and a = 30 store 100 and add only 10 to
			// ScoreSabun.
			Seisan = System.Math.Max(0, System.Math.Min(MaxSeisan, Seisan + a));
			ScoreSabun += Seisan - old;
			// Runs on every call that leaves the value at 0, so a further hit on an empty planet
			// sets Type again.
			if (Seisan == 0)
			{
				Type = type;
				SetColor();
			}
		}

		// 持ち主の表示
		public void SetColor()
		{
			if (Type == 0)
			{
				Sprite.Color = ClassTool.Color(116, 218, 36, 255);
			}
			else
			{
				Sprite.Color = ClassTool.Color(216, 23, 25, 255);
			}
			Flag.Visible = Type == 0;
		}

		// 変化分を数えながら表示
		public void Tick()
		{
			if (ScoreSabun > 0) ScoreSabun--;
			if (ScoreSabun < 0) ScoreSabun++;
			// After AddLife(-30) takes 50 to 20, ScoreSabun is -30: the label shows 49 after the
			// next Tick and reaches 20 after 30 Ticks.
			ScoreLabel.Text = (Seisan - ScoreSabun).ToString();
		}
	}
}
