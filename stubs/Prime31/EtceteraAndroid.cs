// Stand-in for Prime31's EtceteraAndroid native dialogs (the ask-for-review prompt): it records what
// was asked and answers as a player who presses nothing, so no choice ever comes back.
using System.Collections.Generic;
using UnityEngine;

public static class EtceteraAndroid
{
	/// <summary>
	/// The stand-in's own: each review prompt asked for since the last reset, as {title, message}.
	/// </summary>
	public static readonly List<string[]> StandInReviewPrompts = new List<string[]>();

	public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isTestMode)
	{
		Debug.Log("askForReview: " + title + " / " + message);
		StandInReviewPrompts.Add(new string[] { title, message });
	}

	public static void resetAskForReview()
	{
		StandInReviewPrompts.Clear();
	}
}
