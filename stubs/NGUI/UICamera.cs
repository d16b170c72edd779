// Stand-in for NGUI's UICamera: the UI camera component and NGUI's static event state. Events reach
// objects as NGUI sends them, by SendMessage of "OnPress" and "OnClick".
// The screen is not read: a touch is raised on an object by UICamera.Click.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification
	{
		None,
		Always,
	}

	/// <summary>One touch (or the mouse) and what it is doing.</summary>
	public class MouseOrTouch
	{
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	/// <summary>Every UI camera, enabled or not.</summary>
	static public List<UICamera> list = new List<UICamera>();

	static public Camera currentCamera = null;
	static public MouseOrTouch currentTouch = null;

	static bool mNotifying = false;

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
	static void Notify (GameObject go, string funcName, object obj)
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
	/// The stand-in's own: a touch on the object, as the UI camera would raise it: OnPress(true),
	/// OnPress(false), then OnClick unless a handler cleared the touch's clickNotification. An
	/// inactive object, one with a disabled collider, or one whose UI camera is disabled takes no
	/// touch.
	/// </summary>
	static public void Click (GameObject go)
	{
		if (!NGUITools.GetActive(go)) return;
		Collider col = go.GetComponent<Collider>();
		if (col != null && !col.enabled) return;
		UICamera cam = FindCameraForLayer(go.layer);
		if (cam != null && !cam.enabled) return;

		Camera pressedCam = cam != null ? cam.cachedCamera : null;
		if (pressedCam != null) currentCamera = pressedCam;
		MouseOrTouch touch = new MouseOrTouch();
		currentTouch = touch;

		Notify(go, "OnPress", true);
		Notify(go, "OnPress", false);
		if (touch.clickNotification != ClickNotification.None) Notify(go, "OnClick", null);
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
