using System.Collections.Generic;
using UnityEngine;

namespace Telmeno
{
	/// <summary>
	/// One state of an EventStateMachine. stateName is the full name, "&lt;machine&gt;.&lt;state&gt;"
	/// (e.g. "LoadScreen.Loading"), and is also the event that asks for the state. nextStates names
	/// the states it may change to (short or full names); empty allows any.
	/// </summary>
	[System.Serializable]
	public class EventState
	{
		public string stateName;
		public string[] nextStates;

		[System.NonSerialized] public EventStateDelegate onEnter;
		[System.NonSerialized] public EventStateDelegate onLeave;
		[System.NonSerialized] public EventStateCheckDelegate onCheck;
		[System.NonSerialized] public EventStateUpdateDelegate onUpdate;
	}

	/// <summary>
	/// A state machine driven by events: broadcasting a state's name asks for that state. The
	/// current state's checks are asked first, with (current, requested); the change happens only
	/// if all of them return true and the current state allows the requested one. Leave is called
	/// with (current, next), then enter with (previous, current); update is called with the current
	/// state every frame. It starts in states[0] and can be found by Get(machineName), where
	/// machineName defaults to the GameObject's name.
	/// States are set up in Awake, or in Start when they were given after AddComponent.
	/// </summary>
	public class EventStateMachine : MonoBehaviour
	{
		static Dictionary<string, EventStateMachine> s_machines = new Dictionary<string, EventStateMachine>();

		public string machineName;
		public EventState[] states;

		EventState m_currState;
		bool m_isSetup = false;

		public static EventStateMachine Get(string name)
		{
			EventStateMachine sm;
			if (name != null && s_machines.TryGetValue(name, out sm) && sm != null)
				return sm;
			return null;
		}

		public EventState GetCurrentState()
		{
			return m_currState;
		}

		void Awake()
		{
			Setup();
		}

		void Start()
		{
			Setup();
		}

		void Setup()
		{
			if (m_isSetup || states == null || states.Length == 0)
				return;
			m_isSetup = true;

			if (string.IsNullOrEmpty(machineName))
				machineName = gameObject.name;
			s_machines[machineName] = this;

			foreach (EventState state in states)
				EventManager.AddEventListener(gameObject, state.stateName, OnStateEvent);
			m_currState = states[0];
		}

		void OnDestroy()
		{
			if (!m_isSetup)
				return;
			EventStateMachine sm;
			if (s_machines.TryGetValue(machineName, out sm) && sm == this)
				s_machines.Remove(machineName);
			foreach (EventState state in states)
				EventManager.RemoveEventListener(gameObject, state.stateName, OnStateEvent);
		}

		void Update()
		{
			if (m_currState != null && m_currState.onUpdate != null)
				m_currState.onUpdate(m_currState);
		}

		bool OnStateEvent(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
		{
			return ChangeState(FindState(eventID));
		}

		bool ChangeState(EventState next)
		{
			if (next == null)
				return false;
			if (next == m_currState)
				return true;

			EventState prev = m_currState;
			if (prev != null)
			{
				// Every check hears the request, even one the current state does not allow.
				bool pass = true;
				if (prev.onCheck != null)
				{
					foreach (EventStateCheckDelegate check in prev.onCheck.GetInvocationList())
						pass &= check(prev, next);
				}
				if (!pass || !IsNext(prev, next))
					return false;

				if (prev.onLeave != null)
					prev.onLeave(prev, next);
			}

			m_currState = next;
			if (next.onEnter != null)
				next.onEnter(prev, next);
			return true;
		}

		bool IsNext(EventState from, EventState to)
		{
			if (from.nextStates == null || from.nextStates.Length == 0)
				return true;
			foreach (string name in from.nextStates)
			{
				if (FindState(name) == to)
					return true;
			}
			return false;
		}

		EventState FindState(string name)
		{
			if (states == null)
				return null;
			foreach (EventState state in states)
			{
				if (state.stateName == name || state.stateName == machineName + "." + name)
					return state;
			}
			return null;
		}

		EventState GetState(string name)
		{
			EventState state = FindState(name);
			if (state == null)
				Debug.LogWarning("EventStateMachine " + machineName + ": no state " + name);
			return state;
		}

		public void RegisterOnEnter(string stateName, EventStateDelegate ed)
		{
			EventState state = GetState(stateName);
			if (state != null)
				state.onEnter += ed;
		}

		public void UnregisterOnEnter(string stateName, EventStateDelegate ed)
		{
			EventState state = GetState(stateName);
			if (state != null)
				state.onEnter -= ed;
		}

		public void RegisterOnLeave(string stateName, EventStateDelegate ed)
		{
			EventState state = GetState(stateName);
			if (state != null)
				state.onLeave += ed;
		}

		public void UnregisterOnLeave(string stateName, EventStateDelegate ed)
		{
			EventState state = GetState(stateName);
			if (state != null)
				state.onLeave -= ed;
		}

		public void RegisterOnCheck(string stateName, EventStateCheckDelegate ed)
		{
			EventState state = GetState(stateName);
			if (state != null)
				state.onCheck += ed;
		}

		public void UnregisterOnCheck(string stateName, EventStateCheckDelegate ed)
		{
			EventState state = GetState(stateName);
			if (state != null)
				state.onCheck -= ed;
		}

		public void RegisterOnUpdate(string stateName, EventStateUpdateDelegate ed)
		{
			EventState state = GetState(stateName);
			if (state != null)
				state.onUpdate += ed;
		}

		public void UnregisterOnUpdate(string stateName, EventStateUpdateDelegate ed)
		{
			EventState state = GetState(stateName);
			if (state != null)
				state.onUpdate -= ed;
		}
	}
}
