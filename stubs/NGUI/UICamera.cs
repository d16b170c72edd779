// Stand-in for NGUI's UICamera: the UI camera component and NGUI's static event state. Events reach
// objects as NGUI sends them, by SendMessage of "OnPress", "OnClick", "OnDrag" and the rest.
// The screen is not read: a touch is raised on an object by UICamera.Click.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification
	{
		None,
		Always,
		BasedOnDelta,
	}

	/// <summary>One touch (or the mouse) and what it is doing.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public Camera pressedCam;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public float clickTime = 0f;
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	/// <summary>Every UI camera, enabled or not.</summary>
	static public List<UICamera> list = new List<UICamera>();

	static public UICamera current = null;
	static public Camera currentCamera = null;
	static public int currentTouchID = -1;
	static public MouseOrTouch currentTouch = null;
	static public RaycastHit lastHit;
	static public Vector2 lastTouchPosition = Vector2.zero;
	static public GameObject hoveredObject;

	/// <summary>A drag longer than this, in pixels, cancels a BasedOnDelta click.</summary>
	public float touchClickThreshold = 40f;

	static GameObject mSelected;
	static bool mNotifying = false;
	static GameObject mLastClick;
	static float mLastClickTime;

	public Camera cachedCamera { get { return GetComponent<Camera>(); } }

	/// <summary>The first enabled UI camera: the one that handles events.</summary>
	static public UICamera eventHandler
	{
		get
		{
			for (int i = 0; i < list.Count; ++i)
			{
				UICamera cam = list[i];
				if (cam != null && cam.enabled && NGUITools.GetActive(cam.gameObject)) return cam;
			}
			return null;
		}
	}

	/// <summary>The selected object; changing it sends OnSelect(false) to the old one and OnSelect(true) to the new.</summary>
	static public GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			if (mSelected != null) Notify(mSelected, "OnSelect", false);
			mSelected = value;
			if (mSelected != null) Notify(mSelected, "OnSelect", true);
		}
	}

	/// <summary>The UI camera whose camera draws the given layer.</summary>
	static public UICamera FindCameraForLayer (int layer)
	{
		int layerMask = 1 << layer;
		for (int i = 0; i < list.Count; ++i)
		{
			UICamera cam = list[i];
			Camera uc = cam != null ? cam.cachedCamera : null;
			if (uc != null && (uc.cullingMask & layerMask) != 0) return cam;
		}
		return null;
	}

	/// <summary>Sends the NGUI message to every script on the active object.</summary>
	static public void Notify (GameObject go, string funcName, object obj)
	{
		if (mNotifying) return;
		mNotifying = true;
		try
		{
			if (NGUITools.GetActive(go)) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		}
		finally
		{
			mNotifying = false;
		}
	}

	/// <summary>
	/// A touch on the object, as the UI camera would raise it: OnPress(true), one OnDrag per
	/// delta given, OnPress(false), then OnClick (and OnDoubleClick for a second click within
	/// 0.35 s) unless a handler cleared the touch's clickNotification. An inactive object, one
	/// with a disabled collider, or one whose UI camera is disabled takes no touch.
	/// </summary>
	static public void Click (GameObject go, params Vector2[] drags)
	{
		if (!NGUITools.GetActive(go)) return;
		Collider col = go.GetComponent<Collider>();
		if (col != null && !col.enabled) return;
		UICamera cam = FindCameraForLayer(go.layer);
		if (cam != null && !cam.enabled) return;

		MouseOrTouch touch = new MouseOrTouch();
		touch.pos = Input.mousePosition;
		touch.current = touch.pressed = go;
		touch.pressedCam = cam != null ? cam.cachedCamera : null;
		touch.clickTime = (mLastClick == go) ? mLastClickTime : -1000f;

		current = cam;
		if (touch.pressedCam != null) currentCamera = touch.pressedCam;
		currentTouch = touch;
		currentTouchID = -1;
		lastTouchPosition = touch.pos;
		hoveredObject = go;

		Notify(go, "OnPress", true);
		selectedObject = go;

		foreach (Vector2 d in drags)
		{
			touch.pos += d;
			touch.delta = d;
			touch.totalDelta += d;
			touch.dragged = go;
			lastTouchPosition = touch.pos;
			if (touch.clickNotification == ClickNotification.BasedOnDelta &&
				touch.totalDelta.magnitude > (cam != null ? cam.touchClickThreshold : 40f))
				touch.clickNotification = ClickNotification.None;
			Notify(go, "OnDrag", d);
		}

		Notify(go, "OnPress", false);

		if (touch.clickNotification != ClickNotification.None)
		{
			float time = RealTime.time;
			Notify(go, "OnClick", null);
			if (touch.clickTime + 0.35f > time) Notify(go, "OnDoubleClick", null);
			touch.clickTime = time;
			mLastClick = go;
			mLastClickTime = time;
		}
		current = null;
	}

	void Awake ()
	{
		if (!list.Contains(this)) list.Add(this);
		if (currentCamera == null) currentCamera = cachedCamera;
	}

	void OnDestroy ()
	{
		list.Remove(this);
	}
}
