/*
 * Debug overlay that lists scene GameObjects so each can be switched active or inactive, or opened
 * to show its children. F12 or a three-finger gesture flips isShow and pauses or unpauses
 * TimeManager under "DebugMenu". Start sizes rows from the screen and starts a coroutine that
 * fills the root list. Update turns single touches into row selection, drag scrolling and inertial
 * flicks. OnGUI and DoWindow draw the list and swap hierarchyObjects and numRows for child, parent
 * and top levels.
 */
using System.Collections;
using UnityEngine;

using System.Collections.Generic;

public class HierarchyObjectsToggle : MonoBehaviour
{
	/// <summary>
	/// Flick speed in GUI pixels per second; it decays to zero over inertiaDuration seconds, and
	/// zero means no inertia.
	/// </summary>
	private float scrollVelocity;
	/// <summary>
	/// Row under the current touch, or -1 when none.
	/// </summary>
	private int selected = -1;
	private float inertiaDuration = 5;
	private float timeTouchPhaseEnded;
	private Vector2 scrollPosition;
	private int numRows;
	private int lastNumRows;
	private int topNumRows;
	private Vector2 rowSize;
	private Vector2 windowMargin;
	private Vector2 listMargin;
	public GameObject[] hierarchyObjects;
	/// <summary>
	/// Level that Back returns to, prepared by GetParentHierarchyObjects.
	/// </summary>
	private GameObject[] lastHierarchyObjects;
	private GameObject[] topHierarchyObjects;
	private GameObject[] childObjects;
	/// <summary>
	/// Parallel to hierarchyObjects: entry i holds activeInHierarchy of row i, and entries for
	/// destroyed objects stay false.
	/// </summary>
	public bool[] hierarchyObjectsActive;
	ArrayList objArray;
	private Rect windowRect;
	private Vector2 listSize;
	private bool isShow = false;
	private GUIStyle labelStyle;
	private string buttonToggle;
	/// <summary>
	/// While ifChild is set, every row moves down by Screen.height / 10, which leaves room for the
	/// Back and Top buttons.
	/// </summary>
	private int yOffset;
	private bool ifChild;
	
	
	static int SortByName(GameObject o1, GameObject o2) {
		return o1.name.CompareTo(o2.name);
	}	
	void Start()
	{
	
		// On 1920x1080, rows are 920x108 and the window is inset 480 and 270 on each side, so
		// about five rows fit.
		rowSize               = new Vector2(Screen.width / 2 - 40, Screen.height / 10);
		windowMargin          = new Vector2(Screen.width / 4, Screen.height / 4);
		listMargin            = new Vector2(10,10);
		labelStyle            = new GUIStyle();
		labelStyle.fontSize   = Screen.height / 20;
		labelStyle.fontStyle  = FontStyle.Bold;
		// The list stays empty (numRows 0) until the coroutine finishes its half-second wait.
		StartCoroutine(GetHierarchyObjects());
	}
	void Update()
	{
		if(ifChild){
			yOffset = Screen.height / 10;
		}else{
			yOffset= 0;
		}
		bool enterDebugMenuThisFrame = Input.GetKeyDown(KeyCode.F12);
		if (Input.touchCount == 3)
		{
			bool allInTopThird     = true;
			bool atleastOnePhaseOK = false;
			
			foreach (Touch currentTouch in Input.touches)
			{
				// Touch y starts at the screen bottom, so all three touches must lie below one
				// sixth of Screen.height, and at least one must be ending or cancelled this frame.
				allInTopThird     &= ((currentTouch.position.y / Screen.height) < (1.0f / 6.0f));
				atleastOnePhaseOK |= (currentTouch.phase == TouchPhase.Canceled || currentTouch.phase == TouchPhase.Ended);
			}
			
			if (allInTopThird && atleastOnePhaseOK)
				enterDebugMenuThisFrame = true;
		}
		if (enterDebugMenuThisFrame)
		{
			isShow = !isShow;
			EnterDebugMenu(isShow);
		}
		// With other than one touch, only inertia runs: t goes from 0 to 1 over inertiaDuration,
		// the speed is lerped toward 0 and reversed at either end of the content, and it is zeroed
		// at t >= 1.
		if (Input.touchCount != 1) 
		{
			selected = -1;
			if (scrollVelocity != 0.0f) 
			{
				float t                        = (Time.time - timeTouchPhaseEnded) / inertiaDuration;
				if(scrollPosition.y <= 0 || scrollPosition.y >= (numRows * rowSize.y - listSize.y)){scrollVelocity = -scrollVelocity;}
				float frameVelocity = Mathf.Lerp(scrollVelocity, 0, t);
				scrollPosition.y += frameVelocity * Time.deltaTime;
				if (t >= 1.0f)
					scrollVelocity = 0.0f;
			}
			return;
		}
		
		Touch touch                        = Input.touches[0];
		bool touchIsInsideList             = IsTouchInsideList(touch.position);
		
		// The branches are checked in order, so a touch outside the list is cleared before Moved
		// or Ended; Ended is handled only inside the list.
		if (touch.phase == TouchPhase.Began && touchIsInsideList)
		{
			selected                         = TouchToRowIndex(touch.position);
			scrollVelocity                   = 0.0f;
		}
		else if(touch.phase == TouchPhase.Canceled || touchIsInsideList == false)
		{
			selected = -1;
		}
		else if (touch.phase == TouchPhase.Moved && touchIsInsideList)
		{
			selected = -1;
			// A drag moves the scroll position six times the finger's movement.
			scrollPosition.y           += (touch.deltaPosition.y * 6);
		}
		else if (touch.phase == TouchPhase.Ended) 
		{
			if (selected > -1 && touchIsInsideList) 
				{
					Debug.Log ("Player selected row " + selected);
				}				
			else 
			{
				// A release that moved at least 10 pixels starts inertia, e.g. 30 px in 0.016 s
				// gives 1875.
				if (Mathf.Abs (touch.deltaPosition.y) >= 10f) 
				{
					scrollVelocity = (int)(touch.deltaPosition.y / touch.deltaTime);
				}
				timeTouchPhaseEnded = Time.time;
			}
		}
	}
	
	void OnGUI()
	{
		if (isShow == false)
			return;
		// Alpha background
		GUILayout.BeginArea (new Rect(0, 0, Screen.width, Screen.height));
		GUILayout.Box(string.Empty, GUILayout.Width(Screen.width), GUILayout.Height(Screen.height));
		GUILayout.EndArea();
		
		// Close
		GUILayout.BeginArea (new Rect(windowMargin.x, Screen.height - windowMargin.y, Screen.width - 2 * windowMargin.x, Screen.height / 20 + 5));
		GUILayoutOption[] buttonStyle = new GUILayoutOption[2] {GUILayout.Width(Screen.width - 2 * windowMargin.x), GUILayout.Height(Screen.height / 20)};		
		GUILayout.BeginHorizontal(buttonStyle);
		if (GUILayout.Button("Close", buttonStyle)) 
		{
			isShow = !isShow;
			EnterDebugMenu(isShow);
		}
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
		
		// Update also reads windowRect and listSize, so touches count as outside the list until
		// the menu is first drawn.
		windowRect = new Rect(windowMargin.x, windowMargin.y, (Screen.width - (2 * windowMargin.x)), (Screen.height - (2 * windowMargin.y)));
		listSize   = new Vector2(windowRect.width - (2 * listMargin.x), windowRect.height - (2 * listMargin.y));
		GUI.Window(0, windowRect, DoWindow, string.Empty);
	}
	
	void DoWindow(int windowID)
	{
		Rect listRect   = new Rect(listMargin.x, listMargin.y, listSize.x, listSize.y);
		Rect contentRect = new Rect(0, 0, rowSize.x, (numRows * rowSize.y) + yOffset);
		scrollPosition   = GUI.BeginScrollView(listRect, scrollPosition, contentRect, false, false);
		Rect rowRect     = new Rect(Screen.height / 10, 10 + yOffset, rowSize.x - 50, rowSize.y);
		Rect toggleRect  = new Rect(5, 5 + yOffset, Screen.height / 10 - 10, Screen.height / 10 - 10);
		Rect goInRect    = new Rect(rowSize.x - Screen.height / 8, Screen.height / 40 + yOffset, Screen.height / 8, Screen.height / 10 - Screen.height / 20);
		// Back and Top sit one row above the first row: with Screen.height 800 they land at y = 20
		// in a child list, and at y = -60 at the top level, which is above the scroll content.
		Rect backRect    = new Rect(rowSize.x - Screen.height / 8, (-Screen.height / 10) + Screen.height / 40 + yOffset, Screen.height / 8, Screen.height / 10 - Screen.height / 20);
		Rect topRect     = new Rect(5, (-Screen.height / 10  + Screen.height / 40 + yOffset), rowSize.x - Screen.height / 8 - 30, Screen.height / 10 - Screen.height / 20);
		bool backPressed = false;
		bool topPressed = false;
		string objName          = string.Empty;
		backPressed     = GUI.Button(backRect, "<<<");
		topPressed      = GUI.Button(topRect, "Top");
		for (int i = 0; i < numRows; ++i)
		{
			// Only rows overlapping the visible range are drawn; the rects still advance so later
			// rows keep their place.
			if (rowRect.yMax >= scrollPosition.y && rowRect.yMin <= (scrollPosition.y + listRect.height))
			{
				bool test              = false;
				bool test2             = false;
				// Unity reports a destroyed object as null, so its row gets a grey italic
				// placeholder and no buttons.
				if(hierarchyObjects[i] != null)
				{
					objName 			= hierarchyObjects[i].name;
				}
				else{
					objName				= "GameObject Destroyed";
				}
				if (i == selected)
				{	
					if(hierarchyObjects[i] != null){
					GetHierarchyObjectActive();
						if (hierarchyObjectsActive[i])
					{
						buttonToggle = "O";
						labelStyle.fontStyle = FontStyle.Bold;
						labelStyle.normal.textColor = Color.green;
					}
					else
					{
						buttonToggle = "X";
						labelStyle.fontStyle = FontStyle.Bold;
						labelStyle.normal.textColor = Color.red;
					}
					test                = GUI.Button(toggleRect, buttonToggle);
					GUI.Label(rowRect, objName, labelStyle);	
					if(hierarchyObjects[i].transform.childCount>0){
						test2                = GUI.Button(goInRect, ">>>");
					}
					}else{
						labelStyle.fontStyle = FontStyle.BoldAndItalic;
						labelStyle.normal.textColor = new Color(0.0f, 0.0f, 0.0f, 0.5f);
						GUI.Label(rowRect, objName, labelStyle);
					}
				}
				else 
				{ 
					GetHierarchyObjectActive();
					if(hierarchyObjects[i] != null){
						if (hierarchyObjectsActive[i])
					{
						buttonToggle = "O";
						labelStyle.fontStyle = FontStyle.Bold;
						labelStyle.normal.textColor = Color.green;
					}
					else
					{
						buttonToggle = "X";
						labelStyle.fontStyle = FontStyle.Bold;
						labelStyle.normal.textColor = Color.red;
					}
					test                = GUI.Button(toggleRect, buttonToggle);
					GUI.Label(rowRect, objName, labelStyle);
					if(hierarchyObjects[i].transform.childCount>0){
						test2                = GUI.Button(goInRect, ">>>");
					}
					}else{
						labelStyle.fontStyle = FontStyle.BoldAndItalic;
						labelStyle.normal.textColor = new Color(0.0f, 0.0f, 0.0f, 0.5f);
						GUI.Label(rowRect, objName, labelStyle);
					}					
				}
				if (test)
				{ 
					if(hierarchyObjects[i].activeInHierarchy)
					{
						hierarchyObjects[i].SetActive(false);
					}
					else
					{
						hierarchyObjects[i].SetActive(true);
					}
					Debug.Log("Player mouse-clicked on row " + i); 
				}
				// ">>>" replaces the list with the row's direct children in transform order and
				// scrolls back to the top.
				if (test2)
				{ 
					scrollPosition = new Vector2(0,0);
					ifChild = true;
					objArray = new ArrayList();
					foreach (Transform child in hierarchyObjects[i].transform)
		            {
						objArray.Add(child.gameObject);		            
					}
					childObjects = new GameObject[objArray.Count];
					for(int j = 0; j < objArray.Count; j++)
					{childObjects[j] = objArray[j] as GameObject;}
					hierarchyObjects = childObjects;
					numRows = objArray.Count;
				}
				// Top and Back presses are handled inside the row loop, so they act only while a
				// row is visible, once per visible row.
				if (topPressed)
				{ 
					scrollPosition = new Vector2(0,0);
					ifChild = false;
					numRows = topNumRows;
					hierarchyObjects = topHierarchyObjects;	
					GetHierarchyObjectActive();
				}
				// GetParentHierarchyObjects has to run first, because Back applies
				// lastHierarchyObjects after its yield.
				if (backPressed)
				{
					GetParentHierarchyObjects();					
					StartCoroutine(Back());
					GetHierarchyObjectActive();								
				}
			}
			goInRect.y   += rowSize.y;
			toggleRect.y += rowSize.y;
			rowRect.y    += rowSize.y;
		}
		GUI.EndScrollView();
	}
	
	int TouchToRowIndex(Vector2 touchPos)
	{
		// Flips touch y to a top origin, adds the scroll offset and subtracts both margins; e.g.
		// height 1000, touch y 600, scroll 0, margins 250 and 10, row height 100 gives 140 / 100 =
		// row 1, capped at numRows.
		float hSize =  (Screen.height - touchPos.y);
		hSize += scrollPosition.y;
		hSize -= windowMargin.y;
		hSize -= listMargin.y;
		int touchedRowIndex = (int)(hSize / rowSize.y);
		touchedRowIndex = Mathf.Min(touchedRowIndex, numRows);
		return touchedRowIndex;
	}
	
	bool IsTouchInsideList(Vector2 touchPos)
	{
		// The touch is flipped to a top-left origin and tested against the list area from the last
		// drawn windowRect.
		Vector2 pos = new Vector2(touchPos.x, Screen.height - touchPos.y);		
		Rect listRect = new Rect(listMargin.x + windowRect.x, listMargin.y + windowRect.y, listSize.x, listSize.y);
		return listRect.Contains(pos);
	}
	void Traverse(GameObject obj)
	{
		foreach(Transform child in obj.transform)
		{
			Traverse(child.gameObject);
		}		
	}
	void EnterDebugMenu(bool isEnter)
	{
		if (isEnter) 
		{
			TimeManager.Pause("DebugMenu");
		}
		else
		{
			TimeManager.Unpause("DebugMenu");
		}
	}
	IEnumerator GetHierarchyObjects()
	{
		// After half a second it keeps every root object, removes the one found by this object's
		// name, and sorts the rest by name; the result serves as both the current list and the top
		// list.
		yield return new WaitForSeconds(0.5f);
		objArray = new ArrayList();
		UnityEngine.Object[] allObjects = GameObject.FindObjectsOfType(typeof(GameObject));
		foreach (GameObject obj in allObjects)
	      {
	          if (obj.transform.parent == null)
	          {
	              // obj is a root transform 
	              Traverse(obj);
		      objArray.Add(obj);
	          }
	      }
		objArray.Remove(GameObject.Find(this.gameObject.name));
		hierarchyObjects = new GameObject[objArray.Count];
		for(int i = 0; i < objArray.Count; i++)
		{hierarchyObjects[i] = objArray[i] as GameObject;}
		System.Array.Sort(hierarchyObjects, SortByName);
		numRows = objArray.Count;
		topHierarchyObjects = hierarchyObjects;
		topNumRows = numRows;
	}
	
	IEnumerator Back()
	{
		// ifChild is cleared only when the restored array is the top list itself.
		yield return new WaitForSeconds(0f);
		scrollPosition = new Vector2(0,0);
		if(lastHierarchyObjects == topHierarchyObjects)
		{
			ifChild = false;
		}		
				hierarchyObjects = lastHierarchyObjects;
				numRows = lastNumRows;
	}
	
	void GetParentHierarchyObjects()
	{		
		// Uses the first entry. For Root/A/B, B's parent A is not a root, so Root's children
		// become the target; for the list holding A the parent is Root, so the top list is used.
		// The list must be non-empty with a live first entry.
		if((hierarchyObjects[0].transform.root != hierarchyObjects[0].transform) && (hierarchyObjects[0].transform.parent.root != hierarchyObjects[0].transform.parent)){
					objArray = new ArrayList();
						foreach (Transform child in hierarchyObjects[0].transform.parent.parent)
			            {
							objArray.Add(child.gameObject);		            
						}
					lastHierarchyObjects = new GameObject[objArray.Count];
					for(int i = 0; i < objArray.Count; i++)
					{lastHierarchyObjects[i] = objArray[i] as GameObject;}
					lastNumRows = objArray.Count;
				}
				else{
					lastHierarchyObjects = topHierarchyObjects;
					lastNumRows= topNumRows;
				}
		}
		void GetHierarchyObjectActive()
	{
		// The flags are reallocated to numRows entries each call.
		hierarchyObjectsActive = new bool[numRows];
	    for (int i = 0; i < numRows; ++i) 
		{
			if(hierarchyObjects[i] != null)
			{		
				hierarchyObjectsActive[i] = hierarchyObjects[i].activeInHierarchy;
			}       
		}	
	}
}
