/*
 * Sets up the graphics context, the 2D director and the UI system, builds the game, then loops
 * forever, each frame polling system events, updating and rendering. Other code sets the static
 * flags pheMode and scoreMode to hand the frame to a UI screen. While the purchase screen or
 * Game.scene is showing, only the UI gets touch input and the 2D scene is not updated, though it
 * is still rendered beneath the UI.
 */
using System;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.UI;

// 起動とメインループ
namespace PuzzleGameDemo
{
	public class AppMain
	{
		public static GraphicsContext graphics;
		public static ImageRect rectScreen;   // 画面の矩形
		public static float aspect;           // 画面の縦横比
		public static bool pheMode;           // 購入画面を表示中か
		public static bool scoreMode;         // スコア画面を表示中か
		public static PurchaseScene app;      // 購入画面
		static bool pheShown;

		public static void Main(string[] args)
		{
			Initialize();
			while (true)
			{
				Frame();
			}
		}

		// エンジン・UIの起動とゲームの読み込み
		public static void Initialize()
		{
			graphics = new GraphicsContext();
			rectScreen = graphics.GetViewport();
			aspect = (float)rectScreen.Width / rectScreen.Height;
			Director.Initialize(graphics);
			UISystem.Initialize(graphics);
			pheMode = false;
			pheShown = false;
			scoreMode = false;

			Game.Instance = new Game();
			Game.Instance.TitleInitialize();
			// Presents one frame of what the title setup built, before Game.Initialize runs.
			RenderSub();
			Game.Instance.Initialize();
			app = new PurchaseScene();
		}

		// 1フレーム
		public static void Frame()
		{
			SystemEvents.CheckEvents();
			Update();
			Render();
		}

		public static void Update()
		{
			// 購入画面：Map・Shopはフラグだけ立てるのでここで表示する
			if (pheMode)
			{
				// pheShown keeps the scene from being rebuilt every frame; both flags are cleared
				// once BACK sets app.view to false.
				if (!pheShown)
				{
					app = new PurchaseScene();   // 開くたびに購入の案内から
					app.view = true;
					UISystem.SetScene(app);
					pheShown = true;
				}
				if (app.view)
				{
					UISystem.Update(Touch.GetData(0));
					return;
				}
				pheMode = false;
				pheShown = false;
			}
			// スコア画面
			if (scoreMode)
			{
				if (Game.scene.view)
				{
					UISystem.Update(Touch.GetData(0));
					return;
				}
				scoreMode = false;
			}
			Director.Instance.Update();
		}

		public static void Render()
		{
			Director.Instance.Render();
			if (pheShown || scoreMode)
			{
				UISystem.Render();
			}
			graphics.SwapBuffers();
		}

		// 読み込み中の画面表示
		public static void RenderSub()
		{
			Director.Instance.Render();
			graphics.SwapBuffers();
		}
	}
}
