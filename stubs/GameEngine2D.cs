// Stand-in for the handheld SDK's 2D engine (Sce.PlayStation.HighLevel.GameEngine2D and .Base): only the members the
// game calls. The node tree, the director, the scheduler and the actions run for real, one frame of 1/60 s an Update;
// nothing is drawn: Render hands the texts of the shown scene's visible labels to the host's text screen.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;

namespace Sce.PlayStation.HighLevel.GameEngine2D.Base
{
	public static class Math
	{
		public const float Pi = FMath.PI;
		public static float PowEaseOut(float x, float p) { return 1f - (float)System.Math.Pow(1f - x, p); }
		public static float Impulse(float x, float k) { float h = k * x; return h * (float)System.Math.Exp(1f - h); }
	}

	public struct Vector2i
	{
		public int X, Y;
		public Vector2i(int x, int y) { X = x; Y = y; }
	}

	public enum BlendMode { Normal, Additive }

	/// <summary>A sprite's quad: T its corner, S its size.</summary>
	public struct TRS
	{
		public Vector2 T, S;
		public Vector2 Center { get { return T + S / 2; } }
		public void Centering(Vector2 normalized) { T = -S * normalized; }
	}

	public static class Input2
	{
		/// <summary>The first finger: Pos from -1 to 1, left to right and bottom to top.</summary>
		public struct TouchData
		{
			public bool Down;
			public Vector2 Pos;
		}
		public static TouchData Touch00
		{
			get { return new TouchData { Down = StandIn.Host.FingerDown, Pos = new Vector2(StandIn.Host.Finger.X / StandIn.Host.Width * 2 - 1, StandIn.Host.Finger.Y / StandIn.Host.Height * 2 - 1) }; }
		}
	}
}

namespace Sce.PlayStation.HighLevel.GameEngine2D
{
	using Sce.PlayStation.HighLevel.GameEngine2D.Base;

	public class Node
	{
		public Node Parent;
		public readonly List<Node> Children = new List<Node>();
		public bool Visible = true;
		public Vector2 Position;
		public Vector2 Scale = Vector2.One;
		public Vector2 Rotation = Vector2.UnitX;
		public System.Action AdHocDraw;
		public float Angle
		{
			get { return (float)System.Math.Atan2(Rotation.Y, Rotation.X); }
			set { Rotation = new Vector2((float)System.Math.Cos(value), (float)System.Math.Sin(value)); }
		}
		public void AddChild(Node child) { child.Parent = this; Children.Add(child); }
		/// <summary>
		/// doCleanup is ignored in this stub: the child is only unlinked and its actions go on
		/// running. In the engine, true also stops the child's actions and scheduled functions.
		/// </summary>
		public void RemoveChild(Node child, bool doCleanup) { if (Children.Remove(child)) child.Parent = null; }
		public void RunAction(ActionBase action) { ActionManager.Run(this, action); }
		public void StopAllActions() { ActionManager.Stop(this); }
		public virtual void OnEnter() { }
		public virtual void OnExit() { }
		internal virtual void Collect(List<string> texts)
		{
			if (!Visible) return;
			if (AdHocDraw != null) AdHocDraw();
			foreach (var c in Children) c.Collect(texts);
		}
	}

	public class Camera2D
	{
		/// <summary>-1..1 of the screen to the world's pixels, origin bottom left.</summary>
		public Vector2 NormalizedToWorld(Vector2 p) { return new Vector2((p.X + 1) / 2 * StandIn.Host.Width, (p.Y + 1) / 2 * StandIn.Host.Height); }
	}

	public class Scene : Node
	{
		public readonly Camera2D Camera = new Camera2D();
	}

	public class FontMap
	{
		public FontMap(Font font, int bufferSize) { }
		public FontMap(Font font, string characters, int bufferSize) { }
	}

	public class Label : Node
	{
		public string Text = "";
		public FontMap FontMap;
		public Vector4 Color = new Vector4(1, 1, 1, 1);
		public float HeightScale = 1;
		internal override void Collect(List<string> texts)
		{
			if (Visible && !string.IsNullOrEmpty(Text)) texts.Add(Text);
			base.Collect(texts);
		}
	}

	public class TextureInfo
	{
		public Vector2i NumTiles;
		public TextureInfo(Texture2D texture) : this(texture, new Vector2i(1, 1)) { }
		public TextureInfo(Texture2D texture, Vector2i numTiles) { NumTiles = numTiles; }
	}

	public class SpriteBase : Node
	{
		public TextureInfo TextureInfo;
		public Vector4 Color = new Vector4(1, 1, 1, 1);
		public BlendMode BlendMode;
		public TRS Quad = new TRS { S = Vector2.One };
		public void CenterSprite() { Quad.Centering(new Vector2(0.5f, 0.5f)); }
	}

	public class SpriteTile : SpriteBase
	{
		public Vector2i TileIndex2D;
		public SpriteTile() { }
		public SpriteTile(TextureInfo info) { TextureInfo = info; }
	}

	public class SpriteList : Node
	{
		public TextureInfo TextureInfo;
		public BlendMode BlendMode;
		public SpriteList(TextureInfo info) { TextureInfo = info; }
	}

	public class ScissorNode : Node
	{
		public ScissorNode(float x, float y, float width, float height) { }
	}

	public class Scheduler
	{
		public static Scheduler Instance;
		readonly List<Action<float>> functions = new List<Action<float>>();
		public void Schedule(Node target, Action<float> function) { functions.Add(function); }
		internal void Update(float dt) { foreach (var f in functions.ToArray()) f(dt); }
	}

	/// <summary>Every running action, whichever scene its node is in.</summary>
	static class ActionManager
	{
		static readonly List<KeyValuePair<Node, ActionBase>> running = new List<KeyValuePair<Node, ActionBase>>();
		internal static void Clear() { running.Clear(); }
		internal static void Run(Node node, ActionBase action) { action.Start(node); running.Add(new KeyValuePair<Node, ActionBase>(node, action)); }
		internal static void Stop(Node node) { running.RemoveAll(r => r.Key == node); }
		internal static void Update(float dt)
		{
			foreach (var r in running.ToArray())
				if (running.Contains(r) && r.Value.Step(dt))
					running.Remove(r);
		}
	}

	public abstract class ActionBase
	{
		protected Node Target;
		internal virtual void Start(Node target) { Target = target; }
		/// <summary>Advances dt seconds; true when done.</summary>
		internal abstract bool Step(float dt);
	}

	public class CallFunc : ActionBase
	{
		readonly System.Action function;
		public CallFunc(System.Action function) { this.function = function; }
		internal override bool Step(float dt) { function(); return true; }
	}

	public class Sequence : ActionBase
	{
		readonly List<ActionBase> actions = new List<ActionBase>();
		int index;
		public void Add(ActionBase action) { actions.Add(action); }
		internal override void Start(Node target)
		{
			base.Start(target);
			index = 0;
			if (actions.Count > 0) actions[0].Start(target);
		}
		internal override bool Step(float dt)
		{
			while (index < actions.Count) {
				if (!actions[index].Step(dt)) return false;
				dt = 0;
				if (++index < actions.Count) actions[index].Start(Target);
			}
			return true;
		}
	}

	public class RepeatForever : ActionBase
	{
		public ActionBase InnerAction;
		internal override void Start(Node target) { base.Start(target); InnerAction.Start(target); }
		internal override bool Step(float dt)
		{
			if (InnerAction.Step(dt)) InnerAction.Start(Target);
			return false;
		}
	}

	public abstract class ActionWithDuration : ActionBase
	{
		public float Duration;
		public Func<float, float> Tween = t => t;
		float elapsed;
		internal override void Start(Node target) { base.Start(target); elapsed = 0; Begin(); }
		internal override bool Step(float dt)
		{
			elapsed += dt;
			float t = Duration > 0 ? System.Math.Min(elapsed / Duration, 1f) : 1f;
			Apply(Tween(t));
			return elapsed >= Duration;
		}
		protected virtual void Begin() { }
		protected virtual void Apply(float t) { }
	}

	public class DelayTime : ActionWithDuration { }

	public class ScaleTo : ActionWithDuration
	{
		protected Vector2 from, to, value;
		public ScaleTo(Vector2 scale, float duration) { value = scale; Duration = duration; }
		protected override void Begin() { from = Target.Scale; to = value; }
		protected override void Apply(float t) { Target.Scale = from + (to - from) * t; }
	}

	public class ScaleBy : ScaleTo
	{
		public ScaleBy(Vector2 scale, float duration) : base(scale, duration) { }
		protected override void Begin() { from = Target.Scale; to = from * value; }
	}

	public class TintTo : ActionWithDuration
	{
		readonly Vector4 to;
		Vector4 from;
		public TintTo(Vector4 color, float duration) { to = color; Duration = duration; }
		protected override void Begin() { from = ((SpriteBase)Target).Color; }
		protected override void Apply(float t)
		{
			((SpriteBase)Target).Color = new Vector4(from.X + (to.X - from.X) * t, from.Y + (to.Y - from.Y) * t, from.Z + (to.Z - from.Z) * t, from.W + (to.W - from.W) * t);
		}
	}

	public class MoveTo : ActionWithDuration
	{
		public Action<Vector2> Set;
		public Func<Vector2> Get;
		readonly Vector2 to;
		Vector2 from;
		public MoveTo(Vector2 position, float duration) { to = position; Duration = duration; }
		protected override void Begin()
		{
			if (Set == null) { Set = v => Target.Position = v; Get = () => Target.Position; }
			from = Get();
		}
		protected override void Apply(float t) { Set(from + (to - from) * t); }
	}

	public class TransitionDirectionalFade : Scene
	{
		public readonly Scene NextScene;
		public float Duration = 1;
		public Func<float, float> Tween = t => t;
		internal Scene PreviousScene;
		internal float Elapsed;
		public TransitionDirectionalFade(Scene next) { NextScene = next; }
	}

	public class Director
	{
		public static Director Instance;
		public const float FrameTime = 1f / 60;
		public Scene CurrentScene;

		public static void Initialize(GraphicsContext context)
		{
			Instance = new Director();
			Scheduler.Instance = new Scheduler();
			ActionManager.Clear();
		}

		/// <summary>
		/// manualLoop is ignored and this returns at once; in the engine, false makes RunWithScene
		/// run its own main loop instead of returning.
		/// </summary>
		public void RunWithScene(Scene scene, bool manualLoop) { ReplaceScene(scene); }

		public void ReplaceScene(Scene scene)
		{
			var fade = scene as TransitionDirectionalFade;
			if (fade != null) {
				var shown = CurrentScene as TransitionDirectionalFade;
				fade.PreviousScene = shown != null ? shown.PreviousScene : CurrentScene;
				CurrentScene = fade;
				return;
			}
			if (CurrentScene != null) CurrentScene.OnExit();
			CurrentScene = scene;
			scene.OnEnter();
		}

		/// <summary>One frame: a transition shows its target once its Duration has passed; then every scheduled
		/// function and every running action advances.</summary>
		public void Update()
		{
			var fade = CurrentScene as TransitionDirectionalFade;
			if (fade != null && (fade.Elapsed += FrameTime) >= fade.Duration) {
				CurrentScene = fade.PreviousScene;
				ReplaceScene(fade.NextScene);
			}
			Scheduler.Instance.Update(FrameTime);
			ActionManager.Update(FrameTime);
		}

		public void Render()
		{
			var texts = new List<string>();
			var fade = CurrentScene as TransitionDirectionalFade;
			var shown = fade != null ? fade.PreviousScene : CurrentScene;
			if (shown != null) shown.Collect(texts);
			StandIn.Host.Show(texts);
		}
	}
}
