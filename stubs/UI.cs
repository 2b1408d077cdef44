// Stand-in for the handheld SDK's UI toolkit (Sce.PlayStation.HighLevel.UI), its JSON helper and the online
// scoreboard sample (ScoreboardSample.Scoreboard), and the sample sprite type: only the members the game calls.
// Nothing is drawn: Render hands the texts of the UI scene's visible widgets to the host's text screen; a finger
// lifted on a button presses it. The scoreboard reaches no server.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace Sce.PlayStation.HighLevel.UI
{
	public class TouchEventArgs : EventArgs { }

	/// <summary>A widget: X, Y its top left corner in pixels from the screen's top left.</summary>
	public class Widget
	{
		public float X, Y, Width, Height;
		public bool Visible = true;
		public readonly List<Widget> Children = new List<Widget>();
		public void AddChildLast(Widget child) { Children.Add(child); }
		internal virtual void Collect(List<string> texts, List<Button> buttons)
		{
			if (!Visible) return;
			foreach (var c in Children) c.Collect(texts, buttons);
		}
	}

	public class Label : Widget
	{
		public string Text = "";
		internal override void Collect(List<string> texts, List<Button> buttons)
		{
			if (Visible && !string.IsNullOrEmpty(Text)) texts.Add(Text);
		}
	}

	public class Button : Widget
	{
		public string Text = "";
		public event EventHandler<TouchEventArgs> ButtonAction;
		internal bool Pressed;
		internal void Press() { if (ButtonAction != null) ButtonAction(this, new TouchEventArgs()); }
		internal override void Collect(List<string> texts, List<Button> buttons)
		{
			if (!Visible) return;
			if (!string.IsNullOrEmpty(Text)) texts.Add(Text);
			buttons.Add(this);
		}
	}

	public class Scene
	{
		public readonly Widget RootWidget = new Widget();
	}

	public static class UISystem
	{
		static Scene current;
		public static void Initialize(GraphicsContext context) { current = null; }
		public static void SetScene(Scene scene) { current = scene; }

		/// <summary>A finger that goes down on a button and is lifted on it presses it.</summary>
		public static void Update(List<TouchData> touches)
		{
			if (current == null) return;
			var buttons = new List<Button>();
			current.RootWidget.Collect(new List<string>(), buttons);
			foreach (var t in touches) {
				float x = (t.X + 0.5f) * StandIn.Host.Width, y = (t.Y + 0.5f) * StandIn.Host.Height;
				foreach (var b in buttons) {
					bool inside = x >= b.X && x < b.X + b.Width && y >= b.Y && y < b.Y + b.Height;
					if (t.Status == TouchStatus.Down) b.Pressed = inside;
					else if (t.Status == TouchStatus.Up && b.Pressed) {
						b.Pressed = false;
						if (inside) { b.Press(); return; }
					}
				}
			}
		}

		public static void Render()
		{
			var texts = new List<string>();
			if (current != null) current.RootWidget.Collect(texts, new List<Button>());
			StandIn.Host.Show(texts);
		}
	}
}

namespace Sce.PlayStation.HighLevel.JsonHelper
{
	/// <summary>The online services' JSON helper: a plain stand-in, no server is reached.</summary>
	public static class JsonHelper
	{
		public static void Initialize(string applicationId) { }
	}
}

namespace ScoreboardSample
{
	using Sce.PlayStation.HighLevel.UI;

	/// <summary>The online scoreboard sample: a plain stand-in that says no scores are to be had and closes on BACK.</summary>
	public class Scoreboard : Scene
	{
		public bool view;
		readonly Label status = new Label { X = 280, Y = 200, Width = 400, Height = 40 };

		public Scoreboard()
		{
			var back = new Button { Text = "BACK", X = 400, Y = 400, Width = 160, Height = 64 };
			back.ButtonAction += (sender, e) => view = false;
			RootWidget.AddChildLast(new Label { Text = "SCOREBOARD", X = 400, Y = 100, Width = 200, Height = 40 });
			RootWidget.AddChildLast(status);
			RootWidget.AddChildLast(back);
		}

		public void Reset() { status.Text = "OFFLINE: NO SCORES"; }
	}
}

namespace Sample
{
	/// <summary>The SDK sample's sprite type: the game only declares a field of it.</summary>
	public class SampleSprite { }
}
