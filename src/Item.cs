/*
 * A Crystal that also carries a price and, on each Tick, turns its sprite 0.01 radians further.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;

namespace PuzzleGameDemo
{
	/// <summary>
	/// ラボの武装（所持スロットまたは研究中の商品）
	/// </summary>
	public class Item : Crystal
	{
		public int Kane;   // 価格（Ship.Cost にコピーされる）

		public Item(FontMap map) : base(map)
		{
		}

		// ゆっくり回して見せる
		public void Tick()
		{
			r += 0.01f;
			Sprite.Rotation = ClassTool.AddArrow(r, 1);
		}
	}
}
