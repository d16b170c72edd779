/*
 * Switches a stage button between locked and unlocked objects from the save slot's UNLOCK value
 * for the object's name, and sets up to three stars from STARFOUND. The listener name includes the
 * object's name, so each button is refreshed only by its own "UpdateStageButton" event.
 */
using UnityEngine;

public class StageButtonExtra : MonoBehaviour {

	public GameObject m_buttonLocked;
	public GameObject m_buttonUnlock;

	// Use this for initialization
	void Start () {
		UpdateStageInfo();
		Telmeno.EventManager.AddEventListener (gameObject, "UpdateStageButton" + gameObject.name, EventUpdateStageButton);
	}

	void OnDestroy()
	{
		Telmeno.EventManager.RemoveEventListener (gameObject, "UpdateStageButton" + gameObject.name, EventUpdateStageButton);
	}

	void UpdateStageInfo()
	{
		if(SaveSlot.instance == null)
		{
			return ;
		}
		int record = System.Convert.ToInt32( SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK,gameObject.name));
		// A record of zero means the stage is locked.
		if(record == 0)
		{
			m_buttonLocked.SetActive(true);
			m_buttonUnlock.SetActive(false);
		}
		else
		{
			m_buttonLocked.SetActive(false);
			m_buttonUnlock.SetActive(true);	
			int starnumber = System.Convert.ToInt32( SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND,gameObject.name));		
			// Star i is shown when i is at most the saved count, so 2 turns on stars 1 and 2 and
			// hides star 3.
			for(int i = 1;i<=3;i++)
                Telmeno.EventManager.SendObjectEvent(gameObject, "SetShowStar"+i, gameObject, i <= starnumber, string.Empty,null, Vector2.zero);
		}
	}

	bool EventUpdateStageButton(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		UpdateStageInfo();
		return true;
	}
	
}
