// Stand-in for UnityEngine's legacy animation: Animation, AnimationState, AnimationClip and their
// enums. Nothing is posed; the states keep their playback state. A playing state advances its
// time with the game's (scaled) time while the component is enabled on an active object, and a
// state that does not loop stops and rewinds when its clip ends. The time is brought up to date
// whenever the component or one of its states is used.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Once = 1, Loop = 2, Default = 0, PingPong = 4, ClampForever = 8 }

	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

	/// <summary>A clip's name and length; a placeholder clip (no curves here) lasts one second.</summary>
	public class AnimationClip : Object
	{
		public float length { get { return 1f; } }
	}

	public class AnimationState
	{
		readonly Animation m_Owner;
		readonly AnimationClip m_Clip;
		readonly string m_Name;
		float m_Time, m_Speed = 1f, m_Weight;
		bool m_Enabled;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			m_Owner = owner;
			m_Clip = clip;
			m_Name = name;
		}

		public string name { get { return m_Name; } }
		public AnimationClip clip { get { return m_Clip; } }
		public float length { get { return m_Clip != null ? m_Clip.length : 0f; } }

		public float time { get { m_Owner.Sync(); return m_Time; } set { m_Owner.Sync(); m_Time = value; } }
		public bool enabled { get { m_Owner.Sync(); return m_Enabled; } set { m_Owner.Sync(); m_Enabled = value; } }
		public float speed { get { return m_Speed; } set { m_Speed = value; } }
		public float weight { get { return m_Weight; } set { m_Weight = value; } }

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		public float normalizedSpeed { get { return length > 0f ? m_Speed / length : 0f; } }

		internal void Start()
		{
			m_Enabled = true;
			m_Weight = 1f;
		}

		internal void Halt()
		{
			m_Enabled = false;
			m_Time = 0f;
		}

		/// <summary>Moves a playing state on by dt; false when a clip that does not loop has ended.</summary>
		internal bool Advance(float dt, WrapMode mode)
		{
			if (!m_Enabled) return true;
			m_Time += dt * m_Speed;
			if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) return true;
			if (m_Speed >= 0f ? m_Time >= length : m_Time <= 0f)
			{
				Halt();
				return false;
			}
			return true;
		}

		internal bool playing { get { return m_Enabled; } }
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_States = new List<AnimationState>();
		readonly List<string> m_Queued = new List<string>();
		float m_LastTime = float.NaN;
		AnimationClip m_Clip;

		public WrapMode wrapMode = WrapMode.Default;

		/// <summary>The default clip, played by Play().</summary>
		public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }

		internal void Sync()
		{
			float now = Time.time;
			float dt = float.IsNaN(m_LastTime) ? 0f : now - m_LastTime;
			m_LastTime = now;
			if (dt <= 0f || !enabled || !gameObject.activeInHierarchy) return;
			WrapMode mode = wrapMode == WrapMode.Default ? WrapMode.Once : wrapMode;
			foreach (AnimationState state in m_States.ToArray()) state.Advance(dt, mode);
			if (m_Queued.Count > 0 && !AnyPlaying())
			{
				string next = m_Queued[0];
				m_Queued.RemoveAt(0);
				Play(next);
			}
		}

		bool AnyPlaying()
		{
			foreach (AnimationState state in m_States)
				if (state.playing) return true;
			return false;
		}

		AnimationState Find(string name)
		{
			foreach (AnimationState state in m_States)
				if (state.name == name) return state;
			return null;
		}

		public AnimationState this[string name] { get { Sync(); return Find(name); } }

		public void AddClip(AnimationClip clip, string newName)
		{
			Sync();
			AnimationState old = Find(newName);
			if (old != null) m_States.Remove(old);
			m_States.Add(new AnimationState(this, clip, newName));
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState state = this[name];
			return state != null ? state.clip : null;
		}

		public int GetClipCount() { return m_States.Count; }

		public bool isPlaying { get { Sync(); return AnyPlaying(); } }

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.playing;
		}

		/// <summary>Plays the default clip.</summary>
		public bool Play()
		{
			if (m_Clip == null) return false;
			if (Find(m_Clip.name) == null) AddClip(m_Clip, m_Clip.name);
			return Play(m_Clip.name);
		}

		/// <summary>Stops the other states and plays this one; a state already playing is not rewound.</summary>
		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (AnimationState other in m_States)
				if (other != state && other.playing) other.Halt();
			state.Start();
			return true;
		}

		/// <summary>Nothing is blended here, so the state plays at full weight at once.</summary>
		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		/// <summary>PlayNow plays at once; CompleteOthers waits until nothing else is playing.</summary>
		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			AnimationState state = this[animation];
			if (state == null) return null;
			if (queue == QueueMode.PlayNow || !AnyPlaying()) Play(animation);
			else m_Queued.Add(animation);
			return state;
		}

		public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers); }

		public void Stop()
		{
			Sync();
			m_Queued.Clear();
			foreach (AnimationState state in m_States) state.Halt();
		}

		/// <summary>Poses the object at the states' current times: nothing to pose here.</summary>
		public void Sample() { Sync(); }

		public IEnumerator GetEnumerator()
		{
			Sync();
			return m_States.ToArray().GetEnumerator();
		}
	}
}
