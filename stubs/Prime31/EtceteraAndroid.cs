// Stand-in for Prime31's EtceteraAndroid native dialogs (the ask-for-review prompt): it logs what was
// asked and answers as a player who presses nothing, so no choice ever comes back.
using UnityEngine;

public static class EtceteraAndroid
{
	public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isTestMode)
	{
		Debug.Log("askForReview: " + title + " / " + message);
	}

	/// <summary>
	/// No prompt is ever kept, so there is nothing to reset.
	/// </summary>
	public static void resetAskForReview()
	{
	}
}
