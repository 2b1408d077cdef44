using System;
using System.IO;
using Sce.PlayStation.Core.Services;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PuzzleGameDemo.Tests
{
	/// <summary>Starts the game as AppMain does, feeds it the host's input commands and reads the printed screen.</summary>
	public abstract class Play : IDisposable
	{
		protected const string SaveFile = "/Documents/data.dat";
		// Title buttons (64x64 at their corners), then the map's LAB and PAUSE, and the message buttons at y 160.
		protected const string Start = "tap 300 270", Hard = "tap 430 220", GoStore = "tap 560 180", MoreGame = "tap 720 110";
		protected const string Lab = "tap 880 90", Pause = "tap 690 90", Yes = "tap 690 190", No = "tap 880 190";
		readonly TextWriter console = Console.Out;
		readonly StringWriter output = new StringWriter();

		protected Play()
		{
			Directory.CreateDirectory("/Documents");
			File.Delete(SaveFile);
			InAppPurchaseDialog.AnswerPaid = false;
			Console.SetOut(output);
			AppMain.Initialize();
		}

		/// <summary>Runs the commands frame by frame through AppMain; returns what was printed meanwhile.</summary>
		protected string Run(params string[] commands)
		{
			int mark = output.ToString().Length;
			Host.Feed(commands);
			while (Host.Pending)
				AppMain.Frame();
			return output.ToString().Substring(mark);
		}

		protected string Output { get { return output.ToString(); } }

		/// <summary>The screen's last printed line, without its frame number.</summary>
		protected string Screen
		{
			get
			{
				string[] lines = output.ToString().TrimEnd().Split('\n');
				for (int i = lines.Length - 1; i >= 0; i--)
					if (lines[i].StartsWith("frame "))
						return lines[i].Substring(lines[i].IndexOf(": ") + 2).TrimEnd();
				return "";
			}
		}

		/// <summary>From the title (after its 2 s fade) to the star map (after its 1 s fade).</summary>
		protected void ToMap()
		{
			Run("wait 125", Start, "wait 65");
		}

		public void Dispose()
		{
			Console.SetOut(console);
		}
	}
}
