/*
 * Drives an owl character through a small state machine. Incoming events either play a named
 * animation, with a sound for some names, or count as hits; a hit triggers a random reaction, and
 * enough rapid hits trigger a falling spin. Each frame, Update advances the fall rotation, decays
 * the hit count and ticks the current state. It also enables a picture-in-picture camera only
 * while certain UI panels exist. SetState starts a state's animation and records its duration, and
 * UpdateState compares elapsed time against that duration to move on, mostly back to Idle.
 */
using UnityEngine;
using Telmeno;

public class OwlController : EventListener
{
	#region Overridden Methods
	/// <summary>
	/// A non-empty string parameter is treated as an animation request, and a null or empty one
	/// counts as a hit. The method returns true in every case.
	/// </summary>
	protected override bool OnEvent(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if(paramString != null && paramString != string.Empty)
		{
			m_currAnimName = paramString;
			SetState(OwlState.Animate);
			
			// Only these four names also send a sound event; any other name still enters Animate
			// but stays silent.
			switch(m_currAnimName)
			{
			case "Talk":
			{
				EventManager.SendObjectEvent(gameObject, "AudioOwl_Hoot", gameObject);
			}
				break;

			case "Shock":
			{
				EventManager.SendObjectEvent(gameObject, "AudioOwl_Shock", gameObject);
			}
				break;

			case "Sad":
			{
				EventManager.SendObjectEvent(gameObject, "AudioOwl_Shock", gameObject);
			}
				break;

			case "Happy":
			{
				EventManager.SendObjectEvent(gameObject, "AudioOwl_Hoot", gameObject);
			}
				break;
			}
		}
		else
		{
			// Each hit restarts the 5-second reset window counted in Update, so hits must keep
			// arriving less than 5 seconds apart to reach 50.
			m_hitCount += 1;
			m_hitResetTimer = 0.0f;
			if(m_hitCount >= 50)
			{
				// The count stays at 50 or more until the reset timer clears it, so later hits
				// keep landing here instead of in Touch; this flag stops them from restarting the
				// fall.
				if(m_isFalling == false)
				{
					m_currAnimName = "Shock";
					SetState(OwlState.Animate);
					EventManager.Broadcast("OwlHitFall", gameObject);
					EventManager.SendObjectEvent(gameObject, "AudioOwl_Fall", gameObject);
					m_isFalling = true;
					m_fallTimer = 0.0f;
				}
			}
			else
			{
				Touch();
			}
		}

		return true;
	}
	#endregion

	#region Private Methods
	private void Touch()
	{
		// The integer overload excludes the maximum, giving 0, 1 or 2, so each reaction has an
		// equal chance.
		int rand = UnityEngine.Random.Range(0, 3);
		switch(rand)
		{
		case 0:
			SetState(OwlState.FlyLanding);
			break;
		case 1:
			SetState(OwlState.Shock);
			break;
		default:
			SetState(OwlState.Happy);
			break;	
		}
	}
	#endregion

	#region Unity
	private void Start()
	{
		m_hitCount = 0;
		SetState(OwlState.Idle);
	}
	/// <summary>
	/// Every state blends in over 0.3 seconds and restarts m_stateTimer. Idle sets no duration, and
	/// Fly is timed by m_flyToCameraTaketime instead. UpdateState has no case for Sad or Talk, so
	/// those states last until another SetState call.
	/// </summary>
	private void SetState(OwlState nextState)
	{
		switch(nextState)
		{
		case OwlState.Idle:
			{
				AnimHandler.SetAnim(gameObject, m_animClip.Idle.name, 0.3f);
			}
			break;
		case OwlState.Flapping:
			{
				EventManager.Broadcast("ShowOwlFeather", gameObject);
				m_stateTaketime = m_animClip.Flapping.length;
				AnimHandler.SetAnim(gameObject, m_animClip.Flapping.name, 0.3f);
			}
			break;
		case OwlState.Fly:
			{
				// The start point for the Fly lerp is captured once, when the state is entered.
				m_origPosToCamera = transform.position;
				AnimHandler.SetAnim(gameObject, m_animClip.Fly.name, 0.3f);
			}
			break;
		case OwlState.FlyLanding:
			{
				m_stateTaketime = m_animClip.FlyLanding.length;
				AnimHandler.SetAnim(gameObject, m_animClip.FlyLanding.name, 0.3f);
			}
			break;
		case OwlState.Happy:
			{
				m_stateTaketime = m_animClip.Happy.length;
				AnimHandler.SetAnim(gameObject, m_animClip.Happy.name, 0.3f);
			}
			break;
		case OwlState.Sad:
			{
				m_stateTaketime = m_animClip.Sad.length;
				AnimHandler.SetAnim(gameObject, m_animClip.Sad.name, 0.3f);
			}
			break;
		case OwlState.Shock:
			{
				EventManager.Broadcast("ShowOwlFeather", gameObject);
				m_stateTaketime = m_animClip.Shock.length;
				AnimHandler.SetAnim(gameObject, m_animClip.Shock.name, 0.3f);
			}
			break;
		case OwlState.Talk:
			{
				m_stateTaketime = m_animClip.Talk.length;
				AnimHandler.SetAnim(gameObject, m_animClip.Talk.name, 0.3f);
			}
			break;
		case OwlState.Animate:
			{
				// The clip is looked up by name on a child Animation. If it is missing, the
				// duration is 0, so the first later frame with a positive timer returns to Idle.
				Animation currAnim = GetComponentInChildren<Animation>();
				if(currAnim != null && m_currAnimName != null && m_currAnimName != string.Empty)
				{
					AnimationState animState = currAnim[m_currAnimName];
					if(animState != null)
					{
						m_stateTaketime = animState.length;
						AnimHandler.SetAnim(gameObject, m_currAnimName, 0.3f);
					}
					else
					{
						m_stateTaketime = 0.0f;
					}
				}
				else
				{
					m_stateTaketime = 0.0f;
				}
			}
			break;
		}

		m_currState = nextState;
		m_stateTimer = 0.0f;
	}

	private void UpdateState()
	{
		// State timing uses RealTime.deltaTime, while the fall uses Time.deltaTime and the hit
		// reset uses TimeManager.adaptedDeltaTime.
		m_stateTimer += RealTime.deltaTime;
		switch(m_currState)
		{
		case OwlState.Idle:
			break;
		case OwlState.Animate:
			if(m_stateTimer > m_stateTaketime)
			{
				SetState(OwlState.Idle);
			}
			break;
		case OwlState.Flapping:
			{
				if(m_stateTimer > m_stateTaketime)
				{
					SetState(OwlState.Fly);
				}
			}
			break;
		case OwlState.FlyLanding:
			{
				if(m_stateTimer > m_stateTaketime)
				{
					SetState(OwlState.Idle);
				}
			}
			break;
		case OwlState.Fly:
			{
				// With the default 1.2 seconds, 0.6 seconds gives t = 0.5, halfway. Vector3.Lerp
				// clamps t, so any overshoot leaves the owl at the stand point.
				float t = m_stateTimer / m_flyToCameraTaketime;
				Vector3 lerpPos = Vector3.Lerp(m_origPosToCamera, m_cameraStandPoint.position, t);

				transform.position = lerpPos;
				if(t >= 1.0f)
				{
					SetState(OwlState.FlyLanding);
				}
			}
			break;
		case OwlState.Shock:
			if(m_stateTimer > m_stateTaketime)
			{
				SetState(OwlState.Idle);
			}
			break;
		case OwlState.Happy:
			if(m_stateTimer > m_stateTaketime)
			{
				SetState(OwlState.Idle);
			}
			break;
		}
	}

	private void Update()
	{
		UpdatePIP();

		// Test
		if(m_testFlyToCamera)
		{
			m_testFlyToCamera = false;
			SetState(OwlState.Flapping);
		}

		if(m_isFalling)
		{   
			m_fallTimer += Time.deltaTime;
			// The fall lasts 1 second, but the angle uses m_fallTaketime (0.6). At 0.3 seconds z
			// is 180, from 0.6 seconds the clamped lerp holds 270, and after 1 second z snaps back
			// to 90.
			if(m_fallTimer < 1.0f)
			{
				float t = m_fallTimer / m_fallTaketime;
				Vector3 euler = m_owlRoot.transform.rotation.eulerAngles;
				euler.z = Mathf.Lerp(90.0f, 270.0f, t);
				m_owlRoot.transform.rotation = Quaternion.Euler(euler);
			}
			else
			{
				m_isFalling = false;

				// To make sure her rotation stays the same
				Vector3 euler = m_owlRoot.transform.rotation.eulerAngles;
				euler.z = 90.0f;
				m_owlRoot.transform.rotation = Quaternion.Euler(euler);
			}
		}

		if(m_hitCount > 0)
		{
			m_hitResetTimer += TimeManager.adaptedDeltaTime;
			if(m_hitResetTimer > 5.0f)
			{
				m_hitCount = 0;
			}
		}
		UpdateState();

		if(m_lockStandPos)
		{
			transform.position = m_cameraStandPoint.position;
		}
	}

	private void GetPIPCam()
	{
		// Climbs to the grandparent and takes the first Camera beneath it. If any step is missing,
		// m_pipCam stays null and UpdatePIP retries next frame.
		Transform pipBase = transform.parent;
		if(pipBase != null)
		{
			pipBase = pipBase.parent;
			if(pipBase != null)
			{
				Camera pipCam = pipBase.GetComponentInChildren<Camera>();
				if(pipCam != null)
				{
					m_pipCam = pipCam;
				}
			}
		}
	}

	private void UpdatePIP()
	{
		bool shouldBeOn = false;
		// The camera should be on if any of the three panels currently exists.
		shouldBeOn |= UISystem.GetObject("DialogConversationPanel") != null;
		shouldBeOn |= UISystem.GetObject("DialogConversationTutorialPanel") != null;
		shouldBeOn |= UISystem.GetObject("MenuSidePanel") != null; //when menu is load, owl is going to appear when scrolling inventory list.

		if(m_pipCam == null)
		{
			GetPIPCam();
		}
		// Enabled is written only when it differs from the wanted value.
		if(m_pipCam != null && m_pipCam.enabled != shouldBeOn)
		{
			m_pipCam.enabled = shouldBeOn;
		}
	}
	#endregion

	#region Variables
	public OwlAnimations	m_animClip;
	public Transform 		m_cameraStandPoint;
	public bool 			m_testFlyToCamera = false;

	/// <summary>
	/// Seconds taken to travel from the captured position to m_cameraStandPoint.
	/// </summary>
	public float			m_flyToCameraTaketime = 1.2f;
	
	private OwlState		m_currState = OwlState.Idle;
	private float			m_stateTimer = 0.0f;
	private float 			m_stateTaketime = 0.0f;

	private Vector3 		m_origPosToCamera;

	private bool 			m_lockStandPos = false; 

	public string			m_currAnimName = null;

	private Camera			m_pipCam;

	public GameObject		m_owlRoot;

	//Hit stuffs
	private int				m_hitCount = 0;
	private bool			m_isFalling = false;
	private float			m_fallTaketime = 0.6f;
	private float			m_fallTimer = 0.0f;
	private float			m_hitResetTimer = 0.0f;
	#endregion
	
	#region Properties
	/// <summary>
	/// Animate is the generic state for any clip chosen by name in m_currAnimName.
	/// </summary>
	private enum OwlState
	{
		Flapping,
		Fly,
		FlyLanding,
		Happy,
		Idle,
		Sad,
		Shock,
		Talk,
		
		Animate,
	}
	#endregion
}
