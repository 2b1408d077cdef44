/*
 * Runs the stage-select map screen. The constructor builds the background, one marker per
 * Game.STAGE_COUNT kept in a static list, a score label, a message panel and a pointer hint.
 * Refresh places the markers and loads each stage's enemy tables for normal or hard mode. Tick
 * runs every frame: while the message panel is visible only its buttons respond; otherwise it
 * rolls the displayed score toward the stored score and hands input to UpdateInput. UpdateInput
 * picks a stage by touch or by a gamepad cursor, then shows a locked or no-ship message or moves
 * to the board scene, and the button handlers swap button sets until SetButton restores the
 * default set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace PuzzleGameDemo
{
	public class Map : Node
	{
		/// <summary>
		/// WasTouch holds the previous frame's touch state, so IsTouch &amp;&amp; !WasTouch marks
		/// the first frame of a press.
		/// </summary>
		public bool WasTouch;
		public bool IsTouch;
		public Vector2 TouchStart;
		public SpriteTile Background;
		public ShotManager ShotManager;
		public SpriteTile Message;
		public SpriteTile CrystalLockon;
		public int ScoreCount;
		public int ScoreValue;
		public Label ScoreLabel;
		public Label NameLabel;
		
		public Crystal SelectedCrystal;
		public Vector2 StagesOffsetLeft;
		public Vector2i BoardSize;
		/// <summary>
		/// Static so that the static Reset can reach the stages; it stays null until a Map has been
		/// constructed.
		/// </summary>
		public static List<Stage> Stages;
		public Vector2i GridSize;
		/// <summary>
		/// The stage last chosen to play; it starts as Stages[0] so Tick's null check passes before
		/// any choice is made.
		/// </summary>
		public Stage SelectStage;
		public Stage ActiveStage;
		/// <summary>
		/// Score still to be rolled into the label; the label shows Game.data.score minus this
		/// value, and Tick moves it toward zero each frame.
		/// </summary>
		public int ScoreSabun;
		public SpriteTile Finger;
		/// <summary>
		/// Gamepad cursor index into Stages; it starts at 0, so the first Right press lands on
		/// stage 1 or later.
		/// </summary>
		int ActiveNo;
		/// <summary>
		/// Held flags that make the directional inputs edge-triggered: the cursor moves once per
		/// press, not once per frame.
		/// </summary>
		bool ActiveRight;
		bool ActiveLeft;
		
		public Map(int size_x, int size_y)
		{
			StagesOffsetLeft = new Vector2(236, 96);
			BoardSize = new Vector2i(size_x, size_y);
			GridSize = new Vector2i(240, 160);
			
			CrystalLockon = ClassTool.TiledSpriteFromFile("/Application/assets/lockon.png", 1, 1);
			CrystalLockon.BlendMode = Sce.PlayStation.HighLevel.GameEngine2D.Base.BlendMode.Additive;
			CrystalLockon.CenterSprite();
			
			Background = ClassTool.TiledSpriteFromFile("/Application/assets/boardMap.png", 1, 1);
			
			ScoreLabel = new Label () {Text = "0"};
			ScoreLabel.FontMap = Game.UIFontMap;
			ScoreLabel.Position = new Vector2(600, 466);
			ScoreLabel.Color = ClassTool.Color(155, 155, 155, 255);
			ScoreLabel.HeightScale = 1.0f;

			Message = ClassTool.TiledSpriteFromFile("/Application/assets/boardMessage.png", 1, 1);
			Message.Position = new Vector2(480, 272);
			Message.CenterSprite();
			NameLabel = new Label () {Text = "0"};
			NameLabel.FontMap = Game.UIFontMap;
			NameLabel.Position = new Vector2(350, 434);
			
			Finger = ClassTool.TiledSpriteFromFile("/Application/assets/finger.png", 1, 1);
			Finger.CenterSprite();
			Finger.Visible = false;
			Finger.Position = new Vector2(112, 222);

			this.AddChild(Background);

			// Each stage's sprite, score label and flag become children of this node, and Reset
			// below relies on the list already being filled.
			Stages = new List<Stage>();
			for(int i=0;i<Game.STAGE_COUNT;i++){
				Stage d = new Stage();
				Stages.Add(d);
				this.AddChild(d.Sprite);
				this.AddChild(d.ScoreLabel);
				this.AddChild(d.Flag);
			}
			SelectStage = Stages[0];
			
			// Reset runs before the overlay sprites are added, and it only touches the stages
			// created just above.
			Reset();

			this.AddChild(CrystalLockon);
			this.AddChild(Message);
			this.AddChild(ScoreLabel);
			this.AddChild(NameLabel);
			this.AddChild(Finger);

			this.ShotManager = new ShotManager();
			this.AddChild(ShotManager);
			
			// The finger starts at 1.5x, snaps to 1.0 in 0.1 s, then shrinks to 0.7 of its width
			// over 0.7 s; RepeatForever loops this as a pulse.
			Finger.Scale = new Vector2(1.5f, 1.5f);
			var action = new Sequence();
			action.Add(new ScaleTo (new Vector2(1.0f, 1.0f), 0.1f));
			action.Add(new ScaleBy (new Vector2(0.7f, 1.0f), 0.7f));
			var r = new RepeatForever() {
				InnerAction = action,
			};
			Finger.RunAction (r);
		}
		/// <summary>
		/// Restores every stage to type 1 with MaxSeisan 80 + 5*i (stage 0 gets 80, stage 12 gets
		/// 140) and life 100 + i, and clears its pending score. Stages from index 7 onward are
		/// locked, but nothing here unlocks stages 0 to 6.
		/// </summary>
		public static void Reset(){
			for(int i=0;i<Game.STAGE_COUNT;i++){
				Stages[i].Type = 1;
				Stages[i].MaxSeisan = 80 + i * 5;
				Stages[i].AddLife(100 + i, 0);
				Stages[i].SetColor();
				Stages[i].ScoreSabun = 0;
			}
			for(int i=7;i<Game.STAGE_COUNT;i++){
				Stages[i].Lock = true;
			}
		}
		public void Refresh(int level){

			int i = 0;
			CrystalLockon.Visible = false;

			// Only indices 0 to 12 are written here, and Stages[12] is used below, so the list
			// needs at least 13 stages; any further entries keep position (0,0).
			Vector2[] positions = new Vector2[Stages.Count];
			
			positions[0] = new Vector2(80, 300);
			positions[1] = new Vector2(120, 380);
			positions[2] = new Vector2(130, 270);
			positions[3] = new Vector2(210, 290);			
			positions[4] = new Vector2(250, 380);
			positions[5] = new Vector2(280, 180);
			positions[6] = new Vector2(345, 140);
			positions[7] = new Vector2(362, 426);
			positions[8] = new Vector2(469, 256);
			positions[9] = new Vector2(616, 143);
			positions[10] = new Vector2(584, 448);
			positions[11] = new Vector2(750, 296);			
			positions[12] = new Vector2(852, 159);

			foreach(Stage s in Stages){
				s.Sprite.Visible = true;
				// Layout Y is measured downward and flipped against the 544-pixel screen height,
				// so stage 0 at (80,300) lands at (80,244).
				s.Sprite.Position = new Vector2(positions[i].X, 544.0f - positions[i].Y);
				s.SetTile(i);
				s.No = i;
				s.ScoreLabel.Position = s.Sprite.Position;
				// The flag sits 32 units left of the marker, and the score label sits on the
				// marker.
				s.Flag.Position = s.Sprite.Position + new Vector2(-32, 0);
				s.SetColor();
				i++;
			}
		
			// Each stage receives three six-value tables. Stages 4 and 5 get the same values in
			// both branches, while the other stages differ in some entries.
			if(Game.hard){
				Stages[0].SetEnemyShip ( 1, 1,5,-1,-1,-1);
				Stages[0].SetSubEnemyShip ( 20, 1,-1,-1,-1,-1);
				Stages[0].SetEncountList(3, 5, 1, 0, 0, 0);
				Stages[1].SetEnemyShip ( 1, 3,2,2,-1,-1);
				Stages[1].SetSubEnemyShip (  8, 20,1,2,-1,-1);
				Stages[1].SetEncountList(3, 6, 3, 3, 0, 0);
				Stages[2].SetEnemyShip ( 6, 20,1,2,-1,-1);
				Stages[2].SetSubEnemyShip (  1, 1,7 ,7,-1,-1);
				Stages[2].SetEncountList(3, 5, 7, 3, 1, 1);
				Stages[3].SetEnemyShip ( 3, 1,2,-1,-1,-1);
				Stages[3].SetSubEnemyShip (   1, 1,8,-1,-1,-1);
				Stages[3].SetEncountList(3, 6, 5, 3, 3, 3);
				Stages[4].SetEnemyShip ( 1, 2,1,6,5,-1);
				Stages[4].SetSubEnemyShip (  1, 2,1,6,5,8);
				Stages[4].SetEncountList(3, 2, 7, 3, 3, 8);
				Stages[5].SetEnemyShip ( 5, 7,1,5,9,-1);
				Stages[5].SetSubEnemyShip (  5, 7,1,5,9,5);
				Stages[5].SetEncountList(3, 3, 8, 4, 1, 2);
				Stages[6].SetEnemyShip ( 5, 1,5,5,4,-1);
				Stages[6].SetSubEnemyShip (  5, 1,7,6,4,5);
				Stages[6].SetEncountList(4, 7, 3, 5, 3, 3);
				Stages[7].SetEnemyShip ( 3, 6,1,6,4,-1);
				Stages[7].SetSubEnemyShip ( 3, 6,1,2,6,-1);
				Stages[7].SetEncountList(2, 4, 5, 3, 5, 3);
				Stages[8].SetEnemyShip ( 1, 7,2,5,7,3);
				Stages[8].SetSubEnemyShip (  1, 7,2,5,7,2);
				Stages[8].SetEncountList(5, 3, 2, 5, 8, 5);
				Stages[9].SetEnemyShip ( 6, 8,6,3,9,3);
				Stages[9].SetSubEnemyShip (  6,8,6,3,9,3);
				Stages[9].SetEncountList(3, 8, 3, 3, 2, 5);
				Stages[10].SetEnemyShip (  7,7,1,3,7,4);
				Stages[10].SetSubEnemyShip (  1,7,1,7,7,3);
				Stages[10].SetEncountList(5, 5, 3, 3, 8, 8);
				Stages[11].SetEnemyShip ( 7,8,7,4,8,4);
				Stages[11].SetSubEnemyShip (  7,7,8,4,8,4);
				Stages[11].SetEncountList(5, 3, 3, 4, 3, 5);
				Stages[12].SetEnemyShip ( 10,4,10,4,9,10);
				Stages[12].SetSubEnemyShip (  3,4,10,4,8,10);
				Stages[12].SetEncountList(5, 3, 2, 3, 6, 5);
			} else {
				Stages[0].SetEnemyShip ( 20, 20,-1,-1,-1,-1);
				Stages[0].SetSubEnemyShip ( 20, 20,-1,-1,-1,-1);
				Stages[0].SetEncountList(2, 1, 0, 0, 0, 0);
				Stages[1].SetEnemyShip ( 1, 20,2,-1,-1,-1);
				Stages[1].SetSubEnemyShip (  20, 20,1,-1,-1,-1);
				Stages[1].SetEncountList(1, 3, 3, 0, 0, 0);
				Stages[2].SetEnemyShip ( 6, 20,1,-1,-1,-1);
				Stages[2].SetSubEnemyShip (  1, 1,7 ,-1,-1,-1);
				Stages[2].SetEncountList(3, 3, 7, 1, 1, 1);
				Stages[3].SetEnemyShip ( 3, 1,2,-1,-1,-1);
				Stages[3].SetSubEnemyShip (   1, 1,8,-1,-1,-1);
				Stages[3].SetEncountList(3, 3, 5, 3, 3, 3);
				Stages[4].SetEnemyShip ( 1, 2,1,6,5,-1);
				Stages[4].SetSubEnemyShip (  1, 2,1,6,5,8);
				Stages[4].SetEncountList(3, 2, 7, 3, 3, 8);
				Stages[5].SetEnemyShip ( 5, 7,1,5,9,-1);
				Stages[5].SetSubEnemyShip (  5, 7,1,5,9,5);
				Stages[5].SetEncountList(3, 3, 8, 4, 1, 2);
				Stages[6].SetEnemyShip ( 5, 1,5,5,4,-1);
				Stages[6].SetSubEnemyShip (  5, 1,7,6,4,5);
				Stages[6].SetEncountList(1, 3, 3, 5, 3, 3);
				Stages[7].SetEnemyShip ( 3, 6,1,6,4,-1);
				Stages[7].SetSubEnemyShip ( 3, 6,1,2,6,-1);
				Stages[7].SetEncountList(1, 3, 3, 3, 5, 3);
				Stages[8].SetEnemyShip ( 1, 7,2,5,7,3);
				Stages[8].SetSubEnemyShip (  1, 7,2,5,7,2);
				Stages[8].SetEncountList(5, 3, 2, 3, 3, 5);
				Stages[9].SetEnemyShip ( 6, 8,6,3,9,3);
				Stages[9].SetSubEnemyShip (  6,8,6,3,9,3);
				Stages[9].SetEncountList(3, 3, 3, 3, 1, 5);
				Stages[10].SetEnemyShip (  7,7,1,3,7,4);
				Stages[10].SetSubEnemyShip (  1,7,1,7,7,3);
				Stages[10].SetEncountList(5, 5, 3, 3, 3, 8);
				Stages[11].SetEnemyShip ( 7,8,7,4,8,4);
				Stages[11].SetSubEnemyShip (  7,7,8,4,8,4);
				Stages[11].SetEncountList(5, 3, 3, 2, 3, 5);
				Stages[12].SetEnemyShip ( 10,4,10,4,9,10);
				Stages[12].SetSubEnemyShip (  3,4,10,4,8,10);
				Stages[12].SetEncountList(5, 1, 1, 3, 6, 5);
			}
			
			// Refresh ends by restoring the default buttons and clearing StopFlag, so Tick and
			// UpdateInput start handling input again.
			SetButton();
			Game.StopFlag = false;
		}
		public void SetButton(){
			// Any buttons from an earlier message are removed first, so only the shop and pause
			// buttons stay active.
			ClassTool.ClearButton(this);
			
			NameLabel.Visible = false;
			Message.Visible = false;
			
			Finger.Visible = false;
			// Game.data.Info[2] stays false until Tick sets it after the first score roll-up, so
			// the finger hint and its text show until then.
			if( Game.data.Info[2] == false){
				Finger.Visible = true;
				NameLabel.Visible = true;
				NameLabel.Text = Game.msg[48, Game.Lang];
				NameLabel.Position = new Vector2(90, 242);
			}
			
			
			ClassTool.AddButton (this, Game.ButtonNo, 64, 64, 64, buttonShop ,0, 1, 0, Game.UIFontMap, Game.msg[0, Game.Lang], GamePadButtons.Square); //ShopButton
			ClassTool.AddButton (this, Game.ButtonYes, 64, 64, 64, buttonPause ,1, 0, 0, Game.UIFontMap, Game.msg[18, Game.Lang], GamePadButtons.L); //L
			
		}
		/// <summary>
		/// Opens the pause panel with three choices: title (R), give up (Enter), or OK (Back),
		/// where OK returns to SetButton and hides the panel.
		/// </summary>
		public void buttonPause(int index){
			ShowMessage(Game.msg[18, Game.Lang]); //PAUSED
			ClassTool.ClearButton(this);
			ClassTool.AddButton (this, 480, 160, 64, 64, buttonTitle ,0, 0, 0, Game.UIFontMap, Game.msg[22, Game.Lang], GamePadButtons.R);
			ClassTool.AddButton (this, 640 + 32, 160, 64, 64, buttonGiveup ,0, 0, 0, Game.UIFontMap, Game.msg[20, Game.Lang], GamePadButtons.Enter);//GIVE UP
			ClassTool.AddButton (this, 640 + 224, 160, 64, 64, buttonMessageOk ,0, 0, 0, Game.UIFontMap, Game.msg[3, Game.Lang], GamePadButtons.Back);//OK
		}
		/// <summary>
		/// Asks for confirmation; only buttonGiveupOk performs the reset, and the other button
		/// restores the default buttons.
		/// </summary>
		public void buttonGiveup(int index){
			ShowMessage(Game.msg[21, Game.Lang]);
			ClassTool.ClearButton(this);
			ClassTool.AddButton (this, Game.ButtonYes, 160, 64, 64, buttonGiveupOk ,Game.ButtonEnter, 0, 0, Game.UIFontMap, Game.msg[20, Game.Lang], GamePadButtons.Enter);//GIVE UP
			ClassTool.AddButton (this, Game.ButtonNo, 160, 64, 64, buttonMessageOk ,Game.ButtonBack, 0, 0, Game.UIFontMap, Game.msg[3, Game.Lang], GamePadButtons.Back);//OK
		}

		public void buttonTitle(int index){
			Game.Instance.GoTitle(this);
		}
		public void buttonGiveupOk(int index){
			// The sound plays only when sound effects are on.
			if(Game.SeFlag){
				ClassTool.SoundSystem.Instance.Play("noise_016.wav");
			}
			// Giving up resets the score to 1000 before the game is reset, saved and the title
			// screen is shown.
			Game.data.score = 1000;
			Game.Reset();
			Game.Save();
			Game.Instance.GoTitle(this);
		}

		public void buttonShop(int index){
			Game.Instance.GoShop(this);
		}
		
		/// <summary>
		/// Closes any message, because SetButton hides the panel, the label and the hint and
		/// rebuilds the default buttons.
		/// </summary>
		public void buttonMessageOk(int index){
			SetButton();
		}
		public void buttonPhe(int index){
			AppMain.pheMode = true;
		}
		/// <summary>
		/// Making Message visible switches Tick into its message-only branch, which freezes stage
		/// selection until SetButton hides it again.
		/// </summary>
		public void ShowMessage(string s){
			Message.Visible = true;
			// The label moves to the panel's text spot, and SetButton moves it back only when the
			// hint is shown.
			NameLabel.Position = new Vector2(180, 234);
			NameLabel.Text = s;
			NameLabel.Visible = true;
			
		}
		
		public void Tick(float dt){
			// The sound system is ticked every frame in both branches.
			ClassTool.SoundSystem.Instance.Tick();
			// While a message is shown, only button input is read, and stages neither tick nor
			// take selection.
			if(Message.Visible){
				var ct = Sce.PlayStation.HighLevel.GameEngine2D.Base.Input2.Touch00;
				//touch position
				WasTouch = IsTouch;
				IsTouch = ct.Down;
				var t0 = ct.Pos;
				var tp = Game.Instance.GameScene.Camera.NormalizedToWorld (t0);

					var p = GamePad.GetData(0);
					if( Game.StopFlag == false){
						ClassTool.UpdateButton((int)tp.X, (int)tp.Y, IsTouch, p);
					}
					ScoreLabel.Text = Game.msg[1, Game.Lang] + ":" + (Game.data.score - ScoreSabun).ToString();
			} else {
				// While the selected stage still has a negative pending score, sparks fly around
				// its marker: each spark starts from the marker plus Board.Disp plus a random
				// offset and moves in a random direction at up to 10 units. Meanwhile the map's
				// own roll-up waits.
				if(SelectStage!=null && SelectStage.ScoreSabun < 0){
					var d = SelectStage.Sprite.Position + Board.Disp + RandomExtensions.NextVector2(Game.Instance.Random);
					var v = RandomExtensions.NextVector2(Game.Instance.Random) * RandomExtensions.NextFloat(Game.Instance.Random) * 10.0f;
					ShotManager.AddParticleLight(d, v, ClassTool.Color(255, 255, 255, 255), 1.2f);
				} else {
  					// The old value is kept to detect the frame on which the roll-up reaches zero.
  					int s = ScoreSabun;
					// Values beyond ±10 move 10 and then 1 more toward zero, so 11 per frame, and
					// smaller values move 1 per frame. For example 25 goes to 14, then 3, 2, 1, 0
					// over five frames.
					if(ScoreSabun < -10){
						ScoreSabun += 10;
					}
					if(ScoreSabun < 0){
						ScoreSabun ++;
					}
					if(ScoreSabun > 10){
						ScoreSabun -= 10;
					}
					if(ScoreSabun > 0){
						if(Game.SeFlag && ScoreSabun % 25==0){
							ClassTool.SoundSystem.Instance.Play("coin03.wav");
						}
						ScoreSabun --;
					}
					// When the first roll-up finishes and the hint flag is still off, the flag is
					// set (which also ends the finger hint) and a one-time message with an OK
					// button is shown.
					if(s != 0 && ScoreSabun == 0 && Game.data.Info[2]==false){
						Game.data.Info[2] = true;
						ShowMessage(Game.msg[54, Game.Lang]);
						ClassTool.ClearButton(this);
						ClassTool.AddButton (this, Game.ButtonNo, 160, 64, 64, buttonMessageOk ,Game.ButtonBack, 0, 0, Game.UIFontMap, Game.msg[3, Game.Lang], GamePadButtons.Back);
					}
				}
				int sei = 0;
				// Every stage ticks each frame while no message is open.
				foreach(Stage s in Stages){
					s.Tick();
					if( s.Type == 0){
						sei += s.Seisan;
					}
				}
				
				ScoreLabel.Text = Game.msg[1, Game.Lang] + ":" + (Game.data.score - ScoreSabun).ToString();
				// StopFlag blocks all map input, including the buttons.
				if( Game.StopFlag == false){
					UpdateInput(dt);
				}
			}
		}
		/// <summary>
		/// Returns the nearest stage marker strictly within 50 units of the point, or null. Normal
		/// mode considers only type 1 stages, while hard mode considers every stage. Markers at 30
		/// and 40 units both qualify, and the one at 30 wins.
		/// </summary>
		public Stage GetStageAtPosition(Vector2 position)
		{
			float min = 50.0f;
			Stage result = null;
			foreach (Stage s in Stages) {
				if (min > (position - s.Sprite.Position).Length ()) {
					if (s.Type == 1 || Game.hard) {
						min = (position - s.Sprite.Position).Length ();
						result = s;
					}
				}
			}
			return result;
		}
		public void UpdateInput(float dt){
			var ct = Sce.PlayStation.HighLevel.GameEngine2D.Base.Input2.Touch00;
			WasTouch = IsTouch;
			IsTouch = ct.Down;
			var t0 = ct.Pos;
			var tp = Game.Instance.GameScene.Camera.NormalizedToWorld (t0);
			Stage s = GetStageAtPosition(tp);
			var p = GamePad.GetData(0);
			
			// Right or Down, or the stick pushed past 0.5, steps the cursor forward with
			// wrap-around to the next type 1 stage. The search gives up after 25 steps, so if no
			// stage is type 1 the cursor stops on whichever stage it reached.
			if ((p.Buttons & (GamePadButtons.Right | GamePadButtons.Down)) != 0 || p.AnalogLeftX > 0.5f) {
				if(ActiveRight == false){
					for(int i=0;i<25;i++){
						ActiveNo++;
						if(ActiveNo >= Stages.Count){
							ActiveNo = 0;
						}
						ActiveStage = Stages[ActiveNo];
						if(ActiveStage.Type == 1){
							break;
						}
					}
					CrystalLockon.Position = ActiveStage.Sprite.Position;
					CrystalLockon.Visible = true;
					// The lock-on marker starts at half size and shrinks to 0.2 over 0.7 s to mark
					// the cursor's stage.
					CrystalLockon.Scale = new Vector2(0.5f, 0.5f);
					var action = new Sequence();
					action.Add(new ScaleBy (new Vector2(0.4f, 0.4f), 0.7f));
					CrystalLockon.RunAction (action);
				}
				ActiveRight = true;
			} else {
				ActiveRight = false;
			}
			// Left or Up, or the stick past -0.5, does the same search backward, wrapping from
			// index 0 to the last stage.
			if ((p.Buttons & (GamePadButtons.Left | GamePadButtons.Up)) != 0  || p.AnalogLeftX < -0.5f) {
				if(ActiveLeft == false){
					for(int i=0;i<25;i++){
						ActiveNo--;
						if(ActiveNo < 0){
							ActiveNo =Stages.Count - 1;
						}
						ActiveStage = Stages[ActiveNo];
						if(ActiveStage.Type == 1){
							break;
						}
					}
					CrystalLockon.Position = ActiveStage.Sprite.Position;
					CrystalLockon.Visible = true;
					CrystalLockon.Scale = new Vector2(0.5f, 0.5f);
					var action = new Sequence();
					action.Add(new ScaleBy (new Vector2(0.4f, 0.4f), 0.7f));
					CrystalLockon.RunAction (action);
				}
				ActiveLeft = true;
			} else {
				ActiveLeft = false;
			}
			// Enter acts as a fresh tap on the cursor's stage and replaces whatever stage lies
			// under the touch point.
			if ((p.Buttons & GamePadButtons.Enter) != 0 && ActiveStage != null) {
				IsTouch = true;
				WasTouch = false;
				s = ActiveStage;
			}
			// Only the first frame of a press on a stage counts. A locked stage shows a message
			// unless the full version is owned; otherwise the stage can only be entered when
			// Shop.MyShipList holds at least one non-null entry.
			if (IsTouch && WasTouch == false && s != null) {
				if( Game.data.fullVersion == false && s.Lock == true){
					ShowMessage(Game.msg[7, Game.Lang]);
					ClassTool.ClearButton(this);
					ClassTool.AddButton (this, Game.ButtonYes, 160, 64, 64, buttonPhe ,Game.ButtonEnter, 0, 0, Game.UIFontMap, Game.msg[9, Game.Lang], GamePadButtons.Enter);//手に入れる
					ClassTool.AddButton (this, Game.ButtonNo, 160, 64, 64, buttonMessageOk ,Game.ButtonBack, 0, 0, Game.UIFontMap, Game.msg[3, Game.Lang], GamePadButtons.Back);//OK
				} else {
					bool hasWeapon = false;
					foreach(var t in Shop.MyShipList){
						if(t != null){
							hasWeapon = true;
							break;
						}
					}
					if(hasWeapon){
						SelectStage = s;
						CrystalLockon.Position = SelectStage.Sprite.Position;
						CrystalLockon.Visible = true;
						// The lock-on shrinks from 1.5 to 0.75 over 0.7 s and then hides itself,
						// while GoBoard switches scenes straight away.
						CrystalLockon.Scale = new Vector2(1.5f, 1.5f);
						var action = new Sequence();
						action.Add(new ScaleBy (new Vector2(0.5f, 0.5f), 0.7f));
						action.Add(new CallFunc(()=>{
							CrystalLockon.Visible = false;
						}));
						CrystalLockon.RunAction (action);
						Game.Instance.GoBoard(this);
					} else {
						// With no ship owned, a message is shown and its single button just
						// restores the default buttons.
						ShowMessage(Game.msg[8, Game.Lang]);
						ClassTool.ClearButton(this);
						ClassTool.AddButton (this, Game.ButtonNo, 160, 64, 64, buttonMessageOk ,Game.ButtonEnter, 0, 0, Game.UIFontMap, Game.msg[16, Game.Lang], GamePadButtons.Enter);
					}
				}
			}
			// Button hit tests use the same touch point and IsTouch value that the stage pick
			// used, including when Enter forced IsTouch on.
			if( Game.StopFlag == false){
				ClassTool.UpdateButton((int)tp.X, (int)tp.Y, IsTouch, p);
			}
			
		}
		
	}
}
