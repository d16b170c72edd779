/*
 * Runs a horizontally scrolling chapter-book menu. Dragging moves the camera along x within fixed
 * limits, and Update picks the book nearest the camera centre as the target. The target grows
 * toward 1 + fMAX_BOOK_SCALE_FACTOR while the other books shrink back to 1. Clicking the current
 * target opens its chapter if it is visible, and after that the focus stops updating.
 */
using UnityEngine;
using Telmeno;
using System;
using System.Collections.Generic;
using System.Collections;

public class ChapterSelectMenu : MonoBehaviour {
	public float fMAX_BOOK_SCALE_FACTOR = 0.20f;
	public float dragThreshold = 0.1f;
	public float maxDragThreshold = 0.1f;
	public float fMAX_CAMERA_X = 9.0f;
	/// <summary>
	/// Left limit for the camera x, enforced in OnDrag.
	/// </summary>
	public float fMIN_CAMERA_X;
	
	public GameObject playerObject;
	public GameObject gretelObject;
	public Camera menuCamera;
	public GameObject BookPrefab;
	public GameObject BookParent;
	public List<GameObject> chapterObj = new List<GameObject>();
	public int initIndex = 0;
	public bool selectable = true;


	/// <summary>
	/// Position of the current target book, refreshed by FocusTarget.
	/// </summary>
	private Vector3 targetPos;
	private bool isReachTarget;
	/// <summary>
	/// Set once a chapter is opened; Update then stops moving the focus.
	/// </summary>
	private bool chapterSelected;

	private GameObject targetObj;
	/// <summary>
	/// Extra scale above 1 for the target book. It is reset to 0 on each refocus so the new target
	/// grows from its normal size.
	/// </summary>
	private float fBookScale;



	// Use this for initialization
	void Awake () {
		EventManager.AddEventListener(this.gameObject, "ChapterClick", OnChapterClick);
		EventManager.AddEventListener(this.gameObject, "DragBook", OnDragBook);
	}
	void OnDestroy() {
		EventManager.RemoveEventListener(this.gameObject, "ChapterClick", OnChapterClick);
		EventManager.RemoveEventListener(this.gameObject, "DragBook", OnDragBook);
	}
	void Start () {
		//表紙のタイトル読み出し。選択用、及びエディタから変更可能なタイトル

		if (ChapterListMgr.instance != null) {
			ArrayList chapterList = ChapterListMgr.instance.GetChapterList();
			// chapterObj is indexed by chapter-list position, so it must have at least as many
			// entries as the chapter list. The title text is looked up by the book object's name,
			// not by the list data.
			for (int i = 0; i < chapterList.Count; i++) {
				GameObject obj = chapterObj[i];
				if (obj != null) {
					ArrayList datalist = (ArrayList)chapterList[i];
					Dictionary<string, System.Object> info = datalist[0] as Dictionary<string, System.Object>;
					if (info.ContainsKey("name")) {
						UILabel label = obj.GetComponentInChildren<UILabel>();
						if (label) {
							label.text = ConversationTextManager.GetText(obj.name, true);
						}
					}
				}

			}
		}
		if (chapterObj != null)
		{
			// Places the camera and player on the initIndex book at startup, without calling
			// FocusTarget, so no bounce impulse is applied.
			if (initIndex >= 0 && initIndex < chapterObj.Count)
			{
				if (chapterObj.Count > 0)
				{
					if (chapterObj[initIndex] != null)
					{
						targetObj = chapterObj[initIndex];
						isReachTarget = false;
						chapterSelected = false;
						targetPos = targetObj.transform.position;
						dragThreshold = 0;
						if (menuCamera != null)
						{
							Vector3  temp = menuCamera.transform.position;
							temp.x = targetPos.x;
							menuCamera.transform.position = temp;
						}
						if(playerObject != null)
						{
							Vector3 temp = new Vector3(0, 5, -1);
							playerObject.transform.position = targetObj.transform.position + temp;
						}
					}
					
				}
			}
		}
	}
	/// <summary>
	/// Returns the first book whenever the camera is left of it, and the last book whenever it is
	/// right of the last. Otherwise it returns the first book in list order within 0.985 units of
	/// the camera. For example, with books at x = 0, 3 and 6, a camera at 3.5 returns the book at
	/// 3, while a camera at 1.5 matches nothing and returns null.
	/// </summary>
	GameObject GetFocusedBook() // Get the book that is at the center of the camera
	{
		Vector3 cameraPos = menuCamera.transform.position;

		float Window = 0.985f;

		if (chapterObj.Count <= 0)
		{
			return null;
		}

		//左端
		if (cameraPos.x <= chapterObj[0].transform.position.x)
		{
			return chapterObj[0];
		}
		//右端
		if (cameraPos.x >= chapterObj[chapterObj.Count - 1].transform.position.x)
		{
			return chapterObj[chapterObj.Count - 1];
		}

		//中央
		for (int i = 0; i < chapterObj.Count; i++)
		{
			if (cameraPos.x > chapterObj[i].transform.position.x)
			{
				if (cameraPos.x - chapterObj[i].transform.position.x < Window)
				{
					return chapterObj[i];
				}
			}
			else if (chapterObj[i].transform.position.x - cameraPos.x < Window)  
			{
				return chapterObj[i];
			}
		} 
		return null;
	}
	void ComputeFocusedBook()
	{
		GameObject fBook = null;
		fBook = GetFocusedBook();
		// A null result, from the gap between books, leaves the current target in place.
		if (fBook && fBook != targetObj)
		{
			targetObj = fBook;
			FocusTarget();
		}
	}
	// Update is called once per frame
	void Update () {
		if (!isReachTarget && !chapterSelected)	
		{
			ComputeFocusedBook();
		}
		foreach (GameObject book in chapterObj)
		{
			if (book != null)
			{
				if (book == targetObj)
				{
					// Grows by 0.02 a frame and snaps to the maximum. With the default 0.20 it
					// reaches scale 1.2 after 10 frames.
					if (fBookScale < fMAX_BOOK_SCALE_FACTOR)
					{
						if (fBookScale + 0.02f < fMAX_BOOK_SCALE_FACTOR)
						{
							fBookScale += 0.02f;
						}
						else
						{
							fBookScale = fMAX_BOOK_SCALE_FACTOR;
						}
						
						book.transform.localScale = Vector3.one * (1.0f + fBookScale);
					}
				}
				else
				{
					// Non-target books shrink by 0.01 a frame until they are back to exactly 1.
					if (book.transform.localScale.x > 1.0f)
					{
						book.transform.localScale -= Vector3.one * 0.01f;
					}
					else
					{
						book.transform.localScale = Vector3.one * 1.0f;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Checks only the first six entries of chapterObj, so the list needs at least six. Index 0 has
	/// no previous chapter.
	/// </summary>
	bool PrevChapter()
	{
		for (int i=0; i < 6; i++)
		{
			if (chapterObj[i] == targetObj && i > 0)
			{
				targetObj = chapterObj[i-1];
				FocusTarget();
				return true;
			}
		}
		return false;
	}
	bool NextChapter()
	{
		for (int i=0; i < 6; i++)
		{
			// Index 5 is treated as the last chapter, so there is no next chapter after it.
			if (chapterObj[i] == targetObj && i < 5)
			{

				targetObj = chapterObj[i+1];
				FocusTarget();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Moves the player above the new target at offset (0, 5, -1) and gives the other character a
	/// small upward impulse scaled by frame time. It also clears isReachTarget so Update keeps
	/// tracking the focus.
	/// </summary>
	void FocusTarget()
	{
		dragThreshold = 0;
		fBookScale = 0;
		if (playerObject != null) 
		{
			Vector3 temp = new Vector3(0, 5, -1);
			playerObject.transform.position = targetObj.transform.position + temp;
		}
		if (gretelObject != null)
		{
			gretelObject.rigidbody.AddForce(Vector3.up * Time.deltaTime * 30, ForceMode.Impulse);
		}
		isReachTarget = false;
		targetPos = targetObj.transform.position;
	}

	bool OnChapterClick(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
		print(origSource);
		GameObject obj = origSource as GameObject;
		if (obj != null)
		{
			// Only a click on the book already in focus counts; books bring themselves into focus
			// by being scrolled to.
			if(targetObj == obj)
			{
				int state = CheckUnlock.instance.Chapter(obj.name);
				// CheckUnlock states above 0 count as visible and open the chapter. It then sends
				// ChapterClick1 to the book and StartTransformCamera to the camera, and freezes
				// focus tracking.
				if (state > 0) //見えている
				{
					APUIGame.SetCurrChapter(obj.name);
					if (gretelObject != null) {
						gretelObject.rigidbody.AddForce(Vector3.up * 5, ForceMode.Impulse);
					}
					EventManager.SendObjectEvent(obj, "ChapterClick1", targetObj, true, string.Empty, null, Vector2.one);
					EventManager.SendObjectEvent(menuCamera.gameObject, "StartTransformCamera", targetObj, true, string.Empty, null, Vector2.one);
					chapterSelected = true;
				}
				else
				{
					//Chapter unlock steps
					EventManager.Broadcast("OpenConversation", this.gameObject, false, "Chapter_Not_Unlock");
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Moves the camera against the drag direction, scaled by frame time. For example, delta.x =
	/// 100 at deltaTime 0.02 moves it 2 units left, but never past fMIN_CAMERA_X. A leftward drag
	/// is capped at fMAX_CAMERA_X.
	/// </summary>
	void OnDrag(Vector2 delta)
	{
		if (selectable == false) return;
		print(delta);
		if (menuCamera != null)
		{
			Vector3 pos = menuCamera.transform.position;
			if (delta.x > 0)
			{
				if (pos.x - delta.x * Time.deltaTime < fMIN_CAMERA_X)
				{
					pos.x = fMIN_CAMERA_X;
				}
				else 
				{
					pos.x -= delta.x * Time.deltaTime;
				}
			}
			else 
			{
				if (pos.x - delta.x * Time.deltaTime > fMAX_CAMERA_X)
				{
					pos.x = fMAX_CAMERA_X;
				}
				else 
				{
					pos.x -= delta.x * Time.deltaTime;
				}
			}
			menuCamera.transform.position = pos;
		} 
	}
	
	bool OnDragBook(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		// The first extra parameter must hold the Vector2 drag delta.
		if (paramEX[0] != null)
			OnDrag((Vector2)paramEX[0]);
		return true;
	}
}
