using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The game's analytics. Every event goes to Flurry with its parameters. The level results
/// (complete with score, stars and think time, fail, items used) are also queued for the game
/// server, and SendQueueLogEvent hands them to ServerSessionMgr.LogToServer.
/// </summary>
public static class APAnalytics
{
	public enum Gender
	{
		UNKNOWN,
		FEMALE,
		MALE
	}

	/// <summary>
	/// One queued server log, in LogToServer's fields.
	/// </summary>
	class ServerLogEvent
	{
		public string eventId;
		public string level;
		public int score;
		public string starNum;
		public string itemName;
		public string thinkTime;
	}

	private static List<ServerLogEvent> m_serverLogQueue = new List<ServerLogEvent>();

	/// <summary>
	/// Start times (real time) of the timed events, by event name and level.
	/// </summary>
	private static Dictionary<string, float> m_timedEvents = new Dictionary<string, float>();

	public static void SetUserID(string userId)
	{
		Flurry.setUserId(userId);
	}

	public static void LogUser(string userId, Gender gender, DateTime birthday)
	{
		Flurry.setUserId(userId);
		int age = DateTime.Today.Year - birthday.Year;
		if (birthday.Date > DateTime.Today.AddYears(-age))
			age--;
		LogEvent("User", "Gender", gender.ToString(), "Age", age.ToString());
	}

	public static void LogApplicationFocus(bool focus)
	{
		LogEvent("ApplicationFocus", "Focus", focus.ToString());
	}

	// Stage selection
	public static void LogStageButton(string level) { LogEvent("StageButton", "Level", level); }
	public static void LogStageInfoCancel(string level) { LogEvent("StageInfoCancel", "Level", level); }
	public static void LogStageInfoPlay(string level) { LogEvent("StageInfoPlay", "Level", level); }
	public static void LogLevelLike(string level) { LogEvent("LevelLike", "Level", level); }
	public static void LogEnterSurvey(string level) { LogEvent("EnterSurvey", "Level", level); }

	// Play
	public static void LogLevelStart(string level) { LogEvent("LevelStart", "Level", level); }
	public static void LogLevelPlay(string level) { LogEvent("LevelPlay", "Level", level); }
	public static void LogLevelQuit(string level) { LogEvent("LevelQuit", "Level", level); }
	public static void LogLevelReset(string level) { LogEvent("LevelReset", "Level", level); }
	public static void LogLevelFastForward(string level) { LogEvent("LevelFastForward", "Level", level); }
	public static void LogLevelTrashButton(string level) { LogEvent("LevelTrashButton", "Level", level); }
	public static void LogLevelWinRetry(string level) { LogEvent("LevelWinRetry", "Level", level); }
	public static void LogLevelWinNext(string level) { LogEvent("LevelWinNext", "Level", level); }
	public static void LogLevelWinMap(string level) { LogEvent("LevelWinMap", "Level", level); }
	public static void LogAskHelpPhoto(string level) { LogEvent("AskHelpPhoto", "Level", level); }
	public static void LogEntryPhotoMode(string level) { LogEvent("EntryPhotoMode", "Level", level); }

	public static void LogLevelControlClick(string level, Vector3 pos) { LogEvent("LevelControlClick", "Level", level, "Position", pos.ToString()); }
	public static void LogLevelControlDrag(string level, Vector3 pos) { LogEvent("LevelControlDrag", "Level", level, "Position", pos.ToString()); }
	public static void LogLevelControlDraw(string level, Vector3 pos) { LogEvent("LevelControlDraw", "Level", level, "Position", pos.ToString()); }
	public static void LogLevelControlDragCancel(string level) { LogEvent("LevelControlDragCancel", "Level", level); }

	/// <summary>
	/// The time from a level's start (true) to its end (false), logged at the end.
	/// </summary>
	public static void LogLevelStartEnd(bool start, string level)
	{
		float seconds;
		if (TimedEvent("LevelStartEnd", level, start, out seconds))
			LogEvent("LevelStartEnd", "Level", level, "Seconds", ((int)seconds).ToString());
	}

	/// <summary>
	/// The time spent placing pieces, from start (true) to end (false), logged at the end.
	/// </summary>
	public static void LogLevelThinkTime(bool start, string level)
	{
		float seconds;
		if (TimedEvent("LevelThinkTime", level, start, out seconds))
			LogEvent("LevelThinkTime", "Level", level, "Seconds", ((int)seconds).ToString());
	}

	public static void LogLevelComplete(string level, int score, int stars, int seconds)
	{
		LogEvent("LevelComplete", "Level", level, "Score", score.ToString(), "Stars", stars.ToString(), "Seconds", seconds.ToString());
		QueueServerLog("LevelComplete", level, score, stars.ToString(), null, seconds.ToString());
	}

	public static void LogLevelFail(string level)
	{
		LogEvent("LevelFail", "Level", level);
		QueueServerLog("LevelFail", level, 0, null, null, null);
	}

	public static void LogLevelUseItem(string level, string item)
	{
		LogEvent("LevelUseItem", "Level", level, "Item", item);
		QueueServerLog("LevelUseItem", level, 0, null, item, null);
	}

	public static void LogLevelUseTouchItem(string level, string item)
	{
		LogEvent("LevelUseTouchItem", "Level", level, "Item", item);
		QueueServerLog("LevelUseTouchItem", level, 0, null, item, null);
	}

	// Main menu, chapters and friends
	public static void LogAskFriend(string sent) { LogEvent("AskFriend", "Sent", sent); }
	public static void LogAskFriendNumber(string number) { LogEvent("AskFriendNumber", "Number", number); }
	public static void LogGetTicket(string fbid) { LogEvent("GetTicket", "FBID", fbid); }
	public static void LogUnlockChapter(string chapter, string how) { LogEvent("UnlockChapter", "Chapter", chapter, "How", how); }
	public static void LogGetInEnergyBook() { LogEvent("GetInEnergyBook"); }
	public static void LogGetOutEnergyBook() { LogEvent("GetOutEnergyBook"); }
	public static void LogGetEnergyWisp(string energy) { LogEvent("GetEnergyWisp", "Energy", energy); }
	public static void LogPlantEnergyWisp(string energy) { LogEvent("PlantEnergyWisp", "Energy", energy); }

	// Avatar store
	public static void LogEntryAvatarShop(string level) { LogEvent("EntryAvatarShop", "Level", level); }
	public static void LogAvatarTutorialComplete() { LogEvent("AvatarTutorialComplete"); }
	public static void LogBuyAvatarByCoin(string id, string cost) { LogEvent("BuyAvatarByCoin", "ID", id, "Cost", cost); }

	// Sharing
	public static void LogShareToFB() { LogEvent("ShareToFB"); }
	public static void LogPhotoShare(string level) { LogEvent("PhotoShare", "Level", level); }
	public static void LogAskHelpPhotoShare(string level) { LogEvent("AskHelpPhotoShare", "Level", level); }

	/// <summary>
	/// Sends the queued level logs in order. It stops, keeping the rest, at the first one
	/// LogToServer refuses because the session is not playing yet.
	/// </summary>
	public static void SendQueueLogEvent()
	{
		while (m_serverLogQueue.Count > 0)
		{
			ServerLogEvent e = m_serverLogQueue[0];
			if (!ServerSessionMgr.LogToServer(e.eventId, e.level, e.score, e.starNum, e.itemName, e.thinkTime))
				break;
			m_serverLogQueue.RemoveAt(0);
		}
	}

	static void QueueServerLog(string eventId, string level, int score, string starNum, string itemName, string thinkTime)
	{
		ServerLogEvent e = new ServerLogEvent();
		e.eventId = eventId;
		e.level = level;
		e.score = score;
		e.starNum = starNum;
		e.itemName = itemName;
		e.thinkTime = thinkTime;
		m_serverLogQueue.Add(e);
	}

	/// <summary>
	/// Starts the timer (false) or stops it, giving the seconds since its start (true). An end
	/// with no start gives false.
	/// </summary>
	static bool TimedEvent(string eventName, string level, bool start, out float seconds)
	{
		string key = eventName + ":" + level;
		seconds = 0f;
		if (start)
		{
			m_timedEvents[key] = Time.realtimeSinceStartup;
			return false;
		}

		float startTime;
		if (!m_timedEvents.TryGetValue(key, out startTime))
			return false;
		m_timedEvents.Remove(key);
		seconds = Time.realtimeSinceStartup - startTime;
		return true;
	}

	/// <summary>
	/// keyValues alternates parameter names and values.
	/// </summary>
	static void LogEvent(string eventName, params string[] keyValues)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		for (int i = 0; i + 1 < keyValues.Length; i += 2)
			parameters[keyValues[i]] = keyValues[i + 1] ?? string.Empty;
		Flurry.logEvent(eventName, parameters);
	}
}
