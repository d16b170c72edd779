/*
 * Gathers one player's input each frame and turns it into movement axes, swipe directions and
 * jump/dash/item button masks. CollectTouchInput fills the static touches dictionary from real
 * touches, or from mouse buttons standing in for fingers 0–2. Update then reads one chosen finger
 * according to controlType. Cursor mode steers toward a point projected onto a horizontal plane,
 * while slide and vpad modes detect swipes, holds and taps. Keyboard buttons, UI button bits and
 * gesture bits are OR'd into one mask and compared with the previous frame's mask to get hit and
 * release masks. The dictionary and the instance counter are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DORTARENInput : MonoBehaviour
{
	/// <summary>
	/// Mirror of Unity's Touch that can be filled by hand from the mouse, so both sources end up in
	/// the same dictionary.
	/// </summary>
	public class MyTouch
	{
		public Vector2 position = Vector2.zero;
		public Vector2 deltaPosition = Vector2.zero;
		public float deltaTime;
		public int fingerId;
		public TouchPhase phase = TouchPhase.Canceled;
		public int tapCount;
		/// <summary>
		/// Set only when the entry was refreshed during the current collection; CollectTouchInput
		/// clears it on every entry first and uses it afterwards to age out vanished fingers.
		/// </summary>
		public bool isValid;

		/// <summary>
		/// Copies every field from a platform touch and marks the entry as refreshed this
		/// collection.
		/// </summary>
		public void ReadTouch(Touch inTouch)
		{
			fingerId = inTouch.fingerId;
			position = inTouch.position;
			deltaPosition = inTouch.deltaPosition;
			deltaTime = inTouch.deltaTime;
			tapCount = inTouch.tapCount;
			phase = inTouch.phase;
			isValid = true;
		}
	}

	public enum AxesIndex : int
	{
		L_Horizontal = 0,
		L_Vertical = 1,
		R_Horizontal = 2,
		R_Vertical = 3,
		/// <summary>
		/// Count of axes rather than an axis; it sizes the axes array to four.
		/// </summary>
		Num_AxesMask = 4,
	}

	public enum ButtonMask : int
	{
		/// <summary>
		/// Single-bit values, so several buttons can be OR'd into one uint mask and tested with the
		/// Get* methods.
		/// </summary>
		JUMP = 2,
		DASH = 4,
		ITEM = 8
	}

	// support 3 player in player device
	public enum PlayerType
	{
		SinglePlayer = 0,
		MultiPlayerA = 1,
		MultiPlayerB = 2
	};

	public enum ControlType
	{
		SLIDE = 0,
		ACC = 1,
		VPAD = 2,
		CURSOR = 3
	};

	/// <summary>
	/// Keyed by finger id (the mouse button index on the mouse path), and static, so it is shared
	/// by every instance.
	/// </summary>
	public static Dictionary<int, MyTouch> touches = new Dictionary<int, MyTouch>();

	public ControlType controlType;

	public bool m_DrawDebug;
	public PlayerType m_playerType;

	public float m_CursorThresholdDist = 7.0f;
	private GameObject m_IndicatorObj;
	public GameObject m_IndicatorPrefab;
	/// <summary>
	/// Finger followed for cursor and swipe input; -1 means none. It stays locked to that finger
	/// while the finger remains in touches.
	/// </summary>
	private int currCursorFingerID = -1;
	private Vector3 currCursorPos = Vector3.zero;
	private Vector3 currCursorWorldPos = Vector3.zero;

	private int inputID;
	/// <summary>
	/// Per-instance frame counter; CollectTouchInput runs only on frames where it is 0.
	/// </summary>
	private int currInput;

	private GUIText[] debugFinger = new GUIText[10];

	private int[] tapCount = new int[10];
	private float[] prevTap = new float[10];

	/// <summary>
	/// Last measured distance between fingers 0 and 1 in pixels; -1 means no baseline is set yet.
	/// </summary>
	private float m_prevFingerDis;

	// the variable that really gets the input.  The above functions are just wrappers for these axes
	private readonly float[] axes = new float[(int) AxesIndex.Num_AxesMask];

	// the current frame's button mask
	private uint buttonDown;

	// buttons pressed this frame
	private uint buttonHit;

	// the previous frame's button mask
	private uint buttonPrevDown;
	/// <summary>
	/// Bits that were down last frame and are up this frame.
	/// </summary>
	private uint buttonRelease;
	/// <summary>
	/// Screen-space swipe vector of the last cursor-mode dash; GetDashDirection maps its y onto
	/// world z.
	/// </summary>
	private Vector2 dashDirection = Vector3.zero;

	// the variables below allow for finger swipes for directions not controlled via the thumbstick
	private const int DIR_RIGHT = 0;
	private const int DIR_UP = 1;
	private const int DIR_LEFT = 2;
	private const int DIR_DOWN = 3;
	/// <summary>
	/// Pixel distance a touch must travel from its start point to count as a swipe rather than a
	/// tap or hold.
	/// </summary>
	private const int SLIDE_DIS = 50;
	private float touchBeginTime;
	private Vector2 touchBeginPos;
	/// <summary>
	/// Number of live instances, raised in Awake and lowered in OnDestroy; it sets how many frames
	/// apart each instance collects touches.
	/// </summary>
	private static int inputNum;
	/// <summary>
	/// Pending swipe result: one of the DIR_ values, -2 for a hold near the start point, or -1 for
	/// nothing pending.
	/// </summary>
	private int m_setDir = -1;
	private int m_prevDir = -1;

	/// <summary>
	/// Reports a pending direction once and then clears it, but returns -1 when it equals the
	/// direction already reported during this touch. Example: a right swipe sets 0 and the first
	/// call returns 0. A second right swipe in the same touch sets 0 again, and the call returns -1
	/// while leaving m_setDir at 0. m_prevDir is reset when a new touch begins.
	/// </summary>
	public int GetSetDir()
	{
		if (m_setDir != -1 && m_prevDir != m_setDir)
		{
			m_prevDir = m_setDir;
			m_setDir = -1;
			return m_prevDir;
		}
		return -1;
	}

	/// <summary>
	/// While true, cursor mode outputs zero movement. It is cleared when a cursor touch begins and
	/// set again only by StopCursor.
	/// </summary>
	private bool m_stopMoving = true;

	public void StopCursor()
	{
		m_stopMoving = true;
	}

	/// <summary>
	/// True between an accepted touch Began and its Ended. It keeps a second Began from restarting
	/// the gesture and makes Ended/Moved handling apply only to a started touch.
	/// </summary>
	private bool touchExist;

	public bool unityRemote = true;
	private Plane playerPlane;
	public GameObject joyStickPrefab;
	public GameObject m_UI_Slide;
	public GameObject m_UI_VPad;
	public GameObject m_UI_Cursor;
	public GameObject m_EmptyGUIText;
	public GameObject m_UI_Joystick;
	public Font m_debugFont;
	private uint keyButtonDown;
	private uint uiButtonDown;

	// return the axes that is desired in the parameter
	public float GetAxis(AxesIndex index)
	{
		return axes[(int) index];
	}

	
	/// <summary>
	/// Gets the button hit.  Test's the mask against all the buttons that have been pressed since the beggining of the frame
	/// </summary>
	/// <returns>The button hit.</returns>
	/// <param name="mask">Mask.  Perform an optimized test to see if the buttons requested have been pressed this frame.  [All buttons pressed this frame] & [mask] = Return value, &'ed against all the buttons pressed this frame.</param>
	public uint GetButtonHit(uint mask)
	{
		return (mask) & buttonHit;
	}

	/// <summary>
	/// Return the buttons mask of buttons that are currently down (includes buttons down from previous frame.  This does not guarantee these funtions have been pressed this frame)
	/// </summary>
	/// <returns>The button down.</returns>
	/// <param name="mask">Mask.</param>
	public uint GetButtonDown(uint mask)
	{
		return (mask) & buttonDown;
	}

	/// <summary>
	/// Gets the button relase.
	/// </summary>
	/// <returns>The button relase.</returns>
	/// <param name="mask">Mask.</param>
	public uint GetButtonRelase(uint mask)
	{
		return (mask) & buttonRelease;
	}

	/// <summary>
	/// The stored integers do not match the enum's numeric values (VPAD is saved as 1, ACC as 3),
	/// so this switch and the one in Start must change together.
	/// </summary>
	void SaveState()
	{
		switch (controlType)
		{
			case ControlType.SLIDE:
				PlayerPrefs.SetInt("controlType", 0);
				break;
			case ControlType.VPAD:
				PlayerPrefs.SetInt("controlType", 1);
				break;
			case ControlType.CURSOR:
				PlayerPrefs.SetInt("controlType", 2);
				break;
			case ControlType.ACC:
				PlayerPrefs.SetInt("controlType", 3);
				break;
			default:
				break;
		}

		PlayerPrefs.Save();
	}

	void Start()
	{
		// GetInt returns 0 when the key is missing, so a first run starts in SLIDE mode. The
		// chosen mode's button is tinted yellow.
		int value = PlayerPrefs.GetInt("controlType");
		switch (value)
		{
			case 0:
				controlType = ControlType.SLIDE;
				m_UI_Slide.guiTexture.color = new Color(1, 1, 0, 0.5f);
				break;
			case 1:
				controlType = ControlType.VPAD;
				m_UI_VPad.guiTexture.color = new Color(1, 1, 0, 0.5f);
				break;
			case 2:
				controlType = ControlType.CURSOR;
				m_UI_Cursor.guiTexture.color = new Color(1, 1, 0, 0.5f);
				break;
			case 3:
				controlType = ControlType.ACC;
				break;
			default:
				controlType = ControlType.SLIDE;
				m_UI_Slide.guiTexture.color = new Color(1, 1, 0, 0.5f);
				break;
		}
		if (m_UI_Joystick)
		{
			// Viewport coordinates of (-100,-100) put the joystick graphic far off screen; the
			// same value hides it throughout the class.
			m_UI_Joystick.transform.position = new Vector3(-100, -100, 0);
		}
		SaveState();
		// Horizontal plane through the object's position at start; every cursor screen point is
		// projected onto it, so later height changes of the object are ignored.
		playerPlane = new Plane(Vector3.up, transform.position);
		currCursorWorldPos = transform.position;
		if (m_UI_VPad)
		{
			JalviRex.UIHelpButton.Register(m_UI_VPad, SetControlVPad);
		}
		if (m_UI_Slide)
		{
			JalviRex.UIHelpButton.Register(m_UI_Slide, SetControlFourDir);
		}
		if (m_UI_Cursor)
		{
			JalviRex.UIHelpButton.Register(m_UI_Cursor, SetControlCursor);
		}
		if (m_EmptyGUIText != null)
		{
			// Creates ten labels for finger ids 0–9, each parked at (0, i/10) in viewport space
			// until its finger appears.
			for (int i = 0; i < 10; ++i)
			{
				GameObject t = (GameObject) Instantiate(m_EmptyGUIText);
				debugFinger[i] = (GUIText) t.GetComponent(typeof (GUIText));
				if (debugFinger[i])
				{
					debugFinger[i].text = string.Format("{0}", i);
					debugFinger[i].alignment = TextAlignment.Center;
					debugFinger[i].anchor = TextAnchor.MiddleCenter;
					debugFinger[i].transform.position = new Vector3(0, i/10.0f, 0);
					debugFinger[i].transform.localScale = new Vector3(1, 1, 1);
					debugFinger[i].font = m_debugFont;
					debugFinger[i].fontSize = 20;
					debugFinger[i].material.color = Color.red;
					debugFinger[i].fontStyle = FontStyle.Bold;
				}
			}
		}
	}

	/// <summary>
	/// Like the other SetControl callbacks, it switches mode only when called with false, but it
	/// saves state either way. It greys the other buttons and removes the cursor indicator.
	/// </summary>
	void SetControlFourDir(bool hit)
	{
		if (!hit)
		{
			DragRigidbody dragR = (DragRigidbody) GetComponent(typeof (DragRigidbody));
			if (dragR)
			{
				dragR.enabled = false;
			}
			controlType = ControlType.SLIDE;
			m_UI_Joystick.transform.position = new Vector3(-100, -100, 0);
			m_UI_Slide.guiTexture.color = new Color(1, 1, 0, 0.5f);
			m_UI_VPad.guiTexture.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			m_UI_Cursor.guiTexture.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			if (m_IndicatorObj)
			{
				Destroy(m_IndicatorObj.gameObject);
			}
		}
		SaveState();
	}

	// Accelerometer
	void SetControlAcc(bool hit)
	{
		if (!hit)
		{
			DragRigidbody dragR = (DragRigidbody) GetComponent(typeof (DragRigidbody));
			if (dragR)
			{
				dragR.enabled = false;
			}
			controlType = ControlType.ACC;
		}

		SaveState();
	}

	void SetControlVPad(bool hit)
	{
		if (!hit)
		{
			DragRigidbody dragR = (DragRigidbody) GetComponent(typeof (DragRigidbody));
			if (dragR)
			{
				// VPAD is the only mode that enables the DragRigidbody component; every other mode
				// disables it.
				dragR.enabled = true;
			}
			controlType = ControlType.VPAD;
			m_UI_Slide.guiTexture.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			m_UI_VPad.guiTexture.color = new Color(1, 1, 0, 0.5f);
			m_UI_Cursor.guiTexture.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			if (m_IndicatorObj)
			{
				Destroy(m_IndicatorObj.gameObject);
			}
		}
		SaveState();
	}

	void SetControlCursor(bool hit)
	{
		if (!hit)
		{
			DragRigidbody dragR = (DragRigidbody) GetComponent(typeof (DragRigidbody));
			if (dragR)
			{
				dragR.enabled = false;
			}
			controlType = ControlType.CURSOR;
			m_UI_Slide.guiTexture.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			m_UI_VPad.guiTexture.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			m_UI_Cursor.guiTexture.color = new Color(1, 1, 0, 0.5f);
			m_UI_Joystick.transform.position = new Vector3(-100, -100, 0);
		}
		SaveState();
	}


	// the LEGACY version of supporting keyboard input vertical axes
	float GetLVertical()
	{
		float vertical = Input.GetAxisRaw("Vertical");

		return vertical;
	}

	// the LEGACY version of supporting keyboard input horizontal axes
	float GetLHorizontal()
	{
		float horizontal = Input.GetAxisRaw("Horizontal");

		return Mathf.Clamp(horizontal, -1.0f, 1.0f);
	}

	/// <summary>
	/// Gets the dash direction.
	/// </summary>
	/// <returns>The dash direction.</returns>
	public Vector3 GetDashDirection()
	{
		return new Vector3(dashDirection.x, 0, dashDirection.y);
	}

	private void setJump(bool hit)
	{
		if (hit)
		{
			// Bit values match ButtonMask.JUMP, DASH and ITEM; uiButtonDown persists across frames
			// until cleared by a false call.
			uiButtonDown |= 2;
		}
		else
		{
			uiButtonDown &= ~2u;
		}
	}

	private void setDash(bool hit)
	{
		if (hit)
		{
			uiButtonDown |= 4;
		}
		else
		{
			uiButtonDown &= ~4u;
		}
	}

	private void setUseItem(bool hit)
	{
		if (hit)
		{
			uiButtonDown |= 8;
		}
		else
		{
			uiButtonDown &= ~8u;
		}
	}


	/// <summary>
	/// Refreshes touches for this frame. Each entry is first marked invalid, then re-validated from
	/// the platform touches or the mouse. Entries not seen since the last collection are then ended
	/// or removed, and the debug labels are updated.
	/// </summary>
	private void CollectTouchInput()
	{
		bool isTouchAvail = Input.touchCount > 0;

		//
		// If we have touch input, 
		// put them into our collection dictionary for easier access.
		//
		Dictionary<int, MyTouch>.ValueCollection mtv = DORTARENInput.touches.Values;
		// Anything not re-validated below is treated as a finger that has gone away.
		foreach (MyTouch mt in mtv)
		{
			mt.isValid = false;
		}
		if (isTouchAvail)
		{
			foreach (Touch t in Input.touches)
			{
				MyTouch mt;
				if (touches.TryGetValue(t.fingerId, out mt))
				{
					mt.ReadTouch(t);
					print("normal");
				}
				else
				{
					mt = new MyTouch();
					mt.ReadTouch(t);
					// A finger first seen mid-gesture is reported as Began, so gesture code always
					// sees a start before moves or an end.
					if (mt.phase == TouchPhase.Moved || mt.phase == TouchPhase.Stationary)
					{
						mt.phase = TouchPhase.Began;
					}
					if (touches.ContainsKey(t.fingerId) == false)
						touches.Add(t.fingerId, mt);
				}
			}
		}
		else
		{
			//
			// Mimic the our touch data from the mouse (for debugging purposes)
			//
			for (int i = 0; i < 3; i++)
			{
				// Mouse buttons 0–2 become finger ids 0–2. A button with no state this frame adds
				// nothing and is left to the cleanup pass.
				bool hasValue = false;
				TouchPhase phase = TouchPhase.Canceled;
				if (Input.GetMouseButtonDown(i))
				{
					phase = TouchPhase.Began;
					hasValue = true;
				}
				else if (Input.GetMouseButton(i))
				{
					phase = TouchPhase.Stationary;
					hasValue = true;
				}
				else if (Input.GetMouseButtonUp(i))
				{
					phase = TouchPhase.Ended;
					hasValue = true;
				}
				else
				{
					phase = TouchPhase.Canceled;
				}

				if (hasValue)
				{
					MyTouch mt;
					if (touches.TryGetValue(i, out mt))
					{
						mt.deltaPosition = (Vector2) Input.mousePosition - mt.position;
						mt.position = Input.mousePosition;
						mt.deltaTime = Time.deltaTime;
						mt.tapCount = tapCount[i];
						mt.isValid = true;
						// The mouse has no moved state, so a held button counts as Moved whenever
						// the cursor shifted since the last read.
						if (phase == TouchPhase.Stationary && mt.deltaPosition.sqrMagnitude > 0)
						{
							phase = TouchPhase.Moved;
						}
						mt.phase = phase;
					}
					else
					{
						mt = new MyTouch();
						mt.position = Input.mousePosition;
						if (phase == TouchPhase.Moved || phase == TouchPhase.Stationary)
						{
							phase = TouchPhase.Began;
						}
						mt.phase = phase;
						mt.fingerId = i;
						mt.tapCount = tapCount[i];
						mt.isValid = true;
						if (touches.ContainsKey(i) == false)
							touches.Add(i, mt);
					}
					if (mt != null && mt.phase == TouchPhase.Began)
					{
						// Presses less than 0.4 s apart raise the count. Example: presses at 1.0 s
						// and 1.3 s give 2, and a third at 1.8 s (0.5 s later) resets it to 1.
						if (Time.time - prevTap[i] < 0.4f)
						{
							tapCount[i]++;
							mt.tapCount = tapCount[i];
						}
						else
						{
							tapCount[i] = 1;
							mt.tapCount = tapCount[i];
						}
						prevTap[i] = Time.time;
					}
				}
			}
		}

		// Two-step removal: an unrefreshed finger is first switched to Ended so consumers see an
		// end, and on the next collection it is removed. Keys are gathered first because the
		// dictionary cannot change while it is being enumerated.
		List<int> invalidKeyList = new List<int>();
		foreach (KeyValuePair<int, MyTouch> p in touches)
		{
			if (p.Value.isValid == false)
			{
				if (p.Value.phase == TouchPhase.Canceled || p.Value.phase == TouchPhase.Ended)
				{
					invalidKeyList.Add(p.Key);
				}
				else
				{
					p.Value.phase = TouchPhase.Ended;
				}
			}
		}

		foreach (int k in invalidKeyList)
		{
			touches.Remove(k);
		}

		for (int i = 0; i < 10; ++i)
		{
			MyTouch mt;
			if (touches.TryGetValue(i, out mt))
			{
				// Pixel position divided by screen size gives the 0–1 viewport coordinates that
				// GUIText positions use.
				Vector2 r = mt.position;
				r.x /= Screen.width;
				r.y /= Screen.height;
				if (debugFinger[i])
				{
					debugFinger[i].transform.position = r;

					switch (mt.phase)
					{
						case TouchPhase.Began:
							debugFinger[i].material.color = Color.green;
							break;
						case TouchPhase.Canceled:
							debugFinger[i].material.color = Color.cyan;
							break;
						case TouchPhase.Ended:
							debugFinger[i].material.color = Color.blue;
							break;
						case TouchPhase.Moved:
							debugFinger[i].material.color = Color.yellow;
							break;
						case TouchPhase.Stationary:
							debugFinger[i].material.color = Color.black;
							break;
						default:
							debugFinger[i].material.color = Color.gray;
							break;
					}

					debugFinger[i].text = string.Format("{0} {1}", i, mt.tapCount);

					if (!m_DrawDebug)
						debugFinger[i].material.color = new Color(0, 0, 0, 0);
				}
			}
			else
			{
				if (debugFinger[i])
				{
					debugFinger[i].transform.position = new Vector3(0, i/10.0f, 0);
					debugFinger[i].material.color = Color.red;
					if (!m_DrawDebug)
						debugFinger[i].material.color = new Color(0, 0, 0, 0);
				}
			}
		}
	}

	void Update()
	{
		// With one instance currInput cycles 0,1,0,1, so touches are collected on alternate
		// frames. With more instances each waits longer, because inputNum is larger.
		if (currInput == 0)
		{
			CollectTouchInput();
		}

		if (currInput >= inputNum)
			currInput = 0;
		else
			currInput++;

		// While paused or not playing, the gesture is dropped and the method returns before the
		// masks are recomputed. buttonHit, buttonRelease and axes therefore keep their last
		// values.
		if (Time.timeScale == 0 || DORTARENGame.currState != DORTARENGame.GameState.PLAYING)
		{
			touchExist = false;
			m_UI_Joystick.transform.position = new Vector3(-100, -100, 0);
			return;
		}

		uint newFrameDown = 0;
		Vector3 newMove = Vector3.zero;

		// In single-player mode, two or more touches are treated as a pinch, so cursor and swipe
		// handling are skipped that frame.
		if (m_playerType == PlayerType.SinglePlayer && touches.Count > 1)
		{
			if (touches.ContainsKey(0) && touches.ContainsKey(1))
			{
				float currDis = (touches[0].position - touches[1].position).magnitude;
				// A change of more than 5 pixels either way sends a zoom message and moves the
				// baseline. For example, from 200 a drop to 194 zooms out and a rise to 203 does
				// nothing.
				if (m_prevFingerDis == -1)
				{
					m_prevFingerDis = currDis;
				}
				else if (currDis < m_prevFingerDis - 5)
				{
					var g = GameObject.FindWithTag("MainCamera");
					g.SendMessage("DisZoomOut");
					m_prevFingerDis = currDis;
				}
				else if (currDis > m_prevFingerDis + 5)
				{
					var g = GameObject.FindWithTag("MainCamera");
					g.SendMessage("DisZoomIn");
					m_prevFingerDis = currDis;
				}
			}
		}
		else
		{
			MyTouch mt = null;
			// Keeps the followed finger while it exists; otherwise it adopts the first entry the
			// enumeration yields. mt stays null only when touches is empty.
			if (touches.Count == 0)
			{
				currCursorFingerID = -1;
			}
			else if (currCursorFingerID >= 0 && touches.TryGetValue(currCursorFingerID, out mt))
			{
				currCursorPos = mt.position;
			}
			else
			{
				Dictionary<int, MyTouch>.ValueCollection mtv = touches.Values;
				foreach (MyTouch m in mtv)
				{
					currCursorFingerID = m.fingerId;
					currCursorPos = m.position;
					mt = m;
					break;
				}
			}
			if (controlType == ControlType.CURSOR)
			{
				if (mt != null)
				{
					// Starts cursor steering and records the start time and position for the
					// tap/dash test on release.
					if (mt.phase == TouchPhase.Began)
					{
						if (touchExist != true)
						{
							m_stopMoving = false;
							touchBeginTime = Time.time;
							touchBeginPos = mt.position;
							currCursorWorldPos = ScreenPointToWorldPointOnPlane(currCursorPos, playerPlane, Camera.main);
							touchExist = true;
						}
					}
					else if (mt.phase == TouchPhase.Moved || mt.phase == TouchPhase.Stationary)
					{
						currCursorWorldPos = ScreenPointToWorldPointOnPlane(currCursorPos, playerPlane, Camera.main);
					}
					else if (mt.phase == TouchPhase.Ended)
					{
						if (touchExist)
						{
							// A release within 0.2 s is a gesture. Moving at most 50 px gives
							// JUMP; moving more gives DASH and stores the swipe vector. These bits
							// exist for this frame only, so they show as a hit now and a release
							// next frame.
							float diffTime = Time.time - touchBeginTime;
							Vector2 diff = mt.position - touchBeginPos;
							if (diffTime <= 0.2)
							{
								if (diff.magnitude <= SLIDE_DIS)
								{
									newFrameDown |= (uint) ButtonMask.JUMP;
								}
								else
								{
									newFrameDown |= (uint) ButtonMask.DASH;
									dashDirection = mt.position - touchBeginPos;
								}
							}
							touchBeginPos = mt.position;
							touchExist = false;
						}
					}
				}

				// translates relative click position to direction
				if (m_stopMoving)
				{
					newMove = Vector3.zero;
				}
				else
				{
					// Steering continues toward the last projected point after the finger lifts,
					// until the object comes within m_CursorThresholdDist or StopCursor is called.
					// Example: a point 3 units away with a threshold of 7 gives zero; a point 10
					// units along x gives (1,0,0).
					newMove = currCursorWorldPos - transform.position;
				}

				// calculate a radius around touch and avoid return direction
				if (newMove.magnitude < m_CursorThresholdDist)
					newMove = Vector3.zero;
				else
					newMove.Normalize();

				for (int i = 0; i < 4; i++)
				{
					axes[i] = 0.0f;
				}

				// World x and z map to the left-stick axes; the right-stick axes stay zero in this
				// mode.
				axes[0] = newMove.x;
				axes[1] = newMove.z;

				// The indicator is created on demand here and destroyed when switching to slide or
				// vpad mode.
				if (!m_IndicatorObj)
				{
					m_IndicatorObj = (GameObject) Instantiate(m_IndicatorPrefab);
				}
				if (m_IndicatorObj)
					m_IndicatorObj.transform.position = currCursorWorldPos;
			}
			else
			{
				// Leaving pinch handling clears the baseline, so the next pinch starts fresh.
				m_prevFingerDis = -1;
				if (mt != null)
				{
					if (mt.phase == TouchPhase.Began)
					{
						print("touch start " + name + "(" + Time.time + ")");
						touchExist = true;
						touchBeginPos = mt.position;
						touchBeginTime = Time.fixedTime;
						if (controlType == ControlType.VPAD)
						{
							// The joystick graphic is centred under the finger, in viewport
							// coordinates.
							float fx = mt.position.x/Screen.width;
							float fy = mt.position.y/Screen.height;
							m_UI_Joystick.transform.position = new Vector3(fx, fy, 0);
						}
						// A new touch clears both the pending and the last reported direction, so
						// the first swipe is always reported.
						m_setDir = -1;
						m_prevDir = -1;
					}
					else if (mt.phase == TouchPhase.Ended || mt.phase == TouchPhase.Moved)
					{
						if (touchExist)
						{
							float diffTime = Time.fixedTime - touchBeginTime;
							Vector2 diff = mt.position - touchBeginPos;

							// The larger of the two components picks the direction on diagonals.
							// Example: diff (80,120) gives UP, diff (60,-20) gives RIGHT, and diff
							// (30,40) sets nothing.
							if (diff.x > SLIDE_DIS)
							{
								if (diff.y > SLIDE_DIS)
								{
									if (diff.x < diff.y)
										m_setDir = DIR_UP;
									else
										m_setDir = DIR_RIGHT;
								}
								else if (diff.y < -SLIDE_DIS)
								{
									if (diff.x < -diff.y)
										m_setDir = DIR_DOWN;
									else
										m_setDir = DIR_RIGHT;
								}
								else
									m_setDir = DIR_RIGHT;
								// In SLIDE mode the start point moves to the current position, so
								// several swipes can chain within one touch. In VPAD mode it stays
								// at the joystick centre.
								if (controlType == ControlType.SLIDE)
								{
									touchBeginPos = mt.position;
								}
								// -1 marks that a swipe has happened. It blocks the Stationary
								// hold check and makes diffTime at least 1 s, which rules out a
								// tap jump on release.
								touchBeginTime = -1.0f;
							}
							else if (diff.x < -SLIDE_DIS)
							{
								if (diff.y > SLIDE_DIS)
								{
									if (-diff.x < diff.y)
										m_setDir = DIR_UP;
									else
										m_setDir = DIR_LEFT;
								}
								else if (diff.y < -SLIDE_DIS)
								{
									if (-diff.x < -diff.y)
										m_setDir = DIR_DOWN;
									else
										m_setDir = DIR_LEFT;
								}
								else
									m_setDir = DIR_LEFT;
								if (controlType == ControlType.SLIDE)
								{
									touchBeginPos = mt.position;
								}
								touchBeginTime = -1.0f;
							}
							else if (diff.y > SLIDE_DIS)
							{
								m_setDir = DIR_UP;
								if (controlType == ControlType.SLIDE)
								{
									touchBeginPos = mt.position;
								}
								touchBeginTime = -1.0f;
							}
							else if (diff.y < -SLIDE_DIS)
							{
								m_setDir = DIR_DOWN;
								if (controlType == ControlType.SLIDE)
								{
									touchBeginPos = mt.position;
								}
								touchBeginTime = -1.0f;
							}
							else
							{
								// In VPAD mode, coming back within 50 px of the centre after 0.25
								// s (or after any swipe) sets the hold value.
								if (controlType == ControlType.VPAD && diffTime > 0.25)
								{
									m_setDir = -2;
								}
							}

							if (mt.phase == TouchPhase.Ended)
							{
								// A release within 0.25 s that moved less than 50 px counts as a
								// tap jump for this frame only.
								if (diffTime < 0.25 && diff.magnitude < SLIDE_DIS)
									newFrameDown |= (uint) ButtonMask.JUMP;
								touchExist = false;
								m_UI_Joystick.transform.position = new Vector3(-100, -100, 0);
							}
						}
					}
					else if (mt.phase == TouchPhase.Stationary)
					{
						if (touchExist)
						{
							float diffTime = Time.fixedTime - touchBeginTime;
							Vector2 diff = mt.position - touchBeginPos;

							// Holding still near the start for more than 0.25 s, with no swipe
							// yet, sets the hold value.
							if (touchBeginTime != -1 && diffTime > 0.25 && diff.magnitude < SLIDE_DIS)
							{
								m_setDir = -2;
							}
						}
					}
				}
			}
		}

		// The buttons "Jump", "Dash" and "UseItem" must be defined in the project's input settings
		// for these calls to work.
		keyButtonDown = 0;
		if (Input.GetButton("Jump"))
		{
			keyButtonDown |= (uint) (ButtonMask.JUMP);
		}
		if (Input.GetButton("Dash"))
		{
			keyButtonDown |= (uint) ButtonMask.DASH;
		}
		if (Input.GetButton("UseItem"))
		{
			keyButtonDown |= (uint) ButtonMask.ITEM;
		}

		// Example: with last frame's mask at 2 (JUMP) and this frame's at 6, buttonHit is 4 and
		// buttonRelease is 0.
		buttonDown = keyButtonDown | uiButtonDown | newFrameDown;

		// calculate any buttons that have been hit this frame
		buttonHit = (buttonDown ^ buttonPrevDown) & buttonDown;

		// caulcate any buttons that have been released this frame
		buttonRelease = buttonPrevDown & ~buttonDown;

		// store the current buttons for the next frames test
		buttonPrevDown = buttonDown;
	}

	private Vector3 PlaneRayIntersection(Plane plane, Ray ray)
	{
		float dist;
		// The bool result is not checked; the point is taken at whatever distance Raycast writes.
		plane.Raycast(ray, out dist);
		return ray.GetPoint(dist);
	}

	private Vector3 ScreenPointToWorldPointOnPlane(Vector3 screenPoint, Plane plane, Camera camera)
	{
		// Set up a ray corresponding to the screen position
		Ray ray = camera.ScreenPointToRay(screenPoint);

		// Find out where the ray intersects with the plane
		return PlaneRayIntersection(plane, ray);
	}

	private void Awake()
	{
		// Each instance gets the current count as its id before the count is raised.
		inputID = inputNum++;
	}

	private void OnDestroy()
	{
		inputNum--;
	}
}
