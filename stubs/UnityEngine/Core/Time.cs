// Stand-in for the Unity engine's Time: no registry serves Unity.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	/// <summary>Clocks advanced by EngineHost.Step: real elapsed time, or EngineHost.FixedStep per frame when set.</summary>
	public static partial class Time
	{
		private static readonly Stopwatch clock = Stopwatch.StartNew();
		private static double lastReal;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;

		/// <summary>The wall clock, or the unscaled clock when frames advance by a fixed step.</summary>
		public static float realtimeSinceStartup => EngineHost.FixedStep > 0f ? unscaledTime : (float)clock.Elapsed.TotalSeconds;

		internal static void Advance(float fixedStep)
		{
			double now = clock.Elapsed.TotalSeconds;
			unscaledDeltaTime = fixedStep > 0f ? fixedStep : (float)(now - lastReal);
			lastReal = now;
			deltaTime = Math.Min(unscaledDeltaTime, 1f / 3f) * timeScale;
			unscaledTime += unscaledDeltaTime;
			time += deltaTime;
			frameCount++;
		}

		internal static void Reset()
		{
			clock.Restart();
			lastReal = 0;
			time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}
}
