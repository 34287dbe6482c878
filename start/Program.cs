// The command that starts the game: frames in real time; each line on standard input names an object to tap.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Start
{
	public static class Program
	{
		/// <summary>
		/// Options: --auto taps Accept, Play and Continue a second after they show; --seconds N stops after N seconds.
		/// A line "quit", or the game's own Application.Quit, stops.
		/// </summary>
		public static int Main(string[] args)
		{
			bool auto = args.Contains("--auto");
			int at = Array.IndexOf(args, "--seconds");
			double seconds = at >= 0 && at + 1 < args.Length ? double.Parse(args[at + 1]) : double.PositiveInfinity;
			var lines = new ConcurrentQueue<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
					lines.Enqueue(line.Trim());
			}) { IsBackground = true }.Start();

			Launcher.Boot();
			for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds && !EngineHost.QuitRequested; Thread.Sleep(15))
			{
				EngineHost.Step();
				Launcher.AfterFrame(auto);
				while (lines.TryDequeue(out string line))
				{
					if (line == "quit")
						return 0;
					if (line.Length > 0)
						Launcher.Command(line);
				}
			}
			return 0;
		}
	}
}
