/*
 * Runs the ship shop screen as a scene node with two modes. Outside buy mode, the player's six
 * ship slots are drawn as Items on a two-column grid. They can be dragged or picked with the pad,
 * then dropped to swap slots, or dropped off the grid to sell for half the cost. In buy mode the
 * BuyItems form a horizontal carousel driven by Scroll, and buttonOk either unlocks the centred
 * ship for five times its cost or puts it in the first empty slot. Tick drives each frame and ends
 * with UpdateInput, while SetButton rebuilds buttons and layout whenever the mode or selection
 * changes; slot edits go to LocalShipList, which Refresh points at MyShipList, and are stored
 * through Game.Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace PuzzleGameDemo
{
	public class Shop :Node
	{
	    public Vector2 ItemsOffset;
	    public SpriteList SpriteList;
        public SpriteTile Background;
		public SpriteTile ItemHighlight;
		public SpriteTile ItemLockon;
		public SpriteTile[] Info = new SpriteTile[3];
		public bool WasTouch = false;
	 	public bool IsTouch = false;
	 	public Vector2 TouchStart;
	 	public int BoardLockCount = 0;
	 	public int BoardLockTimerCountdown = 0;
		public int ComboCount = 0;
		public ScissorNode ScissorNode;
		public int WaterValue;
		public SpriteTile Background2;
		public SpriteTile Message;
		public SpriteTile RemoveItem;
        public Vector2 WaterTileBaseScale;
        public bool ShipSelectMode = false;
 		public bool WaterMode = false;
 		public Label StatusLabel;
		public SpriteTile SelectPanel;
		public int WaterNoTouchCounter = 0;
		public Item HintItem;
		public Sequence HintSequence;
		public int HintDelayCounter = 0;
		public Vector2 HintRestorePosition;
		/// <summary>
		/// Pad edge flags and cursor index for stepping through Items; each flag stays true while
		/// its direction is held, so one press moves the cursor one step.
		/// </summary>
		bool ActiveRight = false;
		bool ActiveLeft = false;
		int ActiveNo = 0;
		
        public Label ScoreLabel;
		public Label NameLabel;
		public Label BigNameLabel;
        public Item  SwapItem;
        public Item  SelectedItem;
        public Item oldSelectedItem;
        public Item NewItem;
        /// <summary>
        /// Screen position of tile (0, 0); every tile position, nearest-tile lookup and release
        /// snap adds or removes it.
        /// </summary>
        public Vector2 ItemsOffsetLeft = new Vector2(48+160, 16+80);
        public Vector2i BoardSize;
        public List<Item> Items;//ショップの上に並んでいるアイテムたち
        public List<Item> BuyItems;//EXTRAで表示されている購入したい武器
        public Item  ActiveItem;
		/// <summary>
		/// Saved fleet: one MyShip or null per slot, indexed by slot. Reset builds it with six
		/// slots and buttonMap writes LocalShipList back into it.
		/// </summary>
		public static List<MyShip> MyShipList;
		/// <summary>
		/// Working slot list edited by buy, sell and swap; Refresh points it at MyShipList.
		/// </summary>
		private static List<MyShip> LocalShipList;
		public Vector2i GridSize;
		public bool BuyMode = false;
		/// <summary>
		/// Carousel offset in pixels, 256 per ship; AddScroll is the change applied each frame and
		/// ScrollPoint the last touch x.
		/// </summary>
		public float Scroll = 0;
		public float AddScroll = 0;
		public float ScrollPoint = 0;
		/// <summary>
		/// Slot index of the item being moved or sold, or -1 when none is set or the item is off
		/// the grid.
		/// </summary>
		int SelectedTile;
		/// <summary>
		/// Frames left before a moved item's drop is resolved in Tick; 0 means no drop is pending.
		/// </summary>
		int autoMove = 0;
		FontMap map;
		int SlideCount = 0;
		
		/// <summary>
		/// Items gets two entries per row for size_y rows, so PositionReset needs size_y * 2 to be
		/// at least the six slots Reset creates. The price lines index BuyItems 0 to 6 directly, so
		/// at least seven ships must pass both count limits. Each price is then copied into that
		/// ship's Cost, which the buy, unlock and sell paths read.
		/// </summary>
		public Shop (int size_x, int size_y)
		{
			BoardSize = new Vector2i(size_x, size_y);
			GridSize = new Vector2i(240, 160);
			Reset();
			map = new FontMap(new Font("/Application/assets/b.ttf", 48, FontStyle.Regular), 512);
			
			Items = new List<Item>();
			for(int y = 0; y < size_y; y++) {
			for(int x = 0; x < 2; x++) {
				
				Item item = new Item(map);
				item.Ship = Board.Ship[0];
				Items.Add(item);
			}}
            BuyItems = new List<Item>();
            for(int i = 0; i < Board.Ship.Count() && i < Game.SHIP_COUNT; i++) {
                Item item = new Item(map);
                item.Ship = Board.Ship[i];
                item.buy = true;
                BuyItems.Add(item);
			}
            BuyItems[0].Kane = 500;
            BuyItems[1].Kane = 400;
            BuyItems[2].Kane = 600;
            BuyItems[3].Kane = 500;
            BuyItems[4].Kane = 1000;
            BuyItems[5].Kane = 900;
            BuyItems[6].Kane = 2000;
            for(int i = 0; i < Board.Ship.Count() && i < Game.SHIP_COUNT; i++) {
                Board.Ship[i].Cost = BuyItems[i].Kane;
            }
            NewItem = new Item(map);
            NewItem.Sprite.Visible = false;
            
            Message = ClassTool.TiledSpriteFromFile("/Application/assets/boardMessage.png", 1, 1);
            Message.Position = new Vector2(480, 272);
            Message.CenterSprite();
            
			Background = ClassTool.TiledSpriteFromFile("/Application/assets/boardShop.png", 1, 1);
            RemoveItem = ClassTool.TiledSpriteFromFile("/Application/assets/remove.png",1,1);
            RemoveItem.Position = new Vector2(480+126, 16+100);
            
            ScoreLabel = new Label();
			ScoreLabel.Text = "0";
			ScoreLabel.FontMap = Game.UIFontMap;
			ScoreLabel.Position = new Vector2(480+120, 400+66);
            ScoreLabel.Color = ClassTool.Color(116, 116, 116, 255);
            ScoreLabel.HeightScale = 1f;

            NameLabel = new Label();
			NameLabel.Text = "0";
			NameLabel.FontMap = Game.UIFontMap;
			NameLabel.Position = new Vector2(350, 498);
			
            BigNameLabel = new Label();
			BigNameLabel.Text = "0";
			BigNameLabel.FontMap = Game.UIFontMap;
			BigNameLabel.Position = new Vector2(350, 482);
            BigNameLabel.Color = ClassTool.Color(116, 116, 116, 100);
            BigNameLabel.Scale = new Vector2(2f, 2f);

            StatusLabel = new Label();
			StatusLabel.Text = "";
			map = new FontMap(new Font("/Application/assets/b.ttf", 24, FontStyle.Bold), 512);
			StatusLabel.FontMap = Game.UIFontMap;
			StatusLabel.Position = new Vector2(480+60, 256+4);
            StatusLabel.Color = ClassTool.Color(116, 116, 116, 255);
            StatusLabel.HeightScale = 1f;

			for(int i = 0; i < Info.Count(); i++)
			{
	            Info[i] = ClassTool.TiledSpriteFromFile("/Application/assets/info1.png", 1, 1);
	            Info[i].Position = new Vector2(608, 272);
	            Info[i].CenterSprite();
	            Info[i].Visible = false;
			}
            Background2 = ClassTool.TiledSpriteFromFile("/Application/assets/boardShop2.png", 1, 1);
            SelectPanel = ClassTool.TiledSpriteFromFile("/Application/assets/selectPanel.png",1,2);
			SelectPanel.CenterSprite();

			AddChild(Background2);
			AddChild(Background);
			AddChild(RemoveItem);
			foreach(Item Item in Items)
			{
				AddChild(Item.Sprite);
			}
			foreach(Item Item in BuyItems)
			{
				AddChild(Item.Sprite);
			}
			AddChild(SelectPanel);
			AddChild(ScoreLabel);
			AddChild(StatusLabel);
			AddChild(Message);
			for(int i = 0; i < Info.Count(); i++)
			{
			    AddChild(Info[i]);
			}
			AddChild(NameLabel);
			AddChild(BigNameLabel);
			AddChild(NewItem.Sprite);
		}
		
		/// <summary>
		/// Starts a fresh fleet: slot 0 holds ship number 3 and the other five are empty. The list
		/// is replaced, not cleared, so LocalShipList keeps the old list until Refresh runs again.
		/// </summary>
		public static void Reset()
		{
			MyShipList = new List<MyShip>();
			MyShipList.Add(new MyShip(3));
			MyShipList.Add(null);
			MyShipList.Add(null);
			MyShipList.Add(null);
			MyShipList.Add(null);
			MyShipList.Add(null);
			
		}
		
		/// <summary>
		/// Rebinds Items by slot index. Items[i] shows slot i of LocalShipList, or is hidden when
		/// the slot is null, and is placed at once on tile (i % 2, i / 2), so slot 3 lands in
		/// column 1, row 1. ShipNo gets the slot index here, not the ship number, and LocalShipList
		/// must already be set, which Refresh does.
		/// </summary>
		public void PositionReset()
		{
			int i = 0;
            foreach(MyShip MyShip in LocalShipList)
            {
				Item Item = Items[i];
				if (MyShip != null)
				{
					Item.Sprite.Visible = true;
					Item.Ship = Board.Ship[MyShip.No];
	                Item.RandomizeType(0, MyShip.No);
				}
				else
				{
					Item.RandomizeType(0, 0);
					Item.Hidden();
				}
                Item.goPos = GetPositionAtTile(i % 2, i / 2);
                Item.Sprite.Position = Item.goPos;
                Item.ShipNo = i;
                i++;
            }
            ScoreLabel.Text = Game.msg[1, Game.Lang] + ":" + Game.data.score.ToString();
		}

        /// <summary>
        /// Enters the shop: clears scroll and selection state and leaves buy mode before SetButton,
        /// so the slot layout is what gets built.
        /// </summary>
        public void Refresh(int level)
        {
			Scroll = 0;SlideCount = 0;
			oldSelectedItem = null;
            ActiveItem = null;
            BuyMode = false;
			// Shares the list object, so slot changes made through LocalShipList also show in
			// MyShipList.
			LocalShipList = MyShipList;
	        SetButton();
	        PositionReset();
        	Game.StopFlag = false;
        }
                
        /// <summary>
        /// Maps a tile to its screen position: tile (1, 2) gives (240, 320) plus the (208, 96)
        /// offset, which is (448, 416).
        /// </summary>
        public Vector2 GetPositionAtTile(int x, int y)
        {
			return new Vector2(GridSize.X * x, GridSize.Y * y) + ItemsOffsetLeft;
        }
        
        /// <summary>
        /// Returns fractional tile coordinates that round to the nearest tile once callers truncate
        /// them. (460, 400) becomes (252, 304), then (1.55, 2.4), and the int casts turn that into
        /// tile (1, 2); points left of or above the grid give negatives that GetTileNearAtTileNo
        /// rejects.
        /// </summary>
        public Vector2 GetPositionAtTileNear(Vector2 position)
        {
        	position -= ItemsOffsetLeft;
			return new Vector2((position.X + (GridSize.X / 2)) / GridSize.X, (position.Y + (GridSize.Y / 2)) / GridSize.Y);
        }

        /// <summary>
        /// Returns the Item whose sprite is nearest the point if it is under 100 units away, else
        /// null. BuyItems are not searched and visibility is not checked, so callers test
        /// Sprite.Visible themselves.
        /// </summary>
        public Item GetItemAtPosition(Vector2 position)
        {
        	float mindist = 100;
        	Item minItem = null;
    		foreach (Item Item in Items)
            {
            	if (mindist > (position - Item.Sprite.Position).Length())
				{
        			mindist = (position - Item.Sprite.Position).Length();
        			minItem = Item;
				}
			}
        	if (mindist < 100)
			{
				return minItem;
			}
			return null;
        }
        
        /// <summary>
        /// Shorthand for a full rebuild that also lays out the buy-mode sprites again.
        /// </summary>
        public void SetButton()
        {
        	SetButton(true);
        }
        
        /// <summary>
        /// Clears every button and overlay, then builds the screen for the current BuyMode. flag
        /// only matters in buy mode: true resets the carousel sprites and hides the slot Items,
        /// while false only rebuilds the buttons. Tick passes false when the centred ship changes,
        /// so the sprites are left alone.
        /// </summary>
        public void SetButton(bool flag)
        {
        	int i = 0;
        	
            ClassTool.ClearButton(this);
			NameLabel.Visible=false;
			BigNameLabel.Visible=false;
            Message.Visible = false;
            RemoveItem.Visible = false;
            // ActiveItem is dropped here, so any pad highlight is lost whenever the buttons are
            // rebuilt; the tint reset below matches that.
            ActiveItem = null;
            foreach (Item Item in Items)
            {
		 		Item.Sprite.Color = ClassTool.Color(255, 255, 255, 255);
            }
            for(i = 0; i < Info.Count(); i++)
            {
            	Info[i].Visible = false;
            }
            i = 0;
            
            if (!BuyMode)
            {
            	SelectPanel.Visible = false;
            	Background2.Visible = false;
	            Background.Visible = true;
	            ClassTool.AddButton(this, Game.ButtonYes, 64, 64, 64, new delegateButton(buttonBuy), Game.ButtonEnter, 0, 0, Game.UIFontMap, Game.msg[13, Game.Lang], GamePadButtons.Enter);
				ClassTool.AddButton(this, Game.ButtonNo, 64, 64, 64, new delegateButton(buttonMap), Game.ButtonBack, 0, 1, Game.UIFontMap, Game.msg[14, Game.Lang], GamePadButtons.Back);
	            // Walks MyShipList rather than LocalShipList; after Refresh both name the same
	            // list. Only goPos is set here, so unlike PositionReset the sprite position is not
	            // written directly.
	            foreach(MyShip MyShip in MyShipList)
	            {
					Item Item = Items[i];
					if (MyShip != null)
					{
						Item.Sprite.Visible = true;
						Item.Ship = Board.Ship[MyShip.No];
		                Item.RandomizeType(0, MyShip.No);
		                Item.goPos = GetPositionAtTile(i % 2, i / 2);
					}
					else
					{
						Item.RandomizeType(0, 0);
						Item.Hidden();
					}
	                Item.ShipNo = i;
	                i++;
	            }
	            foreach(Item Item in BuyItems)
	            {
          			Item.Hidden();
	            }
           	}
            else
            {
	            SelectPanel.Visible = true;
            	Background.Visible = false;
            	Background2.Visible = true;
            	// The Enter button depends on the centred ship. Trial-locked ships without the
            	// full version go to buttonPhe, locked ships get the unlock label, and other ships
            	// or no selection get the buy label; every case but the first calls buttonOk.
            	if (SelectedItem != null)
            	{
					if (SelectedItem.Ship.TrialLock && !Game.data.fullVersion)
					{
						ClassTool.AddButton(this, Game.ButtonYes, 64, 64, 64, new delegateButton(buttonPhe), Game.ButtonEnter, 0, 0, Game.UIFontMap, Game.msg[9, Game.Lang], GamePadButtons.Enter);
					}
					else
					if (SelectedItem.Ship.Lock)
					{
						ClassTool.AddButton(this, Game.ButtonYes, 64, 64, 64, new delegateButton(buttonOk), Game.ButtonEnter, 0, 0, Game.UIFontMap, Game.msg[12, Game.Lang], GamePadButtons.Enter);
					}
					else
					{
						ClassTool.AddButton(this, Game.ButtonYes, 64, 64, 64, new delegateButton(buttonOk), Game.ButtonEnter, 0, 0, Game.UIFontMap, Game.msg[17, Game.Lang], GamePadButtons.Enter);
					}
				}
				else
				{
					ClassTool.AddButton(this, Game.ButtonYes, 64, 64, 64, new delegateButton(buttonOk), Game.ButtonEnter, 0, 0, Game.UIFontMap, Game.msg[17, Game.Lang], GamePadButtons.Enter);
				}
				
	            ClassTool.AddButton(this, Game.ButtonNo, 64, 64, 64, new delegateButton(buttonCancel), Game.ButtonBack, 0, 1, Game.UIFontMap, Game.msg[3, Game.Lang], GamePadButtons.Back);
            	if (flag)
            	{
		            i = 0;
		            foreach(Item Item in BuyItems)
		            {
						Item.Sprite.Visible = false;
		                Item.RandomizeType(0, i);
		                Item.Sprite.Position = GetPositionAtTile(i, 1);
		                Item.ShipNo = i;
		                Item.Ship = Board.Ship[i];
		                i++;
					}
		            foreach(Item Item in Items)
		            {
          				Item.Hidden();
		            }
				}
			}
        }
        
        /// <summary>
        /// Clearing oldSelectedItem makes the next buy-mode Tick see a changed selection and
        /// rebuild the Enter button for the centred ship.
        /// </summary>
        public void buttonBuy(int index)
        {
        	BuyMode = true;
        	oldSelectedItem = null;
        	SetButton();
        }

        /// <summary>
        /// Closes a message by rebuilding the screen for the current mode; SetButton hides Message,
        /// which ends the modal branch in Tick.
        /// </summary>
        public void buttonMessageOk(int index)
        {
        	SetButton();
		}


        /// <summary>
        /// While Message is visible Tick only routes input to buttons, so each caller also puts up
        /// a button that leads back to SetButton.
        /// </summary>
        public void ShowMessage(string s)
		{
			Message.Visible = true;
			NameLabel.Position = new Vector2(180, 16+218);
       		NameLabel.Text = s;
       		NameLabel.Visible = true;
        }


		/// <summary>
		/// Unlocking a locked ship costs five times its Cost, for example 2500 for a Cost of 500,
		/// and only clears Lock without adding the ship to a slot. Buying an unlocked ship costs
		/// Cost and fills the first empty slot. Each failure path shows a message with a single
		/// button to buttonMessageOk and returns before any score is spent.
		/// </summary>
		public void buttonOk(int index)
		{
        	if (SelectedItem != null)
        	{
				if (SelectedItem.Ship.Lock)
				{
					if (Game.data.score < SelectedItem.Ship.Cost*5)
					{
						ShowMessage(Game.msg[4, Game.Lang]);
						ClassTool.ClearButton(this);
        				ClassTool.AddButton(this, Game.ButtonNo, 160, 64, 64, new delegateButton(buttonMessageOk), Game.ButtonEnter, 0, 0, Game.UIFontMap, Game.msg[16, Game.Lang], GamePadButtons.Enter);
						return;
					}
	       			if (Game.SeFlag) { ClassTool.SoundSystem.Instance.Play("mecha18.wav"); }
			        SelectedItem.Ship.Lock = false;
					Game.data.score -= SelectedItem.Ship.Cost*5;
					// Board.Ship is stored so the cleared Lock flag goes into the save.
					Game.data.ShipList = Board.Ship;
				    Game.Save();
	            	PositionReset();
					ShowMessage("UNLOCK");
					ClassTool.ClearButton(this);
      				ClassTool.AddButton(this, Game.ButtonNo, 160, 64, 64, new delegateButton(buttonMessageOk), Game.ButtonEnter, 0, 0, Game.UIFontMap, Game.msg[16, Game.Lang], GamePadButtons.Enter);
				} else {
					if (Game.data.score < SelectedItem.Ship.Cost)
					{
						ShowMessage(Game.msg[4, Game.Lang]);
						ClassTool.ClearButton(this);
        				ClassTool.AddButton(this, Game.ButtonNo, 160, 64, 64, new delegateButton(buttonMessageOk), Game.ButtonEnter, 0, 0, Game.UIFontMap, Game.msg[16, Game.Lang], GamePadButtons.Enter);
						return;
					}
					// break stops at the first empty slot and leaves its index in i; with no empty
					// slot the loop runs through all six slots Reset creates and i ends at 6.
					int i = 0;
					MyShip newShip = new MyShip(SelectedItem.ShipNo);
					foreach(MyShip slot in LocalShipList)
					{
						if (slot == null) {
							LocalShipList[i] = newShip;
							break;
						}
						i++;
					}
					if (i == 6) {
						ShowMessage(Game.msg[10, Game.Lang]);
						ClassTool.ClearButton(this);
        				ClassTool.AddButton(this, Game.ButtonNo, 160, 64, 64, new delegateButton(buttonMessageOk), Game.ButtonEnter, 0, 0, Game.UIFontMap, Game.msg[16, Game.Lang], GamePadButtons.Enter);
						return;
					}
					// Score is only taken once a slot has been filled, so a full fleet costs
					// nothing.
					Game.data.score -= SelectedItem.Ship.Cost;
					Game.data.ShipList = Board.Ship;
					Game.data.MyShipList = LocalShipList;
				    Game.Save();
	            	PositionReset();
	            	ShowMessage("NEW WEAPON");
					// SlideCount hands the rest of the purchase over to Tick.
					NewItem.Sprite.Visible = true;
		            NewItem.Ship = SelectedItem.Ship;
		            NewItem.RandomizeType(0, newShip.No);
		            NewItem.Sprite.Position = new Vector2(0, 255);
		            SlideCount = 100;
			        if (Game.SeFlag) { ClassTool.SoundSystem.Instance.Play("mecha20.wav"); }
				}
        	}
		}
		
        /// <summary>
        /// Sets the global flag on AppMain and rebuilds the buttons in the current mode.
        /// </summary>
        public void buttonPhe(int index)
        {
	    	AppMain.pheMode = true;
			SetButton();
		}

        public void buttonCancel(int index)
		{
			SelectedItem = null;
			BuyMode = false;
        	SetButton();
		}

        /// <summary>
        /// Commits the local slot list to MyShipList and to the save data before leaving for the
        /// map.
        /// </summary>
        public void buttonMap(int index)
		{
			SelectedItem = null;
		    MyShipList = LocalShipList;
		    Game.data.MyShipList = MyShipList;
		    Game.Save();
		    Game.Instance.GoMap(this);
		}

        /// <summary>
        /// SetButton runs first to clear the sell prompt. The sale only happens when SelectedTile
        /// is a valid slot; it empties that slot and refunds half the cost by integer division, 450
        /// for a Cost of 900. PositionReset then lays out the remaining ships.
        /// </summary>
        public void buttonSellOk(int index)
		{
			SetButton();
			if (SelectedTile != -1 && SelectedTile >= 0 && SelectedTile < LocalShipList.Count)
			{
				LocalShipList[SelectedTile] = null;
				SelectedTile = -1;
				SelectedItem.Hidden();
				Game.data.score += SelectedItem.Ship.Cost / 2;
				Game.data.MyShipList = LocalShipList;
				Game.Save();
			}
			PositionReset();
			SelectedItem = null;
		}

        /// <summary>
        /// Clears the sell prompt and puts every item back on its slot tile, undoing the drag.
        /// </summary>
        public void buttonSellCancel(int index)
		{
			SetButton();
			PositionReset();
			SelectedItem = null;
		}

		/// <summary>
		/// Each frame is handled in priority order: the purchase slide, the modal message, item
		/// updates, then the pending drop in slot mode or the carousel in buy mode, and finally
		/// UpdateInput. Because of the early returns, no item ticks while the slide runs or a
		/// message is up.
		/// </summary>
		public void Tick(float dt)
		{
			ClassTool.SoundSystem.Instance.Tick();
			// SlideCount is set to 100 by a purchase. Each frame NewItem moves 1/20 of its
			// remaining gap toward x = 520, for example 0 → 26 → 50.7. When the count reaches 0
			// the shop leaves buy mode and rebuilds the buttons.
			if (SlideCount > 0)
			{
				NewItem.Sprite.Position += new Vector2((520 - NewItem.Sprite.Position.X) / 20, 0);
				SlideCount--;
				if (SlideCount == 0)
				{
		            SelectedItem = null;
		            BuyMode = false;
		        	SetButton();
					NewItem.Sprite.Visible = false;
					NameLabel.Visible = false;
					Message.Visible = false;
				}
				return;
			}
			// While a message is up only the buttons receive input, so the prompt must be answered
			// before anything else happens.
			if (Message.Visible == true)
			{
				WasTouch = IsTouch;
				IsTouch = Input2.Touch00.Down;
	            Vector2 mousePos1 = Input2.Touch00.Pos;
	            Vector2 mousePos2 = Game.Instance.GameScene.Camera.NormalizedToWorld(mousePos1);
				Item Item = GetItemAtPosition(mousePos2);
		        GamePadData gamePadData = GamePad.GetData(0);
		        if (Game.StopFlag == false) {
					ClassTool.UpdateButton((int)mousePos2.X, (int)mousePos2.Y, IsTouch, gamePadData);
				}
				return;
			}
			// BuyItems get no AutoMove because their position is set from Scroll below.
			foreach(Item Item in Items)
			{
		        Item.AutoMove();
		        Item.Tick();
	   		}
	   		foreach(Item Item in BuyItems)
	   		{
		        Item.Tick();
	   		}
	   		
   			if (BuyMode == false)
			{
				// autoMove counts down frames after a release or a Square press, and only at zero
				// is the item's position read to resolve the drop.
				if (autoMove > 0 && SelectedItem != null)
				{

    				autoMove--;
    				if(autoMove == 0)
					{
						// The tile under the item decides the outcome: on the grid it snaps there
						// and may swap slots, off the grid it asks to sell. A Square press aims
						// the item at (720, 200), which is tile x of about 2.63 and so off the
						// grid whenever BoardSize.X is 2.
						Vector2 position = GetPositionAtTileNear(SelectedItem.Sprite.Position);
						int nowtile = GetTileNearAtTileNo(position);
						if (nowtile != -1)
						{
							SelectedItem.Sprite.Position = GetPositionAtTile((int)position.X, (int)position.Y);
						
							// Swaps both the two slot entries and the two Items entries;
							// PositionReset then rebinds Items[i] to slot i and moves each one to
							// its tile.
							if(nowtile >= 0 && LocalShipList.Count > nowtile && SwapItem != null)
							{
								MyShip shipTemp = LocalShipList[nowtile];
								LocalShipList[nowtile] = LocalShipList[SelectedTile];
								LocalShipList[SelectedTile] = shipTemp;
					            
					            int swapIndex = Items.IndexOf(SwapItem);
					            int selectedIndex = Items.IndexOf(SelectedItem);

					            Items[swapIndex] = SelectedItem;
					            Items[selectedIndex] = SwapItem;
					            PositionReset();
							}
			                PositionReset();
							SelectedItem = null;
						}
						else
						{
							// Lang 0 selects the English prompt and other values the Japanese one;
							// both quote half the Cost as the sale price.
							if(Game.Lang == 0) {
								ShowMessage("DO YOU SELL THE " + SelectedItem.Ship.Name + "  " + (SelectedItem.Ship.Cost / 2).ToString());
							} else {
								ShowMessage( SelectedItem.Ship.Name + "を" + (SelectedItem.Ship.Cost / 2).ToString() + "で売りますか？" );
							}
							ClassTool.ClearButton(this);
				    	    ClassTool.AddButton(this, Game.ButtonYes, 160, 64, 64, new delegateButton(buttonSellOk), Game.ButtonEnter, 0, 0, Game.UIFontMap, Game.msg[2, Game.Lang], GamePadButtons.Enter);
				    	    ClassTool.AddButton(this, Game.ButtonNo, 160, 64, 64, new delegateButton(buttonSellCancel), Game.ButtonBack, 0, 1, Game.UIFontMap, Game.msg[3, Game.Lang], GamePadButtons.Back);
						}
						// Returning here skips UpdateInput for this frame.
						return;
					}
				}
   			}
	   		else
	   		{
	   			// Lays BuyItems 256 apart, item i at x = 480 + 256 * i - Scroll, and picks the one
	   			// nearest x = 480 by rounding. Scroll 300 gives (300 + 128) / 256 = 1.67, so item
	   			// 1 is chosen, drawn at x = 436.
	   			int i = 0;
	   			foreach(Item Item in BuyItems)
	   			{
	   				Item.Sprite.Position = new Vector2(-Scroll+i * 256+480, Item.Sprite.Position.Y);
	   				i++;
	   			}
				// The upper test also guards the largest Scroll UpdateInput allows: with 7 ships,
				// Scroll 1664 gives index 7, which is out of range, so the previous selection
				// stays.
				if (Scroll/256 >= 0 && (Scroll+128)/256 < BuyItems.Count)
	   			{
	   				SelectedItem = BuyItems[(int)((Scroll+128)/256)];
	   				if (SelectedItem != null)
	   				{
	   					// Rebuilding only when the centred ship changes avoids recreating the
	   					// buttons every frame.
	   					if (SelectedItem != oldSelectedItem) {
	   						SetButton(false);
	   					}
	   					oldSelectedItem = SelectedItem;
		   				SelectPanel.Position = SelectedItem.Sprite.Position;
		   				// Locked ships show the five-times unlock price and panel tile (0, 0);
		   				// unlocked ones show the buy price and tile (0, 1).
		   				if (SelectedItem.Ship.Lock)
		   				{
		   					SelectPanel.TileIndex2D = new Vector2i(0, 0);
		   					StatusLabel.Text = Game.msg[12, Game.Lang] + " " + Game.msg[51, Game.Lang] + ":" + SelectedItem.Ship.Cost * 5;
		   				}
		   				else
		   				{
		   					SelectPanel.TileIndex2D = new Vector2i(0, 1);
		   					StatusLabel.Text = Game.msg[51, Game.Lang] + ":" + SelectedItem.Ship.Cost;
		   				}
		   				StatusLabel.Text += System.Environment.NewLine + SelectedItem.Ship.Comment;
		   				NameLabel.Text = SelectedItem.Ship.Name;
						NameLabel.Visible=true;
						NameLabel.Position = new Vector2(416, 16+360);
		   				BigNameLabel.Text = SelectedItem.Ship.Name;
						BigNameLabel.Visible=true;
						BigNameLabel.Position = new Vector2(416, 16+320);
						StatusLabel.Visible=true;
						StatusLabel.Position = new Vector2(480-224, 128+16);
					}
				}
			}
			UpdateInput(dt);
    	}
   		
   		/// <summary>
   		/// Reads touch and pad once per frame. WasTouch and IsTouch give press and release edges,
   		/// and the touch point is converted to world space before it is compared with sprite
   		/// positions.
   		/// </summary>
   		public void UpdateInput(float dt)
   		{
			WasTouch = IsTouch;
			IsTouch = Input2.Touch00.Down;
            Vector2 mousePos1 = Input2.Touch00.Pos;
            Vector2 mousePos2 = Game.Instance.GameScene.Camera.NormalizedToWorld(mousePos1);
			Item Item = GetItemAtPosition(mousePos2);
	        GamePadData gamePadData = GamePad.GetData(0);
   			if (BuyMode == false)
			{
				// A new press on a visible slot item selects it and records its tile in
				// SelectedTile, which a later sell or swap uses as the source slot. SwapItem is
				// cleared so a fresh drag starts with no target.
				if (IsTouch && !WasTouch && Item != null && Item.Sprite.Visible)
				{
					Vector2 position = GetPositionAtTileNear(Item.Sprite.Position);
					SelectedTile = GetTileNearAtTileNo(position);
					SwapItem = null;
					if (SelectedTile != -1)
					{
						SelectedItem = Item;
					}
					else if (Item.buy)
					{
						SelectedItem = Item;
					}
				}
			
				// Right, Down or the stick past 0.5 steps the cursor forward, trying at most six
				// following Items and wrapping at the end. The first visible one becomes the
				// selection and is tinted red.
				if ((gamePadData.Buttons & GamePadButtons.Right) != 0 || (gamePadData.Buttons & GamePadButtons.Down) != 0 || gamePadData.AnalogLeftX > 0.5f)
				{
					if (!ActiveRight)
					{
						for(int i = 0; i < 6; i++)
						{
							ActiveNo++;
							if (ActiveNo >= Items.Count)
							{
								ActiveNo = 0;
							}
							if (Items[ActiveNo].Sprite.Visible)
							{
								ActiveItem = Items[ActiveNo];
								break;
							}
						}
						if (ActiveItem != null)
						{
							SelectedItem = ActiveItem;
							SelectedTile = Items.IndexOf(ActiveItem);
							foreach (Item Item2 in Items)
							{
						 		Item2.Sprite.Color = ClassTool.Color(255, 255, 255, 255);
							}
				 			ActiveItem.Sprite.Color = ClassTool.Color(255, 55, 65, 255);
						}
					}
					ActiveRight = true;
				}
				else
				{
					ActiveRight = false;
				}
				// Mirror of the step above, moving backwards and wrapping to the last Item.
				if ((gamePadData.Buttons & GamePadButtons.Left) != 0 || (gamePadData.Buttons & GamePadButtons.Up) != 0 || gamePadData.AnalogLeftX < -0.5f)
				{
					if (!ActiveLeft)
					{
						for(int i = 0; i < 6; i++)
						{
							ActiveNo--;
							if (ActiveNo < 0)
							{
								ActiveNo = Items.Count - 1;
							}
							if (Items[ActiveNo].Sprite.Visible)
							{
								ActiveItem = Items[ActiveNo];
								break;
							}
						}
						if (ActiveItem != null)
						{
							SelectedItem = ActiveItem;
							SelectedTile = Items.IndexOf(ActiveItem);
							foreach (Item Item2 in Items)
							{
						 		Item2.Sprite.Color = ClassTool.Color(255, 255, 255, 255);
							}
				 			ActiveItem.Sprite.Color = ClassTool.Color(255, 55, 65, 255);
						}
					}
					ActiveLeft = true;
				}
				else
				{
					ActiveLeft = false;
				}

				// Square sends the highlighted item toward (720, 200) and schedules its drop 14
				// frames later; Tick resolves the drop from wherever the item is by then.
				if ((gamePadData.Buttons & GamePadButtons.Square) != 0 && ActiveItem != null)
				{
					SelectedTile = GetTileNearAtTileNo(GetPositionAtTileNear(ActiveItem.Sprite.Position));
					SwapItem = ActiveItem;
					SelectedItem = ActiveItem;
					autoMove = 14;
					ActiveItem.goPos = new Vector2(480+240, 200);
					ActiveItem = null;
				}

				RemoveItem.Visible = false;
		        // While touching, the selected item follows the finger and its name and price are
		        // drawn beside it.
		        if (IsTouch == true)
		        {
		        	if (SelectedItem != null)
		        	{
						RemoveItem.Visible = true;
				        SelectedItem.Sprite.Position = mousePos2;
						NameLabel.Text = SelectedItem.Ship.Name;
						NameLabel.Visible=true;
						NameLabel.Position = mousePos2+new Vector2(96, 0);

						StatusLabel.Text = Game.msg[51, Game.Lang] + ":" + SelectedItem.Ship.Cost;
						StatusLabel.Visible=true;
						StatusLabel.Position = mousePos2+new Vector2(96, -48);
		        	}
		        }
		        else
		        {
		       		if (ActiveItem != null)
		        	{
		       			RemoveItem.Visible = true;
						
						NameLabel.Text = ActiveItem.Ship.Name;
						NameLabel.Visible=true;
						NameLabel.Position = ActiveItem.Sprite.Position+new Vector2(96, 0);

						StatusLabel.Text = Game.msg[51, Game.Lang] + ":" + ActiveItem.Ship.Cost;
						StatusLabel.Visible=true;
						StatusLabel.Position = ActiveItem.Sprite.Position+new Vector2(96, -48);
					}
					else
					{
						NameLabel.Visible=false;
						StatusLabel.Visible=false;
					}
		            // On release, goPos is snapped to the nearest grid point by rounding each
		            // axis. A release at (470, 300) becomes (262, 204), then tile (1, 1), then
		            // (448, 256); autoMove then waits 10 frames before Tick resolves the drop.
		            if (IsTouch == false && WasTouch == true)
		            {
		            	if (SelectedItem != null)
		            	{
					        ActiveItem = null;
				            foreach (Item Item2 in Items)
				            {
						 		Item2.Sprite.Color = ClassTool.Color(255, 255, 255, 255);
				            }
							// SwapItem is the Item nearest the release point, as found by
							// GetItemAtPosition at the top of this method.
							SwapItem = Item;
		                    autoMove = 10;
		                    Vector2 position = SelectedItem.Sprite.Position - ItemsOffsetLeft;
		                    position = new Vector2((int)((position.X + GridSize.X / 2) / GridSize.X) * GridSize.X,
		                        (int)((position.Y + GridSize.Y / 2) / GridSize.Y) * GridSize.Y);
		                    position += ItemsOffsetLeft;
		                    SelectedItem.goPos = position;
						}
               		}
		        }
	        }
   			else
	   		{
	   			// A new touch sets the drag origin. While held, AddScroll is the finger's movement
	   			// since the last frame and Scroll moves against it, so dragging left brings later
	   			// ships in.
	   			if (IsTouch && !WasTouch)
	   			{
					ScrollPoint = mousePos2.X;
					AddScroll = 0;
				}
				if (IsTouch)
				{
					AddScroll = mousePos2.X - ScrollPoint;
					ScrollPoint = mousePos2.X;
	   			}
	   			else
	   			{
	   				// Once released, AddScroll closes 1/30 of the gap to the nearest multiple of
	   				// 256. From Scroll 300 the target is 256, AddScroll is 1.47 and Scroll becomes
	   				// about 298.5.
	   				AddScroll = -(((int)((Scroll+128)/256)*256)-Scroll)/30;
	   			}
				// Pad or stick input overrides both drag and snap with a fixed 15 per frame; left
				// lowers Scroll and right raises it.
				if (gamePadData.AnalogLeftX < -0.3 || (gamePadData.Buttons & GamePadButtons.Left) != 0)
				{
					AddScroll = 15;
				}
				if (gamePadData.AnalogLeftX > 0.3 || (gamePadData.Buttons & GamePadButtons.Right) != 0)
				{
					AddScroll = -15;
				}
				
				Scroll -= AddScroll;
				// Scroll is held between 0 and 256 times the ship count minus 128.
				if (Scroll < 0)
				{
					Scroll = 0;
				}
				if (Scroll > BuyItems.Count*256-128)
				{
					Scroll = BuyItems.Count*256-128;
				}
				AddScroll *= 0.98f;
	   		}
	        // Buttons only take input while Game.StopFlag is false; Refresh clears it.
	        if (Game.StopFlag == false) {
				ClassTool.UpdateButton((int)mousePos2.X, (int)mousePos2.Y, IsTouch, gamePadData);
			}
	    }

        /// <summary>
        /// Turns tile coordinates into a slot index, row-major with two columns, so tile (1, 2) is
        /// slot 5. Out-of-range coordinates return -1, which callers treat as off the grid. The
        /// range tests run before the int casts, so a value such as -0.5 is rejected rather than
        /// truncated to 0.
        /// </summary>
        public int GetTileNearAtTileNo(Vector2 position)
        {
            if (position.X < 0 || position.X >= BoardSize.X)
                return -1;
            if (position.Y < 0 || position.Y >= BoardSize.Y)
                return -1;
            return (int)position.X + (int)position.Y * 2;
        }
	}
}
