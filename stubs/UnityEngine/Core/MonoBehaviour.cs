// Stand-in for UnityEngine's MonoBehaviour, coroutines and yield instructions: StartCoroutine
// runs the routine to its first yield at once, then EngineLoop resumes it as Unity would (next
// frame, after scaled seconds, at the end of the frame, after FixedUpdate, or when a WWW, an
// AsyncOperation or another coroutine is done). Coroutines end with their object's deactivation
// or destruction.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal bool m_Done;
		internal EngineLoop.Wait m_Wait;
		internal int m_Frame;          // the frame of the last yield
		internal int m_Tick;           // the resume pass of the last yield
		internal double m_Until;       // WaitForSeconds: the scaled time to wake at
		internal object m_WaitOn;      // a Coroutine, WWW or AsyncOperation

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Routine = routine;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Alive;     // OnEnable has run and OnDisable has not
		internal bool m_Started;

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = EngineLoop.Method(GetType(), methodName, value);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return StartCoroutine((IEnumerator)m.Invoke(this, EngineLoop.Args(m, value)));
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (m_GameObject == null ? "" : name) + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			EngineLoop.s_Coroutines.Add(c);
			EngineLoop.Resume(c);
			return c;
		}

		public static void print(object message) { Debug.Log(message); }
	}
}
