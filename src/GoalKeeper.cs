/*
 * A keeper enemy that, once a "PuzzleStart" event arrives, follows a target (by default the object
 * tagged "Player") along one world axis, chosen from its starting yaw. Update first runs the state
 * machine and then refreshes m_isGrounded, so each frame's state logic uses the previous frame's
 * ground test. Idle and Moving switch to Fall when ungrounded. Fall eases onto the grid and turns
 * into Fall_Dead below m_deathHeight, which broadcasts a defeat and destroys the object after a
 * delay. SetState plays each state's entry animation, particles and audio, and UpdateState drives
 * the transitions.
 */
using UnityEngine;
using Telmeno;

public class GoalKeeper : MonoBehaviour {
	
	/// <summary>
	/// None is only the default value before Start calls SetState(Idle).
	/// </summary>
	private enum MyState : int
	{
		None = 0,
		Idle,
		Moving,
		Catch,
		Fall,
		Fall_Dead
	}
	
	public enum KeeperAxis : int
	{
		Horizontal = 0,
		Vertial,		
	}

	
	private Animation 	animHandle;
	private PuzzlePlayerAudio m_Audio;
	
	public 	string 				m_debugState;
	public 	GameObject 			m_followTarget;
	/// <summary>
	/// The ray starts 0.5 above the pivot, so a length of 0.7 reaches 0.2 below it.
	/// </summary>
	public 	float 				groundRayLength = 0.7f;
	public	float				m_moveSpeed = 7.0f;
	public	float				m_deathHeight = -10.0f;
	public	float				gridSize = 15.0f;
	/// <summary>
	/// Distance moved per CenterGrid call; it is not scaled by deltaTime, so the snapping speed
	/// depends on frame rate.
	/// </summary>
	public 	float				gridFixSpeed = 0.5f;
	/// <summary>
	/// Seconds spent in Fall_Dead before the defeat broadcast and destroy.
	/// </summary>
	public 	float 				m_deathDelay = 0.5f;
	
	public 	GameObject			m_effectRunObj;
	public	AnimationClip		m_animIdle;
	public	AnimationClip		m_animMovingRight;
	public	AnimationClip		m_animMovingLeft;
	public	AnimationClip		m_animCatch;
	public	AnimationClip		m_animFall;
	public	AnimationClip		m_animFallDead;
	private KeeperAxis			m_keeperAxis;
	
	public 	GameObject 			m_effectStartArrow;
	private GameObject			m_hintArrowA;
	private GameObject			m_hintArrowB;
	private MyState 			m_currState;
	private float 				m_stateTimer;
	/// <summary>
	/// Stays false until EventPuzzleStart, so the keeper holds still during the start hint.
	/// </summary>
	private bool				m_startMoving = false;
	/// <summary>
	/// Starts true so the first frames, before any ground test has run, don't trigger a fall.
	/// </summary>
	private bool				m_isGrounded = true;
	
	//---------------------------------------------------------------------------
	void Awake()
	{
		// Registered in Awake and removed in OnDestroy, so the handler never outlives the object.
		EventManager.AddEventListener(gameObject, "PuzzleStart", EventPuzzleStart);
	}
	
	//---------------------------------------------------------------------------
	void OnDestroy()
	{	
		EventManager.RemoveEventListener(gameObject, "PuzzleStart", EventPuzzleStart);	
	}
		
	//---------------------------------------------------------------------------
	void Start()
	{
		if (m_followTarget == null) m_followTarget = GameObject.FindGameObjectWithTag("Player");
		
		animHandle = (Animation)GetComponentInChildren(typeof(Animation));
		
		// 取得面向方向
		int angle = (int)transform.eulerAngles.y;
		if      (angle < 0)   { angle = 360 - ( -angle % 360 ); }
		else if (angle > 360) { angle = angle % 360; }
		
		if (angle < 45 || angle >= 315 ) { m_keeperAxis = KeeperAxis.Horizontal;}
		else if (angle < 45+90 )    	 { m_keeperAxis = KeeperAxis.Vertial;}
		else if (angle < 45+90+90 )      { m_keeperAxis = KeeperAxis.Horizontal;}
		else 							 { m_keeperAxis = KeeperAxis.Vertial;}
		
		// The two hint arrows point both ways along the chosen axis: yaw 90/270 faces ±x and yaw
		// 0/180 faces ±z.
		if (m_keeperAxis == KeeperAxis.Horizontal)
		{
			m_hintArrowA = (GameObject)Object.Instantiate(m_effectStartArrow, transform.position, Quaternion.Euler(new Vector3(0.0f,90.0f,0.0f)));
			m_hintArrowB = (GameObject)Object.Instantiate(m_effectStartArrow, transform.position, Quaternion.Euler(new Vector3(0.0f,270.0f,0.0f)));
		}
		else
		{	
			m_hintArrowA = (GameObject)Object.Instantiate(m_effectStartArrow, transform.position, Quaternion.Euler(new Vector3(0.0f,0.0f,0.0f)));
			m_hintArrowB = (GameObject)Object.Instantiate(m_effectStartArrow, transform.position, Quaternion.Euler(new Vector3(0.0f,180.0f,0.0f)));
		}
		
		// Needs animHandle and m_effectRunObj to be set, since the Idle entry uses both.
		SetState(MyState.Idle);
	}
	

	/// <summary>
	/// Casts along the keeper's own down direction, trying the MovingGround layer first and then
	/// Ground; a hit on either counts as grounded.
	/// </summary>
	bool GroundTest()
	{
		RaycastHit hit;
		Vector3 rayOrg = transform.position + new Vector3(0,0.5f,0);
		Vector3 rayDir = transform.TransformDirection(Vector3.down);
		
		if(Physics.Raycast(rayOrg, rayDir, out hit, groundRayLength, 1 << LayerMask.NameToLayer("MovingGround"))) return true;
		if(Physics.Raycast(rayOrg, rayDir, out hit, groundRayLength, 1 << LayerMask.NameToLayer("Ground"))) return true;
	
		return false;
	}
	
	//---------------------------------------------------------------------------
	void MessageCatchPlayer () 
	{
		SetState(MyState.Catch);
	}
	
	//---------------------------------------------------------------------------
	void CenterGrid(bool centerX = true, bool centerZ = true)
	{
		if (centerZ)
		{
			int gridZ = (int)((transform.position.z + gridSize/2.0f)/gridSize);
			if (transform.position.z < -gridSize/2.0f) gridZ--;
			float fixedZ = gridZ * gridSize;
			
			if (transform.position.z < fixedZ-gridFixSpeed)
				transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z+gridFixSpeed);
			else if (transform.position.z > fixedZ+gridFixSpeed)
				transform.position = new Vector3(transform.position.x, transform.position.y,  transform.position.z-gridFixSpeed);
			else
				transform.position = new Vector3(transform.position.x, transform.position.y, fixedZ);
		}
				
		if (centerX)
		{
			int gridX = (int)((transform.position.x + gridSize/2.0f)/gridSize);
			if (transform.position.x < -gridSize/2.0f) gridX--;
			float fixedX = gridX * gridSize;
			
			if (transform.position.x < fixedX-gridFixSpeed)
				transform.position = new Vector3(transform.position.x+gridFixSpeed, transform.position.y, transform.position.z);
			else if (transform.position.x > fixedX+gridFixSpeed)
				transform.position = new Vector3(transform.position.x-gridFixSpeed, transform.position.y, transform.position.z);
			else
				transform.position = new Vector3(fixedX, transform.position.y, transform.position.z);
		}
	}
	
	//---------------------------------------------------------------------------
	bool EventPuzzleStart(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		m_startMoving = true;
		Destroy(m_hintArrowA);
		Destroy(m_hintArrowB);
		m_hintArrowA = null;
		m_hintArrowB = null;
		return true;
	}
	
	//---------------------------------------------------------------------------
	void MessageJump () 
	{

	}
	
	//---------------------------------------------------------------------------
	void SetState(MyState nextState)
	{
		switch(nextState)
		{
			case MyState.Idle:
				animHandle.CrossFade(m_animIdle.name, 0.1f);
				m_effectRunObj.particleSystem.Stop(true);
				break;
				
			case MyState.Moving:
				m_effectRunObj.particleSystem.Play(true);
				break;
			
			case MyState.Catch:
				animHandle.CrossFade(m_animCatch.name, 0.1f);
				Telmeno.EventManager.SendObjectEvent(gameObject, 
					"AudioBroom_Catch", gameObject, true,
					"", null, new Vector2(0,0));
				break;
			
			case MyState.Fall:
				animHandle.CrossFade(m_animFall.name, 0.1f);
				// Disabling the collider lets the keeper drop through the ground instead of
				// landing again.
				collider.enabled = false;
				break;
				
			case MyState.Fall_Dead:
				animHandle.CrossFade(m_animFallDead.name, 0.1f);
				// Clearing the constant force and making the body kinematic freezes the corpse
				// while the death animation plays.
				constantForce.relativeForce = Vector3.zero;
				rigidbody.isKinematic = true;
				Telmeno.EventManager.SendObjectEvent(gameObject, 
					"AudioBroom_Death", gameObject, true,
					"", null, new Vector2(0,0));
				break;
		}
	
		m_currState  = nextState;
		m_debugState = nextState.ToString();
		m_stateTimer = 0.0f;
	}
	
	//---------------------------------------------------------------------------
	void UpdateState()
	{	
		m_stateTimer += Time.deltaTime;
	
		switch(m_currState)
		{
			case MyState.Idle:
				if (m_followTarget != null && m_startMoving == true)
				{					
					if (m_keeperAxis == KeeperAxis.Horizontal)
					{
						// Starting needs a gap above 0.1, but stopping needs one below 0.02. This
						// gap between the two limits keeps the keeper from flickering between Idle
						// and Moving.
						if (Mathf.Abs(m_followTarget.transform.position.x - transform.position.x) > 0.1f)
						{
							SetState(MyState.Moving);
						}
					}
					else
					{
						if (Mathf.Abs(m_followTarget.transform.position.z - transform.position.z) > 0.1f)
						{
							SetState(MyState.Moving);
						}
					}
				}
				
				if (!m_isGrounded)
				{
					SetState(MyState.Fall);
				}				
				break;
			
			case MyState.Moving:
				if (m_followTarget != null && m_startMoving == true)
				{
					if (m_keeperAxis == KeeperAxis.Horizontal)
					{
						Vector3 nextPos = transform.position;
						// Step per frame, e.g. 7 × 0.02 s = 0.14. A smaller gap is closed in one
						// move by copying the target's x.
						float moveDis = m_moveSpeed * Time.deltaTime;
						if (Mathf.Abs(m_followTarget.transform.position.x - transform.position.x) > moveDis)
						{
							if (m_followTarget.transform.position.x > transform.position.x)
								nextPos.x = transform.position.x + moveDis;
							else
								nextPos.x = transform.position.x - moveDis;
						}
						else
						{
							nextPos.x = m_followTarget.transform.position.x;
						}
						
						// 腳色有接近的時候才面向
						if (Mathf.Abs(m_followTarget.transform.position.x - transform.position.x) < 0.02f)
						{
							SetState(MyState.Idle);
						}
						else
						{
							UpdateRunDirection();
						}
						
						// Only the followed axis of nextPos changes; the other coordinates keep
						// their current values.
						rigidbody.MovePosition(nextPos);
					}
					else
					{
						Vector3 nextPos = transform.position;
						float moveDis = m_moveSpeed * Time.deltaTime;
						if (Mathf.Abs(m_followTarget.transform.position.z - transform.position.z) > moveDis)
						{
							if (m_followTarget.transform.position.z > transform.position.z)
								nextPos.z = transform.position.z + moveDis;
							else
								nextPos.z = transform.position.z - moveDis;
						}
						else
						{
							nextPos.z = m_followTarget.transform.position.z;
						}
						
						// 腳色有接近的時候才面向
						if (Mathf.Abs(m_followTarget.transform.position.z - transform.position.z) < 0.02f)
						{
							SetState(MyState.Idle);
						}
						else
						{
							UpdateRunDirection();
						}
						
						rigidbody.MovePosition(nextPos);
					}
				}
						
				if (!m_isGrounded)
				{
					SetState(MyState.Fall);
				}		
				break;
					
			case MyState.Fall:
				if (transform.position.y < m_deathHeight)
				{
					SetState(MyState.Fall_Dead);
				}
				
				// Keeps sliding toward the grid centre on both axes while falling.
				CenterGrid(true, true);
				break;
				
			case MyState.Fall_Dead:
				if (m_stateTimer > m_deathDelay)
				{
					// Waits m_deathDelay seconds after entering Fall_Dead before reporting the
					// defeat and removing the object.
					EventManager.Broadcast("OnEnemyDefeat", gameObject);
					GameObject.Destroy(gameObject);
				}
				break;
		}
	}	
	
	//---------------------------------------------------------------------------
	void UpdateRunDirection()
	{
		// 取得面向方向
		int angle = (int)transform.eulerAngles.y;
		if      (angle < 0)   { angle = 360 - ( -angle % 360 ); }
		else if (angle > 360) { angle = angle % 360; }
	
		if (angle < 45 || angle >= 315 ) // 水平
		{
			if (m_followTarget.transform.position.x < transform.position.x)
				animHandle.CrossFade(m_animMovingLeft.name, 0.1f);
			else
				animHandle.CrossFade(m_animMovingRight.name, 0.1f);
		}
		else if (angle < 45+90 ) // 垂直
		{
			if (m_followTarget.transform.position.z < transform.position.z)
				animHandle.CrossFade(m_animMovingRight.name, 0.1f);
			else
				animHandle.CrossFade(m_animMovingLeft.name, 0.1f);
		}
		else if (angle < 45+90+90 ) // 水平
		{
			if (m_followTarget.transform.position.x < transform.position.x)
				animHandle.CrossFade(m_animMovingRight.name, 0.1f);
			else
				animHandle.CrossFade(m_animMovingLeft.name, 0.1f);
		}
		else // 垂直
		{
			if (m_followTarget.transform.position.z < transform.position.z)
				animHandle.CrossFade(m_animMovingLeft.name, 0.1f);
			else
				animHandle.CrossFade(m_animMovingRight.name, 0.1f);
		}
	}
	
	//---------------------------------------------------------------------------
	void Update()
	{
		// The state update runs before the ground test, so a fall starts one frame after ground is
		// lost.
		UpdateState();
		m_isGrounded = GroundTest();		
	}
}
