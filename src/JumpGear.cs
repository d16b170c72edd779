/*
 * A jump pad that reports which way it faces and reacts when stepped on. Start takes the child
 * Animation if none is assigned and turns the object's Y rotation into one of four PuzzleDirection
 * values, which GetDirection returns. Each OnStepOver event restarts the triggered clip, plays the
 * particle effect and sends AudioTrap_JumpPad.
 */
using UnityEngine;

public class JumpGear : MonoBehaviour {
	public Animation m_animHandler;
	public AnimationClip m_animClipTriggered;
	public GameObject m_effectTriggered;
	
	PuzzleDirection m_faceDirection = PuzzleDirection.Stop;
	
	private void Awake() {
		Telmeno.EventManager.AddObjectEventListener(gameObject, "OnStepOver", EventOnStepOver);
	}
	
	private void OnDestroy() {
		Telmeno.EventManager.RemoveObjectEventListener(gameObject, "OnStepOver", EventOnStepOver);
	}
	
	// Use this for initialization
	void Start () {
		if (m_animHandler == null) {
			m_animHandler = gameObject.GetComponentInChildren<Animation>();
		}
		
		// Brings the whole-degree angle into the 0 to 360 range before bucketing.
		int angle = (int)transform.eulerAngles.y;
		if (angle < 0) {
			angle = 360 - (-angle) % 360;
		} else if (angle > 360) {
			angle %= 360;
		}
		
		// Each direction covers 90 degrees centred on a multiple of 90. For example, 100 gives
		// Left, 200 gives Up, 300 gives Right, and both 350 and 20 give Down.
		if (angle < 45 || angle >= 315) {
			// down
			m_faceDirection = PuzzleDirection.Down;
		} else if (angle < 135) {
			// left
			m_faceDirection = PuzzleDirection.Left;
		} else if (angle < 225) {
			// up
			m_faceDirection = PuzzleDirection.Up;
		} else {
			// right
			m_faceDirection = PuzzleDirection.Right;
		}
	}
	
	private bool EventOnStepOver(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX) {
		m_animHandler.CrossFade(m_animClipTriggered.name, 0.1f);
		// Rewinding after the crossfade makes a repeated step restart the clip from its first
		// frame instead of continuing it.
		m_animHandler[m_animClipTriggered.name].time = 0.0f;
		
		if (m_effectTriggered != null && m_effectTriggered.particleSystem != null) {
			m_effectTriggered.particleSystem.Play(true);
		}
		
		Telmeno.EventManager.SendObjectEvent(gameObject, "AudioTrap_JumpPad", gameObject, true, string.Empty, null, Vector2.zero);
		
		return true;
	}
	
	public PuzzleDirection GetDirection() {
		return m_faceDirection;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
