/*
 * Runs the game's scene flow and its save data. TitleInitialize must run first: it builds the
 * two-column message table, picks the language column and fonts, adapts button codes to the system
 * layout and shows the title with a loading label. Initialize then creates the game, shop and map
 * scenes, schedules one tick per scene, applies saved data and fades to the title. Each tick
 * returns unless its scene is current. The Go methods lock title input, wait 0.2 s, clear a node's
 * buttons and fade to the next scene. The static data object is shared by Load, Reset and Save.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Services;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.JsonHelper;
using Sce.PlayStation.HighLevel.UI;
using ScoreboardSample;

// ゲームコアの管理
namespace PuzzleGameDemo
{
	public class Game
	{
		// インスタンス
		public static Game Instance;

		/// <summary>
		/// Read each frame by the tick methods; while false, no scene track is requested.
		/// </summary>
		public static bool MusicFlag = true;
		/// <summary>
		/// Read when a scene change plays its sound; TitleInitialize also copies its inverse into
		/// the sound system's stop flag.
		/// </summary>
		public static bool SeFlag = true;

		// グローバル変数
		public NoCleanupScene TitleScene;        // タイトル 
		public NoCleanupScene GameScene;        // ゲーム
		public NoCleanupScene ShopScene;        // 買い物シーン
		public NoCleanupScene MapScene;        // マップ
		public Board Board;                     // タイルパズルのインスタンス
		public Shop Shop;                     // 買い物インスタンス
		public Map Map;                     // マップインスタンス
		/// <summary>
		/// Two additive sprites on the title; index j selects both tile row j and its own path and
		/// height in TickTitle.
		/// </summary>
		public SpriteTile[] Light = new SpriteTile[2];        // 星の明かりスプライト
		public SpriteTile Title;        // タイトルスプライト

		/// <summary>
		/// Advances by 2 per title tick, so brightness and position repeat every 300 ticks (one
		/// 600-unit cycle).
		/// </summary>
		float lightCount;        // 画像制御用

		public Random Random = new Random();  // 乱数生成
		/// <summary>
		/// Copied from IsTouch at the start of each title tick, so the pair gives the previous and
		/// current frame's touch state.
		/// </summary>
		public bool WasTouch;  // 前フレームで押していたか
		public bool IsTouch;   // 今フレームで押しているか

		// ハードモードか
		public static bool hard;

		// フォント・言語関係
		public static FontMap UIFontMap;
		public static FontMap UIBigFontMap;
		/// <summary>
		/// Set by the Go methods before a delayed scene change and cleared by StartTitle; while
		/// true, TickTitle skips button updates.
		/// </summary>
		public static bool StopFlag;
		public static Data data;
		/// <summary>
		/// Rows are messages and columns are languages: column 0 holds English, column 1 Japanese,
		/// selected by Lang.
		/// </summary>
		public static string[,] msg;
		public static int Lang;

		// スコア
		public Sce.PlayStation.HighLevel.GameEngine2D.Label ScoreLabel;
		public static ScoreboardSample.Scoreboard scene;
		/// <summary>
		/// TitleInitialize swaps these two codes when the system uses the interchanged yes/no
		/// layout.
		/// </summary>
		public static int ButtonYes = 672;
		public static int ButtonNo = 864;
		/// <summary>
		/// TitleInitialize swaps Enter and Back when the pad meaning is not EnterBack.
		/// </summary>
		public static int ButtonEnter = 2;
		public static int ButtonBack = 3;

		/// <summary>
		/// Single save slot; Save overwrites it whole and Load reads it whole.
		/// </summary>
		const string SAVE_FILE = "/Documents/data.dat";
		// ゲームの定義
		public const int STAGE_COUNT = 13;
		public const int SHIP_COUNT = 7;
		public const int MAX_SHIP_COUNT = 21;
		public const int MAX_INFO_COUNT = 10;

		// タイトル初期化
		public void TitleInitialize()
		{
			// The sound system is muted exactly when sound effects are off.
			ClassTool.SoundSystem.StopFlag = !SeFlag;
			Font font;
			string s;
			string nl = System.Environment.NewLine;
			msg = new string[,] {
				{ "LAB" ,"ラボ"},
				{ "POINT" ,"ポイント"},
				{ "SELL" ,"売る"},
				{ "CANCEL" ,"戻る"},
				{ "NOT ENOUGH WAR FUND" ,"軍資金が足りません！"},
				{ "ESCAPE" ,"退却"},
				{ "RESUME" ,"再開"},
				{ "PLEASE BUY THE FULL VERSION" ,"フルバージョンを購入すると遊べます"},
				{ "PLEASE SET A WEAPON" ,"武装が一つ以上必要です"},
				{ "GO STORE" ,"購入画面へ"},
				{ "WEAPON IS FULL" + nl + "DRAG WEAPON TO TRASH.SALE OF THE WEAPON." ,"武装が一杯です" + nl + "（ゴミ箱にドラッグして武装を売却できます）"},
				{ "PHOTON BLAST TO COLLECT THE HOLD." + nl + "I SHOOT AT FLICK." , nl + nl + nl + "フォトンブラストは長押しで収集し" + nl + "素早いフリックで射出します" + nl},
				{ "DEVELOP" ,"開発"},
				{ "RESEARCH" ,"研究"},
				{ "MAP" ,"マップ"},
				{ "START" ,"戦闘開始"},
				{ "OK" ,"了解"},
				{ "BUILD" ,"搭載"},
				{ "PAUSE" ,"一時停止"},
				{ "NOW LOADING:" ,"起動処理中："},
				{ "GIVE UP" ,"降伏"},
				{ "DO YOU GIVE UP?(STATE OF THE WEAPON WILL REMAIN)" ,"降伏しますか？リセットされます（武装の開発状況は残ります）"},
				{ "GO TITLE" ,"タイトルへ"},
				{ "CONGRATULATIONS" + nl + "I CONQUERED ALL STARS!" ,"おめでとうございます" + nl + "全ての星系を征服しました！"},
				{ "PHOTON DAMAGE UP" + nl + "COLLECTED[HOLD] INJECTED[FLICK]" ,"フォトンのダメージを増加" + nl + "[長押しで収集][フリックで射出]"},
				{ "EXTENDS BOOST UPTIME" + nl + "FIRES[FLICK]" ,"ブースト稼動時間を延長" + nl + "[フリックで発動]"},
				{ "PHOTON EXTEND THE RANGE" + nl + "COLLECTED[HOLD] INJECTED[FLICK]" ,"フォトンブラストの持続時間・吸収範囲を拡張" + nl + "[長押しで収集][フリックで射出]"},
				{ "ARMOR POWER UP" ,"装甲強化"},
				{ "SPEED UP" ,"移動速度アップ"},
				{ "SHOT POWER UP" + nl + "FIRE[TAP]" ,"ショットを強化" + nl + "[タップで発射]（ミサイル併用不可）"},
				{ "MISSILE POWER UP" + nl + "FIRE[ENEMY TAP]" ,"ミサイルを強化" + nl + "[敵タップで発射]（ショット併用不可）"},
				{ "" ,"光学魚雷を装備した高性能な戦闘機"},
				{ "" ,"行動不能にするECMを搭載"},
				{ "" ,"強靭な大型航空母艦"},
				{ "" ,"世界最強の戦艦"},
				{ "PHOTON POWER UP" ,"フォトンパワーアップ"},
				{ "CORSAIR" ,"ブースト"},
				{ "PHOTON BLAST" ,"フォトンブラスト"},
				{ "ARMOR" ,"装甲"},
				{ "SPEED" ,"移動速度"},
				{ "SHOT" ,"ショット"},
				{ "MISSILE" ,"ミサイル"},
				{ "WILDCAT" ,""},
				{ "DAUNTLESS" ,"月光"},
				{ "INDEPENDENCE" ,"蒼竜"},

				{ "MISSOURI" ,"大和"},
				{ "REVENUE" ,"税収"},
				{ "MILITARY GAINS" ,"戦果"},
				{ "-TRAINING" ,"←練習"},
				{ "THERE ARE ENEMY IN RED" ,"赤い点滅の方向に敵がいます。"},
				{ "HIT THE PHOTON BLAST" ,"フォトンブラストを当てて撃破してください。"},
				{ "COST" ,"費用"},
				{ "HARD" ,"ハード"},
				{ "I CAN PLAY AFTER CLEARING" ,"クリア後に選択できます"},
				{ "I GET THE TAX AND CONTROL" ,"耐久力を削り制圧すると税収を受け取れます"},
				{ "SCORE" ,"スコア"},
				{ "MORE GAME" ,"サイト"},
				{ "" ,""}
			};
			// Any language other than "ja-JP" falls back to English, column 0.
			Lang = 0;
			if (Sce.PlayStation.Core.Environment.SystemParameters.Language == "ja-JP")
			{
				Lang = 1;
			}
			if (Lang == 1)
			{
				// 日本語
				font=new Font(FontAlias.System, 24, FontStyle.Regular);
				// The Japanese font map only carries the glyphs it is given, so every message
				// string is appended to a base set of digits, Latin capitals and a few kana.
				// Repeated characters in this string are harmless.
				s = ":+ -0123456789をで売りますか？ABCDEFGHIJKLMNOPQRSTUVWXYZ" + nl;
				foreach (string value in msg)
				{
					s += value;
				}
				UIFontMap = new FontMap(font, s, 512);
			}
			else
			{
				// 英語
				font = new Font("/Application/assets/b.ttf", 24, FontStyle.Regular);
				// The English maps come from the bundled font with no character list, so they use
				// the FontMap default set, at 24 and 64 point.
				UIFontMap = new FontMap(font, 512);
				font = new Font("/Application/assets/b.ttf", 64, FontStyle.Bold);
				UIBigFontMap = new FontMap(font, 512);
			}

			if (Sce.PlayStation.Core.Environment.SystemParameters.YesNoLayout == YesNoLayout.Interchanged)
			{
				ButtonYes = 864;
				ButtonNo = 672;
			}
			if (Sce.PlayStation.Core.Environment.SystemParameters.GamePadButtonMeaning != GamePadButtonMeaning.EnterBack)
			{
				ButtonEnter = 3;
				ButtonBack = 2;
			}

			// タイトル
			TitleScene = new NoCleanupScene();        // シーンの作成
			// The title image is loaded as a single 1x1 tile.
			Title = ClassTool.TiledSpriteFromFile("/Application/assets/veggie_royale_title.png", 1, 1);
			TitleScene.AddChild(Title);
			ScoreLabel = new Sce.PlayStation.HighLevel.GameEngine2D.Label();
			ScoreLabel.Text = "0";
			ScoreLabel.FontMap = UIFontMap;
			ScoreLabel.Position = new Vector2(600,64);
			ScoreLabel.Color = ClassTool.Color(216, 216, 216, 255);
			ScoreLabel.HeightScale = 1f;
			// Row 19 is "NOW LOADING:". The label counts down 4, 3, 2, 1 as Initialize builds each
			// scene, and Initialize clears it at the end.
			ScoreLabel.Text = msg[19, Lang] + "4";
			TitleScene.AddChild(ScoreLabel);
			// Starts the director on an empty scene and runs one update, then swaps in the title
			// so the loading label can be drawn while Initialize works.
			Director.Instance.RunWithScene(new Sce.PlayStation.HighLevel.GameEngine2D.Scene(), true);
			Director.Instance.Update();
			Director.Instance.ReplaceScene(TitleScene);
		}

		// 初期化
		public void Initialize()
		{
			// ゲーム
			GameScene = new NoCleanupScene();        // シーンの作成
			// Board, Shop and Map must exist before Load runs, because Load's Reset and ShipList
			// assignment read from them.
			Board = new Board(4, 3);           // インスタンスを作成
			GameScene.AddChild(Board);             // 子ノードに追加

			ScoreLabel.Text = msg[19, Lang] + "3";
			// Renders a frame mid-initialization so the updated loading count is visible.
			AppMain.RenderSub();

			// 買い物
			ShopScene = new NoCleanupScene();        // シーンの作成
			Shop = new Shop(2, 3);           // インスタンスを作成
			ShopScene.AddChild(Shop);             // 子ノードに追加
			ScoreLabel.Text = msg[19, Lang] + "2";
			AppMain.RenderSub();

			// マップ
			MapScene = new NoCleanupScene();        // シーンの作成
			Map = new Map(4, 3);           // インスタンスを作成
			MapScene.AddChild(Map);             // 子ノードに追加

			ScoreLabel.Text = msg[19, Lang] + "1";
			AppMain.RenderSub();

			// 光の生成
			for (int i = 0; i < Light.Length; ++i)
			{
				Light[i] = ClassTool.TiledSpriteFromFile("/Application/assets/light.png", 1, 3);
				Light[i].BlendMode = Sce.PlayStation.HighLevel.GameEngine2D.Base.BlendMode.Additive;
				Light[i].Scale = new Vector2(5, 2);
				// Lights start fully transparent; TickTitle sets their real color on its first
				// run.
				Light[i].Color = ClassTool.Color(0, 0, 0, 0);
				TitleScene.AddChild(Light[i]);
			}

			// ノードに更新関数を関連付け
			Scheduler.Instance.Schedule(TitleScene, TickTitle);
			Scheduler.Instance.Schedule(GameScene, TickGame);
			Scheduler.Instance.Schedule(ShopScene, TickShop);
			Scheduler.Instance.Schedule(MapScene, TickMap);

			// セーブデータ呼び出し
			try
			{
				// Any exception here skips the rest of the block silently. Values already copied
				// stay in place, and the title still starts.
				Load();
				// 武装情報読み込み
				Shop.MyShipList = data.MyShipList;

				// 星情報読み込み
				List<Stage> stages = data.MyStageList;
				// Only the first STAGE_COUNT (13) saved stages are applied. ScoreSabun is zeroed
				// rather than restored, and SetColor refreshes each stage's look from its restored
				// Type.
				for (int i = 0; i < STAGE_COUNT; i++)
				{
					Map.Stages[i].Seisan = stages[i].Seisan;
					Map.Stages[i].ScoreSabun = 0;
					Map.Stages[i].Type = stages[i].Type;
					Map.Stages[i].SetColor();
				}

				// ボード情報読み込み
				for (int i = 0; i < SHIP_COUNT; i++)
				{
					// Restores the lock flag of each of the first SHIP_COUNT (7) board ships.
					Board.Ship[i].Lock = data.Lock[i];
				}

			}
			catch (Exception)
			{
			}

			ScoreLabel.Text = "";
			StartTitle();
		}

		// タイトル更新
		public void TickTitle(float dt)
		{
			if (Director.Instance.CurrentScene != TitleScene) return;
			if (MusicFlag)
				ClassTool.MusicSystem.Instance.PlayNoClobber("title.mp3");

			// 光の移動
			byte brightness = (byte)(FMath.Sin(lightCount / 600 * 3.14f * 2) * 128 + 128);   // 点滅の間隔
			for (int j = 0; j < Light.Length; ++j)
			{
				Light[j].TileIndex2D = new
				Vector2i(0, j);      // 上下の光を変更
				// The lights sweep horizontally, the second twice as far as the first. At
				// lightCount 0, x is -1800 for j=0 and -3600 for j=1; y is 156 and 28.
				Light[j].Position = new Vector2((lightCount % 600 - 300) * 6 * (j + 1), 156 - j * 128);
				Light[j].Color = ClassTool.Color(brightness, brightness, brightness, 255);
			}
			lightCount += 2;

			Input2.TouchData touch = Input2.Touch00;
			WasTouch = IsTouch;
			IsTouch = touch.Down;
			GamePadData pad = GamePad.GetData(0);
			Vector2 p = touch.Pos;
			// The touch point is mapped through the game scene's camera, so this tick depends on
			// Initialize having created GameScene.
			Vector2 pp = Game.Instance.GameScene.Camera.NormalizedToWorld(p);

			// ボタン演出
			if (!Game.StopFlag)
				ClassTool.UpdateButton((int)pp.X, (int)pp.Y, IsTouch, pad);
		}

		// タイトルに戻る
		public void StartTitle()
		{
			Director director = Director.Instance;
			TransitionDirectionalFade transition = new TransitionDirectionalFade(TitleScene);
			// The title fades in over 2 seconds, eased with exponent 3; the other scene changes
			// take 1 second with exponent 2.
			transition.Duration = 2f;
			transition.Tween = (float x) =>
			{
				return Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.PowEaseOut(x, 3f);
			};
			director.ReplaceScene(transition);
			// Buttons are cleared before the four title buttons are re-added, so returning to the
			// title repeatedly does not stack duplicates. Their labels use rows 15 START, 52 HARD,
			// 9 GO STORE and 56 MORE GAME.
			ClassTool.ClearButton(TitleScene);
			ClassTool.AddButton(TitleScene, 288, 256, 64, 64, buttonMap, 0, 0, 0,
				UIFontMap, msg[15, Lang], GamePadButtons.Select);
			ClassTool.AddButton(TitleScene, 416, 208, 64, 64, buttonHard, 0, 0, 0,
				UIFontMap, msg[52, Lang], GamePadButtons.Select);
			ClassTool.AddButton(TitleScene, 544, 160, 64, 64, buttonPhe, 0, 0, 0,
				UIFontMap, msg[9, Lang], GamePadButtons.Select);
			ClassTool.AddButton(TitleScene, 704, 96, 64, 64, buttonMoreGame, 0, 0, 0,
				UIFontMap, msg[56, Lang], GamePadButtons.Select);
			StopFlag = false;
		}

		// ゲーム開始
		public void buttonMap(int index)
		{
			hard = false;
			StartMap();
		}

		// ゲーム開始
		public void buttonHard(int index)
		{
			// Hard mode stays closed until data.AllClear is set. Until then, row 53 is shown in
			// the score label, moved next to the button.
			if (!data.AllClear)
			{
				ScoreLabel.Text = msg[53, Lang];
				ScoreLabel.Position = new Vector2(448f, 192f);
				return;
			}
			hard = true;
			StartMap();
		}

		// サイトを開く
		public void buttonMoreGame(int index)
		{
			Shell.Action action = Shell.Action.BrowserAction(
				"http://www.games.example/psp.html");
			Shell.Execute(ref action);
		}

		// 購入画面へ
		public void buttonPhe(int index)
		{
			// Hands control to the UI system's purchase scene by setting AppMain's mode flags
			// before switching.
			AppMain.pheMode = true;
			AppMain.app.view = true;
			UISystem.SetScene(AppMain.app);
		}

		// スコア
		public void buttonScore(int index)
		{
			AppMain.scoreMode = true;

			// オンラインスコア準備
			JsonHelper.Initialize("YOUR_APP_ID");
			// Sets up the JSON helper and requests an authentication ticket before a fresh
			// scoreboard scene is reset and shown through the UI system.
			Network.AuthGetTicket();

			scene = new ScoreboardSample.Scoreboard();
			scene.Reset();
			scene.view = true;
			UISystem.SetScene(scene);
		}

		// ボードシーンに切り替え
		public void StartGame()
		{
			Director director = Director.Instance;
			TransitionDirectionalFade transition = new TransitionDirectionalFade(GameScene);
			transition.Duration = 1f;
			transition.Tween = (float x) =>
			{
				return Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.PowEaseOut(x, 2f);
			};
			director.ReplaceScene(transition);
			// Each scene is refreshed right after its transition starts, so it shows current data
			// while fading in.
			Board.Refresh(0);
			if (SeFlag)
				ClassTool.SoundSystem.Instance.Play("space2_006.wav");
		}

		// 買い物シーンに切り替え
		public void StartShop()
		{
			Director director = Director.Instance;
			TransitionDirectionalFade transition = new TransitionDirectionalFade(ShopScene);
			transition.Duration = 1f;
			transition.Tween = (float x) =>
			{
				return Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.PowEaseOut(x, 2f);
			};
			director.ReplaceScene(transition);
			Shop.Refresh(0);
			if (SeFlag)
				ClassTool.SoundSystem.Instance.Play("space2_006.wav");
		}

		// マップシーンに切り替え
		public void StartMap()
		{
			Director director = Director.Instance;
			TransitionDirectionalFade transition = new TransitionDirectionalFade(MapScene);
			transition.Duration = 1f;
			transition.Tween = (float x) =>
			{
				return Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.PowEaseOut(x, 2f);
			};
			director.ReplaceScene(transition);
			Map.Refresh(0);
			if (SeFlag)
				ClassTool.SoundSystem.Instance.Play("space2_006.wav");
		}

		// ゲーム更新
		public void TickGame(float dt)
		{
			if (Director.Instance.CurrentScene != GameScene) return;

			if (MusicFlag)
				ClassTool.MusicSystem.Instance.PlayNoClobber("the_awaking.mp3");
			
			// Board logic advances only while the game scene is current; Shop.Tick and Map.Tick
			// follow the same rule below.
			Board.Tick(dt);

		}

		// 買い物シーン更新
		public void TickShop(float dt)
		{
			if (Director.Instance.CurrentScene != ShopScene) return;
			
			if (MusicFlag)
				ClassTool.MusicSystem.Instance.PlayNoClobber("music_ingame.mp3");

			Shop.Tick(dt);
		}

		// マップシーン更新
		public void TickMap(float dt)
		{
			if (Director.Instance.CurrentScene != MapScene) return;
			
			if (MusicFlag)
				ClassTool.MusicSystem.Instance.PlayNoClobber("music_ingame.mp3");

			Map.Tick(dt);
		}

		// ボードシーンへ
		public void GoBoard(Node node)
		{
			// Locks title input at once, then waits 0.2 s before clearing the node's buttons and
			// starting the transition. The sequence runs as an action on the node, so the node
			// must be active for it to fire. The three Go methods below follow the same order.
			StopFlag = true;
			Sequence seq = new Sequence();
			seq.Add(new DelayTime { Duration = 0.2f });
			seq.Add(new CallFunc(() =>
			{
				ClassTool.ClearButton(node);
			}));
			seq.Add(new CallFunc(() =>
			{
				Instance.StartGame();
			}));
			node.RunAction(seq);
		}

		// 購入シーンへ
		public void GoShop(Node node)
		{
			StopFlag = true;
			Sequence seq = new Sequence();
			seq.Add(new DelayTime { Duration = 0.2f });
			seq.Add(new CallFunc(() =>
			{
				ClassTool.ClearButton(node);
			}));
			seq.Add(new CallFunc(() =>
			{
				Instance.StartShop();
			}));
			node.RunAction(seq);
		}

		// マップシーンへ
		public void GoMap(Node node)
		{
			StopFlag = true;
			Sequence seq = new Sequence();
			seq.Add(new DelayTime { Duration = 0.2f });
			seq.Add(new CallFunc(() =>
			{
				ClassTool.ClearButton(node);
			}));
			seq.Add(new CallFunc(() =>
			{
				Instance.StartMap();
			}));
			node.RunAction(seq);
		}

		// タイトルシーンへ
		public void GoTitle(Node node)
		{
			StopFlag = true;
			Sequence seq = new Sequence();
			seq.Add(new DelayTime { Duration = 0.2f });
			seq.Add(new CallFunc(() =>
			{
				ClassTool.ClearButton(node);
			}));
			seq.Add(new CallFunc(() =>
			{
				Instance.StartTitle();
			}));
			node.RunAction(seq);
		}

		#region Write Binary Data to array of Bytes
		public static void WriteBinaryData(object ClassData, out byte[] ByteArray)
		{
			// バイナリ変換可能なようにしてシリアライズ
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

			// メモリストリームにシリアライズ
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			// The serialized object graph must be serializable by BinaryFormatter, or Serialize
			// throws and Save fails.
			bf.Serialize(ms, ClassData);

			// 配列を返す
			ByteArray = ms.ToArray();
			ms.Close();
		}
		#endregion

		#region Read Binary Data from specified array of Bytes
		public static void ReadBinaryData(byte[] ByteArray, out object ClassData)
		{
			// バイナリ変換可能なようにしてシリアライズ
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

			// 読み込み用ストリームを取得
			System.IO.MemoryStream ms = new System.IO.MemoryStream(ByteArray);
			// The result is cast to Data, so a stream holding another type throws here; Load
			// catches that and keeps its defaults.
			ClassData = (Data)bf.Deserialize(ms);
			ms.Close();
		}
		#endregion

		public static void Reset()
		{
			// 船情報リセット
			Shop.Reset();
			// Points data back at the freshly reset ship list and stages, so the next Save writes
			// the reset state.
			data.MyShipList = Shop.MyShipList;

			// 星情報リセット
			Map.Reset();
			data.MyStageList = Map.Stages;
		}

		// データをセーブ
		public static void Save()
		{
			// FileMode.Create truncates an existing file, so stale bytes from a longer earlier
			// save cannot remain.
			using (System.IO.FileStream fs = System.IO.File.Open(SAVE_FILE, System.IO.FileMode.Create))
			{
				byte[] bs;
				WriteBinaryData(data, out bs);
				fs.SetLength(bs.Length);
				fs.Write(bs, 0, bs!=null?bs.Length:0);
				fs.Close();
			}
		}

		// データをロード
		public static void Load()
		{
			// Data is first built as defaults: score raised to at least 1000, shop and map reset,
			// and the board's ships attached. A readable save then replaces the whole object, so
			// these defaults apply only when no file exists or deserialization fails.
			data = new Data();

			if (data.score < 1000)
			{
				data.score = 1000;
			}
			Reset();

			data.ShipList = Board.Ship;

			if (System.IO.File.Exists(SAVE_FILE))
			{
				using (System.IO.FileStream fs = System.IO.File.Open(SAVE_FILE, System.IO.FileMode.Open))
				{
					if (fs != null)
					{
						// ファイルサイズを取得
						long length = fs.Length;

						// ファイルサイズが0以上なら
						if (length > 0)
						{
							// ファイルの内容を読み込む
							byte[] bs = new byte[length];
							// The whole file is read in one call, sized by its length; an empty
							// file skips reading and keeps the defaults.
							fs.Read(bs, 0, (int)length);

							// 情報読み込み
							object rs = null;
							try
							{
								// Deserialization errors are swallowed, leaving rs null so the
								// defaults set above survive.
								ReadBinaryData(bs, out rs);
							}
							catch (Exception)
							{
							}
							try
							{
								if (rs != null)
									data = (Data)rs;
							}
							catch (Exception)
							{
							}
						}
						fs.Close();
					}
				}
			}
		}
	}
}
