/*
 * On each event, pauses or unpauses TimeManager under pauseFlag, taking the choice from paramBool
 * when useParamBool is set and from setPause otherwise.
 */
using UnityEngine;

namespace Telmeno
{
public class EventToPause : EventListener
{
	public string pauseFlag;
	public bool setPause = true;
	public bool useParamBool;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	override protected bool OnEvent (string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		bool pause = useParamBool ? paramBool : setPause;
		if (pause) {
			TimeManager.Pause (pauseFlag);
		} else {
			TimeManager.Unpause (pauseFlag);
		}
		return true;
	}
}
}
