/*
 * Collects distinct element names from "AddElementTutorial" events and, on "ElementTutorialOpen",
 * shows them as a grid of icons in a dialog that the same event toggles open and closed. The
 * tutorial button starts locked and gray and is unlocked and whitened by the first added element.
 * "GamePlayGo" or "PageBack" relock the button, clear the list and destroy the icons. Icons are
 * built once per filled list, guarded by m_bSetComplete. "TutorialButtonPress" looks up an element
 * name in m_iconDefiner and broadcasts that entry's panel event.
 */
using UnityEngine;
using System.Collections.Generic;

public class ElementTutorialManager : MonoBehaviour {

	/// <summary>
	/// Inspector-set entry linking an element name to the sprite its icon shows and the event
	/// broadcast when that element's button is pressed.
	/// </summary>
	[System.Serializable]
	public class IconDefiner{
	    public string elementName;
	    public string spriteName;
	    public string panelEvent;
	}

	public IconDefiner[] m_iconDefiner;
	
	public GameObject m_prefabElementIcon;
	public GameObject m_tutorialButtonObject;
	public UISprite m_dialogBackground;
	
	public float m_dialogBasicWidth = 20;
	public float m_dialogBasicHeight = 20;
	
	public float m_iconWidth = 30;
	public float m_iconHeight = 30;
	public Vector2 m_iconCorner = new Vector2(70, -70);
	public int m_columnSize = 5;
	
	/// <summary>
	/// Set once icons exist for the current list and cleared only by CloseElementList, so icons are
	/// not rebuilt for elements added while it is true.
	/// </summary>
	private bool m_bSetComplete;
	/// <summary>
	/// Records that the button was unlocked for the current list, so the unlock event is sent only
	/// on the first added element.
	/// </summary>
	private bool m_bHasSpecialElement;
	
	/// <summary>
	/// Current dialog visibility, flipped on each successful open event.
	/// </summary>
	private bool m_bShowElement;
	private List<string> m_elementList;
	private List<GameObject> m_iconObjectList;

	// Use this for initialization
	void Awake () {
	    m_elementList = new List<string>();
	    m_iconObjectList = new List<GameObject>();
	    m_bHasSpecialElement = false;
	    
	    // The list is empty at start, so the button is locked by sending it an event and shown
	    // gray.
	    Telmeno.EventManager.SendObjectEvent (m_tutorialButtonObject, "LockTutorialButton", gameObject, true);
	    m_tutorialButtonObject.GetComponent<UISprite>().color = Color.gray;
	    
	    // Every listener added here is removed with the same handler in OnDestroy.
	    Telmeno.EventManager.AddEventListener(gameObject,"ElementTutorialOpen",OnElementTutorialOpen);
        Telmeno.EventManager.AddEventListener(gameObject,"AddElementTutorial",EventAddElementTutorial);
        Telmeno.EventManager.AddEventListener(gameObject,"GamePlayGo",CloseElementList);
        Telmeno.EventManager.AddEventListener(gameObject,"PageBack",CloseElementList);
        Telmeno.EventManager.AddEventListener(gameObject,"TutorialButtonPress",OnTutorialButtonPress);
	}
	
	void OnDestroy(){
	    m_elementList.Clear();
	    m_iconObjectList.Clear();
	    
		Telmeno.EventManager.RemoveEventListener(gameObject,"ElementTutorialOpen",OnElementTutorialOpen);
        Telmeno.EventManager.RemoveEventListener(gameObject,"AddElementTutorial",EventAddElementTutorial);
        Telmeno.EventManager.RemoveEventListener(gameObject,"GamePlayGo",CloseElementList);
        Telmeno.EventManager.RemoveEventListener(gameObject,"PageBack",CloseElementList);
        Telmeno.EventManager.RemoveEventListener(gameObject,"TutorialButtonPress",OnTutorialButtonPress);
	}

	// Use this for initialization
	void Start () {
	    m_dialogBackground.gameObject.SetActive(false);
	    // Announced in Start, after this object's listeners were registered in Awake.
	    Telmeno.EventManager.Broadcast("ElementListReady",gameObject,true);
	}
	
	bool OnElementTutorialOpen(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
	    // An empty list returns false and leaves the dialog state unchanged.
	    if(m_elementList.Count <= 0){
	        //no element in list, don't do anything.
	        return false;
	    }
	    
	    if(!m_bSetComplete){
	        //set dialog siez and icon position
	        int cnt = m_elementList.Count;
	        // With 7 elements and the default sizes, width is 20 + min(7,5)*30 = 170 and height is
	        // 20 + (6/5 + 1)*30 = 80, i.e. two rows.
	        int dWidth = (int)(m_dialogBasicWidth + Mathf.Min(cnt, 5) * m_iconWidth);
	        int dHeight = (int)(m_dialogBasicHeight + (((cnt - 1) / 5) + 1) * m_iconHeight);
	        m_dialogBackground.SetDimensions(dWidth, dHeight);
	        
	        //add icon and set parameter
	        for(int i=0; i<cnt; i++){
	            GameObject thisIcon = Instantiate(m_prefabElementIcon) as GameObject;
	            thisIcon.transform.parent = m_dialogBackground.transform;
	            // Five icons per row; with defaults, i=7 gives column 2, row 1, placed at (70+60,
	            // -70-30) = (130, -100).
	            int xIndex = i % 5;
	            int yIndex = i / 5;
	            thisIcon.transform.localPosition = new Vector3(m_iconCorner.x + xIndex * m_iconWidth , m_iconCorner.y - yIndex * m_iconHeight, 0);
	            // Reparenting keeps the world transform, so local scale is reset to one under the
	            // dialog.
	            thisIcon.transform.localScale = Vector3.one;
	            
	            thisIcon.GetComponent<ElementTutorialButton>().SetElementName(m_elementList[i]);
	            
	            UISprite uiSprite = thisIcon.GetComponent<UISprite>();
	            // Fallback sprite when no definer matches; the first matching definer wins.
	            string targetSpriteName = "TutorialIcon";
	            for(int j=0; j<m_iconDefiner.Length; j++){
	                if(m_iconDefiner[j].elementName == m_elementList[i]){
	                    targetSpriteName = m_iconDefiner[j].spriteName;
	                    break;
	                }
	            }
	            uiSprite.spriteName = targetSpriteName;
	            UISpriteData thisAtlasSprite = uiSprite.GetAtlasSprite();
	            // Sizes the icon to its sprite's pixel size in the atlas.
	            uiSprite.SetDimensions(thisAtlasSprite.width, thisAtlasSprite.height);
	            
	            m_iconObjectList.Add(thisIcon);
	        }
	        
	        m_bSetComplete = true;
	    }
	    
	    //turn on or turn off
	    m_bShowElement = !m_bShowElement;
	    m_dialogBackground.gameObject.SetActive(m_bShowElement);
	    return true;
	}
	
	bool EventAddElementTutorial(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
	    // Duplicate names are ignored and still return true.
	    if(!m_elementList.Contains(paramString))
	    {
	        m_elementList.Add(paramString);
	        
	        // Only the first new element after a reset unlocks the button.
	        if(!m_bHasSpecialElement){
	            //enable element tutorial button
	            Telmeno.EventManager.SendObjectEvent (m_tutorialButtonObject, "LockTutorialButton", gameObject, false);
	            m_tutorialButtonObject.GetComponent<UISprite>().color = Color.white;
	            m_bHasSpecialElement = true;
	        }
	    }
	    return true;
	}
	
	
	bool OnTutorialButtonPress(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
	    // Broadcasts the panel event of the first definer matching the pressed name; with no match
	    // nothing is sent.
	    for(int i=0; i<m_iconDefiner.Length; i++){
	        if(m_iconDefiner[i].elementName == paramString){
	            Telmeno.EventManager.Broadcast(m_iconDefiner[i].panelEvent,gameObject,true);
	            
	            break;
	        }
	    }
	    return true;
	}
	
	bool CloseElementList(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
	    // Hides the dialog if it is open.
	    if(m_bShowElement){
	        m_bShowElement = false;
	        m_dialogBackground.gameObject.SetActive(false);
	    }
	    
	    //recover element tutorial module
	    m_bSetComplete = false;
	    m_bHasSpecialElement = false;
	    Telmeno.EventManager.SendObjectEvent (m_tutorialButtonObject, "LockTutorialButton", gameObject, true);
	    m_tutorialButtonObject.GetComponent<UISprite>().color = Color.gray;
	    
	    m_elementList.Clear();
	    foreach(GameObject thisIcon in m_iconObjectList){
	        Destroy(thisIcon);
	    }
	    m_iconObjectList.Clear();
	    
	    return true;
	}
}
