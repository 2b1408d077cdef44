// Stand-in for the handheld itself: its files, its touch screen and pad, and its screen. Input comes one command a
// line from standard input (or from a test's Feed), the screen is printed as one line of the shown labels' texts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;

namespace StandIn
{
	public static class Host
	{
		public const int Width = 960, Height = 544;
		public static Vector2 Finger, Stick;
		public static bool FingerDown, FingerWasDown;
		public static GamePadButtons Buttons;
		static GamePadButtons held;
		static readonly Queue<Action> frames = new Queue<Action>();
		static bool scripted;
		static int frame;
		static string shown = "", printed;

		/// <summary>A new program start: the screen and the input begin afresh.</summary>
		internal static void Start()
		{
			frame = 0; printed = null; shown = "";
			FingerDown = FingerWasDown = false; Buttons = held = 0; Stick = Vector2.Zero;
		}

		/// <summary>/Application is the program's output folder; a missing file throws, as on the handheld.</summary>
		public static void CheckFile(string path)
		{
			if (path.StartsWith("/Application/"))
				path = Path.Combine(AppContext.BaseDirectory, path.Substring("/Application/".Length));
			if (!File.Exists(path))
				throw new FileNotFoundException("no such file", path);
		}

		/// <summary>Commands for the following frames, as a test's input; no standard input is read after it.</summary>
		public static void Feed(params string[] lines)
		{
			scripted = true;
			foreach (var line in lines)
				Parse(line);
		}

		public static bool Pending { get { return frames.Count > 0; } }

		internal static void NextFrame()
		{
			while (frames.Count == 0 && !scripted) {
				string line = Console.In.ReadLine();
				if (line == null)
					System.Environment.Exit(0);
				Parse(line);
			}
			FingerWasDown = FingerDown;
			if (frames.Count > 0)
				frames.Dequeue()();
		}

		static void Parse(string line)
		{
			var w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#"))
				return;
			Func<int, float> f = i => float.Parse(w[i], CultureInfo.InvariantCulture);
			switch (w[0]) {
			case "wait":
				for (int i = int.Parse(w[1]); i > 0; i--)
					frames.Enqueue(() => { });
				break;
			case "tap":
				var at = new Vector2(f(1), f(2));
				frames.Enqueue(() => { Finger = at; FingerDown = true; });
				frames.Enqueue(() => FingerDown = false);
				break;
			case "touch":
				var to = new Vector2(f(1), f(2));
				frames.Enqueue(() => { Finger = to; FingerDown = true; });
				break;
			case "release":
				frames.Enqueue(() => FingerDown = false);
				break;
			case "press":
				var pressed = ButtonsOf(w);
				frames.Enqueue(() => Buttons = held | pressed);
				frames.Enqueue(() => Buttons = held);
				break;
			case "hold":
				var hold = ButtonsOf(w);
				frames.Enqueue(() => Buttons = held = hold);
				break;
			case "stick":
				var s = new Vector2(f(1), f(2));
				frames.Enqueue(() => Stick = s);
				break;
			default:
				throw new FormatException("unknown input command: " + line);
			}
		}

		static GamePadButtons ButtonsOf(string[] w)
		{
			GamePadButtons b = 0;
			for (int i = 1; i < w.Length; i++)
				b |= (GamePadButtons)Enum.Parse(typeof(GamePadButtons), w[i], true);
			return b;
		}

		/// <summary>What the renderer would draw now: the texts of the visible labels.</summary>
		internal static void Show(List<string> texts)
		{
			shown = string.Join(" | ", texts).Replace("\r\n", " ").Replace('\n', ' ');
		}

		internal static void Present()
		{
			frame++;
			if (shown != printed)
				Console.WriteLine("frame " + frame + ": " + shown);
			printed = shown;
		}
	}
}
