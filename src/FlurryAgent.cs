/*
 * Opens a Flurry analytics session on Awake and on resume and ends it on pause. Focus gain and
 * loss are logged through APAnalytics.
 */
using UnityEngine;

public class FlurryAgent : MonoBehaviour 
{
	void Awake()
	{
		if (Debug.isDebugBuild) 
		{
			Flurry.setLogEnabled(true);
		}
		Flurry.setReportLocation(false);
		Flurry.startSession();
	}
		
	void Start()
	{
		APAnalytics.LogApplicationFocus(true);
	}

	void OnApplicationQuit()
	{
		APAnalytics.LogApplicationFocus(false);
		// On quit, the session is ended only on Android.
		if (Application.platform == RuntimePlatform.Android)
		{
			Flurry.endSession();
		}
	}
	
	void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			Flurry.endSession();
		}
		else
		{
			Flurry.startSession();
		}
	}
}
