/*
 * Opens fbURL when the device lists a hardcoded Android package as installed, and otherwise opens
 * URL, each time an event arrives.
 */
using UnityEngine;
using Telmeno;


public class EventToOpenFbURL : EventListener
{
	public string URL;
	public string fbURL;
	
	/// <summary>
	/// Walks the installed-package list from the current activity's package manager through the
	/// Java bridge. It returns true at the first packageName equal to package, and false after a
	/// full scan.
	/// </summary>
	bool checkPackageAppIsPresent (string package)
	{
		
		AndroidJavaClass up = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject ca = up.GetStatic<AndroidJavaObject> ("currentActivity");
		AndroidJavaObject pm = ca.Call<AndroidJavaObject> ("getPackageManager");
		
		AndroidJavaObject appList = pm.Call<AndroidJavaObject> ("getInstalledPackages", 0);
		int num = appList.Call<int> ("size");
		for (int i = 0; i < num; i++) {
			AndroidJavaObject appInfo = appList.Call<AndroidJavaObject> ("get", i);
			string packageNew = appInfo.Get<string> ("packageName");
			if (packageNew.CompareTo (package) == 0) {
				return true;
			}
		}
		return false;
		
	}
	
	override protected bool OnEvent (string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{

		if (checkPackageAppIsPresent ("com.facebook.katana")) {
			Application.OpenURL (fbURL);
		} else {
			Application.OpenURL (URL);
		}
		return true;
	}
}
