// Stand-in for UnityEngine's Random: a seedable generator, so a run repeats exactly. Range(int,
// int) leaves out max (and gives min when they are equal); Range(float, float) includes both ends.
namespace UnityEngine
{
	public static class Random
	{
		static int s_Seed;
		static System.Random s_Rng = new System.Random(0);

		public static int seed
		{
			get { return s_Seed; }
			set { s_Seed = value; s_Rng = new System.Random(value); }
		}

		/// <summary>Back to seed 0, as at start, so each run repeats.</summary>
		internal static void Reset() { seed = 0; }

		public static float value { get { return (float)(s_Rng.Next(0, 16777217) / 16777216.0); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static int Range(int min, int max)
		{
			if (min < max) return min + s_Rng.Next(max - min);
			if (min > max) return min - s_Rng.Next(min - max);
			return min;
		}
	}
}
