using System.Collections.Generic;
using UnityEngine;

namespace Telmeno
{
	/// <summary>
	/// Holds the delayed messages of EventManager.Broadcast and SendObjectEvent and sends each one
	/// when its wait is over. delayTime is a (min, max) range in seconds; the wait is picked inside
	/// it, so (2, 2) waits exactly two seconds. useTimeScale counts Time.time, otherwise the real
	/// time since startup.
	/// </summary>
	static public class EventTimer
	{
		static EventTimerUpdater s_updater;

		public static void AddTimer(EventMessage message, Vector2 delayTime, bool useTimeScale)
		{
			// The updater is made on first use and kept across level loads.
			if (s_updater == null)
			{
				GameObject go = new GameObject("EventTimer");
				Object.DontDestroyOnLoad(go);
				s_updater = go.AddComponent<EventTimerUpdater>();
			}

			float delay = delayTime.y > delayTime.x ? Random.Range(delayTime.x, delayTime.y) : delayTime.x;
			s_updater.Add(message, delay, useTimeScale);
		}
	}

	/// <summary>
	/// The frame driver of EventTimer. Pending messages live here, so they go when it is destroyed.
	/// </summary>
	public class EventTimerUpdater : MonoBehaviour
	{
		class DelayedMessage
		{
			public EventMessage message;
			public float sendTime;
			public bool useTimeScale;
		}

		List<DelayedMessage> m_pending = new List<DelayedMessage>();

		public void Add(EventMessage message, float delay, bool useTimeScale)
		{
			DelayedMessage dm = new DelayedMessage();
			dm.message = message;
			dm.useTimeScale = useTimeScale;
			dm.sendTime = Now(useTimeScale) + delay;
			m_pending.Add(dm);
		}

		static float Now(bool useTimeScale)
		{
			return useTimeScale ? Time.time : Time.realtimeSinceStartup;
		}

		void Update()
		{
			// Due messages are taken out first, because a listener may add new ones while they are
			// sent. They go in order of their send time, then in the order they were added.
			List<DelayedMessage> due = new List<DelayedMessage>();
			foreach (DelayedMessage dm in m_pending)
			{
				if (Now(dm.useTimeScale) >= dm.sendTime)
					due.Add(dm);
			}
			if (due.Count == 0)
				return;

			foreach (DelayedMessage dm in due)
				m_pending.Remove(dm);

			foreach (DelayedMessage dm in System.Linq.Enumerable.OrderBy(due, d => d.sendTime))
			{
				EventMessage m = dm.message;
				if ((object)m.targetObj != null)
				{
					// An object event whose target was destroyed meanwhile is dropped.
					if (m.targetObj != null)
						EventManager.SendObjectEvent(m.targetObj, m.eventID, m.origSource, m.paramBool, m.paramString, m.paramEX, Vector2.zero);
				}
				else
				{
					EventManager.Broadcast(m.eventID, m.origSource, m.paramBool, m.paramString, m.paramEX, Vector2.zero);
				}
			}
		}
	}
}
