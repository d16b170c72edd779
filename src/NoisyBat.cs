/*
 * Drives a bat with two states, Idle and Shock. While Idle, each frame checks whether touch 0 has
 * just begun on this object's collider. If it has, the bat switches to Shock: it plays the shock
 * animation and the wave particles, broadcasts "BatShockWave" and sends a voice event to the audio
 * handler. Shock lasts one play of the shock clip, then the bat returns to Idle, where it accepts
 * taps again.
 */
using UnityEngine;
using System;

public class NoisyBat : MonoBehaviour
{
 	[Serializable]
	public class MyAnimClip
	{
		public AnimationClip Idle;
		public AnimationClip Shock;
	}
	enum MyState
	{
		None = 0,
		Idle,
		Shock
	}

	public Animation m_animHandler;
    public GameObject m_audioHandler;
	public MyAnimClip m_animClip;
    public GameObject m_effectWave;
	
	private Vector2	m_gridPos;
	private float m_gridSize = 15.0f;
	private float m_triggerCoolDown = 2.0f;
	
	private MyState	m_currState ;
	private float	m_stateTimer ;
	
	// Use this for initialization
	void Start ()
	{
		if(m_animHandler == null)
		{
			m_animHandler = GetComponentInChildren<Animation>();
		}
		m_gridSize = PuzzleGameF.Instance.m_gridSize;
		// Shock lasts exactly one shock clip length before UpdateState returns the bat to Idle.
		m_triggerCoolDown = m_animClip.Shock.length;
		
		// Adding half a cell before truncating rounds to the nearest cell: with size 15, x = 22
		// gives (22 + 7.5) / 15 = 1.97, which is cell 1.
		m_gridPos.x = (int)((transform.position.x + (m_gridSize/2)) / m_gridSize);
		m_gridPos.y = (int)((transform.position.z + (m_gridSize/2)) / m_gridSize);			

		SetState(MyState.Idle);
	}

	private void PlayAnimation(AnimationClip playAnim,float fadeTime=0)
	{
		if(m_animHandler != null)
		{
			m_animHandler.CrossFade(playAnim.name,fadeTime);
		}
	}

	void SetState(MyState nextState)
	{
		switch(nextState) 
		{
		case MyState.Idle:
			PlayAnimation(m_animClip.Idle);
			break; 
		case MyState.Shock:
			PlayAnimation(m_animClip.Shock,0.2f);
             // Passing true also plays particle systems on child objects.
             if(m_effectWave != null && m_effectWave.particleSystem != null)
            {
                m_effectWave.particleSystem.Play(true);
            }
			break; 
		}
		
		m_currState	= nextState;
		// The timer restarts on each state change, so the Shock cooldown counts from entering that
		// state.
		m_stateTimer = 0.0f;
	}
	
	void UpdateState()
	{
        m_stateTimer += Time.deltaTime;
		
		switch(m_currState) 
		{
            case MyState.Idle:
                // Taps are only polled in Idle, so touches during Shock are ignored.
                UpdateControl();
                break;
            case MyState.Shock:
				if(m_stateTimer > m_triggerCoolDown) 
				{
					SetState(MyState.Idle);
				}
                break;
		}
	}
	

	void UpdateControl()
	{		  		
		DORTARENTouch r_touch ;
		// Only the touch with id 0 is read, and only on its first frame when it is not locked.
		if (DORTARENControl.touches.TryGetValue (0, out r_touch) == true)
		{
			if (r_touch.locked == false && r_touch.phase == TouchPhase.Began) 
			{
				GameObject cam = GameObject.FindGameObjectWithTag ("MainCamera");
					
				Ray ray = cam.camera.ScreenPointToRay (new Vector3 (r_touch.position.x, r_touch.position.y, 0.0f));
				RaycastHit hit;
	
				// Raycast returns the nearest hit, so another collider in front of the bat blocks
				// the tap.
				if (Physics.Raycast (ray, out hit) && hit.collider.gameObject == this.gameObject) 
				{
					SetState(MyState.Shock);
					Telmeno.EventManager.Broadcast("BatShockWave", this.gameObject, true, string.Empty, null, Vector2.zero);
                    Telmeno.EventManager.SendObjectEvent(m_audioHandler, "AudioBat_Voice", this.gameObject, true, string.Empty, null, Vector2.zero);
        		}
			}
		}
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		UpdateState();
	}
	

}
