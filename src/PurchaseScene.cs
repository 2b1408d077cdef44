/*
 * A UI scene offering the full version. BUY asks the in-app purchase dialog, on success records
 * and saves the unlock, and either way reports the outcome in the message label; the screen stays
 * open until BACK clears view. Game.Lang picks the column of each table, so it must be 0 or 1
 * here.
 */
using System;
using Sce.PlayStation.Core.Services;
using Sce.PlayStation.HighLevel.UI;

namespace PuzzleGameDemo
{
	/// <summary>
	/// 購入画面：フルバージョンの購入を勧める。BUY で購入を問い合わせ、BACK で閉じる（view = false）
	/// </summary>
	public class PurchaseScene : Scene
	{
		public bool view;
		Label message;
		static string[,] text = {
			{ "BUY", "購入する" },
			{ "BACK", "戻る" },
			{ "THE PURCHASE DID NOT GO THROUGH", "購入されませんでした" },
			{ "THANK YOU FOR BUYING THE FULL VERSION", "フルバージョンをご購入いただきました" },
		};

		public PurchaseScene()
		{
			message = new Label() { Text = Game.msg[7, Game.Lang], X = 180, Y = 160, Width = 600, Height = 64 };
			Button buy = new Button() { Text = text[0, Game.Lang], X = 240, Y = 320, Width = 192, Height = 64 };
			Button back = new Button() { Text = text[1, Game.Lang], X = 528, Y = 320, Width = 192, Height = 64 };
			buy.ButtonAction += (sender, e) => Buy();
			back.ButtonAction += (sender, e) => view = false;
			RootWidget.AddChildLast(message);
			RootWidget.AddChildLast(buy);
			RootWidget.AddChildLast(back);
		}

		void Buy()
		{
			if (new InAppPurchaseDialog().Purchase("FULL_VERSION"))
			{
				Game.data.fullVersion = true;
				Game.Save();
				message.Text = text[3, Game.Lang];
			}
			else
			{
				message.Text = text[2, Game.Lang];
			}
		}
	}
}
