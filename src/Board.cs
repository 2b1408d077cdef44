/*
 * Runs one battle scene: the player's ship and up to six others move in an open field whose view
 * follows the player. Refresh resets a battle and applies shop upgrades. Tick then drives each
 * frame: while a message is shown it only polls buttons; otherwise it calls AttackTick (crystal
 * attacks, wave spawning through Encount, win and loss checks) and then UpdateInput (movement,
 * attacks, boost and camera). World positions live in each Crystal's pos, and the static Disp
 * offset turns them into sprite positions. Win and GameOver settle stage results through
 * ScoreUpdate, save, and return to the map after a delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace PuzzleGameDemo
{
    public class Board : Node
    {
        public struct ChainEvent
        {
            public Vector2i tile;
            public int count;
            public int power;
        }
        public static float CrystalSize = 160;
        public static int WaterLimit=10000;
        public Vector2 StartPos;
        public Vector2 OldPos;
        public Vector2 Boost, Speed;
        /// <summary>
        /// Camera offset shared as a static: every sprite is drawn at its world position minus
        /// Disp, and a screen point plus Disp gives the world point under it.
        /// </summary>
        public static Vector2 Disp;
        public bool MoveFlag;
        /// <summary>
        /// The crystal Refresh takes from Crystals[0]; UpdateInput moves it from pad and touch
        /// input.
        /// </summary>
        public static Crystal player;
        /// <summary>
        /// Recomputed by UpdateInput on each call: true when the screen is touched, or when the
        /// stick is tilted while KeepCount is not positive.
        /// </summary>
        public static bool Keep;
        /// <summary>
        /// Upgrade counts rebuilt by Refresh from the shop list; boostLevel sets boost power and
        /// cooldown, while shotLevel and missLevel gate the player's shot and missile.
        /// </summary>
        public static int boostLevel;
        public static int prtLevel;
        public static int shotLevel;
        public static int missLevel;
        public static int prtDamage;
        public SpriteTile Message;
        /// <summary>
        /// Three tutorial panels, loaded from info1 to info3 and shown one at a time as InfoCount
        /// advances.
        /// </summary>
        public SpriteTile[] Info=new SpriteTile[3];
        public Label NameLabel;
        public Vector2 CrystalsOffset;
        public Vector2 CrystalsOffsetLeft;
        public Vector2i BoardSize;
        public SpriteList SpriteList,SpriteListCry;
        public Crystal SelectedCrystal;
        /// <summary>
        /// Seven crystals built once in the constructor and reused by every battle; index 0 becomes
        /// the player, and each index is paired with the PlusScoreLabels entry at the same index.
        /// </summary>
        public System.Collections.Generic.List<Crystal> Crystals;
        public System.Collections.Generic.List<PlusScoreLabel> PlusScoreLabels;
        public SpriteTile Background;
        public SpriteTile CrystalHighlight;
        public SpriteTile CrystalLockon;
        /// <summary>
        /// Touch state of the previous and current call; a press is IsTouch without WasTouch, and a
        /// release is the reverse.
        /// </summary>
        public bool WasTouch;
        public bool IsTouch;
        public Vector2 TouchStart;
        /// <summary>
        /// Ticks the current touch has been held; under 15 counts as a tap or throw, and 15 or more
        /// as a hold.
        /// </summary>
        public int TouchCount;
        /// <summary>
        /// Index of the next wave in the selected stage's EnemyShipList, EnemySubShipList and
        /// EncountList; Refresh sets it back to 0.
        /// </summary>
        public int EncountCount;
        public int ComboCount;
        /// <summary>
        /// Set to 110 when a computer crystal is selected, and decremented by Tick on each running
        /// frame.
        /// </summary>
        public int WaitCount;
        /// <summary>
        /// Dodge timer: set to 10 while Circle is held and decremented on every UpdateInput call.
        /// </summary>
        public int KeepCount;
        /// <summary>
        /// Boost cooldown; Triangle boosts only when this is zero or below.
        /// </summary>
        public int LimitCount;
        public int NextWaitCount;
        public ScissorNode ScissorNode;
        public Label ScoreLabel;
        public int WaterValue;
        public SpriteTileEx[] StarTile;
        public SpriteTile WaterTile;
        public Vector2 WaterTileBaseScale;
        public ClassTool.ParticleEffectsManager ParticleEffectsManager;
        public ShotManager ShotManager;
        private int max_shot { get { return 768; } }
        public int ShipSelectMode;
        public bool WaterMode;
        public Label WeaponLabel;
        public SpriteTile[] WeaponButton;
        public SpriteTile WaterCanPanel;
        public int WaterNoTouchCounter;
        public Crystal HintCrystal;
        public Sequence HintSequence;
        public int HintDelayCounter;
        public Vector2 HintRestorePosition = new Vector2 (0, 0);
        public King King;
        /// <summary>
        /// Battle score shown in ScoreLabel and added to the saved score by Win.
        /// </summary>
        public int PlusScore;
        /// <summary>
        /// Tutorial step: starts at 0, Refresh sets 1 when the first-time tutorial begins,
        /// UpdateInput sets 2 once an enemy comes within 500, and then 3 after the last panel.
        /// </summary>
        public int InfoCount;
        /// <summary>
        /// Mirrors whether Tick found Message visible on its last call.
        /// </summary>
        public static bool pauseFlag;
        /// <summary>
        /// Ship templates shared as a static by every Board; crystals in battle get Clone() copies
        /// from here.
        /// </summary>
        public static Ship[] Ship;
        /// <summary>
        /// Builds the sprites, labels and ship templates once. size_x and size_y only set
        /// BoardSize, which the tile helpers use.
        /// </summary>
        public Board (int size_x, int size_y)
        {
            CrystalsOffsetLeft = new Vector2 (128, 96);
            CrystalsOffset = new Vector2 (428, 96);
            BoardSize = new Vector2i (size_x, size_y);
            Background = ClassTool.TiledSpriteFromFile ("/Application/assets/board.png", 1, 1);
            CrystalHighlight = ClassTool.TiledSpriteFromFile ("/Application/assets/crystal_highlight.png", 1, 1);
            CrystalHighlight.BlendMode = BlendMode.Additive;
            CrystalHighlight.CenterSprite ();
            CrystalLockon = ClassTool.TiledSpriteFromFile ("/Application/assets/lockon.png", 1, 1);
            CrystalLockon.BlendMode = BlendMode.Additive;
            CrystalLockon.CenterSprite ();
            for (var a = 0; a < Info.Count (); a++) {
                Info[a] = ClassTool.TiledSpriteFromFile ("/Application/assets/info"+(a+1)+".png", 1, 1);
                Info[a].Position = new Vector2 (480, 272);
                Info[a].CenterSprite ();
                Info[a].Visible = false;
            }
            // Only indexes 0 to 10 and 20 are filled. Encount clones Ship[shipNo] for the ship
            // numbers a stage lists, so those numbers must name a filled slot, and
            // Game.MAX_SHIP_COUNT must exceed 20 for the last assignment.
            Ship = new Ship[Game.MAX_SHIP_COUNT];
            // Slot 0 is the player's template. Its weapons are added in the order BOOST, GUN,
            // MISSILE2, and UpdateInput selects WpnNo 0, 1 and 2 for boost, shot and missile.
            Ship[0] = new Ship ();
            Ship [0].Kane = 40;
            Ship [0].Turn = 05;
            Ship [0].AddAttack (Weapon.BOOST);
            Ship [0].AddAttack (Weapon.GUN);
            Ship [0].AddAttack (Weapon.MISSILE2);
            Ship [0].Life = 1000;
            // Names and comments are looked up here with the current Game.Lang, so they keep that
            // language until a new Board is built.
            Ship [0].Name = Game.msg [35, Game.Lang];
            Ship [0].Armor = 0;
            Ship [0].Lock = false;
            Ship [0].hitSize = 24;
            Ship [0].Comment = Game.msg [24, Game.Lang];
            Ship[1] = new Ship ();
            Ship [1].Kane = 50;
            Ship [1].Turn = 05;
            Ship [1].Life =10;
            Ship [1].AddAttack (Weapon.GATLING);
            Ship [1].AddAttack (Weapon.KAMIKAZE);
            Ship [1].Name = Game.msg [36, Game.Lang];
            Ship [1].Lock = false;
            Ship [1].Comment = Game.msg [25, Game.Lang];
            Ship [1].hitSize = 14;
            // Tai picks the spawn layout in Encount: 0 scatters the ship, 1 places the wave on one
            // random bearing, and 2 spaces the wave around a circle.
            Ship [1].Tai = 2;
            Ship [1].movePattern = MovePattern.FLY;
            Ship[2] = new Ship ();
            Ship [2].Kane = 600;
            Ship [2].Turn = 20;
            Ship [2].Life = 300;
            Ship [2].AddAttack (Weapon.CANNON);
            Ship [2].AddAttack (Weapon.BOM);
            Ship [2].AddAttack (Weapon.SHIELD);
            Ship [2].Armor = 5;
            Ship [2].hitSize = 58;
            Ship [2].Lock = false;
            Ship [2].Name = Game.msg [37, Game.Lang];
            Ship [2].Comment = Game.msg [26, Game.Lang];
            Ship [2].Tai = 1;
            Ship[3] = new Ship ();
            Ship [3].Kane = 400;
            Ship [3].Turn = 28;
            Ship [3].Life = 500;
            Ship [3].AddAttack (Weapon.CANNON);
            Ship [3].AddAttack (Weapon.LASER);
            Ship [3].AddAttack (Weapon.REPAIR);
            Ship [3].Name = Game.msg [38, Game.Lang];
            Ship [3].Comment = Game.msg [27, Game.Lang];
            Ship[3].movePattern = MovePattern.TAIRETU;
            Ship [3].Tai = 1;
            Ship[4] = new Ship ();
            Ship [4].Kane = 600;
            Ship [4].Turn = 48;
            Ship [4].Life = 500;
            Ship [4].Armor = 7;
            Ship [4].AddAttack (Weapon.BIGCANNON);
            Ship [4].AddAttack (Weapon.PARALYSIS);
            Ship [4].AddAttack (Weapon.MLASER);
            Ship [4].Name = Game.msg [39, Game.Lang];
            Ship [4].Comment = Game.msg [28, Game.Lang];
            Ship[4].TrialLock=true;
            Ship [4].Tai = 1;
            Ship[5] = new Ship ();
            Ship [5].Kane = 500;
            Ship [5].Turn = 20;
            Ship [5].Life = 400;
            Ship [5].AddAttack (Weapon.MISSILE);
            Ship [5].AddAttack (Weapon.REPAIR);
            Ship [5].AddAttack (Weapon.AIRCRAFT);
            Ship [5].Name = Game.msg [40, Game.Lang];
            Ship [5].Comment = Game.msg [29, Game.Lang];
            Ship[5].movePattern = MovePattern.TAIRETU;
            Ship [5].Tai = 1;
            Ship[6] = new Ship ();
            Ship [6].Kane = 100;
            Ship [6].Turn = 10;
            Ship [6].Life = 50;
            Ship [6].AddAttack (Weapon.GATLING);
            Ship [6].AddAttack (Weapon.MISSILE);
            Ship [6].AddAttack (Weapon.TORPEDO);
            Ship [6].Name = Game.msg [41, Game.Lang];
            Ship [6].Comment = Game.msg [30, Game.Lang];
            Ship [6].Tai = 2;
            Ship [6].TrialLock=true;
            Ship [6].movePattern = MovePattern.FLY;
            Ship[7] = new Ship ();
            Ship [7].Kane = 70;
            Ship [7].Turn = 5;
            Ship [7].Life = 60;
            Ship [7].AddAttack (Weapon.GATLING);
            Ship [7].AddAttack (Weapon.MISSILE);
            Ship [7].AddAttack (Weapon.KAMIKAZE);
            Ship [7].Name = Game.msg [42, Game.Lang];
            Ship [7].TrialLock=true;
            Ship [7].Comment = Game.msg [31, Game.Lang];
            Ship [7].Tai = 1;
            Ship [7].movePattern = MovePattern.TAIRETU;
            Ship [8] = new Ship ();
            Ship [8].Kane = 20;
            Ship [8].Turn = 8;
            Ship [8].Life = 130;
            Ship [8].AddAttack (Weapon.GATLING);
            Ship [8].AddAttack (Weapon.PARALYSIS);
            Ship [8].Name = Game.msg [43, Game.Lang];
            Ship [8].TrialLock=true;
            Ship [8].Comment = Game.msg [32, Game.Lang];
            Ship [8].Tai = 1;
            Ship [8].movePattern = MovePattern.TAIRETU;
            Ship [9] = new Ship ();
            Ship [9].Kane = 1000;
            Ship [9].Turn = 58;
            Ship [9].Life = 1100;
            Ship [9].AddAttack (Weapon.MLASER);
            Ship [9].AddAttack (Weapon.AIRCRAFT);
            Ship [9].AddAttack (Weapon.BOM);
            Ship [9].AddAttack (Weapon.ROUND);
            Ship [9].Armor = 5;
            Ship [9].Name = Game.msg [44, Game.Lang];
            Ship [9].TrialLock=true;
            Ship [9].Comment = Game.msg [33, Game.Lang];
            Ship [9].Tai = 1;
            Ship [9].hitSize = 80;
            Ship [9].movePattern = MovePattern.STOP;
            Ship [10] = new Ship ();
            Ship [10].Kane = 1200;
            Ship [10].Turn = 28;
            Ship [10].Life = 1300;
            Ship [10].Armor = 3;
            Ship [10].AddAttack (Weapon.BIGCANNON);
            Ship [10].AddAttack (Weapon.LASER);
            Ship [10].AddAttack (Weapon.KAITEN);
            Ship [10].Name = Game.msg [45, Game.Lang];
            Ship [10].TrialLock=true;
            Ship [10].Comment = Game.msg [34, Game.Lang];
            Ship [10].Tai = 1;
            Ship [10].movePattern = MovePattern.TAIRETU;
            Ship [10].hitSize = 80;
            Ship [20] = new Ship ();
            Ship [20].Kane = 0;
            Ship [20].Turn = 10000;
            Ship [20].Life = 400;
            Ship [20].Name = "";
            Ship [20].movePattern = MovePattern.STOP;
            Crystals = new System.Collections.Generic.List<Crystal> ();
            PlusScoreLabels = new System.Collections.Generic.List<PlusScoreLabel> ();

            Font font = new Font ("/Application/assets/b.ttf", 32, FontStyle.Regular);
            FontMap fontMap = new FontMap (font, 512);
            // Crystals and score labels are made in pairs that share the 32-point font map.
            // AttackTick moves PlusScoreLabels[i] while walking Crystals, so the two lists must
            // stay the same length.
            for (var i = 0; i < 7; ++i) {
                var label = new PlusScoreLabel ();
                label.SetFont (fontMap);
                PlusScoreLabels.Add (label);
                var crystal = new Crystal(fontMap);
                crystal.Ship=Ship[0];
                crystal.No = i;
                Crystals.Add (crystal);
            }
            WeaponLabel = new Label (){ Text = "" };
            WeaponLabel.FontMap = fontMap;
            WeaponLabel.Position = new Vector2 (480, 64);
            WeaponLabel.Color = ClassTool.Color (216, 216, 216, 155);
            WeaponLabel.HeightScale = 1.0f;
            WeaponLabel.Visible = false;

            ScoreLabel = new Label (){ Text = "SCORE:0" };
            // ScoreLabel gets its own 24-point font map; the 32-point one above stays with the
            // crystals, score labels and WeaponLabel.
            font = new Font ("/Application/assets/b.ttf", 24, FontStyle.Regular);
            fontMap = new FontMap (font, 512);
            ScoreLabel.FontMap = fontMap;
            ScoreLabel.Position = new Vector2 (150, 512);
            ScoreLabel.Color = ClassTool.Color (255, 255, 255, 255);
            ScoreLabel.HeightScale = 1.0f;
            WaterTile = ClassTool.UnicolorSprite ("Water", 8, 32, 32 * 6, 32 * 3);
            WaterTile.Position = new Vector2 (293, 49);
            WaterTileBaseScale = new Vector2 (132.0f / 576, 0.6617647f) * 32;
            WaterTile.Scale = WaterTileBaseScale;
            WaterTile.Quad.Centering (new Vector2 (0.0f, 0.0f));

            SpriteList = ClassTool.TiledSpriteListFromFile ("/Application/assets/water_meter_bg.png", 1, 1);
            // Fifty background tiles are scattered over a wide random field. Each is drawn at (Pos
            // - Disp) scaled by its depth, so tiles with different depths shift at different rates
            // as the camera moves. UpdateInput ticks all 50, which matches this array's length.
            StarTile = new SpriteTileEx[50];
            for (var j = 0; j < StarTile.Count (); j++) {
                StarTile [j] = ClassTool.TiledSpriteFromFileEx ("/Application/assets/water_meter_bg.png", 1, 1);
                StarTile [j].Pos = Game.Instance.Random.NextVector2Variable ();
                StarTile [j].Pos.X = StarTile [j].Pos.X * 10000;
                StarTile [j].Pos.Y = StarTile [j].Pos.Y * 10000;

                StarTile [j].Position = (StarTile [j].Pos - Disp) * StarTile [j].depth;
                SpriteList.AddChild (this.StarTile [j]);
            }
            // Clips the star layer to the screen rectangle.
            ScissorNode = new ScissorNode (0, 0, AppMain.rectScreen.Width, AppMain.rectScreen.Height);
            this.ScissorNode.AddChild (SpriteList);
            WaterTile.Scale = WaterTileBaseScale;
            Message = ClassTool.TiledSpriteFromFile ("/Application/assets/boardMessage.png", 1, 1);
            Message.Position = new Vector2 (480, 272);
            Message.CenterSprite ();
            NameLabel = new Label (){ Text = "0" };
            NameLabel.FontMap = Game.UIFontMap;
            NameLabel.Position = new Vector2 (350, 434);

            this.WaterCanPanel = ClassTool.UnicolorSprite ("WaterCanPanel", 32, 32, 32, 160);
            WaterCanPanel.Position = new Vector2 (32 * 15.75f + 16, 32 * 7.5f);
            WaterCanPanel.Scale = new Vector2 (0.6145833f, 0.25735295f) * 32;
            WaterCanPanel.Visible = false;

            King = new King ();

            // Children are added in draw order: background and stars first, then shots, crystals,
            // life bars, score popups and particles, with the highlight, the HUD, King, Message,
            // Info and NameLabel on top.
            this.AddChild (Background);
            AddChild (this.ScissorNode);
          
            this.ShotManager = new ShotManager ();
            AddChild (this.ShotManager);

            foreach (var c in Crystals) {
                this.AddChild (c.Sprite);
            }
            foreach (var c in Crystals) {
                this.AddChild (c.LifeBar);
            }
            foreach (var l in PlusScoreLabels) {
                this.AddChild (l.ScoreLabel);
            }
            ParticleEffectsManager = new ClassTool.ParticleEffectsManager ();
            AddChild (ParticleEffectsManager);
            this.AddChild (this.CrystalHighlight);
            this.AddChild (this.CrystalLockon);
            this.AddChild (ScoreLabel);
            this.AddChild (King);
            AddChild (Message);
            for (var a = 0; a < Info.Count (); a++) {
                AddChild (Info[a]);
            }
            this.AddChild (NameLabel);
        }
        /// <summary>
        /// Pause-menu Yes: plays a sound when effects are on and goes to the map without calling
        /// Win or GameOver, so no stage results are applied here.
        /// </summary>
        public void buttonMap(int index){
            if (Game.SeFlag) {
                ClassTool.SoundSystem.Instance.Play ("noise_016.wav");
            };
            Game.Instance.GoMap (this);
        }
        /// <summary>
        /// Closes whatever message is up: hides all three Info panels, Message and NameLabel, and
        /// puts back the lone pause button on L. Tick resumes play on its next call because Message
        /// is no longer visible.
        /// </summary>
        public void buttonResume(int index){
            for (var a = 0; a < Info.Count (); a++) {
                Info[a].Visible = false;
            }
            ClassTool.ClearButton (this);
            NameLabel.Visible = false;
            Message.Visible = false;
            ClassTool.AddButton (this, 96, 480, 64, 64, buttonPause, 1, 0,0,GamePadButtons.L);
        }
        /// <summary>
        /// Shows the pause text and replaces the pause button with two: No resumes through
        /// buttonResume, and Yes leaves through buttonMap. Showing Message is what freezes play,
        /// because Tick skips the battle update while it is visible.
        /// </summary>
        public void buttonPause(int index){
            ShowMessage (Game.msg [18, Game.Lang]);
            ClassTool.ClearButton (this);
            ClassTool.AddButton (this, Game.ButtonNo, 160, 64, 64, buttonResume, Game.ButtonBack, 0,0,Game.UIFontMap,Game.msg[6,Game.Lang],GamePadButtons.Back);
            ClassTool.AddButton (this, Game.ButtonYes, 160, 64, 64, buttonMap, Game.ButtonEnter, 0,0,Game.UIFontMap,Game.msg[5,Game.Lang],GamePadButtons.Enter);
        }
        /// <summary>
        /// Shows only the panel and places the text over it at (180, 234); each caller sets up its
        /// own buttons afterwards.
        /// </summary>
        public void ShowMessage(string s){
            Message.Visible = true;
            NameLabel.Position = new Vector2 (180, 234);
            NameLabel.Text = s;
            NameLabel.Visible = true;
        }
        /// <summary>
        /// Prepares a new battle: clears score and flags, rebuilds the seven crystals and the
        /// upgrade levels, and restores the pause button. The start message is cleared by a
        /// sequence after 1.5 seconds. The statics player, Disp and the levels are overwritten
        /// here, so this must run before Tick.
        /// </summary>
        public void Refresh (int level)
        {
            NameLabel.Visible = false;
            Message.Visible = false;
            ScoreLabel.Text = "SCORE:0";
            PlusScore = 0;
            Game.Instance.Map.ScoreSabun = 0;
            WaterMode = false;
            Game.StopFlag=false;
            WaterValue = 0;
            King.DoMessage (King.SpriteStart);
            var s = new Sequence ();
            s.Add (new DelayTime (){ Duration = 1.5f });
            s.Add (new CallFunc (() => {
                King.ShowSprite(null);
                Game.StopFlag=false;
            }));
            RunAction (s);


            SelectedCrystal = null;
            CrystalHighlight.Visible = false;
            CrystalLockon.Visible = false;
            // f marks the first crystal, which becomes the player; e counts the others, so ShipNo
            // comes out 0 for Crystals[0] and 1 to 6 for the rest.
            int f = 0;
            int e = 0;
            for (int i = 0; i < 7; ++i) {
                var crystal = Crystals [i];
                crystal.Sprite.Visible = true;
                if (f == 0) {
                    crystal.Ship=Ship[0];
                    crystal.RandomizeType (0,0);
                    f=f+1;
                } else {
                    crystal.RandomizeType (1,0);
                    crystal.Hidden ();
                    e=e+1;
                   
                }
                crystal.ShipNo = e;
                var label = PlusScoreLabels [i];
                label.Clear ();
                // Every crystal gets a random start position scaled by 5000; the player's position
                // is reset to the origin right after the loop.
                crystal.pos=Game.Instance.Random.NextVector2Variable ();
                crystal.pos.X=crystal.pos.X*5000;
                crystal.pos.Y=crystal.pos.Y*5000;
            }
            player = Crystals [0];
            // The player is given a Clone of Ship[0] instead of the shared template.
            player.Ship = Ship [0].Clone ();
            player.Ship.Init ();
            player.RandomizeType (0,0);
            player.pos.X = 0;
           player.pos.Y = 0;
            // With Disp at -(480, 272), the player at world (0, 0) is drawn at (480, 272), the
            // point where Message and Info are centred.
            Disp=Vector2.Zero-new Vector2(480,272);
            IsTouch=false;
            WasTouch=false;
            Boost = Vector2.Zero;
            EncountCount = 0;
            prtDamage = 0;
            boostLevel = 0;
            prtLevel = 0;
            shotLevel = 0;
            missLevel = 0;
            // Only the first six slots of Shop.MyShipList are read, and null or out-of-range slots
            // are skipped. Each slot adds one level according to its No; for example, two slots
            // with No 1 give boostLevel 2.
            for (var i = 0; i < 6; ++i) {
                if (i < Shop.MyShipList.Count && Shop.MyShipList[i]!=null) {
                    switch (Shop.MyShipList[i].No) {
                        case 0:
                            prtDamage += 1;
                            break;
                        case 1:
                            boostLevel += 1;
                            break;
                        case 2:
                            prtLevel += 1;
                            break;
                        case 3:
                            // Each item 3 adds 120 life, and each item 4 adds 2 to Turn, which is
                            // also movement speed.
                            player.life = player.life + 120;
                            break;
                        case 4:
                            player.Turn = player.Turn + 2;
                            break;
                        case 5:
                            shotLevel += 1;
                            break;
                        case 6:
                            missLevel += 1;
                            break;
                    }
                }
            }
            // The pause button is restored first. On a first battle the tutorial below clears it
            // again and leaves a single OK button that leads to buttonResume, which puts the pause
            // button back.
            ClassTool.ClearButton (this);
            ClassTool.AddButton (this, 96, 480, 64, 64, buttonPause, 1, 0,0,GamePadButtons.L);
            // Game.data.Info[1] is set right away, so later calls of Refresh skip the tutorial
            // while that flag stays set.
            if (!Game.data.Info[1]) {
                InfoCount=1;
                ShowMessage (Game.msg[49,Game.Lang]);
                ClassTool.ClearButton (this);
                ClassTool.AddButton (this, Game.ButtonNo, 160, 64, 64, buttonResume, Game.ButtonEnter, 0,0,Game.UIFontMap,Game.msg[16,Game.Lang],GamePadButtons.Enter);
                Game.data.Info[1]=true;
                Info[0].Visible = true;
            }
        }

        /// <summary>
        /// Maps tile (x, y) to a point by dividing a 600 by 480 area evenly over BoardSize. Columns
        /// 0 and 1 use CrystalsOffsetLeft and the rest use CrystalsOffset, which leaves a 300-unit
        /// gap. With BoardSize.X of 6, x = 3 gives 300 + 428 = 728.
        /// </summary>
        public Vector2 GetPositionAtTile (int x, int y)
        {
            if (x < 2) {
                return new Vector2 (600.0f / BoardSize.X * x, 480.0f / BoardSize.Y * y) + CrystalsOffsetLeft;
            } else {
                return new Vector2 (600.0f / BoardSize.X * x, 480.0f / BoardSize.Y * y) + CrystalsOffset;
            }
        }

        /// <summary>
        /// Linear row-major search of Crystals for this exact instance. Returns (0, 0) when the
        /// crystal is not found, which is the same result as for the crystal at tile (0, 0).
        /// </summary>
        public Vector2i GetTilePosition (Crystal crystal)
        {
            for (int y = 0; y < BoardSize.Y; ++y) {
                for (int x = 0; x < BoardSize.X; ++x) {
                    if (crystal == Crystals [y * BoardSize.X + x]) {
                        return new Vector2i (x, y);
                    }
                }
            }
            return new Vector2i (0, 0);
        }

        /// <summary>
        /// Returns the crystal whose sprite is nearest and strictly within 100 units, comparing
        /// Sprite.Position and so working in screen space; returns null if none is that close.
        /// Hidden and dead crystals are included, and a tie keeps the earlier crystal.
        /// </summary>
        public Crystal GetCrystalAtPosition (Vector2 position)
        {
            float min = 100;
            Crystal result = null;
            foreach (var c in Crystals) {
                if (min > (position - c.Sprite.Position).Length ()) {
                    min = (position - c.Sprite.Position).Length ();
                    result = c;
                }
            }
            return result;
        }
        /// <summary>
        /// Matches a point against the weapon buttons that ChangeSelect lays out at (352 + 128a,
        /// 48). Returns the nearest slot within 48 units, or -1; slot 1 is centred at (480, 48).
        /// SelectedCrystal must be set.
        /// </summary>
        public int GetWpnAtPosition (Vector2 position)
        {
            float min = 48;
            int result =-1;
            for (var a = 0; a < SelectedCrystal.Ship.WpnNo.Count;a++) {
                if (min > (position - new Vector2 (352+a*128,48)).Length ()) {
                    min = (position - new Vector2 (352+a*128,48)).Length ();
                    result = a;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns null outside the board. Inside, it reads Crystals[y * BoardSize.X + x], so the
        /// list needs at least BoardSize.X * BoardSize.Y entries.
        /// </summary>
        public Crystal GetCrystalAtTile (int x, int y)
        {
            if (x < 0 || x >= BoardSize.X) {
                return null;
            }
            if (y < 0 || y >= BoardSize.Y) {
                return null;
            }
            return Crystals [y * BoardSize.X + x];
        }

        /// <summary>
        /// Builds a deferred action: the crystal is looked up when the action runs, not when it is
        /// made. Running it queues seven fall actions, adds seven to ShuffleSteps and hides the
        /// crystal.
        /// </summary>
        public ActionBase MakeGameOverDestroyCrystalAction (int x, int y)
        {
            return new CallFunc (() =>		{
                var crystal = GetCrystalAtTile (x, y);
                for (var p = 0;p<7;p++){
                    crystal.QueueFallAction();
                    crystal.ShuffleSteps++;
                }
                crystal.Visible=false;
            });
        }
        /// <summary>
        /// Deferred like MakeGameOverDestroyCrystalAction. The burst grows with SubType: SubType 1
        /// gives 7 plus Next() % 4 particles at scale 1.5. Setting Quad.S to zero then collapses
        /// the crystal's sprite quad.
        /// </summary>
        public ActionBase MakeExplodeCrystalAction (int x, int y)
        {
            return new CallFunc (() => {
                var crystal = GetCrystalAtTile (x, y);

                var TempPos=crystal.Sprite.Quad.Center+Vector2.UnitX*-8;

                var count = 4+crystal.SubType*3 + Game.Instance.Random.Next () % 4;
                var scale = 1+crystal.SubType*0.5f;
                Game.Instance.Board.ParticleEffectsManager.AddParticlesBurst (count, TempPos, Vector2.UnitY * 1.5f, crystal.GetTypeColor (), 2.0f,scale);
                crystal.Sprite.Quad.S=Vector2.Zero;
            });
        }

        /// <summary>
        /// Ends a won battle. StopFlag freezes play at once, the battle score is banked, and
        /// ScoreUpdate settles the stages and saves; after 3.5 seconds the map starts and shows the
        /// result. Outside hard mode the selected stage also gets AddLife(-50, 0) before the
        /// settlement, so that change is saved with it.
        /// </summary>
        public void Win(){
            var conq = false;
            Game.StopFlag = true;
            ClassTool.ClearButton (this);
            Game.data.score += PlusScore;
            Game.Instance.Map.ScoreSabun += PlusScore;
            if(!Game.hard){
                Game.Instance.Map.SelectStage.AddLife (-50, 0);
            }
            var revenue = ScoreUpdate (ref conq);
            // conq stays true only when every stage has Type 0 at settlement; that case shows the
            // game-over sprite instead of victory, ahead of the reset below.
            if (conq) {
                King.DoMessage (King.SpriteGameOver);
            } else {
                King.DoMessage (King.SpriteVictory);
            }
            if (Game.SeFlag) {
                ClassTool.SoundSystem.Instance.Play ("magic_017.wav");
            }
            var s1 = new Sequence ();
            s1.Add (new DelayTime (){ Duration = 3.5f });
            // StartMap runs in its own step ahead of the message step, so the map's message and OK
            // button are set after it has run.
            s1.Add (new CallFunc (() => {
                Game.Instance.StartMap();
            }));
            s1.Add (new CallFunc (() => {
                // A full conquest sets AllClear, resets the game and saves it after the map has
                // started.
                if(conq){
                    Game.data.AllClear=true;
                    Game.Reset();
                    Game.Save();
                    Game.Instance.Map.ShowMessage(Game.msg[23,Game.Lang]);
                }else if(Game.hard){
                    Game.Instance.Map.ShowMessage (Game.msg[1,Game.Lang]+" +"+ Game.msg[47,Game.Lang] +PlusScore.ToString ());
                }else{
                    Game.Instance.Map.ShowMessage (Game.msg[1,Game.Lang]+" +"+ Game.msg[46,Game.Lang] + revenue.ToString () +" +"+ Game.msg[47,Game.Lang] +PlusScore.ToString ());
                }
                ClassTool.ClearButton (Game.Instance.Map);
                ClassTool.AddButton (Game.Instance.Map, Game.ButtonNo, 160, 64, 64, Game.Instance.Map.buttonMessageOk, Game.ButtonEnter,0,0,Game.UIFontMap,Game.msg[16,Game.Lang],GamePadButtons.Enter);
            }));
            RunAction (s1);
        }
        /// <summary>
        /// Settles every stage after a battle: each gets AddLife(5, its Type), and Type-0 stages
        /// add their Seisan to the sum. conq is cleared if any stage has another Type. Two Type-0
        /// stages with Seisan 30 and 50 return 80. The sum is banked only outside hard mode but is
        /// returned in both modes, and the stage list is stored in Game.data and saved.
        /// </summary>
        public int ScoreUpdate(ref bool conq){
            var sum=0;
            conq=true;
            foreach (Stage s in Map.Stages) {
                s.AddLife (5, s.Type);
                if(s.Type==0){
                    sum += s.Seisan; 
                }else{
                    conq=false;
                }
            }
            if(!Game.hard){
                Game.Instance.Map.ScoreSabun += sum;
                Game.data.score += sum;
            }
            Game.data.MyStageList = Map.Stages;
            Game.Save ();
            return sum;
        }
        public void Esc(){
        }

        /// <summary>
        /// Ends a lost battle. Every Type-0 stage takes AddLife(-10, 1) before ScoreUpdate settles
        /// and saves. The defeat sprite shows, and after 3.5 seconds the map starts with the
        /// revenue message.
        /// </summary>
        public void GameOver (){
            var conq = false;
            Game.StopFlag = true;
            ClassTool.ClearButton (this);
            // The losses are applied before ScoreUpdate, which saves them.
            foreach (Stage s in Map.Stages) {
                if(s.Type==0){
                    s.AddLife (-10, 1);
                }
            }
            var revenue = ScoreUpdate (ref conq);

            King.DoMessage (King.SpriteDefeat);
            var s1 = new Sequence ();
            if (Game.SeFlag) {
                ClassTool.SoundSystem.Instance.Play ("noise_016.wav");
            }
            s1.Add (new DelayTime (){ Duration = 3.5f });
            s1.Add (new CallFunc (() => {
                Game.Instance.StartMap();
            }));
            s1.Add (new CallFunc (() => {
                Game.Instance.Map.ShowMessage (Game.msg[1,Game.Lang]+" +"+ Game.msg[46,Game.Lang] + revenue.ToString ());
                ClassTool.ClearButton (Game.Instance.Map);
                ClassTool.AddButton (Game.Instance.Map, Game.ButtonNo, 160, 64, 64, Game.Instance.Map.buttonMessageOk, Game.ButtonEnter,0,0,Game.UIFontMap,Game.msg[16,Game.Lang],GamePadButtons.Enter);
            }));
            RunAction (s1);
        }
        /// <summary>
        /// Per-frame entry. While Message is visible, only buttons are polled and pauseFlag is set.
        /// Otherwise, with StopFlag set the crystals are only redrawn at their world positions;
        /// with it clear, snow is topped up, AttackTick runs before UpdateInput, and WaitCount
        /// counts down.
        /// </summary>
        public void Tick(float dt){
            if(Message.Visible){
                var data = Input2.Touch00;
                WasTouch = IsTouch;
                IsTouch = data.Down;
                var pos = data.Pos;
                var cameraPos = Game.Instance.GameScene.Camera.NormalizedToWorld (pos);
                var crystal = GetCrystalAtPosition (cameraPos);
                var padData = GamePad.GetData (0);
                if(!Game.StopFlag){
                    ClassTool.UpdateButton ((int)cameraPos.X, (int)cameraPos.Y, IsTouch, padData);
                }
                    
                Board.pauseFlag = true;
            }else{
                Board.pauseFlag = false;

                ClassTool.SoundSystem.Instance.Tick ();
                if (Game.StopFlag) {
                    // UpdateInput is not called while stopped, so Disp stays fixed and this only
                    // keeps sprites at pos - Disp.
                    foreach (Crystal p in Crystals) {
                        p.Sprite.Position = p.pos - Disp;
                    }
                } else {
                    // Adds one snow particle per frame while fewer than 550 particles are active,
                    // at a random vector scaled by 5000.
                    if (ParticleEffectsManager.ActiveParticles < 550) { 
                        var v = Game.Instance.Random.NextVector2Variable ();
                        ParticleEffectsManager.AddParticleSnow (v * 5000, Vector2.Zero, ClassTool.Color (155, 155, 255, 255),1);
                    }
                    AttackTick ();
                    UpdateInput (dt);
                    WaitCount--;
                }
            }
        }
        /// <summary>
        /// Spawns the next wave once no Type-1 crystal is alive; if EncountCount has reached the
        /// length of the stage's EnemyShipList, the battle is won instead. Type-1 crystals are
        /// reused in list order: the first gets the wave's lead ship from EnemyShipList, and later
        /// ones get its EnemySubShipList entry.
        /// </summary>
        public void Encount(){
            bool noEnemy = true;
            foreach (Crystal c in Crystals) {
                if (c.life > 0 && c.Type == 1) {
                    noEnemy = false;
                    break;
                }
            }
            if (noEnemy) {
                if (Game.Instance.Map.SelectStage.EnemyShipList.Count <= EncountCount) {
                        Win ();
                } else {
                    var j = 0;
                    float waveAngle=ClassTool.Rnd (ClassTool.wPi);
                    foreach (Crystal cr in Crystals) {
                        if (cr.Type == 1) {
                            int shipNo;
                            // A null list entry skips this crystal without counting it. A ship
                            // number of -1 ends the wave early, and EncountCount still advances
                            // after the loop.
                            if (j == 0 && Game.Instance.Map.SelectStage.EnemyShipList[EncountCount] != null || j >= 1 && Game.Instance.Map.SelectStage.EnemySubShipList[EncountCount] != null) {
                                if (j == 0) {
                                    shipNo = Game.Instance.Map.SelectStage.EnemyShipList[EncountCount].No;
                                } else {
                                    shipNo = Game.Instance.Map.SelectStage.EnemySubShipList[EncountCount].No;
                                }
                                if (shipNo == -1) {
                                    break;
                                }
                                // Each spawned enemy gets a Clone of the template, so Ship must
                                // hold a ship at that number.
                                cr.Ship = Ship [shipNo].Clone ();
                                cr.RandomizeType (1, shipNo);
                                switch (cr.Ship.Tai) {
                                    case 0:
                                        // Tai 0 scatters around the world origin, not around the
                                        // player.
                                        cr.pos=Game.Instance.Random.NextVector2Variable ();
                                        cr.pos.X=cr.pos.X*2000;
                                        cr.pos.Y=cr.pos.Y*2000;
                                        break;
                                    // Tai 1 places the whole group on one shared random angle,
                                    // waveAngle, at distance 2000 from the player, with jitter of up
                                    // to 700.
                                    case 1:
                                        cr.pos = player.pos + ClassTool.AddArrow (waveAngle,2000)+ Game.Instance.Random.NextVector2Variable ()*700;
                                        break;
                                    case 2:
                                        // Tai 2 spaces the wave at distance 1000 around the
                                        // player, stepping the angle by wPi divided by the wave's
                                        // count; with a count of 4, crystal j sits at angle j *
                                        // wPi / 4.
                                        cr.pos = player.pos + ClassTool.AddArrow ((j*ClassTool.wPi/Game.Instance.Map.SelectStage.EncountList[EncountCount]),1000);
                                        break;
                                }
                                j++;
                                // When the wave's count, EncountList[EncountCount], is reached,
                                // the wave index advances and spawning stops. If the crystals run
                                // out first, the index advances after the loop.
                                if (j >= Game.Instance.Map.SelectStage.EncountList[EncountCount]) {
                                    EncountCount++;
                                    return;
                                }
                            }
                        }
                    }
                    EncountCount++;
                }
            }
        }
        /// <summary>
        /// Picks the next crystal to act by counting down every crystal's Turn counter, for up to
        /// 100 steps. At the first step where a living crystal reaches zero or below, the earliest
        /// such crystal in list order is selected and refilled. If none does within 100 steps,
        /// SelectedCrystal stays null. This is the same Turn field that UpdateInput reads as the
        /// player's step size.
        /// </summary>
        public void Turn(){
            SelectedCrystal = null;
            for (int r = 0; r < 100; r++) {
                foreach (Crystal c in Crystals) {
                    c.Turn--;
                }
                foreach (Crystal c in Crystals) {
                    if (c.Turn <= 0&&c.life>0) {
                        SelectedCrystal = c;
                        // The counter is refilled by 70 plus the ship's Turn. Turn 5 waits 75
                        // steps. Ship 20 waits 10070, so it rarely acts.
                        c.Turn+=70+c.Ship.Turn;
                        break;
                    }
                }
                foreach (Crystal c in Crystals) {
                }
                if (SelectedCrystal != null) break;
            }
        }
        /// <summary>
        /// Selects the next crystal through Turn. A crystal with Para set is Reset and passed over
        /// once; the second pick is not checked for Para. For the player, buttons for its ship's
        /// weapons are shown left to right at the positions GetWpnAtPosition expects, with the
        /// current one enlarged; for other crystals all buttons are hidden.
        /// </summary>
        public void ChangeSelect(){
            Turn ();
            if (SelectedCrystal == null) {
                return;
            }
            if(SelectedCrystal.Para){
                SelectedCrystal.Reset();
                Turn();
                if (SelectedCrystal == null) {
                    return;
                }
            }
            SelectedCrystal.Reset ();
            if (SelectedCrystal.Type == 0) {
                for (var a = 0; a < WeaponButton.Count (); a++) {
                    WeaponButton [a].Visible = false;
                    WeaponButton [a].Scale = new Vector2 (1F, 1F);
                }
                var i = 0;
                foreach (Weapon w in SelectedCrystal.Ship.WpnNo) {
                    // WeaponButton is indexed by the weapon's byte value, while the slot i sets
                    // the position and tile column, so WeaponButton needs an entry for every
                    // weapon value a ship can carry.
                    var t = (byte)w;
                    WeaponButton [t].Visible = true;
                    WeaponButton [t].TileIndex2D = new Vector2i (i, 3);
                    WeaponButton [t].Position = new Vector2 (352 + i * 128, 48);
                    i++;
                }
                WeaponButton [(byte)SelectedCrystal.Ship.WpnNo [SelectedCrystal.WpnNo]].Scale = new Vector2 (1.2F, 1.2F);
                SelectWeapon();
            } else {
                for (var a = 0; a < WeaponButton.Count (); a++) {
                    WeaponButton [a].Visible = false;
                }
                    SetSelectRing (false, false);
            }
            CrystalHighlight.Position = SelectedCrystal.pos;
            CrystalHighlight.Visible = true;
        }

        /// <summary>
        /// Runs combat for one frame in a fixed order: colours are reset, each crystal's AttackTick
        /// runs, Encount checks for a new wave, and then liveness decides between GameOver and Win.
        /// </summary>
        public void AttackTick()
        {
            bool playerAlive = false;
            bool enemyAlive = false;
            int i = 0;
            foreach (Crystal c in Crystals) {
                c.InitColor ();
            }
            foreach(Crystal c in Crystals) {
                c.AttackTick ();
            }
            Encount ();
            foreach (Crystal c in Crystals) {
                if (c.Type == 0 && c.life > 0) {
                    playerAlive = true;
                }
                if (c.Type == 1 && c.life > 0) {
                    enemyAlive = true;
                }
                PlusScoreLabels [i].Move ();
                i++;
            }
            // Both checks run every tick; a battle already ended this tick (Win from Encount after
            // the last wave, or GameOver) has set StopFlag, so it is not ended again.
            if (!playerAlive && !Game.StopFlag) {
                GameOver ();
            }
            if (!enemyAlive && !Game.StopFlag) {
                Win ();
            }
            ScoreLabel.Text="SCORE:"+ PlusScore.ToString ()+"   LIFE:"+ player.life;

        }
        /// <summary>
        /// Advances to the next actor through ChangeSelect, which must leave SelectedCrystal
        /// non-null. A computer crystal gets a random weapon index and a random lock-on target from
        /// any of the seven crystals; the weapon label is then hidden and the wait before it acts
        /// is set.
        /// </summary>
        public void NextCrystal ()
        {
            ChangeSelect ();
            if (SelectedCrystal.Type != 0) {
                if (SelectedCrystal.Ship.WpnNo.Count > 0) {
                    for (var a = 0; a <90;a++){
                        SelectedCrystal.WpnNo = Game.Instance.Random.Next ()%SelectedCrystal.Ship.WpnNo.Count;
                        SelectWeapon();
                        SelectedCrystal.lockonGear =Crystals[Game.Instance.Random.Next ()%Crystals.Count];
                        break;
                    }
                }
                
                SetSelectRing (false, false);
                WeaponLabel.Visible = false;
                WaitCount = 110; //CPUの思考時間
            }
        }

        public void SetSelectRing (bool left, bool right)
        {
        }

        /// <summary>
        /// Shows the name of SelectedCrystal's current weapon and sets ShipSelectMode: 1 for REPAIR
        /// and SHIELD, 2 for AIRCRAFT, and 0 for any other weapon, whose enum name is shown.
        /// </summary>
        public void SelectWeapon ()
        {
            var s = "";
            switch (SelectedCrystal.Ship.WpnNo [SelectedCrystal.WpnNo]) {
                case Weapon.REPAIR:
                    s = "REPAIR";
                    ShipSelectMode = 1;
                    SetSelectRing(true,false);
                    break;
                case Weapon.SHIELD:
                    s = "SHIELD";
                    ShipSelectMode = 1;
                    SetSelectRing(true,false);
                    break;
                    case Weapon.AIRCRAFT:
                    s = "AIRCRAFT";
                    ShipSelectMode = 2;
                    SetSelectRing(true,false);
                    break;
                default:
                    s = SelectedCrystal.Ship.WpnNo [SelectedCrystal.WpnNo].ToString ();
                    ShipSelectMode = 0;
                    SetSelectRing(false,true);
                    break;
            }
            // Roughly centres the text on x = 480 at 8 units per character: REPAIR, with 6
            // letters, starts at 480 - 48 - 3 = 429.
            WeaponLabel.Position = new Vector2 (480 - s.Length * 8-3,80);
            WeaponLabel.Visible = true;
            WeaponLabel.Text = s;
        }
        /// <summary>
        /// Handles one frame of player control and camera. It ticks the stars and other crystals
        /// and runs the tutorial steps. It then applies stick moves, dodge, boost and button
        /// attacks, followed by touch drag, flick and tap, boost drift and the camera. cameraPos is
        /// the touch point in screen space; adding Disp gives the world point.
        /// </summary>
        public void UpdateInput(float dt)
        {
            var data = Input2.Touch00;
            WasTouch = IsTouch;
            IsTouch = data.Down;
            var pos = data.Pos;
            var cameraPos = Game.Instance.GameScene.Camera.NormalizedToWorld (pos);
            for (var i=0;i<50;i++){
                StarTile [i].Tick ();
            }
            float nearestDistance = 2000;
            Crystal nearestEnemy=null;
            foreach (Crystal c in Crystals) {
                if (c != player) {
                    c.CpuTick ();
                    // Tracks the nearest living enemy within 2000. If there is none, nearestDistance
                    // stays 2000 and nearestEnemy stays null.
                    if((c.pos -player.pos).Length ()<nearestDistance && c.life>0){
                        nearestDistance=(c.pos -player.pos).Length ();
                        nearestEnemy=c;
                    }
                }
                // Sprites are placed before the player moves below, so each frame draws the player
                // at the position it had before this call's movement.
                c.Sprite.Position = c.pos - Disp;
                
            }

            // Step 2 is checked before step 1 can advance, and Tick skips this method while
            // Message is visible, so the third panel appears only after the second has been
            // dismissed.
            if(InfoCount==2){
                InfoCount=3;
                ShowMessage (Game.msg[50,Game.Lang]);
                ClassTool.ClearButton (this);
                ClassTool.AddButton (this, Game.ButtonNo, 160, 64, 64, buttonResume, Game.ButtonEnter, 0,0,Game.UIFontMap, Game.msg[16,Game.Lang],GamePadButtons.Enter);
                Info[2].Visible = true;
            }
            if(nearestDistance<500 && InfoCount==1){
                InfoCount=2;
                ShowMessage (Game.msg[11,Game.Lang]);
                ClassTool.ClearButton (this);
                ClassTool.AddButton (this, Game.ButtonNo, 160, 64, 64, buttonResume, Game.ButtonEnter, 0,0,Game.UIFontMap, Game.msg[16,Game.Lang],GamePadButtons.Enter);
                Info[1].Visible = true;
            }
            Keep = false;

            var padData = GamePad.GetData (0);

            // Analog Y is negated so that pushing up gives a positive Y; a pressed d-pad direction
            // overrides that axis with 1 or -1.
            var stick = new Vector2(padData.AnalogLeftX,-padData.AnalogLeftY);
            if ((padData.Buttons & GamePadButtons.Right) != 0) {
                stick.X = 1;
            }
            if ((padData.Buttons & GamePadButtons.Left) != 0) {
                stick.X = -1;
            }
            if ((padData.Buttons & GamePadButtons.Up) != 0) {
                stick.Y = 1;
            }
            if ((padData.Buttons & GamePadButtons.Down) != 0) {
                stick.Y = -1;
            }


            if(stick.X!=0||stick.Y!=0){
                Board.Keep = true; //暴発防止
                float step = player.Turn;
                //パワー表現
                if (player.Para) {
                    player.pos.X += stick.X;
                    player.acc = stick;
                    player.pos.Y += stick.Y;
                }else if(stick.Length()<0.5f){
                    player.pos.X += stick.X * step*2;
                    player.acc = stick * step*2;
                    player.pos.Y += stick.Y * step*2;
                }else{
                    stick = stick.Normalize ();
                    player.pos.X += stick.X * step;
                    player.acc = stick * step;
                    player.pos.Y += stick.Y * step;
                }
                // Speed builds a camera lead in the direction of travel only while no enemy is
                // within 700.
                if(nearestDistance>700){
                    Speed.X += stick.X * step*2;
                    Speed.Y += stick.Y * step*2;
                }
                player.r+=ClassTool.Sabun (player.r,ClassTool.GetArrow (Vector2.Zero,stick),0.08f);
            }

            //緊急回避
            if ((padData.Buttons & GamePadButtons.Circle) != 0) {
                // Effects play only when KeepCount has run down to zero, and holding Circle keeps
                // refilling it, so one press plays them once. The next press plays them only after
                // KeepCount has counted back down from 10 while the button is released.
                if (KeepCount <= 0) {
                    //鳥の羽みたいなエフェクト
                    ParticleEffectsManager.BreakOut (stick * 15);
                    //ヒュンって音
                    if (Game.SeFlag) ClassTool.SoundSystem.Instance.Play ("pyoro21.wav");
                    //光るなにか
                    this.ShotManager.AddParticleFlick (player.pos, Vector2.Zero, ClassTool.Color (255, 255, 255, 255),5f,null);
                }
                KeepCount = 10;
            }
            if (KeepCount > 0) {
                Keep = false;
            }
            KeepCount--;

            //ブースト操作
            if ((padData.Buttons & GamePadButtons.Triangle) != 0) {
                if (LimitCount <= 0 && boostLevel>0) {
                    if (stick.X != 0 || stick.Y != 0) {
                        // The boost cooldown shortens with each boost upgrade. Level 1 gives 70
                        // ticks and level 6 gives 20; LimitCount drops once per UpdateInput call.
                        LimitCount = 80 - 10 * boostLevel;
                        // Level 1 at full right gives 113. The stick was normalised only for
                        // deflections of 0.5 or more, so a lighter tilt gives a weaker boost. The
                        // boost also makes the player lock on to itself with WpnNo 0 and turns it
                        // to face the boost.
                        Boost = stick * (boostLevel*8 + 105);
                        player.lockonGear = player;
                        player.WpnNo = 0;
                        player.Ship.Init ();
                        player.r=ClassTool.GetArrow(Vector2.Zero,Boost);
                    }
                }
            }
            //攻撃操作
            {
                
                // Square or Select aims 280 units ahead along the player's facing r. Both attacks
                // need lockonGear to be null, and the shot branch sets it, so the missile branch
                // fires only when shotLevel is 0.
                if ((padData.Buttons & GamePadButtons.Square) != 0||(padData.Buttons & GamePadButtons.Select) != 0) {
                    if (shotLevel > 0 && player.lockonGear == null) {
                        player.lockonGear = player;
                        player.WpnNo = 1;
                        player.AttackPos = player.pos +ClassTool.AddArrow(player.r,280);
                        player.Ship.Init ();
                    }
                    if (missLevel > 0 && player.lockonGear == null) {
                        player.lockonGear = player;
                        player.WpnNo = 2;
                        player.AttackPos = player.pos +ClassTool.AddArrow(player.r,280);
                        player.Ship.Init ();
                        // The lock-on marker is drawn at the target's screen position and shrinks
                        // from 1.5 to half that over 0.4 seconds before it hides.
                        CrystalLockon.Position = player.AttackPos - Disp;
                        CrystalLockon.Visible = true;
                        CrystalLockon.Scale = new Vector2 (1.5F, 1.5F);
                        var s = new Sequence ();
                        s.Add (new ScaleBy (new Vector2 (0.5F, 0.5F), 0.4F));
                        s.Add (new CallFunc (() => {
                            CrystalLockon.Visible = false;
                        }));
                        CrystalLockon.RunAction (s);
                    }
                }
            }
            LimitCount--;

            // A new press records StartPos and resets the tap state; OldPos starts here and then
            // trails the finger.
            if (IsTouch && !WasTouch) {
                StartPos = cameraPos;
                OldPos=StartPos;
                TouchCount = 0;
                MoveFlag = false;
                CrystalHighlight.Position = StartPos;
                CrystalHighlight.Visible = true;
            }

            if (IsTouch) {
                Board.Keep = true; //暴発防止
                //移動操作
                //投げ操作
                var drag = (cameraPos - StartPos) / 7;
            
                var step = drag.Length ();
                if (step > player.Turn) {
                    step = player.Turn;
                    // Once the cap is hit, this touch can no longer count as a tap on release.
                    MoveFlag = true;
                }
                if (drag.X != 0 || drag.Y != 0) {
                    drag = drag.Normalize ();
                  
                    //パワー表現
                    if (player.Para) {
                        player.pos.X += drag.X;
                        player.acc = drag;
                        player.pos.Y += drag.Y;
                    }else{
                        player.pos.X += drag.X * step;
                        player.acc = drag * step;
                        player.pos.Y += drag.Y * step;
                    }
                    if(nearestDistance>700){
                        Speed.X += drag.X * step*2;
                        Speed.Y += drag.Y * step*2;
                    }
                    player.r+=ClassTool.Sabun (player.r,ClassTool.GetArrow (Vector2.Zero,drag),0.08f);
                }
                TouchCount++;
                // The highlight stays small for the first 15 ticks, the same threshold that
                // separates taps and throws from holds.
                if (TouchCount < 15) {
                    CrystalHighlight.Scale = new Vector2 (0.1F, 0.1F);
                } else {
                    CrystalHighlight.Scale = new Vector2 (1F, 1F);
                }

                
            }

            //小技
            if (!IsTouch && WasTouch) {
               
                CrystalHighlight.Visible = false;
                // OldPos trails the finger by 1/20 per tick, so this measures recent motion rather
                // than the whole drag. flickSpeed above 10 needs more than 100 units of distance from
                // the trailing point.
                var flick = (cameraPos - OldPos ) / 10;
               

                    var flickSpeed = flick.Length ();
                    // A fast release after a short touch throws the player as a boost, while after
                    // a long touch it only plays the dodge effects, without changing KeepCount. A
                    // slow release counts as a tap only if the drag never hit the step cap and
                    // lasted under 15 ticks.
                    if (flickSpeed > 10) {
                        if (TouchCount < 15) {
                            //投げ
                            if (boostLevel > 0) {
                                if (flick.X != 0 || flick.Y != 0) {
                                    flick = flick.Normalize ();
                                    Boost = flick * (boostLevel*8 + 105);
                                }
                                player.lockonGear = player;
                                player.WpnNo = 0;
                                player.Ship.Init ();
                                player.r=ClassTool.GetArrow(Vector2.Zero,Boost);
                            }
                        } else {
                            flick = flick.Normalize ();
                            //鳥の羽みたいなエフェクト
                            ParticleEffectsManager.BreakOut (flick * 15);
                            //ヒュンって音
                            if (Game.SeFlag) ClassTool.SoundSystem.Instance.Play ("pyoro21.wav");
                            //光るなにか
                            this.ShotManager.AddParticleFlick (player.pos, Vector2.Zero,ClassTool.Color (255, 255, 255, 255),5f,null);
                        }
                        
                    } else if (MoveFlag==false && TouchCount < 15) {
                        //通常攻撃
                        if (shotLevel > 0 && player.lockonGear == null) {
                            player.lockonGear = player;
                            player.WpnNo = 1;
                            // Tap attacks aim at the world point under the finger, cameraPos +
                            // Disp, instead of ahead of the player.
                            player.AttackPos = cameraPos + Disp;
                            player.Ship.Init ();
                        }
                        
                        //ミサイル攻撃
                        if (missLevel > 0 && player.lockonGear == null) {
                            player.lockonGear = player;
                            player.WpnNo = 2;
                            player.AttackPos = cameraPos + Disp;
                            player.Ship.Init ();
                            CrystalLockon.Position = player.AttackPos - Disp;
                            CrystalLockon.Visible = true;
                            CrystalLockon.Scale = new Vector2 (1.5F, 1.5F);
                            var s = new Sequence ();
                            s.Add (new ScaleBy (new Vector2 (0.5F, 0.5F), 0.4F));
                            s.Add (new CallFunc (() => {
                                CrystalLockon.Visible = false;
                            }));
                            CrystalLockon.RunAction (s);
                        }
                    }
               
            }
            //滑り止め
            if (!IsTouch) {
                // While not touching, Boost is added to the position and then shrinks by a sixth,
                // so a boost of 113 moves 113, then 94.2, then 78.5 and so on, about 113 * 6 = 678
                // units in all.
                player.pos += Boost;
                player.acc=Boost;
                Boost = Boost - Boost / 6;
            }
            // An enemy within 900 pulls the camera lead 5 units per frame toward it, which shifts
            // the view toward the fight.
            if(nearestEnemy!=null&& nearestDistance<=900){
                var toEnemy =(nearestEnemy.pos -player.pos)/2;
                toEnemy = toEnemy.Normalize ();
                Speed.X += toEnemy.X * 5;
                Speed.Y += toEnemy.Y * 5;
            }

            //カメラ判定
            var lead =Speed.Length ();
            // The lead is clamped to a length of 236 while its direction is kept.
            if(lead>236){
                lead=236;
                Speed=Speed.Normalize ();
                Speed*=lead;
            }
            OldPos=OldPos+(cameraPos-OldPos)/20;
            // The camera eases toward player.pos - (480, 272) + Speed by a sixteenth of the gap
            // per call: a 160-unit gap closes by 10 units, then by about 9.4.
            Disp += (player.pos -Disp -new Vector2(480,272)+Speed)/16;
            if(!Game.StopFlag){
                ClassTool.UpdateButton ((int)cameraPos.X, (int)cameraPos.Y, IsTouch, padData);
            }
        }
    }
}
