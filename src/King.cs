/*
 * Builds four headline sprites from one 1x4 sheet, all centred at (480, 272) and hidden. DoMessage
 * shows one of them alone and shrinks it from triple size to normal over 0.3 seconds.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace PuzzleGameDemo
{
	/// <summary>
	/// 戦闘の見出し：開始・勝利・敗北・全制覇
	/// </summary>
	public class King : Node
	{
		public SpriteTile SpriteStart;
		public SpriteTile SpriteVictory;
		public SpriteTile SpriteDefeat;
		public SpriteTile SpriteGameOver;

		public King()
		{
			SpriteStart = Banner(0);
			SpriteVictory = Banner(1);
			SpriteDefeat = Banner(2);
			SpriteGameOver = Banner(3);
		}

		SpriteTile Banner(int tile)
		{
			SpriteTile sprite = ClassTool.TiledSpriteFromFile("/Application/assets/king.png", 1, 4);
			sprite.TileIndex2D = new Vector2i(0, tile);
			sprite.Position = new Vector2(480, 272);
			sprite.CenterSprite();
			sprite.Visible = false;
			AddChild(sprite);
			return sprite;
		}

		// 見出しを大きく出してから縮める
		public void DoMessage(SpriteTile sprite)
		{
			ShowSprite(sprite);
			sprite.Scale = new Vector2(3f, 3f);
			sprite.RunAction(new ScaleTo(new Vector2(1f, 1f), 0.3f));
		}

		// sprite だけを表示（null ならなし）
		public void ShowSprite(SpriteTile sprite)
		{
			// Passing null, or a sprite not among the four, hides all four.
			foreach (SpriteTile s in new SpriteTile[] { SpriteStart, SpriteVictory, SpriteDefeat, SpriteGameOver })
			{
				s.Visible = s == sprite;
			}
		}
	}
}
