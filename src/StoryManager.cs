/*
 * Shows the story pages before and after a stage, driven by Telmeno.EventManager events that are
 * registered in Awake and removed in OnDestroy. The enter and leave handlers load the page list,
 * show page 0 and schedule the rest. Each "SwitchStoryTexture" event shows one page and
 * rebroadcasts itself with the next index after delayTime. A final event, delayed by delayTime
 * times the page count, ends the story. Showing a page swaps the "backgroundSprite" texture and
 * replaces the prefabs spawned under "BookPage".
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class StoryManager : MonoBehaviour
{
	/// <summary>
	/// Page names of the current story, read by index in EventSwitchStoryTexture; set on enter or
	/// leave.
	/// </summary>
	private ArrayList sStoryName;
	/// <summary>
	/// Passed as the broadcast delay; both components hold the stage's story time per page.
	/// </summary>
	private Vector2 delayTime;
	private GameObject childBackGround;
	public Hashtable storyTextures;
	private bool storySkipped;
	/// <summary>
	/// Name of the page whose texture was loaded last, or empty when there is none, so the next
	/// switch can unload it.
	/// </summary>
	private string oldTextureName = string.Empty;
	public GameObject currObj;
	private List<GameObject> spawnedObjs = new List<GameObject>();
	
	
	void Awake ()
	{
		delayTime = new Vector2(5f, 5f);
        Telmeno.EventManager.AddEventListener(this.gameObject, "EnterStory", new Telmeno.ParamEventDelegate(EventEnterStoryPage));
        Telmeno.EventManager.AddEventListener(this.gameObject, "LeaveStory", new Telmeno.ParamEventDelegate(EventLeaveStoryPage));
		Telmeno.EventManager.AddEventListener(this.gameObject, "SwitchStoryToPlay", new Telmeno.ParamEventDelegate(EventSwitchStoryPageToPlay));
		Telmeno.EventManager.AddEventListener(this.gameObject, "SwitchStoryPageToWinNext", new Telmeno.ParamEventDelegate(EventSwitchStoryPageToWinNext));
        Telmeno.EventManager.AddEventListener(this.gameObject, "ShowSkip", new Telmeno.ParamEventDelegate(EventShowSkipButton));
		Telmeno.EventManager.AddEventListener(this.gameObject, "SwitchStoryTexture", new Telmeno.ParamEventDelegate(EventSwitchStoryTexture));
		Telmeno.EventManager.AddEventListener(this.gameObject, "CallSpawnStoryDialog", new Telmeno.ParamEventDelegate(EventCallSpawnStoryDialog));
	}

	
	void Start ()
	{
	}
	
	void OnDestroy()
	{
        // Removes each listener added in Awake by event name and handler, so the two lists must
        // stay in step.
        Telmeno.EventManager.RemoveEventListener(this.gameObject, "EnterStory", new Telmeno.ParamEventDelegate(EventEnterStoryPage));
        Telmeno.EventManager.RemoveEventListener(this.gameObject, "LeaveStory", new Telmeno.ParamEventDelegate(EventLeaveStoryPage));
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "SwitchStoryToPlay", new Telmeno.ParamEventDelegate(EventSwitchStoryPageToPlay));
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "SwitchStoryPageToWinNext", new Telmeno.ParamEventDelegate(EventSwitchStoryPageToWinNext));
        Telmeno.EventManager.RemoveEventListener(this.gameObject, "ShowSkip", new Telmeno.ParamEventDelegate(EventShowSkipButton));
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "SwitchStoryTexture", new Telmeno.ParamEventDelegate(EventSwitchStoryTexture));
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "CallSpawnStoryDialog", new Telmeno.ParamEventDelegate(EventCallSpawnStoryDialog));
	}
	
	
	/// <summary>
	/// Searches only the direct children of the root. The root must exist, because the result of
	/// GameObject.Find is used without a check.
	/// </summary>
	private GameObject FindChild(string sRootName, string pName)
	{
		Transform tempTransform = GameObject.Find(sRootName).GetComponent<Transform>();
		
		foreach (Transform child in tempTransform) 
		{
			if(child.gameObject.name == pName)
				return child.gameObject;
		}
		return null;
	}
	
	
	private void SwitchStoryTexture(string sTextureName)
	{
		childBackGround = null;
		childBackGround = GameObject.Find("backgroundSprite");
		UITexture tempBgTexture = null;
		if(childBackGround != null)
			tempBgTexture = childBackGround.GetComponent<UITexture>();
		
		if(tempBgTexture != null) 
		{
			Texture oldTexture = tempBgTexture.mainTexture;
			// The page texture is an instantiated copy of the resource for "Texture/Story/<name>".
			// The copy it replaces is destroyed and the previous page's source is unloaded by
			// name; oldTextureName records this page only when a texture was set.
			tempBgTexture.mainTexture = UnityEngine.Object.Instantiate(ResourceCenter.instance.getResource("Texture/Story/" + sTextureName,".prefab")) as Texture;
			if(oldTexture != null)
			{
				DestroyImmediate (oldTexture, true);
			}	
			if(oldTextureName != string.Empty)
			{
				Resources.UnloadAsset(ResourceCenter.instance.getResource("Texture/Story/" + oldTextureName,".prefab"));
			}
			if(tempBgTexture.mainTexture != null)
			{
				oldTextureName = sTextureName;
			}
			else
			{
				oldTextureName = string.Empty;
			}
		}
		
		SpawnAnimObj(sTextureName);
	}
	
    private bool EventCallSpawnStoryDialog(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
		return true;
    }
    
	/// <summary>
	/// paramString is the page index and is 0 when null. With three pages, the event carrying "1"
	/// shows page 1 and schedules "2" after delayTime; "2" shows the last page and schedules
	/// nothing.
	/// </summary>
	private bool EventSwitchStoryTexture(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		int index = 0;
		if(paramString != null)
			index = System.Int32.Parse(paramString);
		
		childBackGround = null;
		childBackGround = GameObject.Find("backgroundSprite");
		// Without a background sprite the chain stops: this page is not shown and no later index
		// is scheduled.
		if(childBackGround == null)
		{
			return true;
		}
		
		if(index < sStoryName.Count)
			SwitchStoryTexture(sStoryName[index] as string);
		
		if(index < sStoryName.Count - 1)
		{
			index++;
			Telmeno.EventManager.Broadcast("SwitchStoryTexture", this, paramBool, index.ToString(), null, delayTime);
		}
		return true;
	}
    
    private bool EventEnterStoryPage(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
		storySkipped = false;
		sStoryName = LevelInfoManager.instance.GetEnterStageStoryName(APUIGame.s_UIGame.currStageName);
		int showTime = LevelInfoManager.instance.GetStoryTime(APUIGame.s_UIGame.currStageName);
		delayTime.Set(showTime, showTime);
		
		// With no entry pages, nothing is shown or scheduled and the handler returns false.
		if(sStoryName.Count <= 0)
		{
			return false;
		}
		// The ENTERED_STORY flag for the stage is 0 until the first viewing. On a later visit
		// "ShowSkip" is broadcast; on the first visit the flag is saved as 1.
		int enteredStory = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.ENTERED_STORY, APUIGame.s_UIGame.currStageName, 0));
		{
			if(GlobalValue.challengeFlag == true)
				Telmeno.EventManager.Broadcast("LoadEnterStoryChallengePanel", this, paramBool, null);
			else
				Telmeno.EventManager.Broadcast("LoadEnterStoryPanel", this, paramBool, null);
			
			if(enteredStory > 0)
			{
				Telmeno.EventManager.Broadcast("ShowSkip", this, false, null);
			}
			else
			{
				SaveSlot.instance.SaveData(SaveSlot.savetype.ENTERED_STORY, 1, APUIGame.s_UIGame.currStageName);
			}
		}		
		// The end of the story is scheduled after all pages. For example, 3 pages with a story
		// time of 5 give a delay of (15, 15).
		Telmeno.EventManager.Broadcast("SwitchStoryToPlay", this, paramBool, null, null, delayTime * sStoryName.Count, false);
		
		SwitchStoryTexture(sStoryName[0] as string);
		
		if(sStoryName.Count > 1)
			Telmeno.EventManager.Broadcast("SwitchStoryTexture", this, paramBool, "1", null, delayTime, false);
		
		Telmeno.EventManager.Broadcast("DestroyStageInfoPanel",this,true,null);
		return true;
    }
	
	/// <summary>
	/// Destroys the previous page's objects, currObj included, then spawns under "BookPage" each
	/// prefab named in the "StorySpawnList" of the page's first dialog entry. currObj ends up as
	/// the last object spawned.
	/// </summary>
	private void SpawnAnimObj(string storyname)
	{
		GameObject parent = null;
		foreach(GameObject obj in spawnedObjs)
		{
			if(obj != null && obj != currObj)
				Destroy(obj);
		}
		spawnedObjs.Clear();
		if(currObj != null)
		{
			Destroy(currObj);
			currObj = null;
		}
		
		parent = GameObject.Find("BookPage");
		
		object tempDialogList = DialogList.instance.GetDialogList(storyname);
		
		if(tempDialogList != null)
		{
			ArrayList tempDialog = tempDialogList as ArrayList;
			Dictionary<string,object> arrayItem = (Dictionary<string,object>) tempDialog[0] ;
			
			if(arrayItem.ContainsKey("StorySpawnList"))
			{
				ArrayList spawnList = arrayItem["StorySpawnList"] as ArrayList;
					
				if(spawnList.Count > 0)
				{
					for(int i = 0; i < spawnList.Count; i++)
					{
						GameObject getObj = (GameObject)ResourceCenter.instance.getResource("Prefabs/Story/" + (string)spawnList[i],".prefab");
						currObj =  EventToUISpawner.SpawnUI(getObj, parent,null,null,getObj.transform);
						spawnedObjs.Add(currObj);
					}
				}
			}
		}
	}
	
    private bool EventLeaveStoryPage(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
		storySkipped = false;
		// The leave story is looked up by the loaded scene name, while the show time and the save
		// flag use currStageName.
		sStoryName = LevelInfoManager.instance.GetLeaveStageStoryName(Application.loadedLevelName);
		int showTime = LevelInfoManager.instance.GetStoryTime(APUIGame.s_UIGame.currStageName);
		delayTime.Set(showTime, showTime);
		if(sStoryName.Count > 0)
		{
			int enteredStory = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.ENTERED_STORY, APUIGame.s_UIGame.currStageName, 0));
			Telmeno.EventManager.Broadcast("LoadLeaveStoryPanel", this, paramBool, null);
			if(enteredStory > 0)
			{
				Telmeno.EventManager.Broadcast("ShowSkip", this, false, null);
			}
			else
			{
				SaveSlot.instance.SaveData(SaveSlot.savetype.ENTERED_STORY, 1, APUIGame.s_UIGame.currStageName);
			}
			
			Telmeno.EventManager.Broadcast("Win-Next", this, paramBool, null, null, delayTime * sStoryName.Count, false);
			Telmeno.EventManager.Broadcast("DestroyStoryDailog", this, true, null, null, delayTime * sStoryName.Count, false);
	
			SwitchStoryTexture(sStoryName[0] as string);
			
			if(sStoryName.Count > 1)
				Telmeno.EventManager.Broadcast("SwitchStoryTexture", this, paramBool, "1", null, delayTime, false);
		}
        return true;
    }
    
    private bool EventSwitchStoryPageToPlay(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
    	// Only the first "SwitchStoryToPlay" after an enter or leave finishes the story; the flag
    	// makes any later one, such as the delayed one, do nothing.
    	if(storySkipped == false)
    	{
	        Telmeno.EventManager.Broadcast("StoryFinishPlay", this, paramBool, null);
	        Telmeno.EventManager.Broadcast("DestoryAllStoryDialog", this, true, null, null, Vector2.zero, false);
			storySkipped = true;
		}
        return true;
    }
    
    private bool EventSwitchStoryPageToWinNext(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
		Telmeno.EventManager.Broadcast("Win-Next", this, paramBool, null);
        return true;
    }
    
    private bool EventShowSkipButton(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
    	GameObject child = null;
		// The skip button is activated only if it is found under its anchor.
		child = FindChild("AnchorTopRightSkipButton","SkipButton");
		
		if(child)
			child.SetActive(true);
		return true;
    }
}
