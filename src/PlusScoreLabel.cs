/*
 * Set shows text in white at a position and starts a 60-call countdown; each Move raises the label
 * one unit and fades it, hiding it at zero.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;

namespace PuzzleGameDemo
{
	/// <summary>
	/// 撃破時の得点表示：浮かびながら消える
	/// </summary>
	public class PlusScoreLabel
	{
		public Label ScoreLabel = new Label() { Text = "" };
		int count;

		public void SetFont(FontMap fontMap)
		{
			ScoreLabel.FontMap = fontMap;
			ScoreLabel.Visible = false;
		}

		public void Set(string text, Vector2 pos)
		{
			ScoreLabel.Text = text;
			ScoreLabel.Position = pos;
			ScoreLabel.Color = ClassTool.Color(255, 255, 255, 255);
			ScoreLabel.Visible = true;
			count = 60;
		}

		public void Move()
		{
			if (count <= 0) return;
			count--;
			ScoreLabel.Position += new Vector2(0, 1);
			// Alpha is count * 4 out of 255: 236 after the first Move, 0 after the last.
			ScoreLabel.Color = ClassTool.Color(255, 255, 255, count * 4);
			if (count == 0) Clear();
		}

		public void Clear()
		{
			count = 0;
			ScoreLabel.Visible = false;
		}
	}
}
