/*
 * When an event arrives, captures the current position, rotation and field of view of SourceCam
 * and TargetCam and disables PuzzleCamera. Update then interpolates SourceCam linearly toward the
 * captured target over Duration seconds, snaps it onto the target, and broadcasts finishEvent.
 */
using UnityEngine;
using Telmeno;
public class EventToMoveCamera : EventListener
{
	public Camera SourceCam	= null;
	public Camera TargetCam	= null;
	
	public float Duration = 0;
	
	public EventArray finishEvent;
	
	bool bStart = false;
	float fCurrTime = 0.0f;
	
	Vector3 StartPos	= Vector3.zero;
	Vector3 TargetPos	= Vector3.zero;
	
	Quaternion StartRol		= Quaternion.identity;
	Quaternion	TargetRol	= Quaternion.identity;
	
	float StartFov	= 0;
	float TargetFov	= 0;

	void Start () 
	{
	}

	void Update () 
	{
		float fDelta = Time.deltaTime;
		if (bStart)
		{
			fCurrTime += fDelta;
			
			// Example: with Duration 2 and 0.5 s elapsed, ratio is 0.25. A Duration of 0 or less
			// goes straight to the snap branch on the first frame.
			if (fCurrTime <= Duration && Duration > 0)
			{
				if (SourceCam != null && TargetCam != null)
				{
					float ratio = fCurrTime / Duration;
					Vector3 pos = Vector3.Lerp(StartPos, TargetPos, ratio);
					Quaternion rot = Quaternion.Lerp(StartRol, TargetRol, ratio);
					
					float fov = Mathf.Lerp(StartFov, TargetFov, ratio);
					
					SourceCam.transform.position = pos;
					SourceCam.transform.rotation = rot;
					
					SourceCam.fieldOfView = fov;
				}
			}
			else
			{
				if (SourceCam != null && TargetCam != null)
				{
					bStart = false;
					fCurrTime = 0.0f;
					SourceCam.transform.position = TargetPos;
					SourceCam.transform.rotation = TargetRol;
					
					SourceCam.fieldOfView = TargetFov;
				}
				finishEvent.Broadcast (gameObject, this);
			}
		}
	}
	
	protected override bool OnEvent (string eventID, Object origSource, 
									bool paramBool, string paramString, object[] paramEX)
	{
		// Events that arrive during a move are ignored. The target is captured only once here, so
		// moving TargetCam afterwards does not change the path.
		if (!bStart)
		{
			if (SourceCam != null && TargetCam != null)
			{
				bStart = true;
				fCurrTime = 0.0f;
				
				StartPos = SourceCam.transform.position;
				TargetPos = TargetCam.transform.position;
				
				StartRol = SourceCam.transform.rotation;
				TargetRol = TargetCam.transform.rotation;
				
				StartFov = SourceCam.fieldOfView;
				TargetFov = TargetCam.fieldOfView;
				
				PuzzleCamera.SetEnable(false);
			}
		}
		return true;
	}
}
