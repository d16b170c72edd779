/*
 * Drives an enemy that walks a puzzle grid: it waits in Idle until a "PuzzleStart" event, then
 * runs cell by cell, following arrows and ground pieces, jumping, teleporting, falling, and
 * catching the player or friend. Event handlers registered in Awake push it between states through
 * SetState. Update calls UpdateState every frame, which advances timers and movement and picks the
 * next state. ReachNextGrid runs each time a cell is reached: it commits m_nextGrid to m_currGrid,
 * applies that cell's map data and computes the following step. When GlobalValue.challengeFlag is
 * set, the object is deactivated and none of this runs.
 */
using UnityEngine;

public class MotionEnemy : MotionObject
{
	[System.Serializable]
	public class MyAnimClip
	{
		public AnimationClip Idle;
		public AnimationClip[] IdleAction;
		public AnimationClip[] Run;
		public AnimationClip Jump_Takeoff;
		public AnimationClip Jump_Rising;
		public AnimationClip Jump_Fall;
		public AnimationClip Jump_Landing;
		public AnimationClip Fall;
		public AnimationClip Fall_Dead;
		public AnimationClip Teleport_In;
		public AnimationClip Teleport_Out;
		public AnimationClip Hit;
		public AnimationClip Catch;
	}
	[System.Serializable]
	public class EffectList
	{
		public GameObject StartArrow;
		public GameObject RunSmoke;
		public GameObject JumpSmoke;
		public GameObject HitWall;
		public GameObject FallFountain;
		public GameObject DeathSmoke;
	}
	
	/// <summary>
	/// Mirrors m_currState as text after each SetState, so the current state is visible on the
	/// component.
	/// </summary>
	public string m_debugState;
	
	private enum MyState
	{
		None = 0,
		Cinematic,
		Idle,
		Run,
		Fall,
		Fall_Dead,
		Dead_Destroy,
		Hit,
		Jump_Takeoff,
		Jump_Rising,
		Jump_Falling,
		Jump_Landing,
		Teleport_In,
		Teleport_Out,
		Catch
	};
	private MyState m_currState;
	/// <summary>
	/// Lower and upper bound, in seconds, of the random wait before an idle action clip plays.
	/// </summary>
	public Vector2 m_idleActionDelay = new Vector2(5, 10);
	public float m_jumpTakeoffTaketime = 0.3f;
	public float m_jumpLandingTaketime = 0.3f;
	public float m_deathTaketime = 1.2f;
	public float m_teleportTaketime = 0.2f;
	
	public MyAnimClip m_animClip;
	
	public GameObject m_audioEventHandler;
	
	public EffectList m_effectList;
	GameObject m_goDirHint;
	/// <summary>
	/// (-1, -1) means no teleport is pending; x and y hold the destination's grid x and z.
	/// </summary>
	private iVector2 m_teleportTarget = new iVector2(-1, -1);
	
	private float m_nextIdleActionTaketime;
	private float m_idleTimer;
	/// <summary>
	/// Counts down the length of an idle action clip; RestoreAnimation runs when it reaches zero.
	/// </summary>
	private float m_restoreAnimTimer;
	private float m_stateTimer;
	
	private bool m_bPlayerLose = false;
	bool m_isDead = false;
	
	public override void Awake()
	{
		// Registration is skipped in challenge mode, and OnDestroy checks the same flag, so add
		// and remove calls stay paired.
		if (GlobalValue.challengeFlag == false)
		{
			base.Awake();
			
			Telmeno.EventManager.AddEventListener(gameObject, "PuzzleStart", EventPuzzleStart);
			Telmeno.EventManager.AddEventListener(gameObject, "CinmaticMode", OnCinematicMode);
			Telmeno.EventManager.AddEventListener(gameObject, "ExitCinmaticMode", OnExitCinematicMode);
			Telmeno.EventManager.AddEventListener(gameObject, "GamePlayRestart", EventGamePlayRestart);
			Telmeno.EventManager.AddEventListener(gameObject, "PuzzleGameVictory", EventPlayerVictory);
			Telmeno.EventManager.AddEventListener(gameObject, "OnPlayerLose", EventOnPlayerLose);
			Telmeno.EventManager.AddEventListener(gameObject, "OnRunOver", EventOnRunOver);
			Telmeno.EventManager.AddEventListener(gameObject, "ElementListReady", OnElementListReady);
			Telmeno.EventManager.AddEventListener(gameObject, "EnterPortraitCamera", EventEnterPortraitCamera);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
	
	public override void OnDestroy()
	{
		if (GlobalValue.challengeFlag == false)
		{
			base.OnDestroy();
			
			Telmeno.EventManager.RemoveEventListener(gameObject, "PuzzleStart", EventPuzzleStart);
			Telmeno.EventManager.RemoveEventListener(gameObject, "CinmaticMode", OnCinematicMode);
			Telmeno.EventManager.RemoveEventListener(gameObject, "ExitCinmaticMode", OnExitCinematicMode);
			Telmeno.EventManager.RemoveEventListener(gameObject, "GamePlayRestart", EventGamePlayRestart);
			Telmeno.EventManager.RemoveEventListener(gameObject, "PuzzleGameVictory", EventPlayerVictory);
			Telmeno.EventManager.RemoveEventListener(gameObject, "OnPlayerLose", EventOnPlayerLose);
			Telmeno.EventManager.RemoveEventListener(gameObject, "OnRunOver", EventOnRunOver);
			Telmeno.EventManager.RemoveEventListener(gameObject, "ElementListReady", OnElementListReady);
			Telmeno.EventManager.RemoveEventListener(gameObject, "EnterPortraitCamera", EventEnterPortraitCamera);
		}
	}
	
	public override void Start()
	{
		if (GlobalValue.challengeFlag)
		{
			return;
		}
		
		base.Start();
		
		
		// determine the direction
		int eulerY = (int)transform.eulerAngles.y;
		if (eulerY < 0)		eulerY = 360 - (-eulerY) % 360;
		else if (eulerY > 360)	eulerY = eulerY % 360;
		
		if (eulerY < 45 || eulerY >= 315)		m_direction = PuzzleDirection.Up;
		else if (eulerY < 135)	m_direction = PuzzleDirection.Right;
		else if (eulerY < 225)	m_direction = PuzzleDirection.Down;
		else				m_direction = PuzzleDirection.Left;
		
		// Arrow placed at the spawn pose to show the starting direction; EventPuzzleStart destroys
		// it and EventEnterPortraitCamera toggles it.
		m_goDirHint = (GameObject)Instantiate(m_effectList.StartArrow, this.transform.position, this.transform.rotation);
		
		Telmeno.EventManager.Broadcast("AddElementTutorial", this.gameObject, true, "EnemyWitch");
		
		// m_currState is still None here, so SetState runs no exit action.
		SetState(MyState.Idle);
	}
	
	// called when puzzle game started
	bool EventPuzzleStart(string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		m_gridTimer = 0;
		if (m_goDirHint != null)
		{
			Destroy(m_goDirHint);
		}
		SetState(MyState.Run);
		// Commits m_nextGrid as the starting cell, applies its arrow or ground, and computes the
		// first step.
		ReachNextGrid();
		return true;
	}
	
	// detect catching player & friend
	bool CheckCatchPlayer()
	{
		// Once "OnPlayerLose" has arrived, the player can no longer be caught.
		if (m_bPlayerLose)
		{
			return false;
		}
		iVector3 playerpos = MotionPlayer.instance.GetPosGrid();
		// A player on a higher layer is out of reach. Only the cell ahead is tested, not the cell
		// the enemy is in.
		if (playerpos.y > this.m_posGrid.y)
		{
			return false;
		}
		
		if (playerpos.x == m_nextGrid.x && playerpos.z == m_nextGrid.z)
		{
			return true;
		}
		return false;
	}
	
	bool CheckCatchFriend()
	{
		if (MotionFriend.instance == null)
		{
			return false;
		}
		iVector3 friendpos = MotionFriend.instance.GetPosGrid();
		// Unlike the player check, the friend must be on the same layer, and either the current
		// cell or the next cell counts as a catch.
		if (friendpos.y != this.m_posGrid.y)
		{
			return false;
		}
		
		if (friendpos.x == this.m_posGrid.x && friendpos.z == this.m_posGrid.z)
		{
			return true;
		}
		if (friendpos.x == m_nextGrid.x && friendpos.z == m_nextGrid.z)
		{
			return true;
		}
		
		return false;
	}
	
	// check & handle logic for reaching next grid
	void ReachNextGrid()
	{
		this.m_currGrid = this.m_nextGrid;
		
		// not valid grid, ignore
		if (m_currGrid.x < 0 || m_currGrid.x >= m_gameComp.m_mapWidth || m_currGrid.z < 0 || m_currGrid.z >= m_gameComp.m_mapLength)
		{
			m_gridTimer = 0.0f;
			return;
		}
		
		// yup, in map, begin to handle logic
		
		// - step onto an arrow
		if (m_currGrid.y == 0 && PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].arrowID != -1)
		{
			// update next direction
			switch (PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].type)
			{
			case ArrowType.Up : m_direction = PuzzleDirection.Up; break;
			case ArrowType.Down : m_direction = PuzzleDirection.Down; break;
			case ArrowType.Left : m_direction = PuzzleDirection.Left; break;
			case ArrowType.Right : m_direction = PuzzleDirection.Right; break;
			// A jump arrow keeps the current direction and starts the takeoff delay before rising.
			case ArrowType.Jump : 
				SetState(MyState.Jump_Takeoff);
				break;
			default:  break;
			}
			
			// notify arrow on-trigger event
			Telmeno.EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].obj, "ArrowOnTrigger", this.gameObject, true);
			
			// destroy the once arrow, update map data
			if (PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].isOnce)
			{
				Destroy(PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].obj);
				PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].arrowID = -1;
				PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].isOnce = false;
				PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].isDefault = false;
				PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].type = ArrowType.Empty;
			}
		}
		
		// - step onto a ground
		if (m_currGrid.y == 0)
		{
			switch (PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].type)
			{
			case GroundType.OnceGround:
				Telmeno.EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].obj, "OnStepOver", this.gameObject, true);
				// The cell is rewritten as a Hole after the first step, so the map no longer
				// reports ground there.
				PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].type = GroundType.Hole;
				break;
			case GroundType.JumpGear:
				m_direction = PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].obj.GetComponent<JumpGear>().GetDirection();
				Telmeno.EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].obj, "OnStepOver", this.gameObject, true);
				// A jump gear sets its own direction and goes straight to Jump_Rising, with no
				// takeoff delay.
				SetState(MyState.Jump_Rising);
				break;
			case GroundType.Portal:
				// Only starts a teleport when none is pending. Teleport_Out calls ReachNextGrid
				// before it clears the target, so a portal at the destination does not start a
				// second teleport.
				if (m_teleportTarget.x == -1 || m_teleportTarget.y == -1)
				{
					m_teleportTarget = PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].portalTarget;
					SetState(MyState.Teleport_In);
				}
				break;
			default:
				break;
			}
		}
		
		ElementType nextElementType = PuzzleGameF.Instance.m_mapElement[m_currGrid.x, m_currGrid.z].type;
		
		// calculate next position
		switch (m_direction)
		{
		case PuzzleDirection.Up :	m_nextGrid.z ++; 	break;
		case PuzzleDirection.Down :	m_nextGrid.z --;	break;
		case PuzzleDirection.Left :	m_nextGrid.x --;	break;
		case PuzzleDirection.Right :	m_nextGrid.x ++;	break;
		}
		
		// check bound
		if (m_nextGrid.z < -1)
		{
			m_nextGrid.z = -1;
		}
		else if (m_nextGrid.z > PuzzleGameF.Instance.m_mapLength)
		{
			m_nextGrid.z = PuzzleGameF.Instance.m_mapLength;
		}
		
		if (m_nextGrid.x < -1)
		{
			m_nextGrid.x = -1;
		}
		else if (m_nextGrid.x > PuzzleGameF.Instance.m_mapWidth)
		{
			m_nextGrid.x = PuzzleGameF.Instance.m_mapWidth;
		}
		
		// calculate next next element (to detect collision)
		if (m_nextGrid.x < 0 || m_nextGrid.x >= m_gameComp.m_mapWidth || m_nextGrid.z < 0 || m_nextGrid.z >= m_gameComp.m_mapLength)
		{
			m_gridTimer = 0.0f;
			return;
		}
		
		nextElementType = PuzzleGameF.Instance.m_mapElement[m_nextGrid.x, m_nextGrid.z].type;
		
		// - detect element collision
		switch (nextElementType)
		{
		case ElementType.BrokenBox:
		case ElementType.PushingBox :
			// collide with box, cannot moving forth
			m_nextGrid = this.m_currGrid;
			break;
		case ElementType.BounceWall:
			// m_isWallBouncing is only set here; the bounce itself is handled outside this class.
			m_isWallBouncing = true;
			break;
		default:
			break;
		}
		
		// rest moving timer
		m_gridTimer = 0.0f;
	}
	
	// state
	void SetState(MyState nextState)
	{
		// quit current state action
		switch(m_currState)
		{
		case MyState.Run :
			Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioRun", this.gameObject, false);
			
			PlayEffect(m_effectList.RunSmoke, false);
			break;
		default:
			break;
		}
		
		// enter next state action
		switch (nextState)
		{
		case MyState.Idle:
			this.m_idleTimer = 0;
			// Random.Range with floats can return either bound, so with the default (5, 10) the
			// first idle action comes 5 to 10 seconds after entering Idle.
			this.m_nextIdleActionTaketime = Random.Range(m_idleActionDelay.x, m_idleActionDelay.y);
			PlayAnimation(m_animClip.Idle, 0, false);
			break;
		case MyState.Run :
			m_fallSpeed = 0;
			
			// The integer Random.Range excludes its upper bound, so any index into Run is valid.
			int start = Random.Range(0, m_animClip.Run.Length);
			PlayAnimation(m_animClip.Run[start], 0.2f, false);
			
			Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioRun", this.gameObject, true);
			
			PlayEffect(m_effectList.RunSmoke, true);
			break;
		case MyState.Catch:
			PlayAnimation(m_animClip.Catch, 0.2f, false);
			Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioWitch_Laugh", this.gameObject, true);
			break;
		case MyState.Fall:
			this.m_isFalling = true;
			PlayAnimation(m_animClip.Fall, 0.2f, false);
			Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioWitch_Fall", this.gameObject, true);
			break;
		case MyState.Fall_Dead:
			// The landing effect depends on m_isFallWater: ground impact sound and effect, or a
			// water splash and fountain.
			if (m_isFallWater == false)
			{
				Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioHitGround", this.gameObject, true);
				
				GameObject go = EffectChooser.instance.GetHitGroundEffect();
				if (go != null)
				{
					PlayEffect(go, true);
				}
			}
			else
			{
				Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioFallWater", this.gameObject, true);
				PlayEffect(m_effectList.FallFountain, true);
			}
			
			Telmeno.EventManager.Broadcast("EnemyDefeat", this.gameObject, true);
			break;
		case MyState.Dead_Destroy:
			Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioWitch_Death", this.gameObject, true);
			
			PlayEffect(m_effectList.DeathSmoke, true);
			
			// Destroy takes effect at the end of the frame, so the state fields below are still
			// written.
			Destroy(this.gameObject);
			break;
		
		case MyState.Hit:
			PlayAnimation(m_animClip.Hit, 0.2f, false);
			PlayEffect(m_effectList.HitWall, true);
			
			Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioWitch_Fall", this.gameObject, true);
			
			// m_isDead makes EventOnRunOver ignore later run-over events, so Hit and "EnemyDefeat"
			// are triggered once.
			m_isDead = true;
			Telmeno.EventManager.Broadcast("EnemyDefeat", this.gameObject, true);
			break;
			
		case MyState.Jump_Takeoff:
			PlayAnimation(m_animClip.Jump_Takeoff, 0.1f, false);
			break;
		case MyState.Jump_Rising:
			// All three grid positions move to the air layer, so ReachNextGrid skips arrows and
			// ground until Jump_Landing sets them back to 0.
			m_currGrid.y = 1;
			m_nextGrid.y = 1;
			m_posGrid.y = 1;
			
			m_isJumping = true;
			m_isFalling = false;
			PlayAnimation(m_animClip.Jump_Rising, 0.2f, false);
			
			Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioJump", this.gameObject, true);
			
			PlayEffect(m_effectList.JumpSmoke, true);
			break;
		case MyState.Jump_Falling:
			m_isFalling = true;
			PlayAnimation(m_animClip.Jump_Fall, 0.2f, false);
			break;
		case MyState.Jump_Landing:
			m_currGrid.y = 0;
			m_nextGrid.y = 0;
			m_posGrid.y = 0;
			
			m_isJumping = false;
			m_isFalling = false;
			PlayAnimation(m_animClip.Jump_Landing, 0.1f, false);
			Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioLanding", this.gameObject, true);
			break;
		case MyState.Teleport_In:
			Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioPortal_In", this.gameObject, true);
			break;
		case MyState.Teleport_Out:
			if (m_teleportTarget.x != -1 && m_teleportTarget.y != -1)
			{
				// Grid coordinates are multiplied by the grid size to get world x and z. The enemy
				// appears at m_groundLimit height, and Teleport_Out's update lowers it from there
				// to 0.
				transform.position = new Vector3(m_teleportTarget.x * PuzzleGameF.Instance.m_gridSize, m_groundLimit, m_teleportTarget.y * PuzzleGameF.Instance.m_gridSize);
				m_nextGrid.x = m_teleportTarget.x;
				m_nextGrid.z = m_teleportTarget.y;
				m_posGrid = m_nextGrid;
				ReachNextGrid();
				
				m_teleportTarget.x = m_teleportTarget.y = -1;
			}
			Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioPortal_Out", this.gameObject, true);
			break;
		default:
			break;
		}
		
		// Set last, after the exit and entry actions, and the state timer is cleared so timed
		// states count from entry.
		m_currState = nextState;
		m_debugState = m_currState.ToString();
		m_stateTimer = 0.0f;
	}
	
	// update state actions, jump to next state if finished
	void UpdateState()
	{
		m_stateTimer += Time.deltaTime;
		
		// Brings back the base clip once an idle action finishes. For example, a 2 s action clip
		// plays for 2 s, and with a 7 s random delay the next action comes 9 s after this one
		// started.
		if (m_restoreAnimTimer > 0)
		{
			m_restoreAnimTimer -= Time.deltaTime;
			if (m_restoreAnimTimer <= 0)	RestoreAnimation();
		}
		
		switch (m_currState)
		{
		case MyState.Idle:
			m_idleTimer += Time.deltaTime;
			if (m_idleTimer > m_nextIdleActionTaketime)
			{
				int action_i = Random.Range(0, m_animClip.IdleAction.Length);
				
				PlayAnimation(m_animClip.IdleAction[action_i], 0.2f, false);
				
				m_nextIdleActionTaketime = m_animClip.IdleAction[action_i].length + Random.Range(m_idleActionDelay.x, m_idleActionDelay.y);
				m_restoreAnimTimer = m_animClip.IdleAction[action_i].length;
				m_idleTimer = 0;
			}
			break;
		case MyState.Run :
			// UpdatePosition returns true when the next cell is reached; the ground and catch
			// checks below run every frame regardless.
			if (UpdatePosition())
			{
				// reached next grid, check
				ReachNextGrid();
			}
			
			if (CheckGround() == false)
			{
				SetState(MyState.Fall);
			}
			else
			{
				if (this.CheckCatchPlayer())
				{
					Telmeno.EventManager.SendObjectEvent(MotionPlayer.instance.gameObject, "OnCatch", this.gameObject, true);
					
					// The direction is flattened so the enemy turns only around the vertical axis
					// to face whoever it catches.
					Vector3 dir = MotionPlayer.instance.transform.position - this.transform.position;
					dir.y = 0;
					TurnToward(dir.normalized, true);
					SetState(MyState.Catch);
				}
				else if (this.CheckCatchFriend())
				{
					Telmeno.EventManager.SendObjectEvent(MotionFriend.instance.gameObject, "OnCatch", this.gameObject, true);
					
					Vector3 dir = MotionFriend.instance.transform.position - this.transform.position;
					dir.y = 0;
					TurnToward(dir.normalized, true);
					SetState(MyState.Catch);
				}
			}
			break;
		case MyState.Fall:
			UpdatePosition();
			
			// Waits until m_isFalling is cleared, then moves to Fall_Dead.
			if (!m_isFalling)
			{
				SetState(MyState.Fall_Dead);
			}
			break;
		case MyState.Fall_Dead:
			if (m_stateTimer >= this.m_deathTaketime)
			{
				SetState(MyState.Dead_Destroy);
			}
			break;
			
		case MyState.Hit:
			// After m_deathTaketime (1.2 s by default) the enemy is removed. Until then it sinks
			// under gravity, stopping at m_groundLimit over retractable ground and at 0 elsewhere.
			if (m_stateTimer >= this.m_deathTaketime)
			{
				SetState(MyState.Dead_Destroy);
			}
			
			m_fallSpeed += m_fallGravity * Time.deltaTime;
			Vector3 pos = transform.position;
			pos.y -= m_fallSpeed * Time.deltaTime;
			
			if (PuzzleGameF.Instance.m_mapGround[m_posGrid.x, m_posGrid.z].type == GroundType.RetractableGround)
			{
				if (pos.y < m_groundLimit)	pos.y = m_groundLimit;
			}
			else
			{
				if (pos.y < 0)	pos.y = 0;
			}
			transform.position = pos;
			break;
		
		case MyState.Jump_Takeoff:
			if (m_stateTimer >= this.m_jumpTakeoffTaketime)
			{
				// enemy took off, now rising
				SetState(MyState.Jump_Rising);
			}
			break;
		case MyState.Jump_Rising:
			// Reaching the mid-air cell switches to falling, then ReachNextGrid computes the
			// landing cell. At y == 1 it applies no arrows or ground.
			if (UpdatePosition())
			{
				// reach taget grid (on air)
				SetState(MyState.Jump_Falling);
				ReachNextGrid();
			}
			break;
		case MyState.Jump_Falling:
			if (UpdatePosition())
			{
				// reach target grid (fall down on ground)
				SetState(MyState.Jump_Landing);
				ReachNextGrid();
				break;
			}
			
			if (CheckGround() == false)
			{
				// no ground to fall
				m_isJumping = false;
				SetState(MyState.Fall);
			}
			break;
		
		case MyState.Jump_Landing:
			if (m_stateTimer >= this.m_jumpLandingTaketime)
			{
				// now enemy can continue running
				SetState(MyState.Run);
				break;
			}
			
			if (CheckGround() == false)
			{
				SetState(MyState.Fall);
			}
			break;
			
		case MyState.Teleport_In:
			// t goes from 0 to 1 over m_teleportTaketime, and Lerp clamps it. With 0.2 s, at 0.1 s
			// the height is halfway between 0 and m_groundLimit.
			float t_in = m_stateTimer / m_teleportTaketime;
			Vector3 pos_in = transform.position;
			pos_in.y = Mathf.Lerp(0.0f, m_groundLimit, t_in);
			transform.position = pos_in;
			if (m_stateTimer > m_teleportTaketime)
			{
				SetState(MyState.Teleport_Out);
			}
			break;
		case MyState.Teleport_Out:
			float t_out = m_stateTimer / m_teleportTaketime;
			Vector3 pos_out = transform.position;
			// Moves back from m_groundLimit to 0 at the destination over the same time, then
			// resumes running.
			pos_out.y = Mathf.Lerp(m_groundLimit, 0.0f, t_out);
			transform.position = pos_out;
			if (m_stateTimer > m_teleportTaketime)
			{
				SetState(MyState.Run);
			}
			break;
		default:
			break;
		}
	}
	
	void RestoreAnimation()
	{
		// Only Idle and Run have a base clip to return to; other states keep their current clip.
		switch (m_currState)
		{
		case MyState.Idle:
			PlayAnimation(m_animClip.Idle, 0.2f, false);
			break;
		case MyState.Run:
			PlayAnimation(m_animClip.Run[Random.Range(0, m_animClip.Run.Length)], 0.2f, false);
			break;
		default:
			break;
		}
	}
	
	bool OnCinematicMode(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		SetState(MyState.Cinematic);
		return true;
	}
	
	bool OnExitCinematicMode(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		SetState(MyState.Idle);
		return true;
	}
	
	bool EventGamePlayRestart(string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// Only a running enemy is sent back to Idle; other states are left as they are.
		if (m_currState == MyState.Run)
		{
			SetState(MyState.Idle);
		}
		
		return true;
	}
	
	bool EventPlayerVictory(string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		PlayEffect(m_effectList.DeathSmoke, true);
		
		Destroy(this.gameObject);
		
		return true;
	}
	
	bool EventOnPlayerLose(string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		m_bPlayerLose = true;
		
		return true;
	}
	
	bool EventOnRunOver(string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// paramEX[0] and paramEX[1] are unboxed as the x and z of the cell that was run over; the
		// enemy is hit only if it stands in that cell.
		if (paramEX == null || m_isDead)
		{
			return false;
		}
		
		int x = (int)paramEX[0];
		int z = (int)paramEX[1];
		
		if (x == m_posGrid.x && z == m_posGrid.z)
		{
			SetState(MyState.Hit);
		}
		
		return true;
	}
	
	bool OnElementListReady(string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		Telmeno.EventManager.Broadcast("AddElementTutorial", this.gameObject, true, "EnemyWitch");
		
		return true;
	}
	
	bool EventEnterPortraitCamera(string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		if (m_goDirHint != null)
		{
			// paramBool true hides the direction hint, false shows it again.
			if (paramBool)
			{
				m_goDirHint.SetActive(false);
			}
			else
			{
				m_goDirHint.SetActive(true);
			}
		}
		return true;
	}
	
	bool EventPlayAnim(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		if (m_animHandler == null)
		{
			return false;
		}
		// A clip passed in paramEX[0] is added to the handler under its own name and then
		// cross-faded. With no paramEX, paramString names a clip already on the handler.
		if (paramEX != null)
		{
			AnimationClip clip = paramEX[0] as AnimationClip;
			m_animHandler.AddClip(clip, clip.name);
			m_animHandler.CrossFade(clip.name, 0.2f);
		}
		else
		{
			m_animHandler.CrossFade(paramString, 0.2f);
		}
		
		return true;
	}
	
	void Update()
	{
		// All per-frame behaviour goes through UpdateState.
		UpdateState();
	}
}
