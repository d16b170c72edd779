/*
 * Opens the configured url with the platform's default handler every time an event arrives.
 */
using UnityEngine;
using Telmeno;


public class EventToOpenURL : EventListener
{
	public string url;
	
	override protected bool OnEvent (string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		Application.OpenURL (url);
		return true;
	}
}
