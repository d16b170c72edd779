/*
 * Runs a physics-driven player character that moves along grid lanes. Each frame, Update reads
 * touch swipes, taps and holds into a moving direction plus jump or dash requests, then raycasts
 * for ground. It then advances a state machine over CharacterState and finally applies steering
 * forces and turning for the resulting state. Every state change goes through SetState, which runs
 * LeaveState for the old state and then EnterState for the new one; these set gravity, animation
 * cross-fades, colliders and launch velocities. Other objects reach it through messages such as
 * damage events, pickups, checkpoints, moving platforms and victory. It also keeps nut, screw and
 * life counters shown in paired GUI texts, and a list of carried objects that circle it.
 */
using UnityEngine;
using System.Collections.Generic;

public class DORTARENPlayer : MonoBehaviour {
	public PlayerType m_playerType = PlayerType.SinglePlayer;

	/// <summary>
	/// Direction codes stored in m_movingDir and m_ControlDir; -1 means no direction, and
	/// m_ControlDir also uses -2 for a press-and-hold that stops movement.
	/// </summary>
	private const int DIR_RIGHT = 0;
	private const int DIR_UP = 1;
	private const int DIR_LEFT = 2;
	private const int DIR_DOWN = 3;
	
	// Character states	
	public enum CharacterState
	{
		NONE,
		IDLE,
		RUN,
		JUMP_TAKEOFF,
		JUMP_RISE,
		JUMP_FALL,
		JUMP_LANDING,
		FALL,
		FALL_DEAD,
		NO_LIFE,
		DASH,
		DASH_AIR,
		HIT,
		DIZZY,
		VICTORY
	}

	public enum PlayerType
	{
		SinglePlayer,
		MultiPlayerA,
		MultiPlayerB
	}
	
	/// <summary>
	/// Refreshed by GroundTest once per Update, after input is read and before the state machine
	/// uses it.
	/// </summary>
	bool isGrounded = true;
	/// <summary>
	/// A dash moves at dashDist/dashTime and is held for dashTime, e.g. 1.0/0.5 gives 2 units per
	/// second for 0.5 s, covering 1 unit.
	/// </summary>
	public float dashTime = 0.5f;
	public float dashDist = 1.0f;
	public float groundRayLength = 0.7f;
	public float runSpeed = 2.0f;
	public float jumpHeight = 2.0f;
	public float jumpTime = 1.0f;
	public float jumpTakeOffTime = 0.2f;
	public float jumpLandingTime = 0.2f;
	public float hitTime = 0.5f;
	public float hitDist = 2.0f;
	public float dizzyTime = 0.5f;
	public float normalGravity = -9.8f;
	/// <summary>
	/// Spacing of the lane grid the character is pulled onto across its direction of travel;
	/// gridFixSpeed is the most the position moves toward the nearest line in one frame.
	/// </summary>
	public float gridSize = 15.0f;
	public float gridFixSpeed = 0.5f;
	public float deathTime = 0.5f;
	public float turnAngleSpeed = 700.0f;
	public float specialJumpTime = 1.0f;
	public float specialJumpHeight = 10.0f;
	public bool m_faceCamera = true;
	/// <summary>
	/// Dropping below deathHeight starts FALL_DEAD, except while a special jump is underway.
	/// </summary>
	public float deathHeight = -1.0f;
	public float deathHeight2 = -10.0f;
	
	// Animation state animation clips hooks
	public AnimationClip idleAnimName;
	public AnimationClip runAnimName;
	public AnimationClip fallAnimName;
	public AnimationClip fallDeadAnimName;
	public AnimationClip jumpTakeOffAnimName;
	public AnimationClip jumpRiseAnimName;
	public AnimationClip jumpFallAnimName;
	public AnimationClip jumpLandingAnimName;
	public AnimationClip dashAnimName;
	public AnimationClip hitAnimName;
	public AnimationClip dizzyAnimName;
	public AnimationClip victoryAnimName;
	
	private Animation animHandle;
	private PhysicMaterial physMaterial;
	private ConstantForce myGravity;
	private DORTARENPlayerAudio m_Audio;
	/// <summary>
	/// World matrix captured in Start; its translation column (the spawn position) is where a
	/// special jump lands.
	/// </summary>
	private Matrix4x4 origMat;
	
	// AI/ Input state inputs
	bool bJump;
	bool bSpecialJump;
	bool bDash;
	bool bSpecial;
	bool bHit;
	/// <summary>
	/// Acceleration worked out when a special jump starts rising, reused for its fall so both
	/// halves take the same time.
	/// </summary>
	float specialJumpAcc;
	Vector3 moveDir;
	Vector3 hitDir;
	/// <summary>
	/// Velocity chosen when a dash starts; DASH and DASH_AIR re-apply it every frame to keep the
	/// speed constant.
	/// </summary>
	Vector3 m_currDashSpeed;
	public Transform m_headBone;
	public Transform m_headDirection;
	public Vector3 m_headRotate;
	public float m_lerpFixer;
	
	int m_numNuts;
	int m_numScrew;
	public int m_numLife = 3;
	/// <summary>
	/// Set on victory; while true, OnDamageEvent queues no hit.
	/// </summary>
	bool m_bInvincible = false;

	/// <summary>
	/// Platform messages clear this for one UpdateInput pass so the platform's motion is not fought
	/// by grid snapping; UpdateInput sets it back at its end.
	/// </summary>
	bool m_lockGrid = true;

	// Character movement state
	CharacterState currState = CharacterState.IDLE;
	CharacterState prevState;
	/// <summary>
	/// Seconds spent in the current state; SetState zeroes it and UpdateState adds deltaTime after
	/// deciding transitions.
	/// </summary>
	float stateTimer;
	
	/// <summary>
	/// Current travel direction (one of the DIR_ codes) or -1 when standing; cleared on death,
	/// checkpoints, StopMoving and hold gestures.
	/// </summary>
	int m_movingDir = -1;

	/// <summary>
	/// Spent by a dash (in EnterState) and a jump (in UpdateState), and re-armed by GroundTest
	/// whenever ground is found, so each can happen once per airborne stretch.
	/// </summary>
	bool m_dashEnable = true;
	bool m_jumpEnable = true;

	/// <summary>
	/// Respawn point after a death that still leaves lives; starts at the spawn position.
	/// </summary>
	Vector3 m_checkPointPos = new Vector3(0.0f, 0.0f, 0.0f);

	public GameObject textNuts, textNutsBack, textScrew, textScrewBack, textLife, textLifeBack;

	/// <summary>
	/// Displacement queued by MoveByPlatform, added to the position once in UpdateInput and then
	/// cleared.
	/// </summary>
	Vector3 m_movePlatform = Vector3.zero;
	
	// Use this for initialization
	void Start () {
		origMat = transform.localToWorldMatrix;
		m_checkPointPos = transform.position;

		// Animation is looked up on this object or its children, so the clips may live on a child
		// model.
		animHandle = (Animation)GetComponentInChildren(typeof(Animation));
		
		physMaterial = collider.material;
		
		// myGravity is private and unset at this point, so the ConstantForce is looked up here;
		// without one, SetGravity does nothing and GetGravity falls back to Physics.gravity.
		if(!myGravity)
		{
			myGravity = (ConstantForce)GetComponent(typeof(ConstantForce));
			SetGravity(normalGravity);
		}
		
		SetState(CharacterState.IDLE);
		
		// The attack collider stays off until a dash enables it, and it gets a back-reference to
		// this player.
		if(m_AttackCol)
		{
			m_AttackCol.m_PlayerClass = this;
			m_AttackCol.collider.enabled = false;
		}

		m_Audio = (DORTARENPlayerAudio)gameObject.GetComponent(typeof(DORTARENPlayerAudio));
		m_numNuts = 0;
		m_numScrew = 0;
		// Each counter is written to two GUI texts that are kept identical; screws are shown out
		// of 3.
		textNuts.guiText.text = m_numNuts.ToString ();
		textNutsBack.guiText.text = m_numNuts.ToString ();
		textScrew.guiText.text = m_numScrew.ToString() + "/3";
		textScrewBack.guiText.text = m_numScrew.ToString() + "/3";
		textLife.guiText.text = m_numLife.ToString ();
		textLifeBack.guiText.text = m_numLife.ToString ();
	}
	
	/// <summary>
	/// Undoes setup done for the state being left; currState still holds the old state here, and
	/// _nextState is not consulted.
	/// </summary>
	void LeaveState(CharacterState _nextState)
	{
		switch(currState)
		{
		case CharacterState.DASH:
		case CharacterState.DASH_AIR:
			if(m_AttackCol)
			{
				m_AttackCol.collider.enabled = false;
			}
			break;
		case CharacterState.FALL_DEAD:
			// Restores the physics that EnterState(FALL_DEAD) froze and drops any travel
			// direction, so a respawn starts standing still.
			rigidbody.isKinematic = false;
			collider.enabled = true;
			m_movingDir = -1;
			break;
		case CharacterState.JUMP_FALL:
			// The collider is switched off for a special jump in JUMP_TAKEOFF and comes back on
			// here once the fall ends.
			if(bSpecialJump) // finish jump
			{
				collider.enabled = true;
			}
			break;
		case CharacterState.JUMP_LANDING:
			// Cleared so later jumps use the normal jump rules and the death-height check applies
			// again.
			if(bSpecialJump) // cancel jump
			{
				bSpecialJump = false;
			}
			break;
		}
	}
	
	/// <summary>
	/// Runs before currState is updated, so it plays the sound for the new state when a
	/// DORTARENPlayerAudio is present. It then cross-fades that state's clip and sets its gravity
	/// force and any launch velocity.
	/// </summary>
	void EnterState(CharacterState _nextState)
	{
		if(m_Audio)
		{
			m_Audio.PlaySound(_nextState);
		}
		
		switch(_nextState)
		{
		case CharacterState.DIZZY:
			SetNormalGravity();
			animHandle.CrossFade(dizzyAnimName.name, 0.2f);
			break;
		
		case CharacterState.IDLE:
			SetNormalGravity();
			animHandle.CrossFade(idleAnimName.name, 0.2f);
			break;

		// Freezes the body and removes its collider for the death pause; one life is spent per
		// entry.
		case CharacterState.FALL_DEAD:
			SetGravity(0.0f);
			rigidbody.isKinematic = true;
			collider.enabled = false;
			animHandle.CrossFade(fallDeadAnimName.name, 0.1f);
			m_numLife--;
			textLife.guiText.text = m_numLife.ToString ();
			textLifeBack.guiText.text = m_numLife.ToString ();
			// The object tagged MainCamera and the object tagged DORTARENGame must both exist when the
			// last life is lost.
			if(m_numLife <= 0)
			{
				GameObject cam = GameObject.FindGameObjectWithTag("MainCamera");
				cam.SendMessage("PlayerDead");
				GameObject game = GameObject.FindGameObjectWithTag("DORTARENGame");
				game.SendMessage("PlayerDead");
			}
			break;

		case CharacterState.NO_LIFE:
			SetGravity(0.0f);
			rigidbody.isKinematic = true;
			collider.enabled = false;
			break;
		
		case CharacterState.FALL:
			SetNormalGravity();
			animHandle.CrossFade(fallAnimName.name, 0.1f);
			break;
		
		case CharacterState.JUMP_TAKEOFF:
			// A special jump passes through scenery; LeaveState restores the collider after
			// JUMP_FALL.
			if(bSpecialJump) 
			{
				collider.enabled = false;
			}
			animHandle.CrossFade(jumpTakeOffAnimName.name, 0.1f);
			break;
		
		case CharacterState.JUMP_RISE:
			animHandle.CrossFade(jumpRiseAnimName.name, 0.2f);
			
			if(bSpecialJump)
			{
				// Flight lasts 2·specialJumpTime (rise plus fall under the same acceleration).
				// Adding diff/(2T) to the velocity therefore lands on the spawn position, and the
				// vertical terms cancel, leaving exactly diff.y. For example, h=10 and T=1 give
				// acc=20 and vy=20; a diff.x of 30 adds 15 per second for 2 s.
				Vector3 target = origMat.GetColumn (3);
				Vector3 diff = target - transform.position;
				
				specialJumpAcc = 2 * specialJumpHeight / (specialJumpTime *  specialJumpTime);
				
				Vector3 velocity = new Vector3 (0, 2 * specialJumpHeight / specialJumpTime, 0);
				
				SetGravity (-specialJumpAcc);
				velocity += new Vector3(diff.x / (2*specialJumpTime), diff.y / (2*specialJumpTime), diff.z / (2*specialJumpTime));
				rigidbody.velocity = velocity;
			}
			else
			{
				// With a=2h/t² and launch speed v=2h/t, the apex comes at t with height h. For
				// example, h=2 and t=1 give a=4 and v=4, so the peak is 4·1−½·4·1²=2. The constant
				// force equals that acceleration only for a unit mass.
				float acc = 2 * jumpHeight / (jumpTime * jumpTime);
				float vel = 2 * jumpHeight / jumpTime;
				
				SetGravity(-acc);
				rigidbody.velocity = new Vector3 (0, vel, 0);
			}
			break;
		
		case CharacterState.JUMP_FALL:
			animHandle.CrossFade(jumpFallAnimName.name, 0.2f);
			
			if(bSpecialJump)
			{
				// The special fall keeps the rise's acceleration so the arc stays symmetric.
				SetGravity(-specialJumpAcc);
			}
			else
			{
				float acc = 2 * jumpHeight / (jumpTime * jumpTime);
				SetGravity(-acc);
			}
			break;
		
		case CharacterState.JUMP_LANDING:
			animHandle.CrossFade(jumpLandingAnimName.name, 0.2f);
			
			SetNormalGravity();
			break;
		
		case CharacterState.DASH:
		case CharacterState.DASH_AIR:

			// An air dash has no gravity so it stays level; a ground dash keeps a downward force.
			if(_nextState == CharacterState.DASH_AIR)
			{
				SetGravity(0.0f);
			}
			else
			{
				SetGravity(-10.0f);
			}

			m_dashEnable = false;
			animHandle.CrossFade(dashAnimName.name, 0.1f);
			
			// Direction is the flattened input direction, or the character's forward when there is
			// no input; velocity is zeroed first so the dash speed is exact.
			Vector3 saveDir = moveDir.normalized;
			saveDir.y = 0.0f;
			if(saveDir.sqrMagnitude <= 0.0f) // default to forward
			{
				saveDir = transform.localToWorldMatrix.GetColumn(2).normalized;
			}
			
			rigidbody.velocity = Vector3.zero;
			m_currDashSpeed = saveDir*(dashDist/dashTime);
			rigidbody.AddForce(m_currDashSpeed, ForceMode.VelocityChange);

			// At 10800 degrees per second, one frame's rotation limit usually covers a half turn
			// or more, so the character faces the dash direction almost at once.
			TurnToward(saveDir, 10800.0f, 1.0f);

			if(m_AttackCol)
			{
				m_AttackCol.collider.enabled = true;
			}
			
			break;
		
		case CharacterState.HIT:	
			bHit = false;
			
			animHandle.CrossFade(hitAnimName.name, 0.1f);
			SetGravity(-10.0f);
			
			// Knockback is horizontal only; a zero-length direction after flattening falls back to
			// forward. The push is hitDist/hitTime, e.g. 2/0.5 gives 4 units per second.
			hitDir.y = 0.0f;
			hitDir.Normalize();
			if(hitDir.sqrMagnitude <= 0.0f) // default to forward
			{
				hitDir = transform.localToWorldMatrix.GetColumn(2).normalized;
			}
			
			Debug.DrawRay(transform.position, hitDir);
			
			rigidbody.velocity = Vector3.zero;

			rigidbody.AddForce(hitDir * (hitDist/hitTime), ForceMode.VelocityChange);
			
			break;
		
		case CharacterState.RUN:
			SetNormalGravity();
			animHandle.CrossFade(runAnimName.name, 0.1f);
		
			break;
		
		// Victory makes the player immune to damage, stops it, and turns it to face world -Z.
		case CharacterState.VICTORY:
			m_bInvincible = true;
			rigidbody.velocity = Vector3.zero;
			animHandle.CrossFade(victoryAnimName.name, 0.1f);

			TurnToward(new Vector3 (0, 0, -1), 10800.0f, 1.0f);
			break;
		}
	}
	
	/// <summary>
	/// Only NONE is refused; every other state, including the current one, can be re-entered.
	/// </summary>
	bool CanEnterState(CharacterState _nextState)
	{
		if(_nextState == CharacterState.NONE)
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Order matters: LeaveState and EnterState both see the old currState, and the timer is zeroed
	/// before EnterState so the new state starts at 0.
	/// </summary>
	void SetState(CharacterState _nextState)
	{
		// Evaluate if we can enter this non-input state, since input-driven changes can override
		if(CanEnterState(_nextState))
		{
			LeaveState(_nextState);
			stateTimer = 0;			
			EnterState(_nextState);
			prevState = currState;
			currState = _nextState;
		}
	}
	
	/// <summary>
	/// RISE, FALL and LANDING count as jumping; input uses this to turn a tap or a swipe into a
	/// dash instead of a jump.
	/// </summary>
	bool isJumpingState()
	{
		if(currState == CharacterState.JUMP_RISE)
			return true;
		if(currState == CharacterState.JUMP_FALL)
			return true;
		if(currState == CharacterState.JUMP_RISE)
			return true;
		if(currState == CharacterState.JUMP_LANDING)
			return true;

		return false;
	}
	
	/// <summary>
	/// At most one transition per frame; most states check a pending hit first, then dash, then
	/// their timer or ground test.
	/// </summary>
	void UpdateState()
	{
		// Falling below deathHeight overrides every state except the two death states and a
		// special jump; returning here skips the timer increment for this frame.
		if(transform.position.y < deathHeight && currState != CharacterState.FALL_DEAD && currState != CharacterState.NO_LIFE && !bSpecialJump)
		{
			SetState(CharacterState.FALL_DEAD);
			return;
		}

		switch(currState)
		{			
		case CharacterState.JUMP_TAKEOFF:
			if(bHit)
			{
				SetState(CharacterState.HIT);
			}
			else if (bDash)
			{
				SetState(CharacterState.DASH);
			}
			else if(stateTimer >= jumpTakeOffTime)
			{
				SetState(CharacterState.JUMP_RISE);	
			}		
			break;

		case CharacterState.FALL_DEAD:
		{
			// With no lives left the character moves to NO_LIFE. Otherwise, after deathTime it
			// respawns at the checkpoint, and a special request during the pause launches the
			// special jump instead.
			if(m_numLife <= 0)
			{
				print ("setstate to no life");
				SetState(CharacterState.NO_LIFE);
			}
			else if(stateTimer > deathTime)
			{
				transform.position = m_checkPointPos;
				SetState(CharacterState.IDLE);
			}
			else if(bSpecial)
			{
				bSpecialJump = true;
				SetState(CharacterState.JUMP_TAKEOFF);
			}
			break;
		}

		case CharacterState.JUMP_FALL:
		{
			// A special fall ends on ground or after specialJumpTime, and ignores hits and dashes.
			if(bSpecialJump)
			{
				if (isGrounded)
				{
					SetState(CharacterState.JUMP_LANDING);
				}
				else if(stateTimer >= specialJumpTime)
				{
					SetState(CharacterState.JUMP_LANDING);
				}
			}
			else
			{
				if(bHit)
				{
					SetState(CharacterState.HIT);
				}
				else if (bDash)
				{
					SetState(CharacterState.DASH_AIR);
				}
				else if(isGrounded)
				{
					SetState(CharacterState.JUMP_LANDING);
				}
			}
		}
			break;

		case CharacterState.JUMP_LANDING:
			{
				if(bHit)
				{
					SetState(CharacterState.HIT);
				}
				else if (bDash)
				{
					SetState(CharacterState.DASH);
				}
				else if(stateTimer >= jumpLandingTime)
				{
					SetState(CharacterState.IDLE);
				}
			}
			break;

		case CharacterState.JUMP_RISE:
			{
				if(bSpecialJump)
				{
					if(stateTimer >= specialJumpTime)
					{
						SetState(CharacterState.JUMP_FALL);				
					}
				}
				else
				{
					if(bHit)
					{
						SetState(CharacterState.HIT);
					}
					else if (bDash)
					{
						SetState(CharacterState.DASH_AIR);
					}
					else if(stateTimer >= jumpTime)
					{
						SetState(CharacterState.JUMP_FALL);				
					}
				}
			}
			break;
		
		// Falling off an edge still allows one jump, because m_jumpEnable stays true from the last
		// ground contact.
		case CharacterState.FALL:
			{
				if(bHit)
				{
					SetState(CharacterState.HIT);
				}
				else if (bJump && m_jumpEnable)
				{
					m_jumpEnable = false;
					bJump = false;
					SetState(CharacterState.JUMP_RISE);
				}
				else if (bDash)
				{
					SetState(CharacterState.DASH);
				}
				else if(isGrounded) // fall stop
				{						
					SetState(CharacterState.IDLE);
				}
			}
			break;
		
		// Leaving the ground wins over movement, and movement wins over jump or dash, so a tap
		// while standing with a direction set runs rather than jumps.
		case CharacterState.IDLE:
			{
				if(bHit)
				{
					SetState(CharacterState.HIT);
				}
				else if(!isGrounded) // air down
				{
					SetState(CharacterState.FALL);					
				}
				else if (IsMoving())
				{
					SetState(CharacterState.RUN);
				}
				else if(bJump && m_jumpEnable) // ready to jump
				{
					m_jumpEnable = false;
					bJump = false;
					SetState(CharacterState.JUMP_RISE);
				}
				else if (bDash)
				{
					SetState(CharacterState.DASH);
				}				
			}
			break;
		
		case CharacterState.RUN:
			{
				if(bHit)
				{
					SetState(CharacterState.HIT);
				}
				else if(!isGrounded) // air down
				{
					SetState(CharacterState.FALL);					
				}
				else if(!IsMoving()) // stop
				{
					SetState(CharacterState.IDLE);
				}
				else if(bJump && m_jumpEnable) // do jump
				{
					m_jumpEnable = false;
					bJump = false;
					SetState(CharacterState.JUMP_RISE);
				}
				else if (bDash)
				{
					SetState(CharacterState.DASH);
				}				
			}
			break;
				
		// Velocity is reset to the stored dash speed every frame so gravity and collisions cannot
		// change the dash; when it times out the character falls.
		case CharacterState.DASH_AIR:

			rigidbody.velocity = Vector3.zero;
			rigidbody.AddForce(m_currDashSpeed, ForceMode.VelocityChange);

			if(bHit)
			{
				SetState(CharacterState.HIT);
			}
			else if (stateTimer > dashTime)
			{
				SetState(CharacterState.JUMP_FALL);
			}
			break;

		case CharacterState.DASH:
			rigidbody.velocity = Vector3.zero;
			rigidbody.AddForce(m_currDashSpeed, ForceMode.VelocityChange);

			if(bHit)
			{
				SetState(CharacterState.HIT);
			}
			else if (stateTimer > dashTime)
			{
				SetState(CharacterState.IDLE);
			}
			break;
		
		// A new hit during HIT re-enters HIT, restarting the timer and the knockback.
		case CharacterState.HIT:
			if(bHit)
			{
				SetState(CharacterState.HIT);
			}
			else if (stateTimer > hitTime)
			{
				SetState(CharacterState.DIZZY);
			}
			break;
			
		case CharacterState.DIZZY:
			if(bHit)
			{
				SetState(CharacterState.HIT);
			}
			else if(stateTimer > dizzyTime)
			{
				SetState(CharacterState.IDLE);
			}
			break;
		
		// Victory is terminal here and the body is held still every frame.
		case CharacterState.VICTORY:
			rigidbody.velocity = Vector3.zero;
			break;
		}
		
		// Added after transitions, so a state entered this frame already shows one frame of time.
		stateTimer += Time.deltaTime;
	}
	
	/// <summary>
	/// Private message handler (reachable by name through SendMessage) that starts a jump takeoff.
	/// </summary>
	void OnTouched()
	{
		SetState(CharacterState.JUMP_TAKEOFF);
	}
	
	/// <summary>
	/// Moves the respawn point and stops travel.
	/// </summary>
	void CheckPointReach(Vector3 pos)
	{
		m_checkPointPos = pos;
		m_movingDir = -1;
	}
	
	void StopMoving()
	{
		m_movingDir = -1;
	}

	/// <summary>
	/// Gravity is a ConstantForce along the body's local Y, so a negative value pulls down while
	/// the body stays upright.
	/// </summary>
	void SetGravity(float newGravity)
	{
		if(myGravity)
		{
			myGravity.relativeForce = new Vector3(0, newGravity, 0);
		}
	}
	
	float GetGravity()
	{
		if(myGravity)
		{
			return myGravity.relativeForce.y;
		}
		else
		{
			return Physics.gravity.y;
		}
	}
	
	void SetNormalGravity()
	{
		SetGravity(normalGravity);
	}
	
	/// <summary>
	/// moveDir is a unit axis or zero, so this is true exactly when a direction is set.
	/// </summary>
	bool IsMoving()
	{
		return moveDir.magnitude > 0.1f;
	}

	/// <summary>
	/// Carried objects that circle the player; UpdateAttach removes destroyed entries each frame.
	/// </summary>
	List<GameObject> attachList = new List<GameObject>();
	/// <summary>
	/// Finger id of the touch this player follows, or -1 when none is followed.
	/// </summary>
	int currFingerId = -1;
	DORTARENTouch currTouch;
	Vector2 touchBeginPos;
	float touchBeginTime;
	/// <summary>
	/// Swipe threshold in screen pixels along each axis; taps and holds must also stay within it.
	/// </summary>
	int SLIDE_DIS = 50;
	int m_ControlDir = -1;
	/// <summary>
	/// Direction already chosen during the current touch; -1 means none yet, which lets a repeat
	/// swipe in the current direction trigger a dash.
	/// </summary>
	int m_prevControlDir = -1;
	// UI and input are handled here
	void UpdateInput()
	{	
		// Dash and special requests last one frame, but bJump persists until a state consumes it.
		bSpecial = bDash = false;
		moveDir = Vector3.zero; 

		// These early returns leave moveDir zero and skip grid snapping and platform carry.
		if(DORTARENGame.currState != DORTARENGame.GameState.PLAYING)
		{
			return;
		}

		if(currState == CharacterState.FALL_DEAD || currState == CharacterState.NO_LIFE)
		{
			return;
		}

		if(currState == CharacterState.VICTORY) {
			return;
		}

		m_ControlDir = -1;
		
		// Follows the current touch while the touch table still has it and it is not locked;
		// otherwise it looks for a new touch below.
		if(currFingerId != -1 && DORTARENControl.touches.TryGetValue(currFingerId, out currTouch) && !currTouch.locked) {
			if(currTouch.phase == TouchPhase.Moved || currTouch.phase == TouchPhase.Ended) {
				// Time since touch start uses Time.fixedTime; a begin time of -1 marks that a
				// swipe already fired, so no tap or hold can follow.
				float time = Time.fixedTime - touchBeginTime;
				Vector2 disVec = currTouch.position - touchBeginPos;
				// Past the threshold on both axes, the larger axis wins. For example, (80, 120)
				// gives UP and (120, -80) gives RIGHT.
				if(disVec.x > SLIDE_DIS) {
					if(disVec.y > SLIDE_DIS) {
						if(disVec.x < disVec.y) {
							m_ControlDir = DIR_UP;
						} else {
							m_ControlDir = DIR_RIGHT;
						}
					} else if(disVec.y < -SLIDE_DIS) {
						if(disVec.x < -disVec.y) {
							m_ControlDir = DIR_DOWN;
						} else {
							m_ControlDir = DIR_RIGHT;
						}
					} else {
						m_ControlDir = DIR_RIGHT;
					}
					// Resetting the origin lets one continuous drag produce several swipes.
					touchBeginPos = currTouch.position;
					touchBeginTime = -1;
				} else if(disVec.x < -SLIDE_DIS) {
					if(disVec.y > SLIDE_DIS) {
						if(-disVec.x < disVec.y) {
							m_ControlDir = DIR_UP;
						} else {
							m_ControlDir = DIR_LEFT;
						}
					} else if(disVec.y < -SLIDE_DIS) {
						if(-disVec.x < -disVec.y) {
							m_ControlDir = DIR_DOWN;
						} else {
							m_ControlDir = DIR_LEFT;
						}
					} else {
						m_ControlDir = DIR_LEFT;
					}
					touchBeginPos = currTouch.position;
					touchBeginTime = -1;
				} else if(disVec.y > SLIDE_DIS) {
					m_ControlDir = DIR_UP;
					touchBeginPos = currTouch.position;
					touchBeginTime = -1;
				} else if(disVec.y < -SLIDE_DIS) {
					m_ControlDir = DIR_DOWN;
					touchBeginPos = currTouch.position;
					touchBeginTime = -1;
				}
				if(currTouch.phase == TouchPhase.Ended) {
					// A tap is released within 0.25 s and moved less than SLIDE_DIS; it jumps when
					// grounded, or dashes in the air if a direction is set and a dash remains.
					if(time < 0.25 && disVec.magnitude < SLIDE_DIS) {
						if(!isJumpingState())
						{
							bJump = true;
						}
						else if(m_dashEnable && m_movingDir != -1)
						{
							bDash = true;
						}
					}
					currFingerId = -1;
				}
			} else if(currTouch.phase == TouchPhase.Stationary) {
				float time = Time.fixedTime - touchBeginTime;
				Vector2 disVec = currTouch.position - touchBeginPos;
				// Holding still for over 0.25 s stops movement, but only if no swipe has fired
				// during this touch.
				if(touchBeginTime != -1 && time > 0.25 && disVec.magnitude < SLIDE_DIS) {
					m_ControlDir = -2;
				}
			}
		} else {
			currFingerId = -1;
			m_prevControlDir = -1;
			// Picks the first unlocked touch that has just begun.
			foreach(DORTARENTouch touch in DORTARENControl.touches.Values) {
				if(touch.locked)
					continue;
				if(touch.phase != TouchPhase.Began) {
					continue;
				}
				// In two-player mode, player A takes touches on the left half of the screen and
				// player B on the right; a touch exactly at the midpoint suits both.
				if(m_playerType == PlayerType.MultiPlayerA)
				{
					if(touch.position.x > Screen.width/2)
						continue;
				}
				else if(m_playerType == PlayerType.MultiPlayerB)
				{
					if(touch.position.x < Screen.width/2)
						continue;
				}
				
				currFingerId = touch.fingerId;
				touchBeginPos = touch.position;
				touchBeginTime = Time.fixedTime;
				break;
			}
		}
		// Turns this frame's swipe into movement. A hold stops. In the air, a swipe dashes that
		// way. A new direction turns. A swipe in the current direction dashes only if it is the
		// first swipe of the touch.
		if(m_ControlDir != -1) {
			if(m_ControlDir == -2) {
				m_movingDir = -1;
			}
			else if(isJumpingState() && m_dashEnable)
			{
				bDash = true;
				m_movingDir = m_ControlDir;
			}
			else if(m_movingDir != m_ControlDir) {
				m_movingDir = m_ControlDir;
				m_prevControlDir = m_ControlDir;
			} else if (m_prevControlDir == -1 && m_dashEnable){
				bDash = true;
			}
		}

		// Platform displacement is applied before grid snapping, and only once.
		transform.position = transform.position + m_movePlatform;
		m_movePlatform = Vector3.zero;

		if(m_movingDir == -1)
		{
			moveDir = new Vector3(0, 0, 0);
			if(m_lockGrid)
			{
				//Grid
				int z = (int)((transform.position.z + gridSize / 2) / gridSize);
				if(transform.position.z < -(gridSize / 2))
					z = z - 1;
				float newZ = z * gridSize;
				
				if(transform.position.z < newZ - gridFixSpeed)
				{
					transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z + gridFixSpeed);
				}
				else if(transform.position.z > newZ + gridFixSpeed)
				{
					transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - gridFixSpeed);
				}
				else
				{
					transform.position = new Vector3(transform.position.x, transform.position.y, newZ);
				}
				
				// Same rounding and stepping on X when standing still, so a stopped character
				// settles on a grid point.
				int x = (int)((transform.position.x + gridSize / 2) / gridSize);
				if(transform.position.x < -(gridSize / 2))
					x--;
				float newX = x * gridSize;
				
				if(transform.position.x < newX - gridFixSpeed)
				{
					transform.position = new Vector3(transform.position.x + gridFixSpeed, transform.position.y, transform.position.z);
				}
				else if(transform.position.x > newX + gridFixSpeed)
				{
					transform.position = new Vector3(transform.position.x - gridFixSpeed, transform.position.y, transform.position.z);
				}
				else
				{
					transform.position = new Vector3(newX, transform.position.y, transform.position.z);
				}
			}
		}
		else if(m_movingDir == DIR_RIGHT)
		{
			// Moving along X only corrects Z, so the character stays on its lane.
			moveDir = new Vector3(1, 0, 0);
			
			if(m_lockGrid)
			{
				//Z
				int z = (int)((transform.position.z + gridSize / 2) / gridSize);
				if(transform.position.z < -(gridSize / 2))
					z = z - 1;
				float newZ = z * gridSize;
				
				if(transform.position.z < newZ - gridFixSpeed)
				{
					transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z + gridFixSpeed);
				}
				else if(transform.position.z > newZ + gridFixSpeed)
				{
					transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - gridFixSpeed);
				}
				else
				{
					transform.position = new Vector3(transform.position.x, transform.position.y, newZ);
				}
			}
		}
		else if(m_movingDir == DIR_UP)
		{
			// Moving along Z only corrects X.
			moveDir = new Vector3(0, 0, 1);
	
			if(m_lockGrid)
			{
				//X
				int x = (int)((transform.position.x + gridSize / 2) / gridSize);
				if(transform.position.x < -(gridSize / 2))
					x--;
				float newX = x * gridSize;
				
				if(transform.position.x < newX - gridFixSpeed)
				{
					transform.position = new Vector3(transform.position.x + gridFixSpeed, transform.position.y, transform.position.z);
				}
				else if(transform.position.x > newX + gridFixSpeed)
				{
					transform.position = new Vector3(transform.position.x - gridFixSpeed, transform.position.y, transform.position.z);
				}
				else
				{
					transform.position = new Vector3(newX, transform.position.y, transform.position.z);
				}
			}
		}
		else if(m_movingDir == DIR_LEFT)
		{
			moveDir = new Vector3(-1, 0, 0);
	
			if(m_lockGrid)
			{
				//Z
				int z = (int)((transform.position.z + gridSize / 2) / gridSize);
				if(transform.position.z < -(gridSize / 2))
					z = z - 1;
				float newZ = z * gridSize;
				
				if(transform.position.z < newZ - gridFixSpeed)
				{
					transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z + gridFixSpeed);
				}
				else if(transform.position.z > newZ + gridFixSpeed)
				{
					transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - gridFixSpeed);
				}
				else
				{
					transform.position = new Vector3(transform.position.x, transform.position.y, newZ);
				}
			}
		}
		else // down
		{
			moveDir = new Vector3(0, 0, -1);
		
			if(m_lockGrid)
			{
				//X
				int x = (int)((transform.position.x + gridSize / 2) / gridSize);
				if(transform.position.x < -(gridSize / 2))
					x--;
				float newX = x * gridSize;
				
				if(transform.position.x < newX - gridFixSpeed)
				{
					transform.position = new Vector3(transform.position.x + gridFixSpeed, transform.position.y, transform.position.z);
				}
				else if(transform.position.x > newX + gridFixSpeed)
				{
					transform.position = new Vector3(transform.position.x - gridFixSpeed, transform.position.y, transform.position.z);
				}
				else
				{
					transform.position = new Vector3(newX, transform.position.y, transform.position.z);
				}
			}
		}

		// Re-armed for the next frame; a platform must send its message again to keep snapping
		// off.
		m_lockGrid = true;
	}

	/// <summary>
	/// Gain that turns the velocity gap into acceleration in DoSteering.
	/// </summary>
	public float walkingSnappyness = 50.0f;
	/// <summary>
	/// Carried objects orbit at this height above the player and at this radius around it.
	/// </summary>
	public float m_AttachHeight = 0.11f;
	public float m_AttachRadius = 0.53f;
	
	Vector3 currVelocity;
	
	public DORTARENPlayerAttackCollision m_AttackCol;
	
	/// <summary>
	/// Order matters: velocity is captured before input, input sets requests, ground is tested, the
	/// state machine reacts, and then motion uses the new state.
	/// </summary>
	void Update() {
		if(Time.timeScale == 0) return;  // does not update while paused

		currVelocity = rigidbody.velocity;

		UpdateInput();
		
		isGrounded = GroundTest();
		
		UpdateState();
		UpdateMotionControl();

		UpdateAttach();
	}

	Vector3 smoothRotation = Vector3.zero;
	/// <summary>
	/// Turns the head bone toward the camera after animation has posed it, with each frame's
	/// rotation built up from a reset local rotation.
	/// </summary>
	void LateUpdate() {
		if(m_headBone != null)
		{
			if(m_faceCamera)
			{
				GameObject cam = GameObject.FindGameObjectWithTag("MainCamera");
				
				m_headBone.transform.localRotation = Quaternion.identity;
				Vector3 angleVector = Vector3.zero;

				Vector3 headForward = m_headBone.transform.forward;
				Vector3 v = cam.transform.position - m_headBone.transform.position;
				
				// Horizontal angle between the head's flattened forward and the flattened
				// direction to the camera; the acos result is scaled to degrees. Beyond 150 the
				// camera is treated as behind and the angle is dropped, and otherwise it is capped
				// at 75.
				Vector2 v2_1 = new Vector2(headForward.x, headForward.z).normalized;
				Vector2 v2_2 = new Vector2(v.x, v.z).normalized;
				float cosResult = Vector2.Dot(v2_1, v2_2);
				angleVector.x = Mathf.Acos(cosResult) * 57.29578f;

				if(angleVector.x > 150) {
					angleVector.x = 0;
				} else if(angleVector.x > 75) {
					angleVector.x = 75;
				}

				// Compares the two headings after unwrapping them to within 180 degrees of each
				// other to choose the sign of the angle.
				float kB = Mathf.Atan2(v2_1.y, v2_1.x) * 57.29578f + 360;
				float kL = Mathf.Atan2(v2_2.y, v2_2.x) * 57.29578f + 360;
				if(kL > kB+180)
					kL -= 360;
				else if(kL < kB-180)
					kL += 360;
				if(kL < kB)
				{
					angleVector.x = -angleVector.x;
				}
				
				
				// Vertical angle, measured in the plane of horizontal distance against height and
				// capped at 60, with its sign found the same way.
				float headFow = Mathf.Sqrt(headForward.x*headForward.x + headForward.z*headForward.z);
				Vector2 v3_1 = new Vector2(headFow, headForward.y).normalized;

				float vow = Mathf.Sqrt(v.x * v.x + v.z * v.z);
				Vector2 v3_2 = new Vector2(vow, v.y).normalized;
				float cosResult2 = Vector2.Dot(v3_1, v3_2);
				angleVector.y = Mathf.Acos(cosResult2) * 57.29578f;

				if(angleVector.y > 60) {
					angleVector.y = 60;
				}

				kB = Mathf.Atan2(v3_1.y, v3_1.x) * 57.29578f + 360;
				kL = Mathf.Atan2(v3_2.y, v3_2.x) * 57.29578f + 360;
				if(kL > kB+180)
					kL -= 360;
				else if(kL < kB-180)
					kL += 360;
				if(kL > kB)
				{
					angleVector.y = -angleVector.y;
				}
				
				print (angleVector);
				// The applied angles move toward the targets at up to 300 degrees per second, then
				// are clamped to ±75 and ±60.
				if(smoothRotation.x < angleVector.x)
				{
					smoothRotation.x += 300 * Time.deltaTime;
					if(smoothRotation.x > angleVector.x)
					{
						smoothRotation.x = angleVector.x;
					}
				}
				else if(smoothRotation.x > angleVector.x) {
					smoothRotation.x -= 300 * Time.deltaTime;
					if(smoothRotation.x < angleVector.x)
					{
						smoothRotation.x = angleVector.x;
					}
				}

				if(smoothRotation.x > 75) {
					smoothRotation.x = 75;
				} else if(smoothRotation.x < -75) {
					smoothRotation.x = -75;
				}

				if(smoothRotation.y < angleVector.y)
				{
					smoothRotation.y += 300 * Time.deltaTime;
					if(smoothRotation.y > angleVector.y)
					{
						smoothRotation.y = angleVector.y;
					}
				}
				else if(smoothRotation.y > angleVector.y) {
					smoothRotation.y -= 300 * Time.deltaTime;
					if(smoothRotation.y < angleVector.y)
					{
						smoothRotation.y = angleVector.y;
					}
				}
				if(smoothRotation.y > 60) {
					smoothRotation.y = 60;
				} else if(smoothRotation.y < -60) {
					smoothRotation.y = -60;
				}

				// Applied as local X then local Y rotations, followed by the fixed m_headRotate
				// offset, which applies even when not facing the camera.
				m_headBone.transform.Rotate(new Vector3(smoothRotation.x, 0, 0));	
				m_headBone.transform.Rotate(new Vector3(0, smoothRotation.y, 0));	
			} else {
				smoothRotation = Vector3.zero;
			}
			
			m_headBone.transform.Rotate(m_headRotate);
		}
	}

	/// <summary>
	/// Pushes the horizontal velocity toward runSpeed·moveDir in proportion to the gap. For
	/// example, at rest with runSpeed 2, the first push is an acceleration of 2·50=100, and it
	/// shrinks as the speed closes in.
	/// </summary>
	void DoSteering()
	{
		Vector3 flatVelocity = runSpeed * moveDir;
		
		Vector3 steering = flatVelocity - currVelocity;
		steering.y = 0;
		
		rigidbody.AddForce(steering * walkingSnappyness, ForceMode.Acceleration);
	}

	/// <summary>
	/// Per state: positive physicsControl steers, zero cancels horizontal velocity (planted
	/// states), and negative leaves physics alone (dash, hit, special jump). A steerControl of zero
	/// blocks turning.
	/// </summary>
	void UpdateMotionControl()
	{
		float steerControl = 1.0f;
		float physicsControl = 1.0f;

		switch(currState)
		{
		case CharacterState.IDLE:
		case CharacterState.JUMP_TAKEOFF:
		case CharacterState.JUMP_LANDING:
		case CharacterState.FALL_DEAD:
		case CharacterState.DIZZY:
			physicsControl = 0.0f;
			break;
		
		case CharacterState.DASH:
		case CharacterState.DASH_AIR:
		case CharacterState.HIT:	
			steerControl = 0.0f;
			physicsControl = -1.0f;
			break;

		default:
			if(bSpecialJump)
				physicsControl = -1.0f;
			break;
		}

		// Movement, direction control
		if(physicsControl > 0.0f)
		{
			DoSteering();
		}
		else if(physicsControl == 0.0f)
		{
			// A kinematic body is frozen during death, so its velocity is left untouched.
			if(!rigidbody.isKinematic)
			{
				Vector3 v = currVelocity;
				v.x = v.z = 0.0f;
				rigidbody.velocity = v;
			}
		}
		
		if(IsMoving() && steerControl > 0.0f)
		{
			TurnToward(moveDir, turnAngleSpeed, steerControl);
		}
	}
	
	/// <summary>
	/// Rotates about world Y toward dir by at most angleFactor·angleSpeed·deltaTime degrees. The
	/// sign comes from which side of the right vector the target lies on. At 700 degrees per second
	/// and 60 frames per second, a 90-degree turn takes about eight frames.
	/// </summary>
	void TurnToward(Vector3 dir, float angleSpeed, float angleFactor)	
	{
		Vector3 localVector = dir;
		localVector.y = 0.0f;
		localVector.Normalize();
		
		// get the angle between transform.forward and target delta
		Vector3 fwd = transform.localToWorldMatrix.GetColumn(2); // forward vector
		fwd.y = 0;
		fwd.Normalize();
		
		float frontFlag = 1.0f;
		Vector3 right = transform.localToWorldMatrix.GetColumn(0); // right vector
		right.y = 0;
		right.Normalize();
		if(Vector3.Dot(localVector,right) < 0.0f)
		{
			frontFlag = -1.0f;
		}
		
		float angle = Vector3.Angle(fwd, localVector);
			
		float rotAngle = angleFactor * angleSpeed*Time.deltaTime;
		if(angle < rotAngle)
		{
			transform.Rotate(new Vector3(0, frontFlag * angle, 0));
		}
		else
		{
			transform.Rotate(new Vector3(0, frontFlag * rotAngle, 0));		
		}
	}
	
	/// <summary>
	/// Casts from 0.5 above the origin along the local down for groundRayLength, with 0.7 reaching
	/// 0.2 below the feet. It checks the MovingGround layer, then the Ground layer, and any hit
	/// re-arms jump and dash.
	/// </summary>
	bool GroundTest()
	{
		RaycastHit hit;
		Vector3 startPoint = transform.position + new Vector3(0, 0.5f, 0);
		Vector3 direction = transform.TransformDirection(Vector3.down);
		
		if(Physics.Raycast(startPoint, direction, out hit, groundRayLength, 1 << LayerMask.NameToLayer("MovingGround")))
		{
			m_jumpEnable = true;
			m_dashEnable = true;
			return true;
		}
		if(Physics.Raycast(startPoint, direction, out hit, groundRayLength, 1 << LayerMask.NameToLayer("Ground")))
		{
			m_jumpEnable = true;
			m_dashEnable = true;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Queues a hit for the next UpdateState with the attacker-to-target direction, unless already
	/// in HIT or invincible.
	/// </summary>
	void OnDamageEvent(DamageEvent de)
	{
		if(currState != CharacterState.HIT && !m_bInvincible)
		{
			bHit = true;
			hitDir = de.dir;
		}
	}

	/// <summary>
	/// Increments the matching counter and refreshes both of its texts; other pickup types are
	/// ignored.
	/// </summary>
	void OnPickup(DORTARENPickup.PickupType type)
	{
		if(type == DORTARENPickup.PickupType.NUT)
		{
			m_numNuts++;
			textNuts.guiText.text = m_numNuts.ToString ();
			textNutsBack.guiText.text = m_numNuts.ToString ();
		}
		else if(type == DORTARENPickup.PickupType.SCREW)
		{
			m_numScrew++;
			textScrew.guiText.text = m_numScrew.ToString() + "/3";
			textScrewBack.guiText.text = m_numScrew.ToString() + "/3";
		}
	}

	void AddAttach(GameObject obj)
	{
		attachList.Add(obj);
	}

	/// <summary>
	/// Queues one frame of platform carry and suspends grid snapping for that frame.
	/// </summary>
	void MoveByPlatform(Vector3 deltaPos)
	{
		m_movePlatform = deltaPos;
		m_lockGrid = false;
	}

	void StepOnPlatform()
	{
		m_lockGrid = false;
	}

	/// <summary>
	/// First drops entries whose objects were destroyed, stepping the index back so no entry is
	/// skipped. It then eases each remaining object toward its slot on a circle around the player.
	/// </summary>
	void UpdateAttach()
	{
		int n = attachList.Count;
		for(int i=0; i < n; i++)
		{
			if(attachList[i] == null)
			{
				attachList.RemoveAt(i);
				n--;
				i--;
			}
		}
		n = attachList.Count;
		for(int i=0; i < n; i++) {
			Vector3 upPos = transform.position;
			upPos.y += m_AttachHeight;

			// Slots are evenly spaced around world Y, starting behind the player (-Z). An even
			// count is rotated by half a step, so 3 objects sit at 0, 120 and 240 degrees, and 2
			// sit at 90 and 270.
			float angleOff = n > 0 ? (360.0f*i)/n : 0.0f;
			if(n % 2 == 0)
			{
				angleOff += (360.0f/n)/2;
			}
			Vector3 offset = new Vector3(0,0,-m_AttachRadius);
			Quaternion ang = Quaternion.AngleAxis(angleOff, Vector3.up);
			offset = ang * offset;
			// Each frame covers 40% of the remaining gap, so the easing speed depends on the frame
			// rate.
			attachList[i].transform.position = Vector3.Lerp(attachList[i].transform.position, upPos + offset, 0.4f);
		}
	}
	
	/// <summary>
	/// Builds a damage event pointing from this player to the target and sends it to the target by
	/// message; a player target handles it in OnDamageEvent.
	/// </summary>
	public void OnAttackTriggerEnter(Collider other)
	{
		// Only destructibles and players can take damage
		if(other.CompareTag("Destructible") || other.CompareTag("Player"))
		{
			DamageEvent de = new DamageEvent();
			de.pos = transform.position;
			de.dir = other.transform.position - de.pos;
			de.damage = 1.0f;
			
			other.gameObject.SendMessage("OnDamageEvent", de);
		}
	}

	/// <summary>
	/// Counts list entries, including any destroyed this frame that UpdateAttach has not yet
	/// removed.
	/// </summary>
	public int GetKeyCount() {
		return attachList.Count;
	}

	/// <summary>
	/// Destroys up to n of the first carried objects; their entries stay in the list until
	/// UpdateAttach finds them null.
	/// </summary>
	public void RemoveKey(int n) {
		for(int i=0; i<attachList.Count && i<n; i++) {
			if(attachList[i] != null)
				Destroy(attachList[i]);
		}
	}

	/// <summary>
	/// Private message handler that enters the final victory state.
	/// </summary>
	void Victory()
	{
		SetState(CharacterState.VICTORY);
	}

	/// <summary>
	/// Snapshot of the counters at the time of the call.
	/// </summary>
	public ResultScore GetPlayerScore()
	{
		return new ResultScore() { nut = m_numNuts, screw = m_numScrew, life = m_numLife };
	}

	void OnCollisionEnter(Collision col)
	{
	}

	void OnCollisionStay(Collision col)
	{
	}

	void OnCollisionExit(Collision col)
	{
	}
}
