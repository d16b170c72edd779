/*
 * On each event, opens appURL when appPackageName and appURL are both set and that package is
 * installed, and otherwise falls back to URL. The installed check uses the same Java bridge scan
 * of the package manager.
 */
using UnityEngine;
using Telmeno;

public class EventToOpenSocialApp : EventListener
{
	public string URL;
	public string appURL = string.Empty;
	public string appPackageName = string.Empty;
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
		// The empty checks come first, so the Java bridge scan runs only when both app fields are
		// configured. With either field left at its empty default, URL always opens.
		if (appPackageName != string.Empty && appURL != string.Empty && checkPackageAppIsPresent (appPackageName)) {
			Application.OpenURL (appURL);
		} else {
			Application.OpenURL (URL);
		}
		return true;
	}
}
