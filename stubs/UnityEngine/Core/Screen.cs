// Stand-in for UnityEngine's Screen, SleepTimeout and SystemInfo: a 960x640 screen whose
// orientation and sleep setting are kept, and a device that reports its memory.
using System;

namespace UnityEngine
{
	public enum ScreenOrientation
	{
		LandscapeLeft = 3,
		LandscapeRight = 4,
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public sealed class Screen
	{
		public static int width { get { return 960; } }

		public static int height { get { return 640; } }

		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		internal static void Reset()
		{
			orientation = ScreenOrientation.LandscapeLeft;
			sleepTimeout = SleepTimeout.SystemSetting;
		}
	}

	public sealed class SystemInfo
	{
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
	}
}
