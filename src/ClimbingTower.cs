using UnityEngine;
using Telmeno;

/// <summary>
/// Climbs random stages one floor at a time: each random stage won ("RandomStageNextLevel")
/// goes up a floor and loads the next one, and a death ("RandomStageEnd") ends the climb on the
/// floor reached.
/// </summary>
public static class ClimbingTower
{
	private static int m_floor = 0;
	private static bool m_climbing = false;

	public static void ResetTower()
	{
		m_floor = 0;
	}

	public static void StartClimbingTower()
	{
		if (!m_climbing)
		{
			EventManager.AddEventListener(null, "RandomStageNextLevel", EventNextFloor);
			EventManager.AddEventListener(null, "RandomStageEnd", EventClimbEnd);
			m_climbing = true;
		}
		Debug.Log("ClimbingTower: start at floor " + m_floor);
		RandomStage.ReloadRandomScene();
	}

	static bool EventNextFloor(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		m_floor++;
		Debug.Log("ClimbingTower: floor " + m_floor);
		RandomStage.ReloadRandomScene();
		return true;
	}

	static bool EventClimbEnd(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		EventManager.RemoveEventListener(null, "RandomStageNextLevel", EventNextFloor);
		EventManager.RemoveEventListener(null, "RandomStageEnd", EventClimbEnd);
		m_climbing = false;
		Debug.Log("ClimbingTower: ended at floor " + m_floor);
		return true;
	}
}
