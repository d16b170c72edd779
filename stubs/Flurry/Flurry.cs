// Stand-in for the Flurry analytics plug-in: it keeps the session state, the user id and the events
// logged, writes each event to the log, and sends nothing anywhere.
using System.Collections.Generic;
using UnityEngine;

public static class Flurry
{
	private static bool logEnabled = false;
	private static bool sessionOpen = false;
	private static string userId = string.Empty;

	/// <summary>
	/// The stand-in's own: every event logged, oldest first, as {name, parameters}.
	/// </summary>
	public static readonly List<KeyValuePair<string, Dictionary<string, string>>> StandInEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

	public static void setLogEnabled(bool enable)
	{
		logEnabled = enable;
	}

	public static void setReportLocation(bool reportLocation)
	{
	}

	public static void setUserId(string userId)
	{
		Flurry.userId = userId;
	}

	public static void startSession()
	{
		sessionOpen = true;
		if (logEnabled)
		{
			Debug.Log("Flurry: session started");
		}
	}

	public static void endSession()
	{
		if (sessionOpen && logEnabled)
		{
			Debug.Log("Flurry: session ended");
		}
		sessionOpen = false;
	}

	public static void logEvent(string eventName, Dictionary<string, string> parameters)
	{
		Dictionary<string, string> copy = parameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(parameters);
		StandInEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, copy));

		System.Text.StringBuilder text = new System.Text.StringBuilder("Flurry event: " + eventName);
		foreach (KeyValuePair<string, string> pair in copy)
		{
			text.Append(" " + pair.Key + "=" + pair.Value);
		}
		Debug.Log(text.ToString());
	}
}
