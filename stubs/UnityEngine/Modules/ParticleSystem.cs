// Stand-in for UnityEngine's ParticleSystem: emits and draws nothing, and keeps whether it plays.
// Its time runs with the game's (scaled) time while it plays; one that does not loop stops once
// its duration has passed. Play, Stop and Pause reach the child systems too when asked.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float duration = 5f;
		public bool loop = true;

		bool m_Playing, m_Paused;
		float m_Time, m_LastTime;

		// Brings the time up to date.
		void Tick()
		{
			float now = Time.time;
			if (m_Playing && now > m_LastTime) m_Time += now - m_LastTime;
			m_LastTime = now;
			if (m_Playing && !loop && m_Time >= duration) m_Playing = false;
		}

		public bool isPlaying { get { Tick(); return m_Playing; } }

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
		}

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.Tick();
				if (!ps.m_Playing && !ps.m_Paused) ps.m_Time = 0f;
				ps.m_Playing = true;
				ps.m_Paused = false;
			}
		}

		public void Stop() { Stop(true); }

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.Tick();
				ps.m_Playing = ps.m_Paused = false;
			}
		}

		public void Pause(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.Tick();
				if (ps.m_Playing) { ps.m_Playing = false; ps.m_Paused = true; }
			}
		}

		/// <summary>Removes the particles: there are none here, so the state stays as it is.</summary>
		public void Clear() { }

		/// <summary>Moves the systems on by t seconds and leaves them paused, as Unity does.</summary>
		public void Simulate(float t, bool withChildren, bool restart)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.Tick();
				ps.m_Time = (restart ? 0f : ps.m_Time) + t;
				ps.m_Playing = false;
				ps.m_Paused = true;
			}
		}
	}
}
