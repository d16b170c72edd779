// Stand-in for the Flurry analytics plug-in: it writes each event to the log (and, with logging on,
// the session's start and end) and sends nothing anywhere.
using System.Collections.Generic;
using UnityEngine;

public static class Flurry
{
	private static bool logEnabled = false;

	public static void setLogEnabled(bool enable)
	{
		logEnabled = enable;
	}

	public static void setReportLocation(bool reportLocation)
	{
	}

	public static void setUserId(string userId)
	{
	}

	public static void startSession()
	{
		if (logEnabled)
		{
			Debug.Log("Flurry: session started");
		}
	}

	public static void endSession()
	{
		if (logEnabled)
		{
			Debug.Log("Flurry: session ended");
		}
	}

	public static void logEvent(string eventName, Dictionary<string, string> parameters)
	{
		System.Text.StringBuilder text = new System.Text.StringBuilder("Flurry event: " + eventName);
		foreach (KeyValuePair<string, string> pair in parameters)
		{
			text.Append(" " + pair.Key + "=" + pair.Value);
		}
		Debug.Log(text.ToString());
	}
}
