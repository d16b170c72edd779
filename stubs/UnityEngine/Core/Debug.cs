// Stand-in for UnityEngine's Debug: log lines go to standard output (warnings and errors marked),
// the drawing helpers draw nothing.
using System;

namespace UnityEngine
{
	public sealed class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message, Object context = null) { Write("", message); }
		public static void LogWarning(object message, Object context = null) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }

		static void Write(string kind, object message) { Console.WriteLine(kind + (message == null ? "Null" : message.ToString())); }

		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color)) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color)) { }
	}
}
