/*
 * Drives one grid-puzzle character, either the player or another character, as chosen by its tag.
 * Handlers registered in Awake through EventManager turn outside signals into fields such as
 * m_nextDir, bJump and bHit, and the character state machine reads them on a later frame. Each
 * Update samples velocity, then UpdateMovement picks a cardinal direction and eases the body
 * toward grid centres, GroundTest refreshes isGrounded, UpdateState moves between CharacterState
 * values, UpdateMotionControl moves the rigidbody and clamps it to the map, and UpdateAttach
 * places followers. Every state change goes through SetState, which calls LeaveState on the old
 * state, resets stateTimer and then calls EnterState. A history of arrow ids is checked for
 * repeating cycles, and a hint panel is broadcast when one is found.
 */
using UnityEngine;
using System.Collections.Generic;
using Telmeno;

/// <summary>
/// Uses the legacy rigidbody, collider and camera shortcut properties without null checks, so the
/// object needs a Rigidbody and a Collider. A ConstantForce is optional and, when present, carries
/// gravity.
/// </summary>
public class PuzzlePlayer : MonoBehaviour
{
	/// <summary>
	/// Sent back as the string parameter when another object raises "AskName" on this character.
	/// </summary>
	public string charName = "Gretel"; 
    /// <summary>
    /// Set in Start from the spawn yaw, and copied into both direction fields when "PuzzleStart"
    /// fires.
    /// </summary>
    private PuzzleDirection m_startDirection;
    /// <summary>
    /// CanEnterState rejects only NONE, so every other value can be entered through SetState,
    /// including the state that is already current.
    /// </summary>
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
        TELEPORT_IN,
        TELEPORT_OUT,
        DELIVERING,
        NO_LIFE,
        DASH,
        DASH_AIR,
        HIT,
		DIZZY,
        VICTORY,
        CINEMATIC,
        CATCH,
        LOSE
    };

    /// <summary>
    /// Found in children during Start. Animate and SetAnim do nothing while it is null, but some
    /// UpdateState branches call IsPlaying on it directly.
    /// </summary>
    Animation animHandle;
    PhysicMaterial physMaterial;
    /// <summary>
    /// Gravity is written as this component's relative force along local Y. Without the component,
    /// SetGravity does nothing.
    /// </summary>
    ConstantForce myGravity;
    PuzzlePlayerAudio m_Audio;

    /// <summary>
    /// Clip set picked from by state. Run and IdleAction are arrays from which a random entry is
    /// chosen, so Run needs at least one clip. IdleAction may be empty, and then idle variations
    /// are skipped.
    /// </summary>
    [System.Serializable]
    public class MyAnimClip
    {
        public AnimationClip Idle;
        public AnimationClip[] IdleAction;
        public AnimationClip[] Run;
        public AnimationClip RunEat;
        public AnimationClip Jump_Takeoff;
        public AnimationClip Jump_Rising;
        public AnimationClip Jump_Fall;
        public AnimationClip Jump_Landing;
        public AnimationClip Fall;
        public AnimationClip Fall_Dead;
        public AnimationClip Teleport_In;
        public AnimationClip Teleport_Out;
        public AnimationClip Hit;
        public AnimationClip Pushing;
        public AnimationClip HammerBreak;
        public AnimationClip CarryHammer;
        public AnimationClip Catch;
    }
	
    /// <summary>
    /// Test hook: when set, the next unpaused Update activates m_testGoalObj, cross-fades to
    /// m_testAnimName and clears the flag.
    /// </summary>
    [System.NonSerialized] public bool m_testAnimPlay = false;
    public string m_testAnimName = string.Empty;
    public AnimationClip m_testGoalEatAnim = null;
    public GameObject m_testGoalObj = null;

    public MyAnimClip m_animClip;

    public GameObject m_effectStartArrow;
    public GameObject m_effectSmokeJump;
    public GameObject m_effectSmokeRun;
    public GameObject m_effectDead;
    public GameObject m_effectPushing;
    public GameObject m_effectHitWall;
    public GameObject m_effectHitGround;
    public GameObject m_effectAngry;
    public GameObject m_effectCry;

    public GameObject m_goDirHint;
    /// <summary>
    /// Range in seconds (x = min, y = max) for the random wait on the plain idle clip before an
    /// idle variation plays.
    /// </summary>
    public Vector2 m_idleActionDelayMinMax = new Vector2(5, 10);


    /// <summary>
    /// DASH and DASH_AIR end once stateTimer exceeds this many seconds.
    /// </summary>
    public float dashTime = 0.18f;
    public float dashDist = 12f;
    /// <summary>
    /// Ray length for GroundTest. The ray starts 1.5 units above the pivot, so by default ground is
    /// found up to 1 unit below the pivot.
    /// </summary>
    public float groundRayLength = 2.5f;
    /// <summary>
    /// Steering speed is moveSpeed * (1 + speedBuf) per second, so with the defaults 20 * 2 = 40
    /// units per second.
    /// </summary>
    public float moveSpeed = 20.0f;
    public float speedBuf = 1.0f;
    /// <summary>
    /// Normal jump: gravity = jumpSpeed * jumpHeight / jumpTime² and launch speed = jumpSpeed *
    /// jumpHeight / jumpTime, both set on entering JUMP_RISE.
    /// </summary>
    public float jumpDist = 15.0f;
    public float jumpHeight = 16.0f;
    public float jumpTime = 0.3f;
    /// <summary>
    /// Spring-jump counterparts of the jump values. specialJumpTime bounds both the rise and the
    /// fall of a spring jump.
    /// </summary>
    public float specialJumpTime = 0.4f;
    public float specialJumpHeight = 25.0f;
    /// <summary>
    /// Added along the spring direction, so a positive value carries the jump past m_springTarget.
    /// </summary>
    public float specialJumpDistOffset = 0f;
    /// <summary>
    /// Spring-jump gravity magnitude, computed in JUMP_RISE and reused in JUMP_FALL.
    /// </summary>
    private float specialJumpAcc = 0f;
    public float jumpSpeed = 2.0f;
    public float spJumpSpeed = 2.0f;
    /// <summary>
    /// Seconds spent in JUMP_TAKEOFF and JUMP_LANDING before timing out of them.
    /// </summary>
    public float jumpTakeOffTime = 0.05f;
    public float jumpLandingTime = 0.05f;
	/// <summary>
	/// For the player, HIT and CATCH both end in LOSE once stateTimer passes this.
	/// </summary>
	public float hitTime = 0.15f;
	public float hitDist = 12.0f;
	/// <summary>
	/// DIZZY returns to IDLE after this many seconds unless a hit arrives.
	/// </summary>
	public float dizzyTime = 0.19f;
	/// <summary>
	/// Any y below this forces FALL_DEAD (unless already dead or HIT) and clamps y back to this
	/// value.
	/// </summary>
	public float deathHeight = -13;
    public float normalGravity = -98f;
    /// <summary>
    /// Seconds in FALL_DEAD before LOSE. Leaving FALL_DEAD destroys this game object.
    /// </summary>
    public float deathTime = 1.5f;
	/// <summary>
	/// Units per second that CenterPosition slides an axis toward its cell centre, so with 0.32 and
	/// a 60 fps frame the step is about 0.005.
	/// </summary>
	public float gridFixSpeed = 0.32f;
    /// <summary>
    /// Duration of each half of a teleport: shrink in TELEPORT_IN, then grow in TELEPORT_OUT.
    /// </summary>
    public float m_teleportTime = 0.5f;
    /// <summary>
    /// Degrees per second used by TurnToward when facing the move direction.
    /// </summary>
    public float turnAngleSpeed = 800.0f;
	/// <summary>
	/// Maximum ground-plane distance between a new touch and the character for the touch to use the
	/// held item.
	/// </summary>
	public float m_touchRadius = 15.0f;

    /// <summary>
    /// Defaults only. Start overwrites all three from PuzzleGameD, and they set cell size and map
    /// clamp bounds.
    /// </summary>
    [System.NonSerialized] private float gridSize = 15f;
    [System.NonSerialized] private int m_mapWidth = 5;
    [System.NonSerialized] private int m_mapLength = 5;
    
	/// <summary>
	/// Mirrors currState as text after every SetState.
	/// </summary>
	public string m_debugState = "IDLE";
	/// <summary>
	/// When false, CenterPosition does nothing. Spring jumps, catches and moving platforms clear
	/// it. Landing from a spring jump and leaving a platform set it again.
	/// </summary>
	[System.NonSerialized] private bool m_lockGrid = true;

    /// <summary>
    /// Direction held before the last turn. UpdateMovement uses it to keep the character from
    /// running past the arrow that turned it.
    /// </summary>
    private PuzzleDirection m_prevDir = PuzzleDirection.Stop;
    /// <summary>
    /// Seconds after an arrow during which m_lockPosition is enforced.
    /// </summary>
    private float m_forceLockTaketime = 0.5f;

    // Control 
    private PuzzleDirection m_movingDir = PuzzleDirection.Stop;
    private PuzzleDirection m_nextDir = PuzzleDirection.Stop;

    /// <summary>
    /// Cleared when a jump starts from RUN or FALL, and restored whenever GroundTest hits ground,
    /// so only one jump can start per grounding.
    /// </summary>
    private bool m_jumpEnable = true;    


    // internal member
    CharacterState currState = CharacterState.IDLE;
    bool isGrounded = true;   
    /// <summary>
    /// Velocity change applied every frame while in DASH or DASH_AIR.
    /// </summary>
    Vector3 m_currDashSpeed = Vector3.zero;
    /// <summary>
    /// One-frame offset from MoveByPlatform. UpdateMovement adds it to the position and then zeroes
    /// it.
    /// </summary>
    private Vector3 m_movePlatform = Vector3.zero;

    /// <summary>
    /// Deliver floors the character is currently on. The last one added is the active
    /// m_currDeliverObj.
    /// </summary>
    private List<GameObject> m_deliverList = new List<GameObject>();


    public float walkingSnappyness = 50;	
	/// <summary>
	/// Request flags set by handlers and consumed by UpdateState. bDash is cleared at the end of
	/// every UpdateState, so a dash request lives for one frame. bHit is cleared on entering HIT.
	/// </summary>
	bool bJump = false;
    bool bSpecialJump = false;
    bool bDash = false;
	bool bSpecial = false;
    bool bHit = false;
    /// <summary>
    /// Zeroed by SetState and advanced after the state switch, so a state's first update sees 0.
    /// </summary>
    float stateTimer = 0;


    /// <summary>
    /// Unit vector along the current grid direction, or zero when stopped. It is rebuilt every
    /// frame by UpdateMovement.
    /// </summary>
    Vector3 moveDir;
    /// <summary>
    /// Height and ring radius for objects in attachList, which UpdateAttach spreads evenly around
    /// the character.
    /// </summary>
    public float m_AttachHeight = 0.11f;
    public float m_AttachRadius = 0.53f;
    List<GameObject> attachList = new List<GameObject>();


    /// <summary>
    /// The tag is read once here, so only tagged "Player" objects listen for stars, cinematics,
    /// hammers, crates, name queries, SetAnim and BeCaught. Other objects listen for goal and catch
    /// events instead. All objects take direction, spring, arrow, restart and start events.
    /// </summary>
    void Awake()
    {
        if (this.tag == "Player")
        {
            EventManager.AddEventListener(this.gameObject, "PlayerGetStar", EventGetStar);
            EventManager.AddEventListener(this.gameObject, "CinmaticMode", OnCinmaticMode);
            EventManager.AddEventListener(this.gameObject, "ExitCinmaticMode", OnExitCinmaticMode);
            EventManager.AddEventListener(this.gameObject, "OnPickHammer", EventOnPickHammer);
            EventManager.AddEventListener(this.gameObject, "OnCrateBoxEnter", EventOnCrateBoxEnter);

            EventManager.AddObjectEventListener(this.gameObject, "AskName", EventOnAskName);
            EventManager.AddObjectEventListener(this.gameObject, "SetAnim", SetAnim);
            EventManager.AddObjectEventListener(this.gameObject, "BeCaught", EventBeCaught);
        }
        else
        {
            EventManager.AddEventListener(this.gameObject, "OnPlayerReachGoal", EventOnPlayerReachGoal);
            EventManager.AddEventListener(this.gameObject, "CatchPlayer", EventCatchPlayer);
        }

        EventManager.AddObjectEventListener(this.gameObject, "GoDirection", EventGoDirection);
        EventManager.AddObjectEventListener(this.gameObject, "SpringJump", EventSpringJump);
        EventManager.AddObjectEventListener(this.gameObject, "ArrowJump", EventArrowJump);

        EventManager.AddEventListener(this.gameObject, "GamePlayRestart", EventGamePlayRestart);
        EventManager.AddEventListener(this.gameObject, "PuzzleStart", EventStartMoveOn);
    }

    /// <summary>
    /// Unregisters with the same tag test as Awake, so the tag has to be the same at destruction as
    /// it was at Awake for each pair to match.
    /// </summary>
    void OnDestroy() 
    {
        if (this.tag == "Player")
        {
            EventManager.RemoveEventListener(this.gameObject, "PlayerGetStar", EventGetStar);
            EventManager.RemoveEventListener(this.gameObject, "CinmaticMode", OnCinmaticMode);
            EventManager.RemoveEventListener(this.gameObject, "ExitCinmaticMode", OnExitCinmaticMode);
            EventManager.RemoveEventListener(this.gameObject, "OnPickHammer", EventOnPickHammer);
            EventManager.RemoveEventListener(this.gameObject, "OnCrateBoxEnter", EventOnCrateBoxEnter);

            EventManager.RemoveObjectEventListener(this.gameObject, "AskName", EventOnAskName);
            EventManager.RemoveObjectEventListener(this.gameObject, "SetAnim", SetAnim);
            EventManager.RemoveObjectEventListener(this.gameObject, "BeCaught", EventBeCaught);
        }
        else
        {
            EventManager.RemoveEventListener(this.gameObject, "OnPlayerReachGoal", EventOnPlayerReachGoal);
            EventManager.RemoveObjectEventListener(this.gameObject, "CatchPlayer", EventCatchPlayer);
        }

        EventManager.RemoveObjectEventListener(this.gameObject, "GoDirection", EventGoDirection);
        EventManager.RemoveObjectEventListener(this.gameObject, "SpringJump", EventSpringJump);
        EventManager.RemoveObjectEventListener(this.gameObject, "ArrowJump", EventArrowJump);

        EventManager.RemoveEventListener(this.gameObject, "GamePlayRestart", EventGamePlayRestart);
        EventManager.RemoveEventListener(this.gameObject, "PuzzleStart", EventStartMoveOn);
    }
	
	// Set Initial Conditions
    private Vector3 m_origScale;
    
    
    /// <summary>
    /// Parent transform given to a picked-up hammer.
    /// </summary>
    public Transform m_hammerCarryRoot;
    
    /// <summary>
    /// Active deliver floor and its DeliverFloor component. While set, UpdateMovement forces the
    /// floor's direction and DoSteering uses the floor's speed.
    /// </summary>
    private GameObject m_currDeliverObj;
    private DeliverFloor m_deliverComp;

    /// <summary>
    /// Main camera used by OnTouched to cast touch rays.
    /// </summary>
    private GameObject m_camObj;

    void Start()
    {
        m_origScale = transform.localScale;
        // Yaw is truncated to whole degrees and folded into 0..360. Each 90-degree sector centred
        // on an axis picks a direction: 20 or 350 gives Up, 100 gives Right, 200 gives Down, 300
        // gives Left.
        int deg = (int)transform.eulerAngles.y;
        if (deg < 0)
        {
            deg = 360 - (-deg % 360);
        }
        else if (deg > 360)
        {
            deg = deg % 360;
        }
        if (deg < 45 || deg >= 315)
        {
            m_startDirection = PuzzleDirection.Up;
            // The hint arrow is spawned only when none was assigned and a prefab exists.
            // EventStartMoveOn destroys it.
            if (m_goDirHint == null && m_effectStartArrow != null)
                m_goDirHint = Instantiate(m_effectStartArrow, transform.position, transform.rotation) as GameObject;
        }
        else if (deg < 135)
        {
            m_startDirection = PuzzleDirection.Right;
            if (m_goDirHint == null && m_effectStartArrow != null)
                m_goDirHint = Instantiate(m_effectStartArrow, transform.position, transform.rotation) as GameObject;
        }
        else if (deg < 225)
        {
            m_startDirection = PuzzleDirection.Down;
            if (m_goDirHint == null && m_effectStartArrow != null)
                m_goDirHint = Instantiate(m_effectStartArrow, transform.position, transform.rotation) as GameObject;
        }
        else
        {
            m_startDirection = PuzzleDirection.Left;
            if (m_goDirHint == null && m_effectStartArrow != null)
                m_goDirHint = Instantiate(m_effectStartArrow, transform.position, transform.rotation) as GameObject;
        }

        // Requires an object tagged DORTARENGame that carries PuzzleGameD. Grid size and map bounds are
        // copied from it once, here.
        PuzzleGameD puzzleGame = GameObject.FindGameObjectWithTag("DORTARENGame").GetComponent<PuzzleGameD>();
        gridSize = puzzleGame.m_gridSize;
        m_mapWidth = puzzleGame.m_mapWidth;
        m_mapLength = puzzleGame.m_mapLength;
        // The arrow history is created here, so CheckLoop relies on Start having run.
        m_loopRecorder = new List<int>();

        m_camObj = GameObject.FindGameObjectWithTag("MainCamera");
		animHandle = (Animation)GetComponentInChildren(typeof(Animation));
		physMaterial = collider.material;

        // Gravity comes from the ConstantForce, set to normalGravity when the component is found.
        if (!myGravity)
        {
            myGravity = (ConstantForce)GetComponent(typeof(ConstantForce));
			SetGravity(normalGravity);
		}
		
		// m_Audio is still unset at this point, so entering the first IDLE plays no state sound.
		SetState(CharacterState.IDLE);
        
        // Fetched after the first SetState. All later EnterState and LeaveState calls use it when
        // present.
        m_Audio = (PuzzlePlayerAudio)gameObject.GetComponent(typeof(PuzzlePlayerAudio));
	}
	
	
    /// <summary>
    /// Set by "PuzzleStart" and cleared on reaching the goal. While set, IDLE immediately switches
    /// to RUN.
    /// </summary>
    bool m_isStarted = false;
    private float m_forceLockTimer = 0f;
    /// <summary>
    /// Position of the last arrow that turned or launched the character.
    /// </summary>
    private Vector3 m_lockPosition;


    /// <summary>
    /// Starts the run: removes the hint arrow, enters RUN and aims both direction fields at the
    /// start direction. Clearing m_prevDir stops the arrow clamp from acting on the first run. The
    /// arrow history and loop flag are reset, so a new loop can be reported.
    /// </summary>
    private bool EventStartMoveOn(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Destroy(m_goDirHint);
		SetState(CharacterState.RUN);
        m_movingDir = m_startDirection;
        m_nextDir = m_startDirection;
        m_prevDir = PuzzleDirection.Stop;
        m_isStarted = true;
        m_loopRecorder.Clear();
        m_loopDetected = false;
        return true;
    }

    /// <summary>
    /// Reverses the current direction and the requested one together, so RUN does not undo the
    /// reversal. Stop is left unchanged. UseItem reaches this through a Backward item.
    /// </summary>
    private void MessageBackward()
    {
        switch (m_movingDir)
        {
            case PuzzleDirection.Down:
                m_movingDir = PuzzleDirection.Up;
                m_nextDir = PuzzleDirection.Up;
            break;
            case PuzzleDirection.Up:
                m_movingDir = PuzzleDirection.Down;
                m_nextDir = PuzzleDirection.Down;
            break;
            case PuzzleDirection.Left:
                m_movingDir = PuzzleDirection.Right;
                m_nextDir = PuzzleDirection.Right;
            break;
            case PuzzleDirection.Right:
                m_movingDir = PuzzleDirection.Left;
                m_nextDir = PuzzleDirection.Left;
            break;
        }
    }

    /// <summary>
    /// At most one held power item. MessageGetItem ignores others while this is set, and
    /// UpdateAttach floats it above the head.
    /// </summary>
    private GameObject m_powerItem;

    private float m_idleActionTimer = 0.0f;

    private bool m_isPushing = false;

    /// <summary>
    /// Both timers use -1 or 0 for idle. A positive value counts down each frame, and reaching zero
    /// restores the normal clip or destroys the hammer.
    /// </summary>
    private float m_runEatTimer = -1;
    private float m_hammerBreakTimer = -1;
    /// <summary>
    /// Seconds spent pushing while running. Over 5 seconds, the reset hint is shown once.
    /// </summary>
    private float m_pushTimer = 0;

    private GameObject m_hammerObj = null;

    /// <summary>
    /// Returns true when any unlocked touch that began this frame hits the world plane y = 0 within
    /// m_touchRadius of the character on X and Z. For example, with the default radius 15, a touch
    /// landing at (10, 0, 10) with the character at the origin is about 14.1 away and counts.
    /// </summary>
    private bool OnTouched()
    {
        foreach (DORTARENTouch curr in DORTARENControl.touches.Values)
        {
            if (curr.phase == TouchPhase.Began)
            {
                if (curr.locked == false)
                {
                    Plane plane = new Plane(new Vector3(0, 1f, 0), new Vector3(0, 0, 0));
                    Ray ray = m_camObj.camera.ScreenPointToRay(new Vector3(curr.position.x, curr.position.y, 0f));
                    float rayDistance;
                    if (plane.Raycast(ray, out rayDistance))
                    {
                        Vector3 groundCtrlPos = ray.GetPoint(rayDistance);
                        Vector2 touch2D = new Vector2(groundCtrlPos.x, groundCtrlPos.z);
                        if (Vector2.Distance(touch2D, new Vector2(transform.position.x, transform.position.z)) < m_touchRadius)
                            return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Restarts the eating clip from time zero and arms m_runEatTimer with its length, after which
    /// RUN or DELIVERING restores the normal clip. It is ignored while caught.
    /// </summary>
    private bool EventGetStar(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (currState != CharacterState.CATCH)
        {
            Animate(m_animClip.RunEat.name, 0.1f);
            if (animHandle != null && animHandle[m_animClip.RunEat.name] != null)
            {
                animHandle[m_animClip.RunEat.name].time = 0;
            }
            m_runEatTimer = m_animClip.RunEat.length;
        }
        return true;
    }


	/// <summary>
	/// Enters CINEMATIC only if not already in it, so repeated events do not re-run EnterState.
	/// That state stops and freezes the rigidbody.
	/// </summary>
	private bool OnCinmaticMode(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
		if(currState != CharacterState.CINEMATIC)
		{
			stateTimer = 0;
			SetState(CharacterState.CINEMATIC);
		}
		return true;
	}
	private bool OnExitCinmaticMode(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		// if fix cinematic lock, force unlock rigidbody
		rigidbody.isKinematic = false;
		
		// SetState also zeroes stateTimer. The result is IDLE, which switches straight to RUN if
		// the puzzle has started.
		stateTimer = 0;
		SetState(CharacterState.IDLE);
		return true;
	}
	
	
	/// <summary>
	/// Called from SetState before currState is updated, so inside this method currState still
	/// names the state being left. The entry sound plays before any state-specific setup.
	/// </summary>
	void EnterState(CharacterState _nextState)
    {
        if (m_Audio)
        {
            m_Audio.PlaySound(_nextState, true);
        }
		switch (_nextState)
        {
		case CharacterState.DIZZY:
			SetNormalGravity();
			break;
		case CharacterState.IDLE:
			SetNormalGravity();
			Animate(m_animClip.Idle.name);
            // Starts the countdown to the first idle variation.
            m_idleActionTimer = Random.Range(m_idleActionDelayMinMax.x, m_idleActionDelayMinMax.y);
			break;
		// Death freezes the body: no gravity, kinematic, collider off. The player also broadcasts
		// a loss and plays the cry effect. The object is destroyed when it later leaves this
		// state.
		case CharacterState.FALL_DEAD:
            EventManager.Broadcast("CameraShake", this, true);
			SetGravity(0);
			rigidbody.isKinematic = true;
			collider.enabled = false;
			Animate(m_animClip.Fall_Dead.name, 0.1f);
            if (this.tag == "Player")
            {
                EventManager.Broadcast("OnPlayerLose", this.gameObject);

                if (m_effectCry != null && m_effectCry.particleSystem != null)
                {
                    m_effectCry.particleSystem.Play(true);
                }
            }
            if (m_effectHitGround != null)
            {
                Instantiate(m_effectHitGround, this.transform.position, m_effectHitGround.transform.rotation);
            }
			break;
		case CharacterState.NO_LIFE:
			SetGravity(0);
			rigidbody.isKinematic = true;
			collider.enabled = false;
			break;
		// Clears the move direction, so UpdateMovement stops forward motion and centres on both
		// axes while falling.
		case CharacterState.FALL:
			SetNormalGravity();
			m_movingDir = PuzzleDirection.Stop;
            EventManager.SendObjectEvent(this.gameObject, "AudioCharacter_Fall", this.gameObject);
            Animate(m_animClip.Fall.name, 0.1f);
			break;
		case CharacterState.JUMP_TAKEOFF:
			// A spring jump disables the collider from takeoff until JUMP_FALL is left.
			if (bSpecialJump)
				collider.enabled = false;
            Animate(m_animClip.Jump_Takeoff.name, 0.1f);
            break;
        case CharacterState.JUMP_RISE:
            Animate(m_animClip.Jump_Rising.name, 0.2f);

            if (m_attackCollider != null)
            {
                m_attackCollider.enabled = false;
            }

            // Spring jump: the target vector is lengthened by specialJumpDistOffset, then the
            // launch velocity and gravity are set. With defaults (spJumpSpeed 2, height 25, time
            // 0.4) gravity is 2*25/0.16 = 312.5 and vertical launch speed is 2*25/0.4 = 125. A
            // target 30 units away on X adds 30/(2*0.4) = 37.5 of X speed.
            if (bSpecialJump)
            {
                m_lockGrid = false;
                Vector3 distVec = m_springTarget - transform.position;
                distVec += specialJumpDistOffset * distVec.normalized;
                specialJumpAcc = spJumpSpeed * specialJumpHeight / (specialJumpTime * specialJumpTime);
                Vector3 tempSpeed = new Vector3(0f, spJumpSpeed * specialJumpHeight / (specialJumpTime), 0.0f);
                SetGravity(-specialJumpAcc);

                tempSpeed += new Vector3(distVec.x / (spJumpSpeed*specialJumpTime), distVec.y / (spJumpSpeed*specialJumpTime), distVec.z / (jumpSpeed*specialJumpTime));
                // Apply the current movement to launch velocity
                rigidbody.velocity = tempSpeed;
            }
            else
            {
                // With defaults (jumpSpeed 2, height 16, time 0.3) gravity is 32/0.09 ≈ 355.6
                // downward and the launch speed is 32/0.3 ≈ 106.7. Horizontal velocity is set to
                // zero, and forward motion comes from DoSteering.
                float acc = jumpSpeed * jumpHeight / (jumpTime * jumpTime);
                float yspeed = jumpSpeed * jumpHeight / jumpTime;

                SetGravity(-acc);

                rigidbody.velocity = new Vector3(0.0f, yspeed, 0.0f);
                Instantiate(m_effectSmokeJump, transform.position, transform.rotation);
            }
			break;
		// Keeps the jump-specific gravity through the fall. Normal gravity returns only on
		// landing.
		case CharacterState.JUMP_FALL:
            Animate(m_animClip.Jump_Fall.name, 0.2f);

            if (bSpecialJump)
            {
                SetGravity(-specialJumpAcc);
            }
            else
            {
                float acc = jumpSpeed * jumpHeight / (jumpTime * jumpTime);
                SetGravity(-acc);
            }
			break;
		case CharacterState.JUMP_LANDING:
            Animate(m_animClip.Jump_Landing.name, 0.2f);

            if (m_attackCollider != null)
            {
                m_attackCollider.enabled = true;
            }

			SetNormalGravity();
			break;
		case CharacterState.DELIVERING:
			Animate(m_animClip.Idle.name, 0.2f);
			break;
		// Clearing bHit here stops the same request from re-entering HIT. Both direction fields
		// are stopped, so movement halts.
		case CharacterState.HIT:
			bHit = false;
            Animate(m_animClip.Hit.name, 0.1f);
            m_movingDir = PuzzleDirection.Stop;
            m_nextDir = PuzzleDirection.Stop;
            EventManager.Broadcast("CameraShake", this, true);

            if (this.tag == "Player")
            {
                EventManager.Broadcast("OnPlayerLose", this.gameObject);
                if (m_effectCry != null && m_effectCry.particleSystem != null)
                {
                    m_effectCry.particleSystem.Play(true);
                }
                EventManager.SendObjectEvent(this.gameObject, "AudioCharacter_HitBox", this.gameObject);
            }
            if (m_effectHitWall != null && m_effectHitWall.particleSystem != null)
            {
                m_effectHitWall.particleSystem.Play(true);
            }

			break;
		case CharacterState.RUN:
			SetNormalGravity();
            if (m_hammerObj == null)
            {
                // A random run clip is chosen each time RUN is entered, unless a hammer is
                // carried.
                int randIdx = UnityEngine.Random.Range(0, m_animClip.Run.Length);
                Animate(m_animClip.Run[randIdx].name, 0.2f);
            }
            else
            {
                Animate(m_animClip.CarryHammer.name, 0.1f);
            }
            if (m_attackCollider != null)
            {
                m_attackCollider.enabled = true;
            }

            if (m_effectSmokeRun != null && m_effectSmokeRun.particleSystem != null)
            {
                m_effectSmokeRun.particleSystem.Play(true);
            }
			break;
		// Marks the character invincible so OnDamageEvent is ignored, stops and freezes the body,
		// and drops any hammer. UpdateState then walks it to its cell centre.
		case CharacterState.VICTORY:
			m_bInvincible = true;
            rigidbody.velocity = Vector3.zero;

            if (m_hammerObj != null)
            {
                Destroy(m_hammerObj);
            }

            rigidbody.isKinematic = true;
            break;
        case CharacterState.CINEMATIC:
            rigidbody.velocity = Vector3.zero;
            rigidbody.isKinematic = true;
            break;
        // Being caught freezes the body, turns off grid snapping and collision, and for the player
        // broadcasts a loss.
        case CharacterState.CATCH:
			rigidbody.isKinematic = true;
            m_lockGrid = false;
            collider.enabled = false;
            Animate(m_animClip.Catch.name, 0.1f);
            if (this.tag == "Player")
            {
                EventManager.Broadcast("OnPlayerLose", this.gameObject);
                if (m_effectCry != null && m_effectCry.particleSystem != null)
                {
                    m_effectCry.particleSystem.Play(true);
                }
            }
            break;

        default:
            break;
        }
    }

    /// <summary>
    /// One state-machine step, run once per Update after GroundTest. The death-height check runs
    /// before the state switch, so a fall below deathHeight overrides whatever state the switch
    /// would handle.
    /// </summary>
    void UpdateState()
    {

        // Auto Death height
        if (transform.position.y < deathHeight && currState != CharacterState.FALL_DEAD && currState != CharacterState.NO_LIFE)
        {
            // A character already in HIT keeps that state, so its own timer leads to LOSE, but its
            // height is still clamped.
            if (currState != CharacterState.HIT)
            {
                SetState(CharacterState.FALL_DEAD);
                EventManager.SendObjectEvent(this.gameObject, "AudioCharacter_HitGround", this.gameObject);
            }
            Vector3 pos = transform.position;
            pos.y = deathHeight;
            transform.position = pos;
        }
        // Counts down the hammer-break clip. The carried hammer is destroyed when the timer
        // reaches zero.
        if (m_hammerBreakTimer > 0f)
        {
            m_hammerBreakTimer -= Time.deltaTime;
            if (m_hammerBreakTimer <= 0f)
            {
                Destroy(m_hammerObj);
                m_hammerObj = null;
            }
        }
        switch (currState)
		{
		case CharacterState.VICTORY:
            // Turns to face world -Z and moves a quarter of the remaining distance to the cell
            // centre each frame.
            TurnToward(new Vector3(0f, 0f, -1f), 360f, 1f);
            Vector3 centerPos = GetCurrentCenter();
            Debug.DrawLine(centerPos, centerPos + Vector3.up);
            transform.position = Vector3.Lerp(transform.position, centerPos, 0.25f);
			
			break;
		case CharacterState.JUMP_TAKEOFF:

            // Hit outranks dash, which outranks the takeoff timer. The same order appears in the
            // other air and ground states.
            if (bHit)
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
			// After deathTime, LeaveState for FALL_DEAD destroys the object before LOSE is
			// entered.
			if (stateTimer > deathTime)
			{
				SetState(CharacterState.LOSE);
			}
            else if (bSpecial)
            {
                // Puzzle Player cannot trigger special jump
                bSpecialJump = true;
                SetState(CharacterState.JUMP_TAKEOFF);
            }
			break;
		case CharacterState.JUMP_FALL:
            if (bSpecialJump)
            {
                // A spring jump lands on ground contact or after specialJumpTime, whichever comes
                // first, and ignores hit and dash requests.
                if (isGrounded || stateTimer >= specialJumpTime)
                {
                    SetState(CharacterState.JUMP_LANDING);
                }
            }
            else
            {
                if (bHit)
                {
                    SetState(CharacterState.HIT);
                }
                else if (bDash)
                {
                    SetState(CharacterState.DASH_AIR);
                }
                else if (isGrounded)
                {
                    SetState(CharacterState.JUMP_LANDING);
                }
                // If the hammer-break clip outlives its timer, the state's own clip is resumed.
                // The same check appears in JUMP_RISE, FALL and RUN.
                if (this.tag == "Player" && m_hammerBreakTimer <= 0f && animHandle.IsPlaying(m_animClip.HammerBreak.name))
                {
                    Animate(m_animClip.Jump_Fall.name, 0.1f);
                }
            }
			break;
		case CharacterState.TELEPORT_IN:
            if (stateTimer <= m_teleportTime && m_teleportTime > 0)
            {
                // Shrinks linearly from the original scale to zero. With m_teleportTime 0.5, scale
                // is half at 0.25 s. A non-positive time moves the character at once.
                transform.localScale = Vector3.Lerp(m_origScale, Vector3.zero, stateTimer / m_teleportTime);
            }
            else
            {
                // The position jumps to the teleport target only when fully shrunk. TELEPORT_OUT
                // then grows back before RUN.
                transform.position = m_teleportPosition;
                SetState(CharacterState.TELEPORT_OUT);
            }
			break;
		case CharacterState.TELEPORT_OUT:
            if (stateTimer <= m_teleportTime && m_teleportTime > 0)
            {
                transform.localScale = Vector3.Lerp(Vector3.zero, m_origScale, (stateTimer / m_teleportTime));
            }
            else
            {
                SetState(CharacterState.RUN);
            }
			break;
		case CharacterState.JUMP_LANDING:
            if (bHit)
            {
                SetState(CharacterState.HIT);
            }
            else if (bJump)
            {
                bJump = false;
                SetState(CharacterState.JUMP_TAKEOFF);
            }
            else if (bDash)
            {
                SetState(CharacterState.DASH);
            }
            else if (stateTimer >= jumpLandingTime)
            {
                SetState(CharacterState.IDLE);
            }
            // The requested direction is applied even while landing, so a turn arrow met in the
            // air takes effect on touchdown.
            if (m_nextDir != m_movingDir)
            {
                m_movingDir = m_nextDir;
            }
            break;
		case CharacterState.JUMP_RISE:
            if (bSpecialJump)
            {
                if (stateTimer >= specialJumpTime)
                {
                    SetState(CharacterState.JUMP_FALL);
                }
            }
            else
            {
                if (bHit)
                {
                    SetState(CharacterState.HIT);
                }
                else if (bDash)
                {
                    SetState(CharacterState.DASH_AIR);
                }
                else if (stateTimer >= jumpTime)
                {
                    SetState(CharacterState.JUMP_FALL);
                }

                if (this.tag == "Player" && m_hammerBreakTimer <= 0f && animHandle.IsPlaying(m_animClip.HammerBreak.name))
                {
                    Animate(m_animClip.Jump_Rising.name, 0.1f);
                }
            }
			break;
		case CharacterState.FALL:
            if (bHit)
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
            else if (isGrounded)
            {
                SetState(CharacterState.IDLE);
            }

            if (this.tag == "Player" && m_hammerBreakTimer <= 0f && animHandle.IsPlaying(m_animClip.HammerBreak.name))
            {
                Animate(m_animClip.Fall.name, 0.1f);
            }
			break;
		case CharacterState.IDLE:
			if(bHit)
			{
				SetState(CharacterState.HIT);
			}
			else if (!isGrounded)
			{
				SetState(CharacterState.FALL);
			}
            else if (m_isStarted)
            {
                SetState(CharacterState.RUN);
            }
            else
            {
                // Idle variations alternate: while the base clip plays, the random delay counts
                // down. Then a random variation plays with the timer set to its length, and when
                // that runs out the base clip returns with a fresh random delay.
                if (m_animClip.IdleAction.Length > 0)
                {
                    if (animHandle.IsPlaying(m_animClip.Idle.name))
                    {
                        m_idleActionTimer -= Time.deltaTime;
                        if (m_idleActionTimer <= 0f)
                        {
                            int randIdx = Random.Range(0, m_animClip.IdleAction.Length);
                            m_idleActionTimer = m_animClip.IdleAction[randIdx].length;
                            Animate(m_animClip.IdleAction[randIdx].name, 0.1f);
                        }
                    }
                    else
                    {
                        m_idleActionTimer -= Time.deltaTime;
                        if (m_idleActionTimer <= 0f)
                        {
                            Animate(m_animClip.Idle.name, 0.3f);
                            m_idleActionTimer = Random.Range(m_idleActionDelayMinMax.x, m_idleActionDelayMinMax.y);
                        }
                    }
                }
            }
			break;
		            // The transition chain runs first, but the deliver, touch, push and animation
		            // checks below still run in the same frame. A frame can therefore call
		            // SetState twice, for example RUN to FALL to DELIVERING.
		            case CharacterState.RUN:
			if(bHit)
			{
				SetState(CharacterState.HIT);
			}
            else if (!isGrounded)
            {
                SetState(CharacterState.FALL);
            }
            else if (bJump && m_jumpEnable)
            {
                m_jumpEnable = false;
                bJump = false;
                SetState(CharacterState.JUMP_TAKEOFF);
            }
            else if (bDash)
            {
                SetState(CharacterState.DASH);
            }
            else if (m_nextDir != m_movingDir)
            {
                m_movingDir = m_nextDir;
            }

            if (m_currDeliverObj != null)
            {
                SetState(CharacterState.DELIVERING);
            }

            // A touch near the character uses the held item.
            if (OnTouched())
            {
                UseItem();
            }

            if (this.tag == "Player")
            {
                if (m_isPushing)
                {
                    if (animHandle.IsPlaying(m_animClip.Pushing.name) == false)
                    {
                        Animate(m_animClip.Pushing.name, 0.1f);
                    }

                    m_pushTimer += Time.deltaTime;

                    // Pushing for more than 5 seconds in one push session, with no loop reported
                    // yet, shows the reset hint once.
                    if (m_pushTimer > 5f && m_loopDetected == false)
                    {
                        m_loopDetected = true;
                        EventManager.Broadcast("LoadResetHintPanel", this.gameObject);
                    }
                }
                else if (animHandle.IsPlaying(m_animClip.Pushing.name))
                {
                    if (m_hammerObj == null)
                    {
                        int randIdx = UnityEngine.Random.Range(0, m_animClip.Run.Length);
                        Animate(m_animClip.Run[randIdx].name, 0.2f);
                    }
                    else
                    {
                        Animate(m_animClip.CarryHammer.name, 0.1f);
                    }
                }
                
            }

            if (m_runEatTimer > 0f)
            {
                m_runEatTimer -= Time.deltaTime;

                if (m_runEatTimer <= 0f)
                {
                    if (m_hammerObj == null)
                    {
                        Animate(m_animClip.Run[UnityEngine.Random.Range(0, m_animClip.Run.Length)].name, 0.1f);
                    }
                    else
                    {
                        Animate(m_animClip.CarryHammer.name, 0.1f);
                    }
                }
            }

            if (this.tag == "Player" && m_hammerBreakTimer <= 0f && animHandle.IsPlaying(m_animClip.HammerBreak.name))
            {
                Animate(m_animClip.Run[UnityEngine.Random.Range(0, m_animClip.Run.Length)].name, 0.2f);
            }

			break;
		case CharacterState.DELIVERING:
            // Returns to RUN once every deliver floor has been left. Until then, the direction and
            // speed come from the floor.
            if (m_currDeliverObj == null)
            {
                SetState(CharacterState.RUN);
            }


            if (m_runEatTimer > 0f)
            {
                m_runEatTimer -= Time.deltaTime;

                if (m_runEatTimer <= 0f)
                {
                    Animate(m_animClip.Idle.name, 0.1f);
                }
            }

            

			break;
		case CharacterState.DASH_AIR:

            // Velocity is replaced each frame by m_currDashSpeed for the length of the dash.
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
			else if(stateTimer > dashTime)
			{
				SetState(CharacterState.IDLE);
			}
		
		break;

        case CharacterState.CATCH:
        // Only the player moves on to LOSE and broadcasts OnPlayerDead. Other characters stay in
        // CATCH or HIT.
        if (this.tag == "Player" && stateTimer > hitTime)
        {
            SetState(CharacterState.LOSE);
            EventManager.Broadcast("OnPlayerDead", this.gameObject);
        }
        break;

	    case CharacterState.HIT:
		if (this.tag == "Player" && stateTimer > hitTime)
		{
            SetState(CharacterState.LOSE);
            EventManager.Broadcast("OnPlayerDead", this.gameObject);
		}
        break;
		
		case CharacterState.DIZZY:
			if(bHit)
			{
				SetState(CharacterState.HIT);
			}
			else if (stateTimer > dizzyTime)
			{
				SetState(CharacterState.IDLE);
			}
		
		break;
		
			default:
		break;
		}
        // Dash requests last one frame. The timer advances after the switch, so a state entered
        // this frame starts at 0.
        bDash = false;
        stateTimer += Time.deltaTime;
	}

    /// <summary>
    /// Uses currState, which is still the old state, for its exit sound and cleanup.
    /// </summary>
    void LeaveState(CharacterState _nextState)
    {
        if (m_Audio != null)
        {
            m_Audio.PlaySound(currState, false);
        }
        switch (currState)
        {
            case CharacterState.DASH:
            case CharacterState.DASH_AIR:
                break;
            case CharacterState.RUN:
                if (m_effectSmokeRun != null && m_effectSmokeRun.particleSystem != null)
                {
                    m_effectSmokeRun.particleSystem.Stop();
                }
                break;
            // Leaving death re-enables physics, broadcasts OnPlayerDead for the player or
            // OnEnemyDefeat for others, spawns the death effect, drops the held item and destroys
            // this game object.
            case CharacterState.FALL_DEAD:
                rigidbody.isKinematic = false;
                collider.enabled = true;
                if (this.CompareTag("Player"))
                {
                    EventManager.Broadcast("OnPlayerDead", this.gameObject);
                }
                else
                {
                    EventManager.Broadcast("OnEnemyDefeat", this.gameObject);
                    EventManager.SendObjectEvent(this.gameObject, "AudioWitch_Death", this.gameObject);
                }
                
                if (m_effectDead != null)
                {
                    Instantiate(m_effectDead, this.transform.position, m_effectDead.transform.rotation);
                }
                RemoveItem();
                Destroy(gameObject);
                break;   

            // Spring-jump cleanup is split: the collider returns when leaving JUMP_FALL, and the
            // flag and grid snapping return when leaving JUMP_LANDING.
            case CharacterState.JUMP_FALL:
                if (bSpecialJump)
                {
                    collider.enabled = true;
                }
                break;
            case CharacterState.JUMP_LANDING:
                if (bSpecialJump)
                {
                    bSpecialJump = false;
                    m_lockGrid = true;
                }
                break;
        }
    }
	
	bool CanEnterState(CharacterState _nextState)
	{
        if (_nextState == CharacterState.NONE)
            return false;

        return true;
	}
	
	/// <summary>
	/// The order is fixed: exit work for the old state, timer reset, entry work, then the new state
	/// is recorded. Setting the current state again re-runs both exit and entry.
	/// </summary>
	void SetState(CharacterState _nextState)
	{
        if (CanEnterState(_nextState))
        {
            LeaveState(_nextState);
			stateTimer = 0;
            EnterState(_nextState);
            currState = _nextState;
			m_debugState = currState.ToString();
        }
	}

    /// <summary>
    /// JUMP_TAKEOFF is not treated as jumping here.
    /// </summary>
    bool isJumpingState()
    {
        if (currState == CharacterState.JUMP_RISE)
            return true;

        if (currState == CharacterState.JUMP_FALL)
            return true;

        if (currState == CharacterState.JUMP_RISE)
            return true;

        if (currState == CharacterState.JUMP_LANDING)
            return true;

        return false;
    }

    /// <summary>
    /// Writes relative force along local Y, so a negative value pulls down while the body is
    /// upright.
    /// </summary>
    void SetGravity(float newGravity)
	{		
		if(myGravity)
		{
			myGravity.relativeForce = new Vector3(0, newGravity, 0);
		}
    }

    /// <summary>
    /// Reports the ConstantForce value when present, and the global physics gravity otherwise.
    /// </summary>
    float GetGravity()
    {
        if ((bool)myGravity)
        {
            return myGravity.relativeForce.y;
        }
        return Physics.gravity.y;
    }

    void SetNormalGravity()
    {
        SetGravity(normalGravity);
    }

    /// <summary>
    /// moveDir is a unit vector or zero, so this is true whenever a direction other than Stop is
    /// being followed.
    /// </summary>
    bool IsMoving()
    {
        return moveDir.magnitude > 0.1f;
    }

    Vector3 m_teleportPosition;
    /// <summary>
    /// Once set, no further arrows are recorded or checked until "PuzzleStart" clears it.
    /// </summary>
    bool m_loopDetected = false;
    /// <summary>
    /// Ids of arrows the player has passed, in order, read by CheckLoop.
    /// </summary>
    List<int> m_loopRecorder;

    bool EventGoDirection(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {   
        // Unrecognised strings leave m_nextDir as it was.
        string dirString = paramString;
        switch (dirString)
        {
            case "Right":
                m_nextDir = PuzzleDirection.Right;
                break;
            case "Down":
                m_nextDir = PuzzleDirection.Down;
                break;
            case "Left":
                m_nextDir = PuzzleDirection.Left;
                break;
            case "Up":
                m_nextDir = PuzzleDirection.Up;
                break; 
        }

        // A real change of direction needs origSource to be the arrow GameObject. Its position
        // becomes the lock point, and the lock timer restarts for m_forceLockTaketime.
        if (m_movingDir != m_nextDir)
        {
            GameObject arrow = origSource as GameObject;
            m_lockPosition = arrow.transform.position;
            m_forceLockTimer = 0f;
            m_prevDir = m_movingDir;
        }

        // paramBool forces an immediate turn in any state. Otherwise only RUN turns now, and other
        // states pick up m_nextDir later.
        if (paramBool || (currState == CharacterState.RUN && m_movingDir != m_nextDir))
        {
            m_movingDir = m_nextDir;

            // The run clip is re-chosen on a turn, except while the eating clip is still playing.
            if (m_runEatTimer <= 0f)
            {
                if (m_hammerObj == null)
                {
                    int randIdx = UnityEngine.Random.Range(0, m_animClip.Run.Length);
                    Animate(m_animClip.Run[randIdx].name, 0.2f);
                }
                else
                {
                    Animate(m_animClip.CarryHammer.name, 0.1f);
                }
            }
            
        }

        // paramEX[0] must be the arrow's int id when paramEX is given. Only the player records it.
        if (this.CompareTag("Player") && m_loopDetected == false && paramEX != null)
        {
            CheckLoop((int)paramEX[0]);
        }
             
        return true;
    }

    /// <summary>
    /// Only running, landing or falling characters react. The takeoff is pinned to the arrow
    /// position, and bJump is consumed later by RUN, FALL or JUMP_LANDING.
    /// </summary>
    bool EventArrowJump(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (currState == CharacterState.RUN || currState == CharacterState.JUMP_LANDING || currState == CharacterState.JUMP_FALL)
        {
            m_forceLockTimer = 0f;
            m_lockPosition = (origSource as GameObject).transform.position;
            bJump = true;

            if (this.CompareTag("Player") && m_loopDetected == false && paramEX != null)
            {
                CheckLoop((int)paramEX[0]);
            }
        }
        return true;
    }

    /// <summary>
    /// Appends the arrow id and finds its previous occurrence. The same id three times in a row,
    /// such as 7,7,7, counts as a loop. Otherwise the gap to the previous occurrence is a cycle
    /// length, and the entries before both copies must match. For 5,8,3,5,8,3 the previous 3 is at
    /// index 2 with length 3, and 8 and 5 match, so a loop is reported. For 8,3,5,8,3 the check
    /// runs off the start and nothing is reported.
    /// </summary>
    void CheckLoop(int currArrow)
    {
        m_loopRecorder.Add(currArrow);

        int prevId = -1;

        for (int i = m_loopRecorder.Count - 2; i >= 0; i--)
        {
            int back = m_loopRecorder[i];
            if (back == currArrow)
            {
                prevId = i;
                break;
            }
        }

        if (prevId != -1)
        {
            if (prevId == m_loopRecorder.Count - 2)
            {
                if (prevId - 1 >= 0)
                {
                    int back = m_loopRecorder[prevId - 1];
                    if (back == currArrow)
                    {   
                        m_loopDetected = true;
                        EventManager.Broadcast("LoadResetHintPanel", this.gameObject);
                    }
                }
                
            }
            else
            {
                // Cycle length: entries from just after the previous occurrence up to the newest.
                int myPos = m_loopRecorder.Count - prevId - 1;
                
                bool doSomething = true;

                for (int i = 1; i < myPos; i++)
                { 
                    // Compares the last cycle with the one ending at the previous occurrence,
                    // walking backwards. Running past the start of the history means no loop.
                    if ((prevId - i < 0) || (m_loopRecorder[prevId - i + myPos] != m_loopRecorder[prevId - i]))
                    {
                        doSomething = false;
                        break;
                    }
                }

                if (doSomething == true)
                {
                    m_loopDetected = true;
                    EventManager.Broadcast("LoadResetHintPanel", this.gameObject);
                }
            }
        }  
    }

    private Vector3 m_springTarget;

    /// <summary>
    /// paramEX[0] must be the landing point as a Vector3. The character goes straight to JUMP_RISE
    /// from any state, skipping takeoff. Without parameters nothing happens and false is returned.
    /// </summary>
    bool EventSpringJump(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (paramEX != null)
        {	
			m_springTarget = (Vector3)paramEX[0];
			bSpecialJump = true;
   			m_lockGrid = false;
            SetState(CharacterState.JUMP_RISE);
            return true;
        }
		return false;
	}

	/// <summary>
	/// The newest deliver floor becomes active. The list keeps earlier ones so leaving the newest
	/// falls back to them.
	/// </summary>
	void MessageDeliver(GameObject devObj)
    {
        m_deliverList.Add(devObj);
        m_currDeliverObj = devObj;
        m_deliverComp = devObj.GetComponent<DeliverFloor>();
    }

    /// <summary>
    /// List.Remove drops only the first matching entry. The most recently added remaining floor
    /// becomes active again.
    /// </summary>
    void MessageEndDeliver(GameObject devObj)
    {
        m_deliverList.Remove(devObj);
        if (m_deliverList.Count > 0)
        {
            m_currDeliverObj = m_deliverList[m_deliverList.Count - 1];
            m_deliverComp = m_currDeliverObj.GetComponent<DeliverFloor>();
        }
        else
        {
            m_currDeliverObj = null;
            m_deliverComp = null;
        }
    }


    /// <summary>
    /// Starts a push session: effect and push sound on, and the push timer reset so the 5-second
    /// hint counts from here.
    /// </summary>
    void MessageEnterPush()
    {
        print("enter pushing");
        m_isPushing = true;

        if (m_effectPushing != null && m_effectPushing.particleSystem != null)
        {
            m_effectPushing.particleSystem.Play(true);
        }

        EventManager.SendObjectEvent(this.gameObject, "AudioCharacter_Push", this.gameObject, true);
        m_pushTimer = 0;
    }

    void MessageExitPush()
    {
        print("exit pushing");
        m_isPushing = false;

        if (m_effectPushing != null && m_effectPushing.particleSystem != null)
        {
            m_effectPushing.particleSystem.Stop(true);
        }

        EventManager.SendObjectEvent(this.gameObject, "AudioCharacter_Push", this.gameObject, false);
    }

    /// <summary>
    /// Ignored while already teleporting. Otherwise the target is stored and the shrink phase
    /// starts.
    /// </summary>
    void MessageTeleport(Vector3 goPos)
    {
        if (currState != CharacterState.TELEPORT_IN && currState != CharacterState.TELEPORT_OUT)
        {
            m_teleportPosition = goPos;
            SetState(CharacterState.TELEPORT_IN);
        }
    }

    /// <summary>
    /// Non-player side of a catch. paramEX[0] is the catch position, which is levelled to this
    /// character's height before facing it, so the turn is only about Y.
    /// </summary>
    bool EventCatchPlayer(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Vector3 catchPos = (Vector3)paramEX[0];
        m_movingDir = PuzzleDirection.Stop;
        SetState(CharacterState.CATCH);
        m_lockGrid = false;
        catchPos.y = transform.position.y;
        transform.LookAt(catchPos, Vector3.up);

        EventManager.SendObjectEvent(this.gameObject, "AudioWitch_Laugh", this.gameObject);

        if (m_effectAngry != null && m_effectAngry.particleSystem != null)
        {
            m_effectAngry.particleSystem.Play(true);
        }
        return true;
    }

    /// <summary>
    /// A player who has already reached VICTORY cannot be caught.
    /// </summary>
    bool EventBeCaught(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (currState != CharacterState.VICTORY)
        {
            SetState(CharacterState.CATCH);
        }
        return true;
    }

    /// <summary>
    /// Dash is accepted only while running, and the request lasts one frame.
    /// </summary>
    void MessageDash()
    {
        if (currState == CharacterState.RUN)
        {
            bDash = true;
        }
    }

    /// <summary>
    /// Rotates the moving direction 90 degrees clockwise or counter-clockwise, only while running.
    /// Stop is left unchanged, and m_nextDir is not touched.
    /// </summary>
    void MessageRotate(bool bClockWise)
    {
        if (currState == CharacterState.RUN)
        {
            if (bClockWise)
            {
                switch (m_movingDir)
                {
                    case PuzzleDirection.Up:
                        m_movingDir = PuzzleDirection.Right;
                        break;
                    case PuzzleDirection.Right:
                        m_movingDir = PuzzleDirection.Down;
                        break;
                    case PuzzleDirection.Down:
                        m_movingDir = PuzzleDirection.Left;
                        break;
                    case PuzzleDirection.Left:
                        m_movingDir = PuzzleDirection.Up;
                        break;
                }

            }
            else
            {
                switch (m_movingDir)
                {
                    case PuzzleDirection.Up:
                        m_movingDir = PuzzleDirection.Left;
                        break;
                    case PuzzleDirection.Right:
                        m_movingDir = PuzzleDirection.Up;
                        break;
                    case PuzzleDirection.Down:
                        m_movingDir = PuzzleDirection.Right;
                        break;
                    case PuzzleDirection.Left:
                        m_movingDir = PuzzleDirection.Down;
                        break;
                }
            }
        }
    }

    //  Vector3 = (x,y,z) position => (currX, 0, currZ) grids
    Vector3 GetCurrentCenter()
    {
        // Rounds to the nearest cell by adding half a cell and truncating. With gridSize 15, x =
        // 22 gives cell 1 (centre 15) and x = 23 gives cell 2 (centre 30). Truncation goes toward
        // zero, so x = -10 maps to cell 0.
        Vector3 currPos = transform.position;
        int currGridX = (int)((currPos.x + gridSize / 2) / gridSize);
        int currGridZ = (int)((currPos.z + gridSize / 2) / gridSize);

        return gridSize * (new Vector3(currGridX, 0f, currGridZ));
    }
    
    /// <summary>
    /// Moves each chosen axis at most gridFixSpeed * deltaTime toward its cell centre, and snaps
    /// when within one step. Does nothing while grid snapping is off.
    /// </summary>
    void CenterPosition(bool centerX, bool centerZ)
    {
        if (!m_lockGrid) 
        {
            return;
        }

        float dist = gridFixSpeed * Time.deltaTime;

        if (centerX)
        {
            int currGridX = (int)((transform.position.x + gridSize / 2) / gridSize);
            // Corrects truncation toward zero for negative positions: x = -10 gives cell 0 from
            // the division, then is shifted to cell -1, centre -15.
            if (transform.position.x < ((-gridSize / 2)))
            {
                --currGridX;
            }
            float centerPosX = (currGridX) * gridSize;
            
            if (transform.position.x < (centerPosX - dist))
            {
                transform.position = new Vector3(transform.position.x + dist, transform.position.y, transform.position.z);
            }
            else if (transform.position.x > (centerPosX + dist))
            {
                transform.position = new Vector3(transform.position.x - dist, transform.position.y, transform.position.z);
            }
            else
            {
                transform.position = new Vector3(centerPosX, transform.position.y, transform.position.z);
            }
        }
        if (centerZ)
        {
            int currGridZ = (int)((transform.position.z + gridSize / 2) / gridSize);
            if (transform.position.z < ((-gridSize / 2)))
            {
                --currGridZ;
            }
            float centerPosZ = (currGridZ) * gridSize;
            if (transform.position.z < (centerPosZ - dist))
            {
                transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z + dist);
            }
            else if (transform.position.z > (centerPosZ + dist))
            {
                transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - dist);
            }
            else
            {
                transform.position = new Vector3(transform.position.x, transform.position.y, centerPosZ);
            }
        }
    }

    /// <summary>
    /// Order matters: platform offset first, then any deliver floor overrides both direction
    /// fields, then moveDir is built. Each moving direction also centres the cross axis, so the
    /// character stays on a grid line.
    /// </summary>
    void UpdateMovement()
    {
        moveDir = Vector3.zero;
		
		// can't move when KO
		if (currState == CharacterState.FALL_DEAD || currState == CharacterState.NO_LIFE)
		{
			return;
		}
        if (currState == CharacterState.VICTORY)
        {
            return;
        }

        transform.position = transform.position + m_movePlatform;
        m_movePlatform = Vector3.zero;

        // Puzzle Special Movement
        if (m_currDeliverObj != null)
        {
            m_movingDir = m_deliverComp.m_deliverDir;
            m_nextDir = m_deliverComp.m_deliverDir;
        }
        
        // During takeoff the body is held on the arrow position for up to m_forceLockTaketime
        // instead of moving.
        if (currState == CharacterState.JUMP_TAKEOFF)
        {
            if (m_forceLockTimer < m_forceLockTaketime)
            {
                m_forceLockTimer += Time.deltaTime;
                transform.position = m_lockPosition;
            }
        }
        else
        {
            if (m_movingDir == PuzzleDirection.Stop)
            {
                moveDir = new Vector3(0, 0, 0);
                CenterPosition(true, true);
            }
            else if (m_movingDir == PuzzleDirection.Right)
            {
                moveDir = new Vector3(1, 0, 0);
                CenterPosition(false, true);
            }
            else if (m_movingDir == PuzzleDirection.Up)
            {
                moveDir = new Vector3(0, 0, 1);
                CenterPosition(true, false);
            }
            else if (m_movingDir == PuzzleDirection.Left)
            {
                moveDir = new Vector3(-1, 0, 0);
                CenterPosition(false, true);
            }
            else
            {
                // Down, and any value not matched above, moves toward -Z.
                moveDir = new Vector3(0, 0, -1);
                CenterPosition(true, false);
            }
        }
        
        // For a short time after a turn, movement along the old direction is clamped at the arrow.
        // For example, after turning from Right at an arrow with x = 30, an x of 30.4 is set back
        // to 30.
        if (m_forceLockTimer < m_forceLockTaketime)
        {
            m_forceLockTimer += Time.deltaTime;
            Vector3 outPos = transform.position;
            if (m_prevDir == PuzzleDirection.Right)
            {
                if (transform.position.x > m_lockPosition.x)
                {
                    outPos.x = m_lockPosition.x;
                    transform.position = outPos;
                    return;
                }
            }

            if (m_prevDir == PuzzleDirection.Down)
            {
                if (transform.position.z < m_lockPosition.z)
                {
                    outPos.z = m_lockPosition.z;
                    transform.position = outPos;
                    return;
                }
            }

            if (m_prevDir == PuzzleDirection.Left)
            {
                if (transform.position.x < m_lockPosition.x)
                {
                    outPos.x = m_lockPosition.x;
                    transform.position = outPos;
                    return;
                }
            }

            if (m_prevDir == PuzzleDirection.Up)
            {
                if (transform.position.z > m_lockPosition.z)
                {
                    outPos.z = m_lockPosition.z;
                    transform.position = outPos;
                }
            }
        }
	}

    /// <summary>
    /// Moves by rigidbody.MovePosition rather than velocity. On a deliver floor the floor's speed
    /// replaces moveSpeed * (1 + speedBuf).
    /// </summary>
    void DoSteering()
    {
        Vector3 antiGrav = currVelocity;
        antiGrav.y = 0;
        Vector3 snapForce = transform.position;

        if (currState == CharacterState.DELIVERING)
        {
            snapForce += m_deliverComp.GetDeliverSpeed() * moveDir * Time.deltaTime;
        }
        else
        {
            snapForce += moveSpeed * (1f+ speedBuf) * moveDir * Time.deltaTime;
        }

        rigidbody.MovePosition(snapForce);
    }

    /// <summary>
    /// steeringMult chooses the motion mode: positive steers along moveDir, zero cancels horizontal
    /// velocity, and negative leaves velocity to physics for dashes, hits and spring jumps. Turning
    /// is off while dashing or hit.
    /// </summary>
    void UpdateMotionControl()
    {
        float turnMult = 1f;
        float steeringMult = 1f;
        
        switch (currState)
        {
            case CharacterState.IDLE:
            case CharacterState.JUMP_TAKEOFF:
            case CharacterState.FALL_DEAD:
            case CharacterState.TELEPORT_IN:
            case CharacterState.TELEPORT_OUT:
                
            // IDLE, takeoff, death and teleport states fall through to here and get zero steering.
            case CharacterState.DIZZY:
                steeringMult = 0.0f;
                break;
            case CharacterState.DASH:
            case CharacterState.DASH_AIR:
            case CharacterState.HIT:
                turnMult = 0;
                steeringMult = -1;
                break;
            default:
                if (bSpecialJump == true)
                {
                    steeringMult = -1;//Apply special jump motion
                }
                break;
        }

        //  Apply Velocity towards given direction
        if (steeringMult > 0f)
        {
            DoSteering();
        }
        else if (steeringMult == 0f)
        {
            // Velocity is not written on a kinematic body.
            if (!rigidbody.isKinematic)
            {
                Vector3 newVel = currVelocity;
                newVel.x = newVel.z = 0;
                rigidbody.velocity = newVel;
            }
        }
		
        //  Always turn towards movement direction
        if (IsMoving() && turnMult > 0)
        {
            TurnToward(moveDir, turnAngleSpeed, turnMult);
        }
		
		
        // Clamps X to [-gridSize, mapWidth * gridSize] and Z to [-gridSize, mapLength * gridSize].
        // With gridSize 15 and width 5, X stays in [-15, 75]. Reaching a bound while running
        // counts as a hit.
        Vector3 pos = rigidbody.position;

        if (rigidbody.position.x < -gridSize)
        {
            pos.x = -gridSize;
            if(currState == CharacterState.RUN)
				bHit = true;
        }
        else if (rigidbody.position.x > m_mapWidth * gridSize)
        {
            pos.x = m_mapWidth * gridSize;
            if (currState == CharacterState.RUN)
                bHit = true;

        }

        if (rigidbody.position.z < -gridSize)
        {
            pos.z = -gridSize;
            if (currState == CharacterState.RUN)
                bHit = true;
        }

        else if (rigidbody.position.z > m_mapLength * gridSize)
        {
            pos.z = m_mapLength * gridSize;

            if (currState == CharacterState.RUN)
                bHit = true;
        }

        rigidbody.MovePosition(pos);
        
        // Cell indices use the same rounding as GetCurrentCenter. m_prevGrid changes only when the
        // cell changes, so it always holds the last different cell.
        iVector2 rightGrid = new iVector2(-1, -1);
        rightGrid.x = (int)((transform.position.x + gridSize / 2) / gridSize);
        rightGrid.y = (int)((transform.position.z + gridSize / 2) / gridSize);
        if (rightGrid.x != m_currGrid.x || rightGrid.y != m_currGrid.y)
        {
            m_prevGrid = new iVector2(m_currGrid.x, m_currGrid.y);
            m_currGrid = new iVector2(rightGrid.x, rightGrid.y);
        }
    }
	
    /// <summary>
    /// Turns about Y by at most angleFactor * angleSpeed * deltaTime degrees, toward the side where
    /// the target lies relative to the right vector. At 800 degrees per second and 0.02 s frames, a
    /// 90-degree turn takes five 16-degree steps and then a final 10.
    /// </summary>
    void TurnToward(Vector3 dir, float angleSpeed, float angleFactor)
    {
        Vector3 targetDir = dir;
		targetDir.y = 0;
		targetDir.Normalize();
   		Vector3 myFront = transform.localToWorldMatrix.GetColumn(2);
		myFront.y = 0;
		myFront.Normalize();
		float angleWay = 1;
		
		Vector3 myRight = transform.localToWorldMatrix.GetColumn(0);
		myRight.y = 0;
		myRight.Normalize();
		if (Vector3.Dot(targetDir, myRight) < 0)
		{
			angleWay = -1;
		}

        float fullTurnAngle = Vector3.Angle(myFront, targetDir);
        float currTurnAngle = angleFactor * angleSpeed * Time.deltaTime;
        if (fullTurnAngle < currTurnAngle)
        {
            transform.Rotate(new Vector3(0, angleWay * fullTurnAngle, 0));
        }
        else
        {
            transform.Rotate(new Vector3(0, angleWay * currTurnAngle, 0));

        }
    }

    /// <summary>
    /// Hits only the "Ground" and "MovingGround" layers. Any hit also re-enables jumping.
    /// </summary>
    bool GroundTest()
    {
        RaycastHit hit;
		Vector3 rayStart = transform.position + new Vector3(0, 1.5f, 0);
        Vector3 down = transform.TransformDirection(Vector3.down);
        if (Physics.Raycast(rayStart, down, out hit, groundRayLength, (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("MovingGround"))))
        {
            m_jumpEnable = true;
            return true;
        }
		return false;
    }

    [System.NonSerialized] Vector3 currVelocity;    
    iVector2 m_prevGrid;
    iVector2 m_currGrid;

    /// <summary>
    /// Ignored while already hit or after VICTORY has made the character invincible. Otherwise it
    /// requests HIT for the next state update.
    /// </summary>
    void OnDamageEvent(DamageEvent de)
    {
        if (currState != CharacterState.HIT && m_bInvincible == false)
        {
            bHit = true;
        }
    }    


    /// <summary>
    /// Only one hammer at a time: a second pick returns false. origSource must be the hammer
    /// GameObject, which is parented to the carry root.
    /// </summary>
    bool EventOnPickHammer(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (m_hammerObj == null)
        {
            GameObject hammerObj = origSource as GameObject;
            m_hammerObj = hammerObj;
            m_hammerObj.transform.parent = m_hammerCarryRoot.transform;

            if (currState == CharacterState.RUN)
            {
                Animate(m_animClip.CarryHammer.name, 0.1f);
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// With a hammer, plays the break clip and arms the timer after which UpdateState destroys the
    /// hammer. Without one, returns false.
    /// </summary>
    bool EventOnCrateBoxEnter(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (m_hammerObj != null)
        {
            m_hammerBreakTimer = m_animClip.HammerBreak.length;
            Animate(m_animClip.HammerBreak.name, 0.1f);
            return true;
        }
        else
        {
            return false;
        }
    }



    /// <summary>
    /// Only the first item is kept while one is held. The item is told it was picked up.
    /// </summary>
    void MessageGetItem(GameObject itemObj)
    {
        if (m_powerItem == null)
        {
            m_powerItem = itemObj;
            itemObj.SendMessage("MessagePickuped");
        }
        
	}
	
	/// <summary>
	/// intensity acts as a radius: every object tagged "Pickup" within that distance is sent
	/// MessageMagnet with this character.
	/// </summary>
	void CallMagnet(float intensity)
    {
        GameObject[] twinkles = GameObject.FindGameObjectsWithTag("Pickup");
        foreach (GameObject curr in twinkles)
        {
            if (Vector3.Distance(transform.position, curr.transform.position) < intensity)
            {
                curr.SendMessage("MessageMagnet", this.gameObject);
            }
        }  
    }

    /// <summary>
    /// Applies the held item's effect, then spends one stock. At zero or below the item is
    /// destroyed, and the held reference then compares equal to null, which frees the slot.
    /// </summary>
    void UseItem()
    {
        if (m_powerItem != null)
        {
            PowerItem scriptPowerItem = m_powerItem.GetComponent<PowerItem>();
            
            switch (scriptPowerItem.m_itemType)
            {
                case ItemType.Magnet:
                    CallMagnet(scriptPowerItem.m_intensity);
                    break;
                case ItemType.Backward:
                    MessageBackward();
                    break;
            }

            scriptPowerItem.m_stock--;

            if (scriptPowerItem.m_stock <= 0)
            {
                Destroy(m_powerItem);
            }

            APAnalytics.LogLevelUseTouchItem(Application.loadedLevelName, scriptPowerItem.m_itemType.ToString());
        }
    }
	
    void AddAttach(GameObject obj)
    {
        attachList.Add(obj);
    }

    /// <summary>
    /// Stores a one-frame offset for UpdateMovement and stops grid snapping until
    /// MessageLeavePlatform restores it.
    /// </summary>
    void MoveByPlatform(Vector3 deltaPos)
    {
        m_movePlatform = deltaPos;
        m_lockGrid = false;
    }

    void MessageLeavePlatform()
    {
        m_lockGrid = true;
    }

    void StepOnPlatform()
    {
        m_lockGrid = false;
    }

    public Collider m_attackCollider;

    /// <summary>
    /// First removes destroyed entries, stepping the index back after each removal so none is
    /// skipped. Then it spreads the rest evenly on a ring: 3 objects sit at 0, 120 and 240 degrees,
    /// while 2 objects get a half-step offset to 90 and 270. Each moves 40% of the way toward its
    /// slot per frame.
    /// </summary>
    void UpdateAttach()
    {
        int num = attachList.Count;
        for (int i = 0; i < num; i++)
        {
            if (attachList[i] == null)
            {
                attachList.RemoveAt(i);
                num--;
                i--;
            }
        }
        num = attachList.Count;
        for (int i = 0; i < num; i++)
        {
            Vector3 target = transform.position;
            target.y += m_AttachHeight;


            // Integer arithmetic: for 4 objects the step is 90 and the even-count offset is 45.
            float angle = (num > 0) ? ((360 * i) / num) : 0;
            if (num % 2 == 0)
            {
                angle += (360 / num) / 2;
            }

            Vector3 pushDir = new Vector3(0, 0, -m_AttachRadius);

            pushDir = Quaternion.AngleAxis(angle, Vector3.up) * pushDir;
            attachList[i].transform.position = Vector3.Lerp(attachList[i].transform.position, target + pushDir, 0.4f);
        }

        if (m_powerItem != null)
        {
            Vector3 itemTarget = transform.position;
            itemTarget.y += 5f;
            m_powerItem.transform.position = itemTarget;
        }
    }



    /// <summary>
    /// Sends a one-point damage event, with direction from this character to the other, to objects
    /// tagged "Destructible" or "Player".
    /// </summary>
    public void OnAttackTriggerEnter(Collider other)
    {
        if (other.CompareTag("Destructible") || other.CompareTag("Player"))
        {
            DamageEvent de;
            de = new DamageEvent();
            de.pos = this.transform.position;
            de.dir = other.transform.position - de.pos;
            de.damage = 1;

            other.gameObject.SendMessage("OnDamageEvent", de);
        }
    }

    public int GetKeyCount()
    {
        return attachList.Count;
    }

    /// <summary>
    /// Destroys up to the first n attached objects. They stay in the list until UpdateAttach finds
    /// them null and removes them.
    /// </summary>
    public void RemoveKey(int n)
    {
        for (int i = 0; i < attachList.Count && i < n; i++)
        {
            if (attachList[i] != null)
                Destroy(attachList[i]);
        }
    }
	
	public void RemoveItem()
	{
		if (m_powerItem != null)
		{
			Destroy(m_powerItem);
		}
	}
	
	/// <summary>
	/// Replies to the asking component's GameObject using the same event id, passing this component
	/// and charName.
	/// </summary>
	bool EventOnAskName(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        MonoBehaviour m = origSource as MonoBehaviour;
        if (m != null)
        { 
            GameObject go = m.gameObject;
            EventManager.SendObjectEvent(go, eventID, this, true, charName);
        }
        return true;
    }

    bool EventOnPlayerReachGoal(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        // Stops every direction, clears the started flag so IDLE stays idle, and enters IDLE.
        m_prevDir = m_movingDir = m_nextDir = PuzzleDirection.Stop;
        m_isStarted = false;
        SetState(CharacterState.IDLE);
        return true;
    }

    bool EventGamePlayRestart(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        SetState(CharacterState.IDLE);
        return true;
    }

    public iVector2 GetPrevGrid()
    {
        return m_prevGrid;
    }

    void MessageGoal()
    {
        SetState(CharacterState.VICTORY);
    }
	
	/// <summary>
	/// Only the player reacts, and only to objects tagged "Obstacle", by requesting HIT.
	/// </summary>
	void OnCollisionEnter(Collision col)
	{
        if (this.tag == "Player" && col.gameObject.tag == "Obstacle")
        {
            bHit = true;
        }
	}
	
	void OnCollisionStay(Collision col)
	{

	}
	
	void OnCollisionExit(Collision col)
	{

	}

    /// <summary>
    /// Set only on entering VICTORY here. It blocks OnDamageEvent.
    /// </summary>
    private bool m_bInvincible = false;

    void Update()
    {
        // Nothing runs while the game is paused by a time scale of zero.
        if (Time.timeScale == 0f)
            return;

        if (m_testAnimPlay)
        {
            m_testAnimPlay = false;
            m_testGoalObj.SetActive(true);
            Animate(m_testAnimName, 0.1f);
        }
        // Velocity is sampled before movement, and UpdateMotionControl uses this copy when zeroing
        // horizontal speed.
        currVelocity = rigidbody.velocity;
        
        UpdateMovement();
        
        // Grounding is refreshed after movement and before the state update, so states react to
        // this frame's contact.
        isGrounded = GroundTest();

        UpdateState();

        UpdateMotionControl();

        UpdateAttach();
    }
	
    /// <summary>
    /// Cross-fades to a clip by name and plays the audio keyed by that name. Does nothing without
    /// an Animation component.
    /// </summary>
    public void Animate(string clipName, float xfadeTime = .2f)
	{
        if (animHandle == null)
        {
            return;
        }

        animHandle.CrossFade(clipName, xfadeTime);

        if (m_Audio != null)
        {
            m_Audio.PlaySound(clipName, true);
        }
    }

    Vector2 touchBeginPos;
    float touchBeginTime;
    int m_ControlDir;
    int m_prevControlDir;


    private static Dictionary<string, int> fx;

    /// <summary>
    /// A clip in paramEX[0] is first registered under its own name so it can be cross-faded.
    /// Otherwise paramString is treated as the name of a clip already present. Returns false only
    /// when there is no Animation component.
    /// </summary>
    bool SetAnim(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (animHandle == null)
            return false;
        
        if (paramEX != null)
        {
            AnimationClip getClip = paramEX[0] as AnimationClip;

            if (getClip != null)
            {
                animHandle.AddClip(getClip, getClip.name);
                animHandle.CrossFade(getClip.name, 0.2f);
                if (m_Audio != null)
                {
                    m_Audio.PlaySound(getClip.name, true);
                }
                return true;
            }
            
        }
        animHandle.CrossFade(paramString, 0.2f);

        if (m_Audio != null)
        {
            m_Audio.PlaySound(paramString, true);
        }
        return true;
    }
}
