using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The touch input every game mode reads: touches holds the fingers on screen, keyed by
/// fingerId. A finger is Began on the frame it is first seen and stays Ended for one frame after
/// it lifts, then leaves touches. With no touch on screen the mouse buttons stand in as fingers
/// 0 to 2. A finger a handler removes from touches stays out until it lifts. The first use makes
/// a hidden object that refreshes touches once a frame.
/// </summary>
public class DORTARENControl : MonoBehaviour
{
	private static DORTARENControl s_instance = null;
	private static Dictionary<int, DORTARENTouch> s_touches = new Dictionary<int, DORTARENTouch>();
	private static List<int> s_held = new List<int>();

	public static Dictionary<int, DORTARENTouch> touches
	{
		get
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("DORTARENControl");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<DORTARENControl>();
			}
			return s_touches;
		}
	}

	/// <summary>
	/// Locks the finger so the game controls ignore it until it lifts, e.g. a finger that pressed
	/// a UI button.
	/// </summary>
	public static void LockControl(int fingerId)
	{
		DORTARENTouch touch;
		if (touches.TryGetValue(fingerId, out touch))
			touch.locked = true;
	}

	void Awake()
	{
		// Fingers left from an object that is gone are stale.
		s_touches.Clear();
		s_held.Clear();
	}

	void Update()
	{
		List<int> seen = new List<int>();
		if (Input.touchCount > 0)
		{
			foreach (Touch t in Input.touches)
			{
				ReadFinger(t.fingerId, t.phase, t.position);
				seen.Add(t.fingerId);
			}
		}
		else
		{
			for (int i = 0; i < 3; i++)
			{
				if (Input.GetMouseButtonDown(i))
					ReadFinger(i, TouchPhase.Began, Input.mousePosition);
				else if (Input.GetMouseButton(i))
					ReadFinger(i, TouchPhase.Moved, Input.mousePosition);
				else if (Input.GetMouseButtonUp(i))
					ReadFinger(i, TouchPhase.Ended, Input.mousePosition);
				else
					continue;
				seen.Add(i);
			}
		}

		// A finger no longer reported gets one Ended frame, then is removed.
		List<int> gone = new List<int>();
		foreach (KeyValuePair<int, DORTARENTouch> pair in s_touches)
		{
			if (seen.Contains(pair.Key))
				continue;
			if (pair.Value.phase == TouchPhase.Ended || pair.Value.phase == TouchPhase.Canceled)
				gone.Add(pair.Key);
			else
				pair.Value.phase = TouchPhase.Ended;
		}
		foreach (int fingerId in gone)
			s_touches.Remove(fingerId);
		s_held = seen;
	}

	/// <summary>
	/// A finger first seen mid-gesture is reported as Began, so every gesture has a start. A held
	/// mouse button that did not move is Stationary. Beginning resets the start point and the lock.
	/// </summary>
	void ReadFinger(int fingerId, TouchPhase phase, Vector2 position)
	{
		DORTARENTouch touch;
		bool isNew = !s_touches.TryGetValue(fingerId, out touch);
		if (isNew)
		{
			if (phase != TouchPhase.Began && s_held.Contains(fingerId))
				return;
			touch = new DORTARENTouch();
			touch.fingerId = fingerId;
			s_touches[fingerId] = touch;
			if (phase == TouchPhase.Moved || phase == TouchPhase.Stationary)
				phase = TouchPhase.Began;
		}
		else if (phase == TouchPhase.Moved && position == touch.position)
		{
			phase = TouchPhase.Stationary;
		}
		if (isNew || phase == TouchPhase.Began)
		{
			touch.beginPos = position;
			touch.beginTime = Time.time;
			touch.locked = false;
		}
		touch.phase = phase;
		touch.position = position;
	}
}
