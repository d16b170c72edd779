// Stand-in for UnityEngine's Time: time moves by EngineLoop.Step each frame, scaled by timeScale
// for time and deltaTime and unscaled for realtimeSinceStartup; FixedUpdate steps are
// fixedDeltaTime (0.02 s) apart.
namespace UnityEngine
{
	public class Time
	{
		const float FixedStep = 0.02f;
		internal static double s_Time, s_Real, s_FixedTime;
		static float s_Delta, s_TimeScale = 1f;
		static bool s_InFixed;
		static int s_Frame;

		public static float deltaTime { get { return s_InFixed ? FixedStep : s_Delta; } }

		public static float time { get { return (float)(s_InFixed ? s_FixedTime : s_Time); } }

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		public static float realtimeSinceStartup { get { return (float)s_Real; } }

		/// <summary>
		/// This is read-only here and always 0.02 s, whereas Unity lets fixedDeltaTime be set.
		/// </summary>
		public static float fixedDeltaTime { get { return FixedStep; } }

		public static float fixedTime { get { return (float)s_FixedTime; } }

		public static int frameCount { get { return s_Frame; } }

		internal static void Reset()
		{
			s_Time = s_Real = s_FixedTime = 0;
			s_Delta = 0f;
			s_TimeScale = 1f;
			s_InFixed = false;
			s_Frame = 0;
		}

		internal static void BeginFrame(float step)
		{
			s_Frame++;
			s_Real += step;
			s_Delta = step * s_TimeScale;
			s_Time += s_Delta;
		}

		internal static bool BeginFixedStep()
		{
			if (s_FixedTime + FixedStep > s_Time + 1e-6) return false;
			s_FixedTime += FixedStep;
			s_InFixed = true;
			return true;
		}

		internal static void EndFixedStep() { s_InFixed = false; }
	}
}
