using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Game time by channel. Each channel ("Game", ...) keeps its own scale and Time.timeScale is
/// their product; while any pause key is held ("DebugMenu", an EventToPause flag, ...) it is 0.
/// deltaTime is the real frame time, so UI, loading and debug timers keep moving while the game
/// is paused or sped up. The state lives on a hidden object made on first use.
/// </summary>
public class TimeManager : MonoBehaviour
{
	/// <summary>
	/// adaptedDeltaTime never exceeds this, so a long frame (a scene load) does not make UI
	/// timers jump.
	/// </summary>
	const float MAX_ADAPTED_DELTA_TIME = 0.1f;

	public static bool debugPause = false;

	private static TimeManager s_instance = null;

	private Dictionary<string, float> m_timeScales = new Dictionary<string, float>();
	private List<string> m_pauseKeys = new List<string>();
	private float m_realTime;
	private float m_realDeltaTime;

	private static TimeManager instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("TimeManager");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<TimeManager>();
				s_instance.m_realTime = Time.realtimeSinceStartup;
			}
			return s_instance;
		}
	}

	public static float deltaTime
	{
		get { return instance.m_realDeltaTime; }
	}

	public static float adaptedDeltaTime
	{
		get { return Mathf.Min(instance.m_realDeltaTime, MAX_ADAPTED_DELTA_TIME); }
	}

	public static void SetTimeScale(string channel, float scale)
	{
		instance.m_timeScales[channel] = scale;
		instance.ApplyTimeScale();
	}

	/// <summary>
	/// Pausing twice with one key holds one pause, so a single Unpause with that key releases it.
	/// </summary>
	public static void Pause(string key)
	{
		if (!instance.m_pauseKeys.Contains(key))
			instance.m_pauseKeys.Add(key);
		instance.ApplyTimeScale();
	}

	public static void Unpause(string key)
	{
		instance.m_pauseKeys.Remove(key);
		instance.ApplyTimeScale();
	}

	public static bool IsPaused()
	{
		return instance.m_pauseKeys.Count > 0;
	}

	public static bool IsPausedBy(string key)
	{
		return instance.m_pauseKeys.Contains(key);
	}

	void ApplyTimeScale()
	{
		float scale = 1f;
		foreach (float channelScale in m_timeScales.Values)
			scale *= channelScale;
		Time.timeScale = m_pauseKeys.Count > 0 ? 0f : scale;
	}

	void Update()
	{
		float now = Time.realtimeSinceStartup;
		m_realDeltaTime = now - m_realTime;
		m_realTime = now;
	}
}
