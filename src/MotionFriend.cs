/*
 * Runs a companion character that walks a puzzle grid on its own, as a state machine driven by
 * events and by per-frame updates. Awake claims the static instance and subscribes to game events.
 * Start derives the facing from the Y rotation, shows a direction hint, resolves the starting cell
 * and goes Idle. Event handlers and UpdateState change behaviour only through SetState, which runs
 * the old state's exit actions before the new state's entry actions. Each time the friend reaches
 * a cell, ReachNextGrid reads PuzzleGameF's arrow, ground and element maps, then sets the
 * direction, the next cell and sometimes a new state.
 */
using UnityEngine;
using Telmeno;

public class MotionFriend : MotionObject {
	[System.Serializable]
	public class MyAnimClip{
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
		public AnimationClip Lost;
		
		public AnimationClip Victory;	
	}
	[System.Serializable]
	public class EffectList {
		/// <summary>
		/// Prefab for the direction hint, created in Start and destroyed when the puzzle starts.
		/// </summary>
		public GameObject StartArrow;
		public GameObject RunSmoke;
		public GameObject JumpSmoke;
		public GameObject HitWall;
		public GameObject FallFountain;
	}
	
	/// <summary>
	/// Mirrors m_currState as text on every SetState, so the current state can be read in the
	/// inspector.
	/// </summary>
	public string m_debugState;
	
	/// <summary>
	/// Starts as None. SetState also sets it to None for a moment when leaving Teleport_Out.
	/// </summary>
	private MyState m_currState;
	/// <summary>
	/// (-1, -1) means no teleport is pending. x holds the grid x and y holds the grid z of the
	/// target portal cell.
	/// </summary>
	private iVector2 m_teleportTarget = new iVector2(-1, -1);
	private Vector3 m_startFollowPos = Vector3.zero;
	/// <summary>
	/// End rotation of the Victory blend: 180 degrees about Y.
	/// </summary>
	private Quaternion m_goalToRotate = Quaternion.Euler( new Vector3(0f, 180f, 0f) );
	
	/// <summary>
	/// Cinematic, BeCaught, Fall_Dead and Lost have no per-frame behaviour in UpdateState. The
	/// friend stays in them until an event sets another state.
	/// </summary>
	private enum MyState {
		None = 0,
		Cinematic,
		Idle,
		Run,
		Fall,			
		Fall_Dead,		
		Hit,		
		Jump_Takeoff,		
		Jump_Rising,		
		Jump_Falling,		
		Jump_Landing,		
		Teleport_In,		
		Teleport_Out,
		BeCaught,
		Follow,
		Lost,
		Victory,
	}
	
	public MyAnimClip m_animClip;
	
	public GameObject m_audioEventHandler;
	public EffectList m_effectList;
	
	/// <summary>
	/// Seconds between idle actions: x is the minimum and y the maximum passed to Random.Range.
	/// </summary>
	public Vector2 m_idleActionDelay = new Vector2(5f, 10f);
	
	private float m_nextIdleActionTaketime;
	private float m_idleTimer = 0;
	/// <summary>
	/// While positive, counts down each frame. When it reaches zero, RestoreAnimation brings back
	/// the base Idle or Run loop after a one-off clip.
	/// </summary>
	private float m_restoreAnimTimer = 0;
	/// <summary>
	/// Reset to zero by every SetState, so timed states measure from their own entry.
	/// </summary>
	private float m_stateTimer = 0f;
	
	public float m_jumpTakeoffTaketime = 0.3f;
	public float m_jumpLandingTaketime = 0.3f;
	public float m_deathTaketime = 1.2f;
	public float m_teleportTaketime = 0.2f;
	public float m_victoryBlendTaketime = 0.3f;
	
	/// <summary>
	/// Set once the running friend reaches the player's cell, so the catch is sent only once.
	/// Cleared by BeCaught, Fall_Dead and Hit.
	/// </summary>
	private bool m_isFollowPlayer = false;
	private float m_startFollowTaketime = 0f;
	/// <summary>
	/// Set by OnPlayerLose and OnReachGoal and never cleared here. Idle, Run and Follow switch to
	/// Lost while it is set.
	/// </summary>
	private bool m_bLostPlayer = false;
	private Vector3 m_goalFromPosition;
	private Vector3 m_goalToPosition;
	private Quaternion m_goalFromRotate;
	
	/// <summary>
	/// Hint instance. It can be null before Start or after the puzzle starts, so every use checks
	/// it.
	/// </summary>
	private GameObject m_goDirHint = null;
	
	public static MotionFriend instance = null;
	
	/// <summary>
	/// Only the first friend becomes the instance; a later one logs an error but still registers
	/// its listeners. Each listener added here is removed in OnDestroy with the same id and
	/// handler, so the two lists must be kept in step.
	/// </summary>
	public override void Awake()
	{	
		if(instance == null) {
			instance = this;
		}
		else {
			Debug.LogError("Duplicate PuzzleFriend!");
		}
		
		base.Awake();
		
		EventManager.AddEventListener(gameObject, "PuzzleStart", EventPuzzleStart);
		EventManager.AddEventListener(gameObject, "CinmaticMode", OnCinematicMode);
		EventManager.AddEventListener(gameObject, "ExitCinmaticMode", OnExitCinematicMode);
		EventManager.AddEventListener(gameObject, "GamePlayRestart", EventGamePlayRestart);
		EventManager.AddEventListener(gameObject, "PuzzleGameVictory", EventPlayerVictory);
		
		EventManager.AddEventListener(gameObject, "OnPlayerLose", EventOnPlayerLose);
		
		EventManager.AddObjectEventListener(gameObject, "StartFollow", EventStartFollow);
		EventManager.AddObjectEventListener(gameObject, "OnCatch", EventOnCatch);
		EventManager.AddObjectEventListener(gameObject, "OnReachGoal", EventOnReachGoal);
		
		EventManager.AddEventListener(gameObject, "ElementListReady", OnElementListReady);
		
		EventManager.AddEventListener(gameObject, "EnterPortraitCamera", EventEnterPortraitCamera);
	}
	
	/// <summary>
	/// Clears the static instance and unregisters each event that Awake registered.
	/// </summary>
	public override void OnDestroy()
	{
		if(instance != null) {
			instance = null;
		}
		base.OnDestroy();
		
		EventManager.RemoveEventListener(gameObject, "PuzzleStart", EventPuzzleStart);
		EventManager.RemoveEventListener(gameObject, "CinmaticMode", OnCinematicMode);
		EventManager.RemoveEventListener(gameObject, "ExitCinmaticMode", OnExitCinematicMode);
		EventManager.RemoveEventListener(gameObject, "GamePlayRestart", EventGamePlayRestart);	
		EventManager.RemoveEventListener(gameObject, "PuzzleGameVictory", EventPlayerVictory);
		
		EventManager.RemoveEventListener(gameObject, "OnPlayerLose", EventOnPlayerLose);
		
		EventManager.RemoveObjectEventListener(gameObject, "StartFollow", EventStartFollow);
		EventManager.RemoveObjectEventListener(gameObject, "OnCatch", EventOnCatch);
		EventManager.RemoveObjectEventListener(gameObject, "OnReachGoal", EventOnReachGoal);
		
		EventManager.RemoveEventListener(gameObject, "ElementListReady", OnElementListReady);
		
		EventManager.RemoveEventListener(gameObject, "EnterPortraitCamera", EventEnterPortraitCamera);
	}
	
	public override void Start()
	{
		base.Start();
		
		//算出方向
		int rotateY = (int)transform.eulerAngles.y;
		if(rotateY < 0) {
			rotateY = 360 - (-rotateY % 360);
		} else if(rotateY > 360) {
			rotateY %= 360;
		}
		
		// Ninety-degree sectors centred on the axes. For example, 30 and 330 give Up, 90 gives
		// Right, 200 gives Down and 260 gives Left.
		if(rotateY >= 0 && rotateY < 45 || rotateY >= 315) {
			m_direction = PuzzleDirection.Up;
		} else if(rotateY >= 45 && rotateY < 135){
			m_direction = PuzzleDirection.Right;
		} else if(rotateY >= 135 && rotateY < 225) {
			m_direction = PuzzleDirection.Down;
		} else {
			m_direction = PuzzleDirection.Left;
		}
		
		m_goDirHint = (GameObject)GameObject.Instantiate(m_effectList.StartArrow,
							   							 transform.position,
							   							 transform.rotation);
		
		// Registers this friend with the tutorial list. OnElementListReady sends it again when the
		// list becomes ready.
		EventManager.Broadcast("AddElementTutorial", gameObject, true, "RedRidingHood");
		
		// Copies m_nextGrid into m_currGrid, applies the starting cell and computes the first next
		// cell from m_direction. Any state set while doing so is replaced by Idle on the next
		// line.
		ReachNextGrid();
		SetState(MyState.Idle);
	}
	
	/// <summary>
	/// Starts the walk: the grid step timer starts from zero, the hint is removed and Run plays its
	/// audio and smoke.
	/// </summary>
	private bool EventPuzzleStart(string eventID,
								   Object origSource, 
								   bool paramBool,
								   string paramString,
								   params object[] paramEX)
	{
		m_gridTimer = 0f;
		if(m_goDirHint != null) {
			GameObject.Destroy(m_goDirHint);
		}
		SetState(MyState.Run);
		return true;
	}
	
	/// <summary>
	/// A catch needs the same layer (y) and an x/z match on either the friend's current cell or the
	/// cell it is heading to. For example, a friend at (2,0,3) heading to (2,0,4) catches a player
	/// at (2,0,4) but not one at (2,1,4) mid-jump.
	/// </summary>
	private bool CheckCatchPlayer()
	{
		iVector3 posGridOfPlayer = MotionPlayer.instance.GetPosGrid();
		
		if(posGridOfPlayer.y != m_posGrid.y) {
			return false;
		}
		
		if(posGridOfPlayer.x == m_posGrid.x && posGridOfPlayer.z == m_posGrid.z) {
			return true;
		}
		
		if(posGridOfPlayer.x == m_nextGrid.x && posGridOfPlayer.z == m_nextGrid.z) {
			return true;
		}
		
		return false;
	}
	
	public iVector3 GetPosGrid()
	{
		return m_posGrid;
	}
	
	/// <summary>
	/// paramEX must carry a boxed float for the time already spent, an iVector3 for the next cell
	/// and a boxed int for the direction, in that order. The unboxing casts throw on any other
	/// types. For example, with m_gridTaketime 0.5 and 0.2 already spent, the catch-up lerp lasts
	/// 0.3 seconds.
	/// </summary>
	private bool EventStartFollow(string eventID,
								   Object origSource, 
								   bool paramBool,
								   string paramString,
								   params object[] paramEX)
	{
		//避免晚到
		m_startFollowTaketime = m_gridTaketime - (float)paramEX[0];
		
		m_nextGrid = (iVector3)paramEX[1];
		m_direction = (PuzzleDirection)((int)paramEX[2]);
		m_startFollowPos = transform.position;
		
		SetState(MyState.Follow);
		
		return true;
	}
	
	/// <summary>
	/// Resolves arrival at a cell. With autoGrid true it advances m_currGrid to m_nextGrid and
	/// steps m_nextGrid one cell along m_direction. Arrows and ground apply only on layer 0, so
	/// cells crossed mid-jump (y = 1) are ignored. If the current or next cell lies off the map,
	/// only the step timer is reset.
	/// </summary>
	private void ReachNextGrid(bool autoGrid = true)
	{
		//更新方格
		if(autoGrid) {
			m_currGrid = m_nextGrid;
		}
		if(m_currGrid.x < 0 || m_currGrid.x >= m_gameComp.m_mapWidth ||
			m_currGrid.z < 0 || m_currGrid.z >= m_gameComp.m_mapLength) {
			m_gridTimer = 0f;
			return;
		}
		
		//特殊
		if(m_currGrid.y == 0) {
			// A normal arrow takes precedence over a special arrow on the same cell. A Jump arrow
			// changes the state but keeps the direction.
			if(PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].arrowID != -1) {
				switch(PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].type) {
				case ArrowType.Up:
					m_direction = PuzzleDirection.Up;
					break;
				case ArrowType.Down:
					m_direction = PuzzleDirection.Down;
					break;
				case ArrowType.Left:
					m_direction = PuzzleDirection.Left;
					break;
				case ArrowType.Right:
					m_direction = PuzzleDirection.Right;
					break;
				case ArrowType.Jump:
					SetState(MyState.Jump_Takeoff);
					break;
				default:
					break;
				}
				
				EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].obj, 
											 "ArrowOnTrigger",
											 gameObject, true);
				
				// A once-only arrow is destroyed and its cell emptied, so it triggers only on the
				// first arrival.
				if(PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].isOnce) {
					GameObject.Destroy(PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].obj);
					PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].arrowID = -1;
					PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].isOnce = false;
					PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].isDefault = false;
					PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].type = ArrowType.Empty;
				}
			}
			else if(PuzzleGameF.Instance.m_mapSpecialArrow[m_currGrid.x, m_currGrid.z].arrowID != -1) {
				switch(PuzzleGameF.Instance.m_mapSpecialArrow[m_currGrid.x, m_currGrid.z].type) {
				case ArrowType.Up:
					m_direction = PuzzleDirection.Up;
					break;
				case ArrowType.Down:
					m_direction = PuzzleDirection.Down;
					break;
				case ArrowType.Left:
					m_direction = PuzzleDirection.Left;
					break;
				case ArrowType.Right:
					m_direction = PuzzleDirection.Right;
					break;
				case ArrowType.Jump:
					SetState(MyState.Jump_Takeoff);
					break;
				default:
					break;
				}
				// Special arrows are consumed on every trigger. Only the map entry is cleared and
				// no object is destroyed.
				PuzzleGameF.Instance.m_mapSpecialArrow[m_currGrid.x, m_currGrid.z].arrowID = -1;
				PuzzleGameF.Instance.m_mapSpecialArrow[m_currGrid.x, m_currGrid.z].type = ArrowType.Empty;
			}
		}
		
		if(m_currGrid.y == 0) {
			switch(PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].type) {
			// Stepping over once-only ground turns its map cell into a Hole for everyone who
			// arrives later.
			case GroundType.OnceGround:
				EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].obj, 
						 "OnStepOver",
						 gameObject, true);
				PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].type = GroundType.Hole;
				break;
			// A jump gear sets the direction from its component and goes straight to Jump_Rising,
			// skipping the takeoff pause.
			case GroundType.JumpGear:
				m_direction = PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].obj.GetComponent<JumpGear>().GetDirection();
				
				EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].obj, 
						 "OnStepOver",
						 gameObject, true);
				
				SetState(MyState.Jump_Rising);
				
				break;
			case GroundType.Portal:
				// With no target pending, the friend enters a portal. With a target set, this is
				// the arrival at the target portal (reached through Teleport_Out's exit), so the
				// target is only cleared. That stops the friend from bouncing straight back.
				if(m_teleportTarget.x == -1 || m_teleportTarget.y == -1) {
					m_teleportTarget = PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].portalTarget;
					SetState(MyState.Teleport_In);
				}
				else {
					m_teleportTarget.y = m_teleportTarget.x = -1;
				}
				break;
			default:
				break;
			}
		}
		
		ElementType elementType = PuzzleGameF.Instance.m_mapElement[m_currGrid.x, m_currGrid.z].type;
		
		if(autoGrid) {
			//方向的特殊判定
			switch(m_direction) {
			case PuzzleDirection.Up:
				m_nextGrid.z += 1;
				break;
			case PuzzleDirection.Down:
				m_nextGrid.z -= 1;
				break;
			case PuzzleDirection.Left:
				m_nextGrid.x -= 1;
				break;
			case PuzzleDirection.Right:
				m_nextGrid.x += 1;
				break;
			}
			
			// Clamps the next cell to at most one cell past any edge. For example, with width 5 a
			// step Right from x = 5 stays at 5, which the bounds check below then treats as off
			// the map.
			if(m_nextGrid.z < -1) {
				m_nextGrid.z = -1;
			}
			else if(m_nextGrid.z > PuzzleGameF.Instance.m_mapLength) {
				m_nextGrid.z = PuzzleGameF.Instance.m_mapLength;
			}
			
			if(m_nextGrid.x < -1) {
				m_nextGrid.x = -1;
			}
			else if(m_nextGrid.x > PuzzleGameF.Instance.m_mapWidth) {
				m_nextGrid.x = PuzzleGameF.Instance.m_mapWidth;
			}
		}

		if(m_nextGrid.x < 0 || m_nextGrid.x >= m_gameComp.m_mapWidth ||
			m_nextGrid.z < 0 || m_nextGrid.z >= m_gameComp.m_mapLength) {
			m_gridTimer = 0f;
			return;
		}
		
		elementType = PuzzleGameF.Instance.m_mapElement[m_nextGrid.x, m_nextGrid.z].type;
		switch(elementType) {
		// A pushing box ahead makes the target equal the current cell, so the friend does not
		// advance onto it.
		case ElementType.PushingBox:
			m_nextGrid = m_currGrid;
			break;
		case ElementType.BrokenBox:
		case ElementType.NoisyBat:
			SetState(MyState.Hit);
			break;	
		case ElementType.BounceWall:
			m_isWallBouncing = true;
			break;
		default:
			break;
		}
		
		m_gridTimer = 0f;
	}
	
	/// <summary>
	/// The block below works on the next cell: a Jump arrow there moves the friend onto it and into
	/// Jump_Takeoff at once; otherwise a portal there starts Teleport_In.
	/// </summary>
	private void SpecialCheckGrid()
	{	
		if(m_currGrid.z < 0 || m_currGrid.z >= PuzzleGameF.Instance.m_mapLength ||
			m_currGrid.x < 0 || m_currGrid.x >= PuzzleGameF.Instance.m_mapWidth) {
			return;
		}
		
		if(PuzzleGameF.Instance.m_mapArrow[m_nextGrid.x, m_nextGrid.z].type == ArrowType.Jump) {
			m_currGrid = m_nextGrid;
		
			SetState(MyState.Jump_Takeoff);			
		
			switch(m_direction) {
			case PuzzleDirection.Up:
				m_nextGrid.z += 1;	
				break;
			case PuzzleDirection.Down:
				m_nextGrid.z -= 1;	
				break;
			case PuzzleDirection.Left:
				m_nextGrid.x -= 1;	
				break;
			case PuzzleDirection.Right:
				m_nextGrid.x += 1;	
				break;
			}
			
			m_gridTimer = 0f;
			
			EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].obj, 
									 "ArrowOnTrigger",
									 gameObject, true);
		if(PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].isOnce) {
				GameObject.Destroy(PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].obj);
				PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].arrowID = -1;
				PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].isOnce = false;
				PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].isDefault = false;
				PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].type = ArrowType.Empty;
			}
		}
		else {
			if(PuzzleGameF.Instance.m_mapGround[m_nextGrid.x, m_nextGrid.z].type == GroundType.Portal) {
				m_teleportTarget = PuzzleGameF.Instance.m_mapGround[m_nextGrid.x, m_nextGrid.z].portalTarget;
				SetState(MyState.Teleport_In);
			}
		}
	}
	
	/// <summary>
	/// Picks up a star on the cell at m_posGrid. Clearing the map cell makes the pickup and the
	/// PlayerGetStar broadcast happen only once, even though this runs every frame in Run and the
	/// jump states.
	/// </summary>
	private void CheckItem()
	{
		//不在里面就取消
		if(m_posGrid.x < 0 || m_posGrid.x >= m_gameComp.m_mapWidth ||
			m_posGrid.z < 0 || m_posGrid.z >= m_gameComp.m_mapLength) {
			return;
		}
		
		PickupType elementType = PuzzleGameF.Instance.m_mapPickup[m_posGrid.x, m_posGrid.z].type;
		switch(elementType) {
		case PickupType.Star:
			EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapPickup[m_posGrid.x, m_posGrid.z].obj, 
										 "OnPickup",
										 gameObject, true);
			PuzzleGameF.Instance.m_mapPickup[m_posGrid.x, m_posGrid.z].type = PickupType.None;
			PuzzleGameF.Instance.m_mapPickup[m_posGrid.x, m_posGrid.z].obj = null;
			EventManager.Broadcast("PlayerGetStar", gameObject, true);
			break;
		default:
			break;
		}
	}
	
	#region STATE_CHANGE
	
	/// <summary>
	/// Exit actions for m_currState run first, then entry actions for nextState. After that the
	/// state is stored and m_stateTimer is reset. A Run-to-Run change therefore stops the run audio
	/// and smoke and then starts them again.
	/// </summary>
	private void SetState(MyState nextState)
	{
		switch(m_currState) {
		case MyState.Run:
			EventManager.SendObjectEvent(m_audioEventHandler,
										 "AudioRun",
										 gameObject, false);
			PlayEffect(m_effectList.RunSmoke, false);
			break;
		case MyState.Teleport_Out:
			// Leaving Teleport_Out resolves the arrival grid, so arrows and ground at the target
			// take effect. A state set while resolving it wins over nextState.
			m_currState = MyState.None;
			ReachNextGrid(true);
			if(m_currState != MyState.None) {
				return;
			}
			break;
		default:
			break;
		}	
		
		switch(nextState) {
		case MyState.Idle:
			m_idleTimer = 0;
			// Each entry to Idle waits a fresh random delay before the first idle action.
			m_nextIdleActionTaketime = Random.Range(m_idleActionDelay.x, m_idleActionDelay.y);
			PlayAnimation(m_animClip.Idle, 0f, false);
			break;
		case MyState.Run:
			m_fallSpeed = 0f;
			int rndRunChoice = Random.Range(0, m_animClip.Run.Length);
			PlayAnimation(m_animClip.Run[rndRunChoice], 0.2f, false);
			EventManager.SendObjectEvent(m_audioEventHandler,
										 "AudioRun",
										 gameObject, true);
			PlayEffect(m_effectList.RunSmoke, true);
			break;
		// BeCaught, Fall_Dead and Hit all broadcast OnFriendLose and drop the follow flag.
		case MyState.BeCaught:
			PlayAnimation(m_animClip.Hit, 0.1f, false);
			EventManager.Broadcast("OnFriendLose", gameObject);
			m_isFollowPlayer = false;
			break;
		case MyState.Fall:
			m_isFalling = true;
			PlayAnimation(m_animClip.Fall, 0.2f, false);		
			break;
		case MyState.Fall_Dead:
			EventManager.SendObjectEvent(m_audioEventHandler, "Audio_Cry", gameObject, true);
			if(!m_isFallWater) {
				EventManager.SendObjectEvent(m_audioEventHandler,
											 "AudioHitGround",							
											 gameObject, true);
				GameObject efP = EffectChooser.instance.GetHitGroundEffect();
				if(efP != null) {
					PlayEffect(efP, true);
				}
			} else {
				EventManager.SendObjectEvent(m_audioEventHandler, "AudioFallWater", gameObject, true);
				PlayEffect(m_effectList.FallFountain, true);
			}
			EventManager.Broadcast("CameraShake", gameObject);
			EventManager.Broadcast("OnFriendLose", gameObject);
			m_isFollowPlayer = false;
			break;
		case MyState.Hit:
			EventManager.Broadcast("OnFriendLose", gameObject);
			m_isFollowPlayer = false;
			PlayAnimation(m_animClip.Hit, 0.2f, false);
			TurnToward(Vector3.zero, true);
			PlayEffect(m_effectList.HitWall, true);
			EventManager.SendObjectEvent(m_audioEventHandler, "Audio_Cry", gameObject, true);
			break;
		case MyState.Jump_Takeoff:
			PlayAnimation(m_animClip.Jump_Takeoff, 0.1f, false);
			break;
		case MyState.Jump_Rising:
			// Jumping moves all three grid positions to layer 1, which makes ReachNextGrid skip
			// arrows and ground until Jump_Landing sets them back to 0.
			m_currGrid.y = 1;
			m_nextGrid.y = 1;
			m_posGrid.y = 1;
			m_isJumping = true;
			m_isFalling = false;
			PlayAnimation(m_animClip.Jump_Rising, 0.2f, false);
			EventManager.SendObjectEvent(m_audioEventHandler, "Audio_Jump", gameObject, true);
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
			break;
		case MyState.Teleport_In:
			// Speed is clip length divided by m_teleportTaketime, so the clip fits the phase. For
			// example, a 0.6-second clip with a taketime of 0.2 plays at speed 3.
			m_animHandler[m_animClip.Teleport_In.name].speed = (float)m_animClip.Teleport_In.length / m_teleportTaketime;
			PlayAnimation(m_animClip.Teleport_In, 0f, false);
			EventManager.SendObjectEvent(m_audioEventHandler,
									 "AudioPortal_In",							
									 gameObject, true);
			break;
		case MyState.Teleport_Out:
			// Snaps the friend to the target cell at height 0 and sets the next and position
			// cells. m_currGrid is advanced when Teleport_Out ends, through the exit branch above.
			if(m_teleportTarget.x != -1 && m_teleportTarget.y != -1) {
				//最後到位置先修正一次
				transform.position = new Vector3(m_teleportTarget.x * PuzzleGameF.Instance.m_gridSize, 0f, m_teleportTarget.y * PuzzleGameF.Instance.m_gridSize);
				m_nextGrid.x = m_teleportTarget.x;
				m_nextGrid.z = m_teleportTarget.y;
				m_posGrid = m_nextGrid;
			}
			m_animHandler[m_animClip.Teleport_Out.name].speed = (float)m_animClip.Teleport_Out.length / m_teleportTaketime;
			PlayAnimation(m_animClip.Teleport_Out, 0f, false);
			EventManager.SendObjectEvent(m_audioEventHandler,
									 "AudioPortal_Out",							
									 gameObject, true);
			break;
		case MyState.Follow:
			PlayAnimation(m_animClip.Catch, 0.1f, false);
			break;
		case MyState.Lost:
			PlayAnimation(m_animClip.Lost, 0.1f, false);
			EventManager.SendObjectEvent(m_audioEventHandler, "Audio_Lost", gameObject, true);
			break;
		case MyState.Victory:
			PlayAnimation(m_animClip.Victory, 0.2f, false);
			EventManager.SendObjectEvent(m_audioEventHandler, "Audio_Happy", gameObject, true);
			break;
		}
		
		m_currState = nextState;
		m_debugState = m_currState.ToString();
		
		m_stateTimer = 0;
	}
	
	#endregion
	
	#region UPDATE_STATE
	
	/// <summary>
	/// Called once per frame from Update. It advances the timers, then runs the current state's
	/// behaviour, which may call SetState.
	/// </summary>
	private void UpdateState()
	{
		m_stateTimer += Time.deltaTime;
		
		if(m_restoreAnimTimer > 0) {
			m_restoreAnimTimer -= Time.deltaTime;
			
			if(m_restoreAnimTimer <= 0) {
				RestoreAnimation();
			}
		}
		
		switch(m_currState) {
		case MyState.Idle:
			m_idleTimer += Time.deltaTime;
			// The next delay counts from the start of the idle action, so it includes the clip's
			// length. For example, a 2-second clip and a random 7 give the next action 9 seconds
			// later, with Idle resuming at 2 seconds.
			if(m_idleTimer > m_nextIdleActionTaketime) {
				int rndIdleAction = Random.Range(0, m_animClip.IdleAction.Length);
				PlayAnimation(m_animClip.IdleAction[rndIdleAction], 0.2f, false);
				m_nextIdleActionTaketime = m_animClip.IdleAction[rndIdleAction].length + Random.Range(m_idleActionDelay.x, m_idleActionDelay.y);
				m_restoreAnimTimer = m_animClip.IdleAction[rndIdleAction].length;
				m_idleTimer = 0;
			}
			
			if(m_bLostPlayer) {
				SetState(MyState.Lost);
			}
			break;
		case MyState.Run:
			//檢查區域狀況
			CheckItem();
			
			//update position
			if(UpdatePosition()) {
				//到達下一個區域
				ReachNextGrid(true);
			}
			
			//檢查地板是否異常
			if(!CheckGround()) {
				// A failed ground check takes priority over losing the player and over the catch
				// check in the same frame.
				SetState(MyState.Fall);
			}
			else if(m_bLostPlayer) {
				SetState(MyState.Lost);
			}
			else {
				if(!m_isFollowPlayer) {
					if(CheckCatchPlayer()) {
						// Plays Catch on top of Run and lets the restore timer return to a run
						// clip once Catch has finished. The player is told it is being followed.
						m_restoreAnimTimer = m_animClip.Catch.length;
						PlayAnimation(m_animClip.Catch, 0.1f, false);
						EventManager.SendObjectEvent(MotionPlayer.instance.gameObject, "FollowByFriend", gameObject, true);
						m_isFollowPlayer = true;
					}
				}
			}
			break;
		case MyState.Fall:
			//update position
			UpdatePosition();

			// Stays in Fall while m_isFalling is true and switches to Fall_Dead on the first frame
			// it is false.
			if(!m_isFalling) {
				SetState(MyState.Fall_Dead);
			}
			break;
		case MyState.Fall_Dead:
			break;
		case MyState.Hit:
			// Drops the friend under its own gravity after a hit. It stops at m_groundLimit on
			// bounce stone and at 0 elsewhere. m_mapGround is indexed by m_posGrid with no bounds
			// check, so the hit cell must lie on the map.
			m_fallSpeed += m_fallGravity * Time.deltaTime;
			Vector3 hitPos = transform.position;
			hitPos.y -= m_fallSpeed * Time.deltaTime;
			
			if(PuzzleGameF.Instance.m_mapGround[m_posGrid.x, m_posGrid.z].type == GroundType.BounceStone) {
				if(hitPos.y < m_groundLimit) {
					hitPos.y = m_groundLimit;
				}
			}
			else {
				if(hitPos.y < 0f) {
					hitPos.y = 0f;
				}
			}
			transform.position = hitPos;
			break;
		case MyState.Jump_Takeoff:
			if(m_stateTimer >= m_jumpTakeoffTaketime) {
				SetState(MyState.Jump_Rising);
			}
			break;
		case MyState.Jump_Rising:
			//檢查區域狀況
			CheckItem();		
			
			//update position
			if(UpdatePosition()) {
				// The state changes before ReachNextGrid. Because the layer is still 1 here, only
				// element checks and the next-cell step apply, and a Hit set by them replaces
				// Jump_Falling.
				SetState(MyState.Jump_Falling);
				ReachNextGrid(true);
			}
			break;
		case MyState.Jump_Falling:
			//檢查區域狀況
			CheckItem();
			
			//update position
			if(UpdatePosition()) {
				// Landing sets the layer back to 0 before ReachNextGrid, so the arrows and ground
				// of the landing cell do take effect.
				SetState(MyState.Jump_Landing);
				ReachNextGrid(true);
			}
			else {
				// Losing the ground mid-descent turns the jump into an ordinary fall.
				if(!CheckGround()) {
					m_isJumping = false;
					SetState(MyState.Fall);
				}
			}
			
			break;
		case MyState.Jump_Landing:
			if(m_stateTimer >= m_jumpLandingTaketime) {
				SetState(MyState.Run);
			}
			else {
				if(!CheckGround()) {
					SetState(MyState.Fall);
				}
			}
			break;
		case MyState.Teleport_In:
			// Each teleport phase lasts m_teleportTaketime, which matches the animation speed set
			// on entry.
			if(m_stateTimer > m_teleportTaketime) {
				SetState(MyState.Teleport_Out);	
			}
			break;
		case MyState.Teleport_Out:
			if(m_stateTimer > m_teleportTaketime) {
				SetState(MyState.Run);	
			}
			break;
		case MyState.Follow:
			// With a delay of zero or less, the first frame already exceeds it and Run starts
			// without any lerp. Any state that ReachNextGrid sets replaces Run.
			if(m_stateTimer > m_startFollowTaketime) {
				SetState(MyState.Run);
				ReachNextGrid(true);	
			}
			else {
				// Linear catch-up to the next cell at height 0. For example, a 0.3-second delay at
				// 0.15 seconds puts the friend halfway.
				float lerpRatio = m_stateTimer / m_startFollowTaketime;
				Vector3 goalPos = new Vector3(m_nextGrid.x * PuzzleGameF.Instance.m_gridSize, 
											  0,
											  m_nextGrid.z * PuzzleGameF.Instance.m_gridSize);
				transform.position = Vector3.Lerp(m_startFollowPos, goalPos, lerpRatio);
			}
			
			// Checked last, so a set lost flag replaces the Run just entered in the same frame.
			if(m_bLostPlayer) {
				SetState(MyState.Lost);
			}
			break;
		case MyState.Victory:
			// Blends position and rotation towards the player's cell over m_victoryBlendTaketime,
			// then holds the end pose exactly.
			if(m_stateTimer < m_victoryBlendTaketime) {
				float lerpValue = m_stateTimer / m_victoryBlendTaketime;
				transform.position = Vector3.Lerp(m_goalFromPosition, m_goalToPosition, lerpValue);
				transform.localRotation = Quaternion.Lerp(m_goalFromRotate, m_goalToRotate, lerpValue);
			}
			else {
				transform.position = m_goalToPosition;
				transform.localRotation = m_goalToRotate;
			}
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// Only Idle and Run have a base loop to return to. In any other state the one-off clip keeps
	/// playing.
	/// </summary>
	private void RestoreAnimation()
	{
		switch(m_currState) {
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
	#endregion
	
	#region EVENTS
	
	//接管操作
	private bool OnCinematicMode(string eventID,
								   Object origSource, 
								   bool paramBool,
								   string paramString,
								   params object[] paramEX)
	{
		SetState(MyState.Cinematic);
		return true;
	}
	
	//釋放操作
	private bool OnExitCinematicMode(string eventID,
								   Object origSource, 
								   bool paramBool,
								   string paramString,
								   params object[] paramEX)
	{
		SetState(MyState.Idle);
		return true;
	}
	
	//遊戲重新開始
	private bool EventGamePlayRestart(string eventID,
								   Object origSource, 
								   bool paramBool,
								   string paramString,
								   params object[] paramEX)
	{
		// Only a running friend goes back to Idle; every other state is left as it is.
		if(m_currState == MyState.Run) {
			SetState(MyState.Idle);	
		}
		return true;
	}
	
	//玩家勝利
	private bool EventPlayerVictory(string eventID,
								   Object origSource, 
								   bool paramBool,
								   string paramString,
								   params object[] paramEX)
	{
		// Captures the blend endpoints: from the current pose to the player's cell at height 0.
		iVector3 posGridOfPlayer = MotionPlayer.instance.GetPosGrid();
		
		m_goalFromPosition = transform.position;
		m_goalToPosition = new Vector3(posGridOfPlayer.x * PuzzleGameF.Instance.m_gridSize,
										  0,
										  posGridOfPlayer.z * PuzzleGameF.Instance.m_gridSize);
		m_goalFromRotate = transform.localRotation;
										  
		SetState(MyState.Victory);
		return true;
	}
	
	private bool EventOnPlayerLose(string eventID,
								   Object origSource, 
								   bool paramBool,
								   string paramString,
								   params object[] paramEX)
	{
		// Only raises the flag. The switch to Lost happens in UpdateState, and only from Idle, Run
		// or Follow.
		m_bLostPlayer = true;
		return true;
	}
	
	private bool EventOnCatch(string eventID,
								   Object origSource, 
								   bool paramBool,
								   string paramString,
								   params object[] paramEX)
	{
		SetState(MyState.BeCaught);
		return true;
	}

	private bool OnElementListReady(string eventID,
								   Object origSource, 
								   bool paramBool,
								   string paramString,
								   params object[] paramEX)
	{
		EventManager.Broadcast("AddElementTutorial", gameObject, true, "RedRidingHood");
		return true;
	}
	
	private bool EventEnterPortraitCamera(string eventID,
								   Object origSource, 
								   bool paramBool,
								   string paramString,
								   params object[] paramEX)
	{
		if(m_goDirHint != null) {
			// A true paramBool hides the hint and false shows it. Nothing happens once the hint
			// has been destroyed.
			if(paramBool) {
				m_goDirHint.SetActive(false);
			}
			else {
				m_goDirHint.SetActive(true);
			}
		}
		return true;
	}
	
	private bool EventOnReachGoal(string eventID,
								   Object origSource, 
								   bool paramBool,
								   string paramString,
								   params object[] paramEX)
	{
		if(m_isFollowPlayer) {
			Debug.LogError("Friend found player but player didn't notice!?");
		}

		// Reaching the goal without the friend also counts as a loss for the friend.
		m_bLostPlayer = true;
		
		return true;
	}

	private bool EventPlayAnim(string eventID,
								   Object origSource, 
								   bool paramBool,
								   string paramString,
								   params object[] paramEX)
	{
		if(m_animHandler == null) {
			return false;
		}
		
		if(paramEX != null) {
			AnimationClip tempAnimClip = paramEX[0] as AnimationClip;
			m_animHandler.AddClip(tempAnimClip, tempAnimClip.name);
			m_animHandler.CrossFade(tempAnimClip.name, 0.2f);
		}
		else {
			m_animHandler.CrossFade(paramString, 0.2f);
		}
		return true;
	}
	
	#endregion
	
	
	// Update is called once per frame
	void Update () {
		// All per-frame behaviour goes through UpdateState.
		UpdateState();
	}
}
