/*
 * Runs a photo mode driven by Telmeno.EventManager events: it moves m_photoCamera between an
 * orbiting portrait view around the player, a far view and an aerial view, and keeps the view
 * buttons in step. Captures render the photo camera, then the UI camera, into one RenderTexture.
 * With saveTexture false, ScreenShot copies the pixels at once into a new texture. With
 * saveTexture true, it keeps the render texture in rt, and GetScreenShot later copies it into shot
 * through the ReadPixels coroutine. EnterPhotoMode places the far and aerial anchors once, so it
 * has to run before their views give the intended pose.
 */
using System;
using UnityEngine;

public class PhotoCameraSystem : MonoBehaviour
{
	/// <summary>
	/// Portrait is the only view in which Update reads drags and UpdateCameraPosition places the
	/// camera.
	/// </summary>
	private enum PhotoTarget {
		None				=0,		
		Portrait			=1,
		Far			=2,
		Aerial			=3,
	};
	
	/// <summary>
	/// Awake sets this to the first component; a later component removes itself, and OnDestroy
	/// clears the field only when it still points here.
	/// </summary>
	public static PhotoCameraSystem instance = null;
	
	public int				m_captureWidth = 640;
	public int				m_captureHeight = 360;
	public bool				m_takeShot = false;
	
	//CameraSetting
	public GameObject		m_photoCamera;
	/// <summary>
	/// Poses that SetToCamera copies onto the photo camera; EnterPhotoMode fills them in on the
	/// first entry.
	/// </summary>
	public GameObject		m_cameraSetFar;
	public GameObject		m_cameraSetAerial;
	
	/// <summary>
	/// Orbit radius around m_centerPlayer in UpdateCameraPosition.
	/// </summary>
	public float			m_distanceCameraToPlayer = 50f;
	/// <summary>
	/// Limits in degrees: x (yaw) is clamped to [left, right] and y (pitch) to [down, up], so by
	/// default [-50, 50] and [10, 50].
	/// </summary>
	public float			m_rotateLimitLeft = -50f;
	public float   			m_rotateLimitRight = 50f;
	public float   			m_rotateLimitUp = 50f;
	public float    		m_rotateLimitDown = 10f;
	/// <summary>
	/// Added to the player's y to get the point the portrait camera looks at.
	/// </summary>
	public float			m_lookHeight = 5f;
	
	/// <summary>
	/// Player position, read once in Start; the orbit center.
	/// </summary>
	private Vector3			m_centerPlayer;
	/// <summary>
	/// Stage center, set in EnterPhotoMode with y replaced by a computed height; the aerial anchor
	/// is moved here.
	/// </summary>
	private Vector3			m_centerStage;
	
	//Drag rotate function
	private Vector2 		m_cameraDragBeginRot = Vector2.zero;
	/// <summary>
	/// Current yaw and pitch in degrees; m_cameraDragBeginRot keeps the value from when the touch
	/// began, so a drag is measured from its start.
	/// </summary>
	private Vector2 		m_cameraDragRot = Vector2.zero;
	
	/// <summary>
	/// Previous view, whose button UpdateViewButton resets; the view handlers set it only when the
	/// view actually changes.
	/// </summary>
	private PhotoTarget		m_lastPhotoTarget = PhotoTarget.Portrait;	
	private PhotoTarget		m_photoTarget = PhotoTarget.Portrait;
	
	//Share Screen Texture
	static public bool	    DisableScreenShot = false;
	public GameObject	    m_audioEventHandler;
	/// <summary>
	/// rt keeps a saved capture until ReadPixels copies it into shot; pieceX and pieceY hold the
	/// read cursor between frames; screenShotReading stops GetScreenShot from starting a second
	/// read, and screenShotGenerated marks that the read has finished.
	/// </summary>
	RenderTexture rt = null;
	Texture2D shot = null;
	bool screenShotGenerated = false;
	int pieceX, pieceY;
	bool screenShotReading = false;
	
	//Init Camera	
	bool m_initCamera = false;
	
	private void Awake()
    {
		if(instance==null) {
	        instance = this;
		}
		else{
			Destroy(this);
		}
		
		Telmeno.EventManager.AddEventListener(gameObject, "PhotoButtonPressed", OnPhotoButtonPressed);
		Telmeno.EventManager.AddEventListener(gameObject, "LeavePhotoMode", OnLeavePhotoMode);
		Telmeno.EventManager.AddEventListener(gameObject, "PhotoCamera_PortraitView", OnPhotoCameraPortraitView);
		Telmeno.EventManager.AddEventListener(gameObject, "PhotoCamera_FarView", OnPhotoCameraFarView);
		Telmeno.EventManager.AddEventListener(gameObject, "PhotoCamera_AerialView", OnPhotoCameraAerialView);
		Telmeno.EventManager.AddEventListener(gameObject, "PhotoCameraShot", OnPhotoCameraShot);
		Telmeno.EventManager.AddEventListener(gameObject, "ShotHelpScreen", OnShotHelpScreen);
		Telmeno.EventManager.AddEventListener(gameObject, "ScreenShotAndShare", OnScreenShotAndShare);
		Telmeno.EventManager.AddEventListener(gameObject, "PhotoShareCancel", OnPhotoShareCancel);		
	}
	
	/// <summary>
	/// Frees both textures and the photo shared through FacebookConnect, then removes every
	/// listener that Awake added.
	/// </summary>
	private void OnDestroy()
	{
		if(instance == this) {
			instance = null;
		}
		
		DestroyImmediate(rt);
		DestroyImmediate(shot);
		FacebookConnect.ClearPhoto();
			
		Telmeno.EventManager.RemoveEventListener(gameObject, "PhotoButtonPressed", OnPhotoButtonPressed);
		Telmeno.EventManager.RemoveEventListener(gameObject, "LeavePhotoMode", OnLeavePhotoMode);
		Telmeno.EventManager.RemoveEventListener(gameObject, "PhotoCamera_PortraitView", OnPhotoCameraPortraitView);
		Telmeno.EventManager.RemoveEventListener(gameObject, "PhotoCamera_FarView", OnPhotoCameraFarView);
		Telmeno.EventManager.RemoveEventListener(gameObject, "PhotoCamera_AerialView", OnPhotoCameraAerialView);
		Telmeno.EventManager.RemoveEventListener(gameObject, "PhotoCameraShot", OnPhotoCameraShot);
		Telmeno.EventManager.RemoveEventListener(gameObject, "ShotHelpScreen", OnShotHelpScreen);
		Telmeno.EventManager.RemoveEventListener(gameObject, "ScreenShotAndShare", OnScreenShotAndShare);
		Telmeno.EventManager.RemoveEventListener(gameObject, "PhotoShareCancel", OnPhotoShareCancel);
	}
	
	private void OnDisable()
	{
		// Clears the busy flag so that a later GetScreenShot can start a new read.
		screenShotReading = false;
	}
	
	private void Start()
	{
		if(MotionPlayer.instance!=null) {
			GameObject player = MotionPlayer.instance.gameObject;
			if(player!=null) {
				m_centerPlayer = player.transform.position;
			}
		}
		
		m_initCamera = false;
	}
	
	/// <summary>
	/// For Far and Aerial, nextCamera must be non-null, since its pose and any field of view are
	/// copied. For Portrait the argument is ignored and the orbit pose is rebuilt instead.
	/// EnterPortraitCamera is broadcast with true only for Portrait.
	/// </summary>
	private void SetToCamera(GameObject nextCamera = null)
	{
		//if not portrait
		if(m_photoTarget != PhotoTarget.Portrait) {
			m_photoCamera.transform.position = nextCamera.transform.position;
			m_photoCamera.transform.rotation = nextCamera.transform.rotation;

			if(nextCamera.camera != null)
				m_photoCamera.camera.fieldOfView = nextCamera.camera.fieldOfView;				

			Telmeno.EventManager.Broadcast("EnterPortraitCamera", gameObject, false);			
		}
		else {
			Telmeno.EventManager.Broadcast("EnterPortraitCamera", gameObject, true);
			UpdateCameraPosition();
		}
	}

	private bool OnPhotoButtonPressed(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
		EnterPhotoMode();
		
		return true;
	}
	
	private bool OnLeavePhotoMode(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
		// Turns off the photo camera. EnterPortraitCamera false is sent only from Portrait,
		// because leaving Portrait through SetToCamera has already sent false.
		m_photoCamera.camera.enabled = false;
		
		if(m_photoTarget == PhotoTarget.Portrait) {
			Telmeno.EventManager.Broadcast("EnterPortraitCamera", gameObject, false);
		}
		
		Telmeno.EventManager.Broadcast("ShowOptionPanel", gameObject, true, null);
		
		return true;
	}
	
	private bool OnPhotoCameraPortraitView(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
		// Returns early so that repeated presses don't overwrite m_lastPhotoTarget with the
		// current view.
		if(m_photoTarget == PhotoTarget.Portrait) {
			return true;
		}
		
		m_lastPhotoTarget = m_photoTarget;		
		m_photoTarget = PhotoTarget.Portrait;
		
		SetToCamera();		
		
		//Update View Button
		UpdateViewButton();
		
		return true;
	}
	
	private bool OnPhotoCameraFarView(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
		if(m_photoTarget == PhotoTarget.Far) {
			return true;
		}
		
		m_lastPhotoTarget = m_photoTarget;
		m_photoTarget = PhotoTarget.Far;
		
		SetToCamera(m_cameraSetFar);
		
		//Update View Button
		UpdateViewButton();
		
		return true;
	}
	
	private bool OnPhotoCameraAerialView(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
		if(m_photoTarget == PhotoTarget.Aerial) {
			return true;
		}
		
		m_lastPhotoTarget = m_photoTarget;
		m_photoTarget = PhotoTarget.Aerial;
		
		SetToCamera(m_cameraSetAerial);
		
		//Update View Button
		UpdateViewButton();
		
		return true;
	}
	
	private bool OnPhotoCameraShot(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
		Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "Audio_TakePicture", gameObject);
		// This component listens for ScreenShotAndShare, so the capture and share flow continues
		// in OnScreenShotAndShare.
		Telmeno.EventManager.Broadcast("ScreenShotAndShare", gameObject, true, null, null, new Vector2(0.1f, 0.1f));
		return true;
	}
	
	private bool OnPhotoShareCancel(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
		// Photo mode panels come back only when the photo camera is still enabled, that is, when
		// the share started from photo mode.
		Telmeno.EventManager.Broadcast("DestroyPhotoSharePanel", gameObject, true);	
		
		//Enter Photo Mode
		if(m_photoCamera.camera.enabled) {
			Telmeno.EventManager.Broadcast("LoadPhotoModePanel", gameObject, true);
		}
		
		//Update View Button
		UpdateViewButton();
		
		return true;
	}
	
	private bool OnShotHelpScreen(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
		// Copies the main camera's pose and field of view, then makes a saved capture with
		// gameplay UI and no frame; the pixels arrive later through GetScreenShot.
		GameObject maincam = GameObject.FindGameObjectWithTag("MainCamera");
		
		m_photoCamera.transform.position = maincam.transform.position;
		m_photoCamera.transform.rotation = maincam.transform.rotation;

		if(maincam.camera!=null) 
			m_photoCamera.camera.fieldOfView = maincam.camera.fieldOfView;

		ScreenShot(true, false, true);
		return true;
	}
	
	private bool OnScreenShotAndShare(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
		// Immediate capture with the photo frame and without gameplay UI. The receiving panel also
		// gets the screen aspect ratio, for example 1280/720 ≈ 1.78.
		Texture2D tex = ScreenShot(false, true, false);

		FacebookConnect.SetPhoto(tex, false);
		
		Telmeno.EventManager.Broadcast("LoadPhotoSharePanel", gameObject, true);
		Telmeno.EventManager.Broadcast("DestroyPhotoModePanel", gameObject, true);
		
		float aspectRatio = (float)Screen.width / (float)Screen.height;
		Telmeno.EventManager.Broadcast("SetPhotoTexture", gameObject, true, string.Empty, new object[]{tex, aspectRatio});
		
		return true;
	}
	
	// Capture a screenshot asynchronously
    System.Collections.IEnumerator DelayAFrameShot(bool saveTexture = true, bool addFrame = false, bool keepUI = true) {
        // wait until all frame rendering is done
        yield return new WaitForEndOfFrame();

		// Runs after all rendering in the frame is done; the returned texture is not kept here.
		ScreenShot(saveTexture, addFrame, keepUI);
    }
		
	/// <summary>
	/// The first get after a saved capture starts one read of the whole screen as a single piece.
	/// Until that read finishes, the returned texture may not yet hold the capture.
	/// </summary>
	public Texture2D GetScreenShot {
		get {
			if(!screenShotGenerated && !screenShotReading) {
				screenShotReading = true;
				SetScreenShot(CreateTexture(picWidth, picHeight));
				StartCoroutine(ReadPixels(1, 1));				
			}				
			return shot;
		}
	}
	
	// Creates a texture (duh).
	Texture2D CreateTexture( int w, int h ) {
		// RGB24 with no mipmaps, which matches the 24-bit copy that ReadPixels makes.
		return new Texture2D( w, h, TextureFormat.RGB24, false );
	}
	
	void SetScreenShot (Texture2D texture)
	{
		// Frees the old texture unless the same one is passed in again.
		if((shot != null) && texture != shot)
			DestroyImmediate(shot);
		shot = texture;
	}
	
	/// <summary>
	/// Sizes come from the screen at the moment of the call, not from
	/// m_captureWidth/m_captureHeight.
	/// </summary>
	int picWidth {
		get {
			return Screen.width;
		}
	}
	
	int picHeight {
		get {
			return Screen.height;
		}
	}
	
	/// <summary>
	/// Returns the filled texture only when saveTexture is false (or a 1x1 texture when
	/// DisableScreenShot is set). With saveTexture true and screenshots allowed, it returns null
	/// and leaves the render texture in rt.
	/// </summary>
	public Texture2D ScreenShot(bool saveTexture = true, bool addFrame = false, bool keepUI = true)
    {
		Texture2D shotTexture = null;
		if(!saveTexture) {
			shotTexture = CreateTexture(picWidth, picHeight);
		}

        if (DisableScreenShot)
        {

            shotTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
			if(saveTexture)
				SetScreenShot(shotTexture);
			
            return shotTexture;
        }

        GameObject uiCam = GameObject.FindGameObjectWithTag("UICamera");
        // The mask is changed only for this capture and is restored before returning.
        int previousCullingMask = uiCam.camera.cullingMask;
			
		// keepUI selects the GameplayUI layer and addFrame the PhotoFrame layer; with neither, the
		// UI camera draws nothing.
		if(keepUI && addFrame) {
			uiCam.camera.cullingMask = 1 << LayerMask.NameToLayer("PhotoFrame") | 1 << LayerMask.NameToLayer("GameplayUI");
		}
		else if(!keepUI && addFrame) {
			uiCam.camera.cullingMask = 1 << LayerMask.NameToLayer("PhotoFrame");
		}
		else if(keepUI && !addFrame) {
			uiCam.camera.cullingMask = 1 << LayerMask.NameToLayer("GameplayUI");
		}
		else if(!keepUI && !addFrame) {
			uiCam.camera.cullingMask = 0;
		}
		
		// The UI camera renders after the photo camera into the same target, so the UI is drawn
		// over the scene.
		RenderTexture newRT = new RenderTexture(Screen.width, Screen.height, 24);
        m_photoCamera.camera.targetTexture = newRT;
        m_photoCamera.camera.Render();
		if(keepUI || addFrame) {
			uiCam.camera.targetTexture = newRT;
			uiCam.camera.Render();
		}
        RenderTexture.active = newRT;
		
		if(saveTexture) {
			// Clears the done flag so that the next GetScreenShot starts a fresh read of this
			// render texture.
			screenShotGenerated = false;
			rt = newRT;
		}
		else {
			// Copies from RenderTexture.active, which was set to newRT above.
			shotTexture.ReadPixels(new Rect(0, 0, picWidth, picHeight), 0, 0);
	        shotTexture.Apply();
		}
		
        m_photoCamera.camera.targetTexture = null;
        if (keepUI || addFrame)
            uiCam.camera.targetTexture = null;
        RenderTexture.active = null;
			
		if(!saveTexture) {
			// The render texture is freed only after its pixels have been copied; on the saved
			// path rt owns it.
			DestroyImmediate(newRT);
		}

        uiCam.camera.cullingMask = previousCullingMask;
        return shotTexture;
    }
	
	// Read the saved render texture into the screenshot piece by piece
    System.Collections.IEnumerator ReadPixels(int pw, int ph) {
        int pieceWidth = Screen.width / pw;
        int pieceHeight = Screen.height / ph;
        
        while(pieceX < Screen.width && pieceY < Screen.height && !DisableScreenShot) {
            int nx = pieceX + pieceWidth;
            int ny = pieceY + pieceHeight;
            int nw = nx > Screen.width ? (Screen.width - pieceX) : pieceWidth;
            int nh = ny > Screen.height ? (Screen.height - pieceY) : pieceHeight;

            RenderTexture.active = rt;
            shot.ReadPixels(new Rect(pieceX, pieceY, nw, nh), pieceX, pieceY);
            RenderTexture.active = null;
            pieceX = nx;
            if (pieceX >= Screen.width) {
                pieceX = 0;
                pieceY = ny;
            }

            shot.Apply();
            yield return null;
        }

        // Resets the cursor for the next read, frees the render texture and marks the read as
        // done.
        pieceX = 0;
        pieceY = 0;
        if (rt != null)
            DestroyImmediate(rt);
        screenShotGenerated = true;
        screenShotReading = false;
    }
	
	/// <summary>
	/// Gives a UI camera to each UIStretch that has none. Each sprite is moved to the top-left
	/// corner in UIRoot units: activeHeight 720 on a 1280×800 screen gives a ratio of 0.9 and a
	/// position of (-576, 360). Returns early if there is no UI camera or no frame panel.
	/// </summary>
	private void AdjustPhotoFrame() {
		//Find UI Camera
		GameObject uicamObj = GameObject.FindGameObjectWithTag("UICamera");
		if(uicamObj == null) {
			return;
		}
		
		Camera uicam = uicamObj.camera;
		
		//Find Photo Frame
		GameObject photoframe = Telmeno.UISystem.GetObject("PhotoFramePanel");
		
		if(photoframe == null) {
			return;
		}
		
		UIStretch[] uistretchs = photoframe.GetComponentsInChildren<UIStretch>();
		foreach(UIStretch uistretch in uistretchs) {
			if(uistretch.uiCamera == null) {
				uistretch.uiCamera = uicam;
			}
		}
		
		// Fetch the active UI_ROOT
		UIRoot uiRoot = NGUITools.FindInParents<UIRoot>(photoframe);
		UISprite[] sprites = photoframe.GetComponentsInChildren<UISprite>();
		foreach(UISprite sprite in sprites) {
			float ratio = uiRoot.activeHeight / (float)Screen.height;
			float w = Screen.width*ratio;
			float h = Screen.height*ratio;
			sprite.transform.localPosition = new Vector3(-w*0.5f, h*0.5f);
		}
	}
	
	/// <summary>
	/// The first entry places the aerial and far anchors. Every entry turns on the camera, hides
	/// the options panel and restarts in Portrait; m_lastPhotoTarget is left unchanged.
	/// </summary>
	private void EnterPhotoMode() {
		//Enable Camera
		m_photoCamera.camera.enabled = true;
		
		Telmeno.EventManager.Broadcast("ShowOptionPanel", gameObject, false, null);
		
		AdjustPhotoFrame();
		
		//InitCamera
		if(m_initCamera == false) {
			//Set center_stage position
			if(PuzzleGameF.Instance!=null) {
				int mapWidth = PuzzleGameF.Instance.m_mapWidth;
				int mapLength = PuzzleGameF.Instance.m_mapLength;
				float gridSize = PuzzleGameF.Instance.m_gridSize;
				
				// Center of the grid; for example, a width of 10 with grid size 2 gives x = 9·2/2
				// = 9.
				m_centerStage = new Vector3((float)(mapWidth-1)*gridSize/2f, 0f, (float)(mapLength-1)*gridSize/2f);
				
				float distance = ((float)(mapLength+2)*gridSize/2);
				// (180 − fov)/2 is 90° minus half the far camera's field of view. With fov 60, a
				// map length of 8 and grid size 2, the distance is 10 and the height is tan 60°·10
				// ≈ 17.3. Only the position of the aerial anchor is set here.
				float fov = (180f - m_cameraSetFar.camera.fieldOfView)/2f;
				float height = Mathf.Tan(fov*Mathf.Deg2Rad)*distance;
				m_centerStage.y = height;
				
				m_cameraSetAerial.transform.position = m_centerStage;
			}
			
			//Init photo camera
			if(PuzzleCamera.s_currCam!=null) {
				// The far view takes the pose and field of view of the current puzzle camera once;
				// later changes to that camera are not copied.
				m_cameraSetFar.transform.position = PuzzleCamera.s_currCam.gameObject.transform.position;
				m_cameraSetFar.transform.rotation = PuzzleCamera.s_currCam.gameObject.transform.rotation;
				m_cameraSetFar.camera.fieldOfView = PuzzleCamera.s_currCam.gameObject.camera.fieldOfView;
			}
			
			m_initCamera = true;
		}

		m_photoTarget = PhotoTarget.Portrait;
		SetToCamera();
		
		//Update View Button
		UpdateViewButton();
	}
	
	/// <summary>
	/// The previous view's button gets Select with "1" followed by Unselect; the current view's
	/// button gets Select with "0". The rotate button is shown only in Portrait.
	/// </summary>
	private void UpdateViewButton () {
		if(m_lastPhotoTarget == PhotoTarget.Portrait) {
			Telmeno.EventManager.Broadcast("SelectPortraitViewButton", gameObject, true, "1");
			Telmeno.EventManager.Broadcast("UnselectPortraitViewButton", gameObject, true, null);
		}
		
		if(m_lastPhotoTarget == PhotoTarget.Far) {
			Telmeno.EventManager.Broadcast("SelectFarViewButton", gameObject, true, "1");
			Telmeno.EventManager.Broadcast("UnselectFarViewButton", gameObject, true, null);
		}
		
		if(m_lastPhotoTarget == PhotoTarget.Aerial) {
			Telmeno.EventManager.Broadcast("SelectAerialViewButton", gameObject, true, "1");
			Telmeno.EventManager.Broadcast("UnselectAerialViewButton", gameObject, true, null);
		}
		
		switch(m_photoTarget) {
		case PhotoTarget.Portrait:
			Telmeno.EventManager.Broadcast("ShowRotateButton", gameObject, true, null);
			Telmeno.EventManager.Broadcast("SelectPortraitViewButton", gameObject, true, "0");
			break;
		case PhotoTarget.Far:
			Telmeno.EventManager.Broadcast("ShowRotateButton", gameObject, false, null);
			Telmeno.EventManager.Broadcast("SelectFarViewButton", gameObject, true, "0");
			break;
		case PhotoTarget.Aerial:
			Telmeno.EventManager.Broadcast("ShowRotateButton", gameObject, false, null);
			Telmeno.EventManager.Broadcast("SelectAerialViewButton", gameObject, true, "0");
			break;
		}
	}
	
	/// <summary>
	/// Clamps the drag angles, then places the camera on a sphere around the player. With radius
	/// 50, yaw 0 and pitch 30, the horizontal distance is 50·cos30 ≈ 43.3, y rises by 25 and z
	/// falls by 43.3, so the camera sits behind the player on −z.
	/// </summary>
	private void UpdateCameraPosition () {
		if(m_cameraDragRot.x < m_rotateLimitLeft) {
			m_cameraDragRot.x = m_rotateLimitLeft;
		}
		else if(m_cameraDragRot.x > m_rotateLimitRight) {
			m_cameraDragRot.x = m_rotateLimitRight;
		}
		
		if(m_cameraDragRot.y > m_rotateLimitUp){
			m_cameraDragRot.y = m_rotateLimitUp;
		}
		else if(m_cameraDragRot.y < m_rotateLimitDown){
			m_cameraDragRot.y = m_rotateLimitDown;
		}
		
		Vector3 camPos = m_photoCamera.transform.position;
		
		// The horizontal radius shrinks with pitch, so the distance to the player stays
		// m_distanceCameraToPlayer.
		float dist = m_distanceCameraToPlayer * Mathf.Cos(m_cameraDragRot.y*Mathf.PI/180);		
		camPos.x = m_centerPlayer.x + dist*Mathf.Sin(m_cameraDragRot.x*Mathf.PI/180);
		camPos.y = m_centerPlayer.y + m_distanceCameraToPlayer*Mathf.Sin(m_cameraDragRot.y*Mathf.PI/180);
		camPos.z = m_centerPlayer.z - dist*Mathf.Cos(m_cameraDragRot.x*Mathf.PI/180);
		
		m_photoCamera.transform.position = camPos;
		
		Vector3 lookAt = m_centerPlayer;
		lookAt.y += m_lookHeight;
		
		m_photoCamera.transform.LookAt(lookAt, Vector3.up);
	}
	
	/// <summary>
	/// Only touch 0 and only unlocked touches drag the portrait camera. The drag is measured from
	/// the touch's begin position.
	/// </summary>
	private void Update() {
		if(m_photoTarget == PhotoTarget.Portrait) {
			DORTARENTouch t;
			bool hasTouch = DORTARENControl.touches.TryGetValue(0, out t);
			if(hasTouch && !t.locked) {
				if(t.phase == TouchPhase.Began) {
					m_cameraDragBeginRot = m_cameraDragRot;
				}
				else if(t.phase == TouchPhase.Moved) {
					Vector2 deltaMove = t.position - t.beginPos;
					// A drag across the full screen gives 240°; x is negated, so dragging a
					// quarter of the width to the right changes yaw by −60°, before clamping.
					deltaMove.x = -deltaMove.x/Screen.width*360/1.5f;
					deltaMove.y = deltaMove.y/Screen.height*360/1.5f;
					m_cameraDragRot = m_cameraDragBeginRot + deltaMove;
					UpdateCameraPosition();
				}
			}			
		}
	}
}
