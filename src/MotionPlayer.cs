/*
 * Drives the player character of a grid puzzle as a state machine. Update calls UpdateState every
 * frame; the Run, Push and jump states advance movement and, when a step finishes, call
 * ReachNextGrid, which commits m_nextGrid as the current cell, applies its arrow, ground and goal
 * through CheckCurrGrid, then picks the following cell from m_direction and tests it with
 * CheckNextGrid. SetState runs the leave actions of the old state, then the enter actions of the
 * new one, and records it. Handlers registered with Telmeno.EventManager in Awake start the run,
 * toggle cinematics, teleport, use skip tokens and track a following friend. The code also edits
 * the shared PuzzleGameF.Instance maps as it goes: it removes once-arrows, pickups and broken
 * boxes, and turns once-ground into holes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The static instance holds the single player. Grid, direction, animation and movement members
/// used here without a declaration, such as m_currGrid, m_animHandler and UpdatePosition, are
/// inherited from MotionObject.
/// </summary>
public class MotionPlayer : MotionObject {

    #region AnimObject
    /// <summary>
    /// Clip set filled in the Inspector. Run and IdleAction are indexed with Random.Range(0,
    /// Length), so each must hold at least one clip by the time it is used.
    /// </summary>
    [Serializable]
    public class MyAnimClip
    {
        public AnimationClip Idle;
        public AnimationClip[] IdleAction;

        public AnimationClip[] Run;
        /// <summary>
        /// Played over the run when a star or bonus item is picked up. m_restoreAnimTimer is set to
        /// its length so that RestoreAnimation brings a run clip back afterwards.
        /// </summary>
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
        /// <summary>
        /// Can be replaced at runtime by EventSetVictoryAnimation.
        /// </summary>
        public AnimationClip Victory;
        public AnimationClip Lost;
        public AnimationClip Costume;
        public AnimationClip SkipToken;
    }
    #endregion

    #region Variable
    /// <summary>
    /// String copy of m_currState, rewritten wherever SetState commits a state.
    /// </summary>
    public string m_debugState;

    #region StateVariable
    /// <summary>
    /// States entered only through SetState. UpdateState moves the timed ones on once m_stateTimer
    /// passes the matching taketime field.
    /// </summary>
    private enum MyState {
        None,
        Cinematic,          // 演出
        Idle,               // 待機
        Run,                // 移動
        Push,               // 推動
        Fall,               // 落下中
        Fall_Dead,
        Hit,                // 牆壁反彈
        Catch,
        Jump_Takeoff,
        Jump_Rising,
        Jump_Falling,
        Jump_Landing,
        Teleport_In,
        Teleport_Out,
        Victory,
        Lose,
        FriendLost,
        UseSkipToken,
    }
    /// <summary>
    /// Starts as None until Start sets Idle. SetState reads it as the state being left.
    /// </summary>
    private MyState m_currState = MyState.None;
    #endregion StateVariable



    #region AnimVariable
    public string m_myCharacterName;
    public MyAnimClip m_animClip;

    /// <summary>
    /// Receives audio object events such as "AudioRun" and "AudioPush". paramBool true starts a
    /// sound, and the leave actions in SetState send false to stop it.
    /// </summary>
    public GameObject m_audioEventHandler;

    #region EffectObject
    [Serializable]
    public class EffectList
    {
        public GameObject StartArrow;
        public GameObject RunSmoke;
        public GameObject JumpSmoke;

        public GameObject PushSweat;
        public GameObject HitWall;
        public GameObject FallFountain;
        public GameObject Cry;

        public GameObject PortalIn;
        public GameObject PortalOut;
        public GameObject UseSkip;
    }
    /// <summary>
    /// Most entries go to PlayEffect with true to start and false to stop. PortalIn and PortalOut
    /// are instantiated at grid positions instead.
    /// </summary>
    public EffectList m_effectList;
    #endregion EffectObject

    public GameObject m_pathHintPrefab;
    /// <summary>
    /// Spawned hint: the path hint in non-challenge "Stage01-" levels, the start arrow otherwise.
    /// It is destroyed at puzzle start, at the goal and on a skip token, and shown or hidden by
    /// cinematic and portrait-camera events.
    /// </summary>
    private GameObject m_goDirHint;

    public Transform m_hammerCarryRoot;
    /// <summary>
    /// Non-null while a hammer is carried. It lets the player break one BrokenBox, after which it
    /// is destroyed once the HammerBreak clip ends.
    /// </summary>
    private GameObject m_hammerObj;
    /// <summary>
    /// Counts down in UpdateState, and RestoreAnimation runs when it reaches zero or below. A value
    /// of zero or less means no restore is pending.
    /// </summary>
    public float m_restoreAnimTimer = 0f;

    /// <summary>
    /// Random range in seconds between idle actions. With (5, 10) the first action comes after 5 to
    /// 10 s of idling, and each later one after the previous clip's length plus another 5 to 10 s.
    /// </summary>
    public Vector2 m_idleActionDelay = new Vector2(5f, 10f);
    private float m_nextIdleActionTaketime = 0f;
    private float m_idleTimer = 0f;

    public float m_jumpTakeoffTaketime = 0.3f;
    public float m_jumpLandingTaketime = 0.3f;

    /// <summary>
    /// Time spent in Fall_Dead, Hit, Catch or FriendLost before Lose is entered.
    /// </summary>
    public float m_deathLoseTaketime = 1.2f;

    /// <summary>
    /// Duration of each of Teleport_In and Teleport_Out. It is also used to stretch the Teleport_In
    /// clip in CheckNextGrid.
    /// </summary>
    public float m_teleportTaketime = 0.2f;
    /// <summary>
    /// Pending portal exit as (grid x, grid z), with (-1, -1) meaning none. While it is set, the
    /// next Portal cell reached clears it instead of teleporting again, so the exit portal does not
    /// send the player straight back.
    /// </summary>
    private iVector2 m_teleportTarget = new iVector2(-1, -1);
    #endregion AnimVariable

    /// <summary>
    /// Seconds since the last state commit. Push re-entry skips the reset because SetState returns
    /// early.
    /// </summary>
    private float m_stateTimer = 0f;

    /// <summary>
    /// Arrow and special ids in the order they were stepped on, read by CheckLoop.
    /// </summary>
    private List<int> m_loopRecorder;
    /// <summary>
    /// Once true, CheckLoop stops recording and the reset-hint panel is not requested again.
    /// EventPuzzleStart sets it back to false.
    /// </summary>
    private bool m_isInLoop = false;

    /// <summary>
    /// Set when a portal is ahead while running or falling from a jump, and cleared when
    /// Teleport_Out is left. While set, Run entry plays Teleport_In, RunEat is skipped,
    /// RestoreAnimation keeps the current clip and Jump_Falling does not land.
    /// </summary>
    public bool m_isTeleporting = false;

    /// <summary>
    /// Set by the OnFriendLose event. Idle, Run and Push switch to FriendLost when they see it.
    /// </summary>
    private bool m_bFriendLost = false;
    /// <summary>
    /// True once a friend starts following. The goal only counts while it is true, and once-arrows
    /// are copied into m_mapSpecialArrow before removal.
    /// </summary>
    private bool m_bFriendFollowed = false;
    /// <summary>
    /// Keeps m_starCombo alive across one cell transition after a star or bonus item pickup.
    /// </summary>
    private bool m_starContinue = false;
    private int m_starCombo = 0;

    /// <summary>
    /// Guards the one-time capture of the rotation in EventEnterPortraitCamera.
    /// </summary>
    private bool m_bSetOrigRotation = false;
    private Vector3 m_origRotation = Vector3.zero;
    #endregion Variable

    public static MotionPlayer instance = null;
    /// <summary>
    /// Registers the singleton, derives the starting facing from the yaw, and subscribes every
    /// handler. OnDestroy removes the same list.
    /// </summary>
    public override void Awake() {
        if ( instance == null ) {
            instance = this;
        } else {
            Debug.LogError("Duplicated Main Player!");
            Destroy(this);
        }

        base.Awake();

        // Created here, before any listener is registered, so that CheckLoop always finds a list.
        m_loopRecorder = new List<int>();

        // 初始朝向
        int  y = ((int)transform.eulerAngles.y);
        // Brings the truncated yaw into 0 to 360. For example, -90 gives 360 - 90 = 270, which the
        // checks below map to Left.
        if( y < 0 ) {
            y = 360 - (-y % 360);
        } else if( y > 360 ) {
            y %= 360;
        }

        // Quadrants are centred on the axes: 0 to 44 and 315 to 360 face Up (+z), 45 to 134 Right
        // (+x), 135 to 224 Down (-z), and the rest Left (-x). These match the grid steps taken in
        // ReachNextGrid; a yaw of 90 faces Right and moves x++.
        if( y < 45 || (315 <= y && y <= 360) ) {
            m_direction = PuzzleDirection.Up;
        } else if( 45 <= y && y < 135 ) {
            m_direction = PuzzleDirection.Right;
        } else if( 135 <= y && y < 225 ) {
            m_direction = PuzzleDirection.Down;
        } else {
            m_direction = PuzzleDirection.Left;
        }

        // Event names must match the senders' strings exactly. Each listener added here is removed
        // in OnDestroy.
        Telmeno.EventManager.AddEventListener(gameObject, "PuzzleStart", EventPuzzleStart);
        Telmeno.EventManager.AddEventListener(gameObject, "CinmaticMode", OnCinematicMode);
        Telmeno.EventManager.AddEventListener(gameObject, "ExitCinmaticMode", OnExitCinematicMode);
        Telmeno.EventManager.AddEventListener(gameObject, "PlayAnimation", EventPlayAnim);
        Telmeno.EventManager.AddEventListener(gameObject, "GamePlayRestart", EventGamePlayRestart);
        Telmeno.EventManager.AddObjectEventListener(gameObject, "TeleTo", EventTeleTo);
        Telmeno.EventManager.AddObjectEventListener(gameObject, "UseSkipToken", EventUseSkipToken);

        Telmeno.EventManager.AddEventListener(gameObject, "OnFriendLose", EventOnFriendLose);
        Telmeno.EventManager.AddObjectEventListener(gameObject, "OnCatch", EventOnCatch);
        Telmeno.EventManager.AddObjectEventListener(gameObject, "FollowByFriend", EventFollowByFriend);
        Telmeno.EventManager.AddObjectEventListener(gameObject, "SetVictoryAnimation", EventSetVictoryAnimation);

        Telmeno.EventManager.AddEventListener(gameObject, "EditorStartPlay", EventEditorStartPlay);
        Telmeno.EventManager.AddEventListener(gameObject, "EnterPortraitCamera", EventEnterPortraitCamera);

    }

    /// <summary>
    /// Unregisters every listener Awake added, after clearing the singleton and the loop record.
    /// </summary>
    public override void OnDestroy() {
        instance = null;
        m_loopRecorder.Clear();
        base.OnDestroy();
        Telmeno.EventManager.RemoveEventListener(gameObject, "PuzzleStart", EventPuzzleStart);
        Telmeno.EventManager.RemoveEventListener(gameObject, "CinmaticMode", OnCinematicMode);
        Telmeno.EventManager.RemoveEventListener(gameObject, "ExitCinmaticMode", OnExitCinematicMode);
        Telmeno.EventManager.RemoveEventListener(gameObject, "PlayAnimation", EventPlayAnim);
        Telmeno.EventManager.RemoveEventListener(gameObject, "GamePlayRestart", EventGamePlayRestart);
        Telmeno.EventManager.RemoveObjectEventListener(gameObject, "TeleTo", EventTeleTo);
        Telmeno.EventManager.RemoveObjectEventListener(gameObject, "UseSkipToken", EventUseSkipToken);
        Telmeno.EventManager.RemoveEventListener(gameObject, "OnFriendLose", EventOnFriendLose);
        Telmeno.EventManager.RemoveObjectEventListener(gameObject, "OnCatch", EventOnCatch);
        Telmeno.EventManager.RemoveObjectEventListener(gameObject, "FollowByFriend", EventFollowByFriend);
        Telmeno.EventManager.RemoveObjectEventListener(gameObject, "SetVictoryAnimation", EventSetVictoryAnimation);
        Telmeno.EventManager.RemoveEventListener(gameObject, "EditorStartPlay", EventEditorStartPlay);
        Telmeno.EventManager.RemoveEventListener(gameObject, "EnterPortraitCamera", EventEnterPortraitCamera);
    }

    #region Unity Functions
    /// <summary>
    /// Spawns the direction hint only when a PuzzleGameF exists, then settles in Idle.
    /// EventEditorStartPlay calls this method again.
    /// </summary>
    public override void Start() {
        base.Start();

        if( PuzzleGameF.Instance != null ) {
            // 依照活動關卡特性不同決定顯示哪一種離開箭頭
            if( !GlobalValue.challengeFlag && Application.loadedLevelName.Contains("Stage01-") ) {
                // The path hint keeps the prefab's own position, while the start arrow is placed
                // at the player's position and rotation.
                m_goDirHint = (GameObject)Instantiate(m_pathHintPrefab);
            } else {
                m_goDirHint = (GameObject)Instantiate(m_effectList.StartArrow, transform.position, transform.rotation);
            }
        }

        SetState(MyState.Idle);
    }

    /// <summary>
    /// SetState(Run) has to come before ReachNextGrid. CheckNextGrid only allows pushing and portal
    /// entry in Run-like states, and ReachNextGrid treats the cell in m_nextGrid as reached and
    /// chooses the first step from m_direction.
    /// </summary>
    bool EventPuzzleStart(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
        m_gridTimer = 0f;

        m_isInLoop = false;
        if( m_goDirHint != null ) {
            Destroy(m_goDirHint);
        }

        SetState(MyState.Run);
        ReachNextGrid();
        return true;
    }

    /// <summary>
    /// Appends the id, then looks back for its most recent earlier occurrence. A loop is declared
    /// when the ids between the two occurrences repeat the same number of ids before the earlier
    /// one. With A B C A B C, the last C finds start 2 and distance 3, then compares B with B and A
    /// with A and reports a loop. The same id twice in a row gives distance 1, so the compare loop
    /// never runs and the result is a loop at once.
    /// </summary>
    void CheckLoop(int arrowId) {
        if( !m_isInLoop ) {
            m_loopRecorder.Add(arrowId);

            int start = -1;
            for( int index = m_loopRecorder.Count - 2;index >= 0;index-- ) {
                if( m_loopRecorder[index] == arrowId ) {
                    start = index;
                    break;
                }
            }
            if( start != -1 ) {
                int distance = m_loopRecorder.Count - start - 1;
                bool result = true;
                for( int index = 1;index < distance;index++ ) {
                    // The start - index < 0 test stops the compare when the record does not reach
                    // back far enough, which counts as no loop yet.
                    if( start - index < 0 || m_loopRecorder[(start - index) + distance] != m_loopRecorder[start - index] ) {
                        result = false;
                        break;
                    }
                }

                if( result == true ) {
                    m_isInLoop = true;
                    Telmeno.EventManager.Broadcast("LoadResetHintPanel", gameObject, true, string.Empty, null, Vector2.zero);
                }
            }
        }
    }

    /// <summary>
    /// Applies the effects of the cell just reached, in this order: arrow, then ground, then
    /// element. Cells outside the map are ignored here.
    /// </summary>
    void CheckCurrGrid() {
        if( m_currGrid.x < 0 || m_currGrid.x >= m_gameComp.m_mapWidth || m_currGrid.z < 0 || m_currGrid.z >= m_gameComp.m_mapLength ) {
            return;
        }

        // ? arrow?
        if( m_currGrid.y == 0 && PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].arrowID != -1 ) {
            switch( PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].type ) {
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
                // The jump arrow keeps the current direction. m_isJumpDelay makes ReachNextGrid
                // hold the player on this cell for the takeoff, and the later resync call from
                // Jump_Rising skips re-checking it.
                case ArrowType.Jump:
                    SetState(MyState.Jump_Takeoff);
                    m_isJumpDelay = true;
                    break;
                default:
                    break;
            }
            CheckLoop(PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].arrowID);
            Telmeno.EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].obj, "ArrowOnTrigger", gameObject, true, string.Empty, null, Vector2.zero);
            // 一次性prop
            if( PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].isOnce ) {
                if( m_bFriendFollowed ) {
                    PuzzleGameF.Instance.m_mapSpecialArrow[m_currGrid.x, m_currGrid.z].arrowID = PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].arrowID;
                    PuzzleGameF.Instance.m_mapSpecialArrow[m_currGrid.x, m_currGrid.z].type = PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].type;
                }
                Destroy(PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].obj);
                PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].arrowID = -1;
                PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].isOnce = false;
                PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].isDefault = false;
                PuzzleGameF.Instance.m_mapArrow[m_currGrid.x, m_currGrid.z].type = ArrowType.Empty;
            }
        }

        // ? ground(地型)
        if( m_currGrid.y == 0 ) {
            switch( PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].type ) {
                // The once-ground becomes a Hole in the map after being stepped on.
                case GroundType.OnceGround:
                    Telmeno.EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].obj, "OnStepOver", gameObject, true, string.Empty, null, Vector2.zero);
                    PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].type = GroundType.Hole;
                    break;
                // A jump gear turns the player to its own direction and goes straight to
                // Jump_Rising without a takeoff. Because the state being left is not Jump_Takeoff,
                // no resync step happens.
                case GroundType.JumpGear:
                    m_direction = PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].obj.GetComponent<JumpGear>().GetDirection();
                    CheckLoop(PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].specialId);
                    Telmeno.EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].obj, "OnStepOver", gameObject, true, string.Empty, null, Vector2.zero);
                    SetState(MyState.Jump_Rising);
                    break;
                case GroundType.Portal:
                    // The first portal reached stores its target and starts teleporting. The exit
                    // portal, reached while the target is still set, only clears it.
                    if( m_teleportTarget.x == -1 || m_teleportTarget.y == -1) {
                        m_teleportTarget = PuzzleGameF.Instance.m_mapGround[m_currGrid.x, m_currGrid.z].portalTarget;
                        SetState(MyState.Teleport_In);
                    } else {
                        m_teleportTarget.x = m_teleportTarget.y = -1;
                    }
                    break;
            }
        }

        // ? element(物件)
        switch( PuzzleGameF.Instance.m_mapElement[m_currGrid.x, m_currGrid.z].type ) {
            case ElementType.Goal:
                if( m_currGrid.y == 0 ) {
                    // 如果沒有好友夥伴或者好友已經跟上
                    if( MotionFriend.instance == null || m_bFriendFollowed ) {
                        Telmeno.EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapElement[m_currGrid.x, m_currGrid.z].obj, "OnReachGoal", gameObject, true, m_myCharacterName, null, Vector2.zero);
                        if( m_hammerObj != null ) {
                            Destroy(m_hammerObj);
                        }
                        if( m_goDirHint != null ) {
                            Destroy(m_goDirHint);
                        }
                        SetState(MyState.Victory);
                    } else {
                        // 回報夥伴目前所在位置
                        Telmeno.EventManager.SendObjectEvent(MotionFriend.instance.gameObject, "OnReachGoal", gameObject, true, string.Empty, null, Vector2.zero);
                        SetState(MyState.FriendLost);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Looks at the cell about to be entered and may block the move by resetting m_nextGrid to
    /// m_currGrid. Cells outside the map are not examined.
    /// </summary>
    void CheckNextGrid() {
        if( m_nextGrid.x < 0 || m_nextGrid.x >= m_gameComp.m_mapWidth || m_nextGrid.z < 0 || m_nextGrid.z >= m_gameComp.m_mapLength ) {
            return;
        }

        bool isPushing = false;
        switch( PuzzleGameF.Instance.m_mapElement[m_nextGrid.x, m_nextGrid.z].type ) {
            case ElementType.PushingBox:
                // A box can only be pushed from Run, Push or Jump_Landing. In any other state,
                // such as mid-jump, the player is simply blocked.
                if( m_currState != MyState.Run && m_currState != MyState.Push && m_currState != MyState.Jump_Landing ) {
                    m_nextGrid = m_currGrid;
                } else {
                    Telmeno.EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapElement[m_nextGrid.x, m_nextGrid.z].obj, "OnPush", gameObject, true, string.Empty, new object[]{m_direction}, Vector2.zero);
                    
                    // The type is read again after OnPush. If the cell still holds a PushingBox,
                    // the box did not move, so the player stays on its cell and the hint panel is
                    // requested as a stuck case.
                    if( PuzzleGameF.Instance.m_mapElement[m_nextGrid.x, m_nextGrid.z].type == ElementType.PushingBox ) {
                        m_nextGrid = m_currGrid;
                        if( !m_isInLoop ) {
                            m_isInLoop = true;
                            Telmeno.EventManager.Broadcast("LoadResetHintPanel", gameObject, true, string.Empty, null, Vector2.zero);
                        }
                    }
                    SetState(MyState.Push);
                }
                // Set even when blocked, so a player already in Push does not drop back to Run
                // below.
                isPushing = true;
                break;
            case ElementType.BrokenBox:
                if( m_currState != MyState.Victory ) {
                    // The hammer is spent on one box: the map cell is cleared at once, and the
                    // hammer object is destroyed when the break clip ends, which is also when
                    // RestoreAnimation runs.
                    if( m_hammerObj != null ) {
                        Telmeno.EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapElement[m_nextGrid.x, m_nextGrid.z].obj, "OnBreak", gameObject, true, string.Empty, null, new Vector2(0.3f, 0.3f));
                        PuzzleGameF.Instance.m_mapElement[m_nextGrid.x, m_nextGrid.z].type = ElementType.None;
                        PuzzleGameF.Instance.m_mapElement[m_nextGrid.x, m_nextGrid.z].obj = null;
                        m_restoreAnimTimer = m_animClip.HammerBreak.length;
                        Destroy(m_hammerObj, m_animClip.HammerBreak.length);
                        PlayAnimation(m_animClip.HammerBreak, 0.1f, false);
                        m_hammerObj = null;
                    } else {
                        SetState(MyState.Hit);
                    }
                }
                break;
            case ElementType.NoisyBat:
                SetState(MyState.Hit);
                break;
            case ElementType.BounceWall:
                // Only sets the bounce flag inherited from MotionObject. The wall's special id
                // still takes part in loop detection.
                m_isWallBouncing = true;
                CheckLoop(PuzzleGameF.Instance.m_mapElement[m_nextGrid.x, m_nextGrid.z].specialId);
                break;
        }

        // pushing fail
        if( m_currState == MyState.Push && !isPushing ) {
            SetState(MyState.Run);
        }

        // ? ground(地型)
        switch( PuzzleGameF.Instance.m_mapGround[m_nextGrid.x, m_nextGrid.z].type ) {
            case GroundType.Portal:
                // The Teleport_In clip is stretched over the rest of the approach plus the
                // teleport time. For example, a 0.6 s clip with m_teleportTaketime 0.2 and
                // m_gridTaketime 0.4 plays at speed 0.6 / 0.6 = 1.
                if( m_currState == MyState.Run || m_currState == MyState.Jump_Falling ) {
                    m_animHandler[m_animClip.Teleport_In.name].speed = (m_animClip.Teleport_In.length / (m_teleportTaketime + m_gridTaketime));
                    PlayAnimation(m_animClip.Teleport_In, 0.1f, false);
                    m_isTeleporting = true;
                }
                break;
        }
    }

    /// <summary>
    /// 在前往下個Element的時候
    /// </summary>
    void ReachNextGrid() {
        iVector3 oldGrid = m_currGrid;
        m_currGrid = m_nextGrid;

        // When m_isJumpDelay is set on entry, this call is the resync from Jump_Rising: the same
        // cell is committed again without re-checking it, and the flag is cleared.
        if (!m_isJumpDelay) {
            CheckCurrGrid();

            // The star combo resets on every new cell unless a star or bonus item was picked up
            // on the previous one.
            if (m_starContinue) {
                m_starContinue = false;
            }
            else {
                m_starCombo = 0;
                Telmeno.EventManager.Broadcast("StarCombo", gameObject, true, string.Empty, new object[] { m_starCombo }, Vector2.zero);
            }
        } else {
            m_isJumpDelay = false;
        }

        // 準備往下個grid
        if( !m_isJumpDelay ) {
            switch( m_direction ) {
                case PuzzleDirection.Up:
                    m_nextGrid.z++;
                    break;
                case PuzzleDirection.Down:
                    m_nextGrid.z--;
                    break;
                case PuzzleDirection.Left:
                    m_nextGrid.x--;
                    break;
                case PuzzleDirection.Right:
                    m_nextGrid.x++;
                    break;
            }
            // Keeps the next cell at most one cell beyond each edge, so the player can step off
            // the map but never further. For example, with width 5 and x at 5 moving right, 6 is
            // clamped back to 5.
            if( m_nextGrid.z < -1 ) {
                m_nextGrid.z = -1;
            } else if( m_nextGrid.z > PuzzleGameF.Instance.m_mapLength ) {
                m_nextGrid.z = PuzzleGameF.Instance.m_mapLength;
            }
            if( m_nextGrid.x < -1 ) {
                m_nextGrid.x = -1;
            } else if( m_nextGrid.x > PuzzleGameF.Instance.m_mapWidth ) {
                m_nextGrid.x = PuzzleGameF.Instance.m_mapWidth;
            }
            CheckNextGrid();
        }
        // Sent on every transition, including the delayed jump one, with the old, current and next
        // cells in that order.
        Telmeno.EventManager.Broadcast("PlayerOnMove", gameObject, true, string.Empty, new object[]{oldGrid, m_currGrid, m_nextGrid}, Vector2.zero);

        m_gridTimer = 0f;
    }

    bool EventOnFriendLose(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
        m_bFriendLost = true;
        m_bFriendFollowed = false;
        return true;
    }

    /// <summary>
    /// Being caught is handled like the other losing states: the state times out into Lose.
    /// </summary>
    bool EventOnCatch(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
        SetState(MyState.Catch);
        return true;
    }

    bool EventFollowByFriend(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
        // The friend receives the current step timer, cell and direction in StartFollow, which is
        // enough to match the player's step.
        GameObject friend = origSource as GameObject;
        Telmeno.EventManager.SendObjectEvent(friend, "StartFollow", gameObject, true, string.Empty, new object[]{m_gridTimer, m_currGrid, m_direction}, Vector2.zero);
        m_bFriendFollowed = true;
        return true;
    }

    /// <summary>
    /// Expects the replacement clip in paramEX[0]. The clip is added to the animation component
    /// under its own name if missing, so that PlayAnimation can find it later.
    /// </summary>
    bool EventSetVictoryAnimation(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
        if( paramEX == null ) {
            return false;
        }

        AnimationClip victory = (AnimationClip)paramEX[0];
        if( m_animHandler[victory.name] == null ) {
            m_animHandler.AddClip(victory, victory.name);
        }
        m_animClip.Victory = victory;
        return true;
    }

    public iVector3 GetPosGrid() {
        return m_posGrid;
    }

    public iVector3 GetNextGrid() {
        return m_nextGrid;
    }

    public PuzzleDirection GetDirection() {
        return m_direction;
    }

    /// <summary>
    /// Collects the pickup on the cell being entered, once the position cell equals m_nextGrid. It
    /// is called every frame in the moving states, but clearing the map entry means each pickup is
    /// taken only once.
    /// </summary>
    void CheckItem() {
        if( m_posGrid.x < 0 || m_posGrid.x >= m_gameComp.m_mapWidth || m_posGrid.z < 0 || m_posGrid.z >= m_gameComp.m_mapLength ) {
            return;
        }
        if( m_posGrid.x != m_nextGrid.x || m_posGrid.z != m_nextGrid.z ) {
            return;
        }

        switch( PuzzleGameF.Instance.m_mapPickup[m_posGrid.x, m_posGrid.z].type ) {
            // A star raises the combo and keeps it alive for the next cell. For example, stars on
            // consecutive cells report combos 1 then 2, and a cell without a star or bonus item
            // resets the combo to 0 in ReachNextGrid.
            case PickupType.Star:
                Telmeno.EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapPickup[m_posGrid.x, m_posGrid.z].obj, "OnPickup", gameObject, true, string.Empty, null, Vector2.zero);
                PuzzleGameF.Instance.m_mapPickup[m_posGrid.x, m_posGrid.z].type = PickupType.None;
                PuzzleGameF.Instance.m_mapPickup[m_posGrid.x, m_posGrid.z].obj = null;
                m_starCombo++;
                m_starContinue = true;
                Telmeno.EventManager.Broadcast("PlayerGetStar", gameObject, true, string.Empty, new object[]{m_starCombo}, Vector2.zero);
                
                if( m_currState == MyState.Run && !m_isTeleporting ) {
                    PlayAnimation(m_animClip.RunEat, 0f, true);
                    m_restoreAnimTimer = m_animHandler[m_animClip.RunEat.name].length;
                }
                break;
            // A bonus item keeps the combo alive without raising it.
            case PickupType.BonusItem:
                Telmeno.EventManager.SendObjectEvent(PuzzleGameF.Instance.m_mapPickup[m_posGrid.x, m_posGrid.z].obj, "OnPickup", gameObject, true, string.Empty, null, Vector2.zero);
                PuzzleGameF.Instance.m_mapPickup[m_posGrid.x, m_posGrid.z].type = PickupType.None;
                PuzzleGameF.Instance.m_mapPickup[m_posGrid.x, m_posGrid.z].obj = null;
                m_starContinue = true;

                if( m_currState == MyState.Run && !m_isTeleporting ) {
                    PlayAnimation(m_animClip.RunEat, 0f, true);
                    m_restoreAnimTimer = m_animHandler[m_animClip.RunEat.name].length;
                }
                break;
            case PickupType.Hammer:
                // While a hammer is already carried, another hammer is left on the map.
                if( m_hammerObj == null ) {
                    m_hammerObj = PuzzleGameF.Instance.m_mapPickup[m_posGrid.x, m_posGrid.z].obj;
                    m_hammerObj.transform.parent = m_hammerCarryRoot.transform;

                    Telmeno.EventManager.SendObjectEvent(m_hammerObj, "OnPickup", gameObject, true, string.Empty, null, Vector2.zero);

                    if( m_currState == MyState.Run ) {
                        PlayAnimation(m_animClip.CarryHammer, 0.2f, false);
                    }
                    PuzzleGameF.Instance.m_mapPickup[m_posGrid.x, m_posGrid.z].type = PickupType.None;
                    PuzzleGameF.Instance.m_mapPickup[m_posGrid.x, m_posGrid.z].obj = null;
                }
                break;
        }
    }

    /// <summary>
    /// Leave actions for m_currState run first, then enter actions for nextState, and only then is
    /// nextState committed. Enter code can therefore still read the previous state.
    /// </summary>
    void SetState(MyState nextState) {
        // leaving state
        switch( m_currState ) {
            // Leaving a cinematic re-shows the hint. Entering a cinematic may hide it again below.
            case MyState.Cinematic:
                if( m_goDirHint != null ) {
                    m_goDirHint.SetActive(true);
                }
                break;
            case MyState.Run:
                Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioRun", gameObject, false, string.Empty, null, Vector2.zero);
                PlayEffect(m_effectList.RunSmoke, false);
                break;
            case MyState.Push:
                // Re-entering Push returns before anything else, so the push animation, sweat
                // effect, sound and m_stateTimer carry on.
                if( nextState == MyState.Push ) return;
                PlayEffect(m_effectList.PushSweat, false);
                Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioPush", gameObject, false, string.Empty, null, Vector2.zero);
                break;
            case MyState.Teleport_Out:
                // Leaving the teleport brings the player back to ground level and computes the
                // next step from the target cell, so the run continues from there. A state set
                // while resolving it wins over nextState.
                m_currGrid.y = m_nextGrid.y = m_posGrid.y = 0;
                // Setting None lets the check below detect whether ReachNextGrid set a state of
                // its own. A nested SetState also finds no leave actions for None.
                m_currState = MyState.None;
                ReachNextGrid();
                m_isTeleporting = false;
                if( m_currState != MyState.None ) return;
                // Restoring Teleport_Out lets Run entry see it and skip its clip choice, because
                // the Teleport_Out clip's restore timer will bring the run clip back.
                m_currState = MyState.Teleport_Out;
                break;
        }

        // entering state
        switch( nextState ) {
            case MyState.Cinematic:
                if( m_goDirHint != null ) {
                    // In non-challenge "Stage01-" levels the path hint stays visible during
                    // cinematics; other hints are hidden.
                    if( !GlobalValue.challengeFlag && Application.loadedLevelName.Contains("Stage01-") ) {
                        m_goDirHint.SetActive(true);
                    } else {
                        m_goDirHint.SetActive(false);
                    }
                }
                break;
            case MyState.Idle:
                m_idleTimer = 0f;
                m_nextIdleActionTaketime = UnityEngine.Random.Range(m_idleActionDelay.x, m_idleActionDelay.y);
                PlayAnimation(m_animClip.Idle, 0f, false);
                break;
            case MyState.Run:
                m_fallSpeed = 0f;
                // After a teleport the run clip is left to RestoreAnimation. While a portal is
                // ahead, the stretched Teleport_In clip plays instead of a run clip.
                if( m_currState != MyState.Teleport_Out ) {
                    if( m_isTeleporting ) {
                        PlayAnimation(m_animClip.Teleport_In, 0.1f, false);
                    } else if( m_hammerObj == null ) {
                        int chooseClip = UnityEngine.Random.Range(0, m_animClip.Run.Length);
                        PlayAnimation(m_animClip.Run[chooseClip], 0.2f, false);
                    } else {
                        PlayAnimation(m_animClip.CarryHammer, 0.2f, false);
                    }
                }
                Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioRun", gameObject, true, string.Empty, null, Vector2.zero);
                PlayEffect(m_effectList.RunSmoke, true);
                break;
            case MyState.Push:
                PlayAnimation(m_animClip.Pushing, 0.2f, false);
                PlayEffect(m_effectList.PushSweat, true);
                Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioPush", gameObject, true, string.Empty, null, Vector2.zero);
                break;
            case MyState.Fall:
                m_isFalling = true;
                Telmeno.EventManager.Broadcast("OnPlayerWillLose", gameObject, true, string.Empty, null, Vector2.zero);
                PlayAnimation(m_animClip.Fall, 0.2f, false);
                break;
            case MyState.Fall_Dead:
                Telmeno.EventManager.Broadcast("CameraShake", gameObject, true, string.Empty, null, Vector2.zero);
                Telmeno.EventManager.Broadcast("OnPlayerLose", gameObject, true, string.Empty, null, Vector2.zero);
                PlayAnimation(m_animClip.Fall_Dead, 0.2f, false);
                if( m_hammerObj != null ) {
                    Destroy(m_hammerObj);
                }
                PlayEffect(m_effectList.Cry, true);
                Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioCry", gameObject, true, string.Empty, null, Vector2.zero);
                // m_isFallWater chooses between the water fountain and a ground-hit effect. The
                // ground effect is skipped when EffectChooser returns null.
                if (!m_isFallWater)
                {
                    Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioHitGround", gameObject, true, string.Empty, null, Vector2.zero);
                    GameObject effect = EffectChooser.instance.GetHitGroundEffect();
                    if(effect != null)
                    {
                        PlayEffect(effect, true);
                    }
                }
                else
                {
                    Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioFallWater", gameObject, true, string.Empty, null, Vector2.zero);
                    PlayEffect(m_effectList.FallFountain, true);
                }
                break;
            case MyState.Hit:
                Telmeno.EventManager.Broadcast("CameraShake", gameObject, true, string.Empty, null, new Vector2(0.2f, 0.2f));
                Telmeno.EventManager.Broadcast("OnPlayerLose", gameObject, true, string.Empty, null, Vector2.zero);
                PlayAnimation(m_animClip.Hit, 0.2f, false);
                TurnToward(Vector3.zero, true);
                PlayEffect(m_effectList.Cry, true);
                PlayEffect(m_effectList.HitWall, true);
                Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioCry", gameObject, true, string.Empty, null, Vector2.zero);
                break;
            case MyState.Catch:
                Telmeno.EventManager.Broadcast("OnPlayerLose", gameObject, true, string.Empty, null, Vector2.zero);
                Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioCry", gameObject, true, string.Empty, null, Vector2.zero);
                PlayAnimation(m_animClip.Catch, 0.2f, false);
                PlayEffect(m_effectList.Cry, true);
                Vector3 pos = transform.position;
                // Snaps the player to ground height where it was caught.
                pos.y = 0f;
                transform.position = pos;
                break;

            case MyState.Jump_Takeoff:
                PlayAnimation(m_animClip.Jump_Takeoff, 0.1f, false);
                break;
            case MyState.Jump_Rising:
                // y = 1 marks the player as airborne, so CheckCurrGrid ignores arrows, ground and
                // the goal on the cells crossed during the jump.
                m_currGrid.y = m_nextGrid.y = m_posGrid.y = 1;
                m_isJumping = true;
                m_isFalling = false;
                PlayAnimation(m_animClip.Jump_Rising, 0.2f, false);
                Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioJump", gameObject, true, string.Empty, null, Vector2.zero);
                PlayEffect(m_effectList.JumpSmoke, true);

                // resync time
                if( m_currState == MyState.Jump_Takeoff ) {
                    m_currState = nextState;
                    m_debugState = m_currState.ToString();
                    m_stateTimer = 0f;
                    ReachNextGrid();
                    return;
                }
            break;
            case MyState.Jump_Falling:
                m_isFalling = true;
                PlayAnimation(m_animClip.Jump_Fall, 0.2f, false);
                break;
            case MyState.Jump_Landing:
                // Back at y = 0, so the landing cell's arrows, ground and goal apply.
                m_currGrid.y = m_nextGrid.y = m_posGrid.y = 0;
                m_isJumping = m_isFalling = false;
                PlayAnimation(m_animClip.Jump_Landing, 0.1f, false);
                Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioLanding", gameObject, true, string.Empty, null, Vector2.zero);
                break;

            case MyState.Teleport_In:
                // y = -1 keeps arrow and ground checks off while underground. The entry effect is
                // placed at grid times m_gridSize; for example, cell (3, 4) with size 2 gives (6,
                // 0, 8).
                m_currGrid.y = m_nextGrid.y = m_posGrid.y = -1;
                Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioPortal_In", gameObject, true, string.Empty, null, Vector2.zero);
                Instantiate(m_effectList.PortalIn, new Vector3(m_currGrid.x * PuzzleGameF.Instance.m_gridSize, 0f, m_currGrid.z * PuzzleGameF.Instance.m_gridSize), Quaternion.identity);
                break;
            case MyState.Teleport_Out:
                // Moves to the stored exit and makes it m_nextGrid. The following ReachNextGrid,
                // run when this state is left, then commits that cell and clears the target.
                if( m_teleportTarget.x != -1 && m_teleportTarget.y != -1 ) {
                    transform.position = new Vector3(m_teleportTarget.x * PuzzleGameF.Instance.m_gridSize, 0f, m_teleportTarget.y * PuzzleGameF.Instance.m_gridSize);
                    m_nextGrid.x = m_teleportTarget.x;
                    m_nextGrid.z = m_teleportTarget.y;
                    m_posGrid = m_nextGrid;
                    Instantiate(m_effectList.PortalOut, new Vector3(m_teleportTarget.x  * PuzzleGameF.Instance.m_gridSize, 0f, m_teleportTarget.y * PuzzleGameF.Instance.m_gridSize), Quaternion.identity);
                }
                Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioPortal_Out", gameObject, true, string.Empty, null, Vector2.zero);
                PlayAnimation(m_animClip.Teleport_Out, 0f, false);
                m_restoreAnimTimer = m_animClip.Teleport_Out.length;
                break;
            case MyState.Victory:
                PlayAnimation(m_animClip.Victory, 0.2f, false);
                break;
            case MyState.Lose:
                Telmeno.EventManager.Broadcast("OnPlayerDead", gameObject, true, string.Empty, null, Vector2.zero);
                break;
            case MyState.FriendLost:
                PlayAnimation(m_animClip.Lost, 0.2f, false);
                break;
            case MyState.UseSkipToken:
                PlayAnimation(m_animClip.SkipToken, 0.2f, false);
                m_restoreAnimTimer = m_animHandler[m_animClip.SkipToken.name].length;
                PlayEffect(m_effectList.UseSkip, true);
                break;
        }
        m_currState = nextState;
        m_debugState = m_currState.ToString();
        m_stateTimer = 0f;
    }

    /// <summary>
    /// Per-frame driver. It advances the timers and any pending animation restore, then runs the
    /// current state's logic, which may call SetState or ReachNextGrid.
    /// </summary>
    void UpdateState() {
        m_stateTimer += Time.deltaTime;

        // restore animation
        if( m_restoreAnimTimer > 0f ) {
            m_restoreAnimTimer -= Time.deltaTime;
            if( m_restoreAnimTimer <= 0f ) {
                RestoreAnimation();
            }
        }

        switch( m_currState ) {
            case MyState.Idle:
                m_idleTimer += Time.deltaTime;
                // The idle timer restarts after each action, so the next one waits for the clip's
                // length plus a new random delay. For example, with a 2 s clip and (5, 10), that
                // is 7 to 12 s.
                if( m_idleTimer > m_nextIdleActionTaketime ) {
                    int chooseClip = UnityEngine.Random.Range(0, m_animClip.IdleAction.Length);
                    PlayAnimation(m_animClip.IdleAction[chooseClip], 0.2f, false);

                    m_nextIdleActionTaketime = m_animClip.IdleAction[chooseClip].length + UnityEngine.Random.Range(m_idleActionDelay.x, m_idleActionDelay.y);
                    m_restoreAnimTimer = m_animClip.IdleAction[chooseClip].length;
                    m_idleTimer = 0f;
                }

                if( m_bFriendLost ) {
                    SetState(MyState.FriendLost);
                }
                break;
            case MyState.Run:
                CheckItem();
                // UpdatePosition returning true marks a finished step. The ground check then runs
                // after ReachNextGrid, on the updated cells.
                if( UpdatePosition() ) {
                    ReachNextGrid();
                }
                if( !CheckGround() ) {
                    SetState(MyState.Fall);
				} else if( m_bFriendLost ) {
				    SetState(MyState.FriendLost);
				}
                break;
            case MyState.Push:
                CheckItem();
                if( UpdatePosition() ) {
                    ReachNextGrid();
                }
                if( !CheckGround() ) {
                    SetState(MyState.Fall);
                } else if( m_bFriendLost ) {
                    SetState(MyState.FriendLost);
				}
                break;
            case MyState.Fall:
                // Movement continues while falling. Once m_isFalling has been cleared, the fall
                // has ended and the player dies.
                UpdatePosition();
                if( !m_isFalling ) {
                    SetState(MyState.Fall_Dead);
                }
                break;
            case MyState.Fall_Dead:
                if( m_stateTimer >= m_deathLoseTaketime ) {
                    SetState(MyState.Lose);
                }
                break;
            case MyState.Hit:
                if( m_stateTimer >= m_deathLoseTaketime ) {
                    SetState(MyState.Lose);
                }

                // During Hit the player sinks under m_fallGravity but never below m_groundLimit on
                // Normal ground, or below 0 on any other ground.
                m_fallSpeed += m_fallGravity * Time.deltaTime;
                Vector3 pos = transform.position;
                pos.y -= m_fallSpeed * Time.deltaTime;
                switch( PuzzleGameF.Instance.m_mapGround[m_posGrid.x, m_posGrid.z].type ) {
                    case GroundType.Normal:
                        if (pos.y < m_groundLimit) {
                            pos.y = m_groundLimit;
                        }
                        break;
                    default:
                        if( pos.y < 0f ) {
                            pos.y = 0f;
                        }
                        break;
                }
                transform.position = pos;
                break;

            case MyState.Catch:
                if( m_stateTimer >= m_deathLoseTaketime ) {
                    SetState(MyState.Lose);
                }
                break;

            // Jump
            case MyState.Jump_Takeoff:
                if( m_stateTimer >= m_jumpTakeoffTaketime ) {
                    SetState(MyState.Jump_Rising);
                }
                break;
            case MyState.Jump_Rising:
                CheckItem();
                if( UpdatePosition() ) {
                    // Jump_Falling is set before ReachNextGrid so that CheckNextGrid sees a
                    // falling state. This blocks pushing, but still allows a portal ahead.
                    SetState(MyState.Jump_Falling);
                    ReachNextGrid();
                }
                break;
            case MyState.Jump_Falling:
                CheckItem();
                if( UpdatePosition() ) {
                    if( !m_isTeleporting ) {
                        // Landing is set first so that y returns to 0 and CheckNextGrid sees
                        // Jump_Landing, where pushing is allowed.
                        SetState(MyState.Jump_Landing);
                        ReachNextGrid();
                    } else {
                        // Falling onto a portal lands without the landing state. The ReachNextGrid
                        // that follows meets the Portal ground and starts Teleport_In.
                        m_currGrid.y = m_nextGrid.y = m_posGrid.y = 0;
                        m_isJumping = m_isFalling = false;
                        ReachNextGrid();
                    }
                } else if( !CheckGround() ) {
                    m_isJumping = false;
                    SetState(MyState.Fall);
                }
                break;
            case MyState.Jump_Landing:
                CheckItem();
                if( m_stateTimer >= m_jumpLandingTaketime ) {
                    SetState(MyState.Run);
                }else if( !CheckGround() ) {
                    SetState(MyState.Fall);
                }
                break;

            case MyState.Teleport_In:
                // The teleport takes two phases of m_teleportTaketime each. Leaving Teleport_Out
                // for Run resumes walking from the exit cell.
                if( m_stateTimer > m_teleportTaketime ) {
                    SetState(MyState.Teleport_Out);
                }
                break;
            case MyState.Teleport_Out:
                if( m_stateTimer > m_teleportTaketime ) {
                    SetState(MyState.Run);
                }
                break;
            case MyState.Victory:
                // Called every frame while in Victory.
                TurnToward(Vector3.back, false);
                break;
            case MyState.FriendLost:
                if( m_stateTimer > m_deathLoseTaketime ) {
                    SetState(MyState.Lose);
                }
                break;
        }
    }

    /// <summary>
    /// Runs when m_restoreAnimTimer expires. It restores the base clip for Idle and Run, except
    /// during a teleport, and leaves the current clip playing in every other state.
    /// </summary>
    void RestoreAnimation() {
        switch( m_currState ) {
            case MyState.Idle:
                PlayAnimation(m_animClip.Idle, 0.2f, false);
                break;
            case MyState.Run:
                if( !m_isTeleporting ) {
                    if( m_hammerObj == null ) {
                        PlayAnimation(m_animClip.Run[UnityEngine.Random.Range(0, m_animClip.Run.Length)], 0.2f, false);
                    } else {
                        PlayAnimation(m_animClip.CarryHammer, 0.2f, false);
                    }
                }
                break;
            default:
                break;

        }
    }

    #endregion

    #region Event Handling
    bool OnCinematicMode(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
        SetState(MyState.Cinematic);
        return true;
    }

    bool OnExitCinematicMode(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
        SetState(MyState.Idle);
        return true;
    }

    /// <summary>
    /// Only a player in Run drops to Idle. Other states are kept.
    /// </summary>
    bool EventGamePlayRestart(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
        // 如果正在跑步中，通常玩家會很沮喪，所以主角會進入Idle狀態
        if( m_currState == MyState.Run ) {
            SetState(MyState.Idle);
        }
        return true;
    }

    /// <summary>
    /// Applies the effects of the cell given as three boxed ints (x, y, z) in paramEX, or of
    /// m_nextGrid when paramEX is null. Only m_currGrid changes; the transform and m_nextGrid stay
    /// where they are.
    /// </summary>
    bool EventTeleTo(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
        int x = m_nextGrid.x;
        int y = m_nextGrid.y;
        int z = m_nextGrid.z;
        if( paramEX != null ) {
            x = (int)paramEX[0];
            y = (int)paramEX[1];
            z = (int)paramEX[2];
        }
        m_currGrid.x = x;
        m_currGrid.y = y;
        m_currGrid.z = z;
        CheckCurrGrid();

        return true;
    }
    bool EventUseSkipToken(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
        TurnToward(Vector3.back, true);
        if( m_goDirHint != null ) {
            Destroy(m_goDirHint);
        }
        SetState(MyState.UseSkipToken);
        return true;
    }

    /// <summary>
    /// Runs Start again: the direction hint is spawned anew and the state returns to Idle.
    /// </summary>
    bool EventEditorStartPlay(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
        Start();
        return true;
    }

    bool EventEnterPortraitCamera(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
        // when enter portrait camera, face camera
        if( paramBool ) {
            if( !m_bSetOrigRotation ) {
                m_origRotation = transform.rotation.eulerAngles;
                m_bSetOrigRotation = true;
            }
            transform.rotation = Quaternion.Euler(new Vector3(m_origRotation.x, 180f, m_origRotation.z));
            if( m_goDirHint != null ) {
                m_goDirHint.SetActive(false);
            }
        } else {
            transform.rotation = Quaternion.Euler(m_origRotation);
            if( m_goDirHint != null ) {
                m_goDirHint.SetActive(true);
            }
        }

        return true;
    }

    /// <summary>
    /// Cross-fades over 0.2 s to a clip passed in paramEX[0], added under its own name, or to a
    /// clip named by paramString. The state stays the same, so the next restore or state change
    /// replaces this clip.
    /// </summary>
    bool EventPlayAnim(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
        if( m_animHandler == null ) {
            return false;
        }
        if( paramEX != null ) {
            AnimationClip clip = paramEX[0] as AnimationClip;
            m_animHandler.AddClip(clip, clip.name);
            m_animHandler.CrossFade(clip.name, 0.2f);
        } else {
            m_animHandler.CrossFade(paramString, 0.2f);
        }
        return true;
    }
    #endregion


    #region Update Setting
    /// <summary>
    /// With no argument the direction becomes PuzzleDirection.Stop.
    /// </summary>
    public void SetDirection(PuzzleDirection dir = PuzzleDirection.Stop) {
        m_direction = dir;
    }

    void Update() {
        UpdateState();
    }
    #endregion
}
