// Stand-in for the handheld SDK's core library (Sce.PlayStation.Core and its Graphics, Imaging, Input, Environment,
// Audio and Services namespaces): only the members the game calls. Nothing is drawn or played; files are checked,
// input comes from the host (Host.cs), services answer as a plain stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Sce.PlayStation.Core
{
	public struct Vector2
	{
		public float X, Y;
		public Vector2(float x, float y) { X = x; Y = y; }
		public Vector2(float xy) { X = xy; Y = xy; }
		public static readonly Vector2 Zero = new Vector2(0, 0), One = new Vector2(1, 1);
		public static readonly Vector2 UnitX = new Vector2(1, 0), UnitY = new Vector2(0, 1);
		public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }
		public Vector2 Normalize() { float l = Length(); return l == 0 ? this : this / l; }
		public Vector2 Rotate(float angle)
		{
			float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			return new Vector2(X * c - Y * s, X * s + Y * c);
		}
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }
		public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.X * b.X, a.Y * b.Y); }
		public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.X * f, a.Y * f); }
		public static Vector2 operator /(Vector2 a, float f) { return new Vector2(a.X / f, a.Y / f); }
	}

	public struct Vector4
	{
		public float X, Y, Z, W;
		public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
		public float A { get { return W; } set { W = value; } }
	}

	public static class FMath
	{
		public const float PI = (float)Math.PI;
		public static float Sin(float x) { return (float)Math.Sin(x); }
	}
}

namespace Sce.PlayStation.Core.Imaging
{
	public struct ImageRect
	{
		public int X, Y, Width, Height;
		public ImageRect(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
	}

	public enum FontAlias { System }
	public enum FontStyle { Regular, Bold }

	public class Font
	{
		public Font(string filename, int size, FontStyle style) { StandIn.Host.CheckFile(filename); }
		public Font(FontAlias alias, int size, FontStyle style) { }
	}
}

namespace Sce.PlayStation.Core.Graphics
{
	using Sce.PlayStation.Core.Imaging;

	public enum PixelFormat { Rgba }

	/// <summary>The screen: 960x544; swapping the buffers shows the frame on the text screen.</summary>
	public class GraphicsContext
	{
		public GraphicsContext() { StandIn.Host.Start(); }
		public ImageRect GetViewport() { return new ImageRect(0, 0, StandIn.Host.Width, StandIn.Host.Height); }
		public void SwapBuffers() { StandIn.Host.Present(); }
	}

	public class Texture2D
	{
		public Texture2D(string filename, bool mipmap) { StandIn.Host.CheckFile(filename); }
		public Texture2D(int width, int height, bool mipmap, PixelFormat format) { }
	}
}

namespace Sce.PlayStation.Core.Input
{
	[Flags]
	public enum GamePadButtons
	{
		Left = 1 << 0, Up = 1 << 1, Right = 1 << 2, Down = 1 << 3, Square = 1 << 4, Cross = 1 << 5, Circle = 1 << 6,
		Triangle = 1 << 7, L = 1 << 8, R = 1 << 9, Start = 1 << 10, Select = 1 << 11, Enter = 1 << 12, Back = 1 << 13,
	}

	public struct GamePadData
	{
		public GamePadButtons Buttons;
		public float AnalogLeftX, AnalogLeftY;
	}

	public static class GamePad
	{
		public static GamePadData GetData(int deviceIndex)
		{
			return new GamePadData { Buttons = StandIn.Host.Buttons, AnalogLeftX = StandIn.Host.Stick.X, AnalogLeftY = StandIn.Host.Stick.Y };
		}
	}

	public enum TouchStatus { None, Down, Move, Up }

	/// <summary>A finger: X and Y from -0.5 to 0.5, left to right and top to bottom.</summary>
	public struct TouchData
	{
		public float X, Y;
		public TouchStatus Status;
	}

	public static class Touch
	{
		public static List<TouchData> GetData(int deviceIndex)
		{
			var list = new List<TouchData>();
			var h = StandIn.Host.Finger;
			if (StandIn.Host.FingerDown || StandIn.Host.FingerWasDown)
				list.Add(new TouchData { X = h.X / StandIn.Host.Width - 0.5f, Y = 0.5f - h.Y / StandIn.Host.Height,
					Status = !StandIn.Host.FingerDown ? TouchStatus.Up : StandIn.Host.FingerWasDown ? TouchStatus.Move : TouchStatus.Down });
			return list;
		}
	}
}

namespace Sce.PlayStation.Core.Environment
{
	public enum YesNoLayout { Normal, Interchanged }
	public enum GamePadButtonMeaning { EnterBack, BackEnter }

	public static class SystemParameters
	{
		public static string Language { get { return CultureInfo.CurrentCulture.Name; } }
		public static YesNoLayout YesNoLayout { get { return YesNoLayout.Normal; } }
		public static GamePadButtonMeaning GamePadButtonMeaning { get { return GamePadButtonMeaning.EnterBack; } }
	}

	/// <summary>The system browser: nothing is fetched, the URL is printed.</summary>
	public static class Shell
	{
		public struct Action
		{
			public string Url;
			public static Action BrowserAction(string url) { return new Action { Url = url }; }
		}
		public static void Execute(ref Action action) { Console.WriteLine("browser: " + action.Url); }
	}

	public static class SystemEvents
	{
		/// <summary>One frame of input from the host; the program ends when its input ends.</summary>
		public static void CheckEvents() { StandIn.Host.NextFrame(); }
	}
}

namespace Sce.PlayStation.Core.Audio
{
	public class SoundPlayer { public void Play() { } }
	public class Sound
	{
		public Sound(string filename) { StandIn.Host.CheckFile(filename); }
		public SoundPlayer CreatePlayer() { return new SoundPlayer(); }
	}
	public class BgmPlayer
	{
		public bool Loop;
		public void Play() { }
		public void Stop() { }
	}
	public class Bgm
	{
		public Bgm(string filename) { StandIn.Host.CheckFile(filename); }
		public BgmPlayer CreatePlayer() { return new BgmPlayer(); }
	}
}

namespace Sce.PlayStation.Core.Services
{
	/// <summary>Sign-in for the online services: a plain stand-in, no server is reached.</summary>
	public static class Network
	{
		public static void AuthGetTicket() { }
	}

	/// <summary>
	/// Billing stand-in: no store is reached and every purchase answers "not purchased". Only a test's own call
	/// (internal, visible to the test project alone) makes it answer paid; it makes no key and passes no check.
	/// </summary>
	public class InAppPurchaseDialog
	{
		internal static bool AnswerPaid;
		public bool Purchase(string product) { return AnswerPaid; }
	}
}
