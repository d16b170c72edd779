/*
 * Drives a grid enemy that patrols the border of a rectangle spanned by its starting cell and a
 * path-vertex cell. It catches the player or friend when either shares its current cell, or the
 * cell it is moving into. Start derives the rectangle bounds and the first heading from the
 * object's yaw. Update calls UpdateState each frame, which acts on m_currState. SetState runs the
 * exit and entry actions for a state and restarts the shared state timer. Handlers registered in
 * Awake move the wolf into Shock, Hit or Idle, and a set challenge flag disables the whole object.
 */
using UnityEngine;
using Telmeno;

public class MotionPathWolf : MotionObject {
	public string m_debugState;

	/// <summary>
	/// Not read anywhere in this class.
	/// </summary>
	public Vector2 m_idleActionDelay = new Vector2(5f, 10f);
	/// <summary>
	/// Seconds spent in Fall_Dead or Hit before the Dead_Destroy state removes the object.
	/// </summary>
	public float m_deathTaketime = 1.2f;
	/// <summary>
	/// Inspector value only until the first Shock, which overwrites it with the Shock clip length.
	/// </summary>
	public float m_shockTaketime = 2.5f;

	private MyState m_currState;

	public MyAnimClip m_animClip;

	public GameObject m_pathVertex;
	/// <summary>
	/// Holds grid column in x and grid row (world z) in y. The pair (-1,-1) marks "not yet
	/// computed" for GetPathVertextGridIndex.
	/// </summary>
	private iVector2 m_pathGrid = new iVector2(-1, -1);
	private GridSystemTypes.DIRECTION m_originDirection = GridSystemTypes.DIRECTION.NO_DIRECTION;
	public GameObject m_audioEventHandler;

	public EffectList m_effectList;

	private iVector3 m_prevGrid;
	private float m_restoreAnimTimer = 0f;
	private float m_stateTimer = 0f;
	/// <summary>
	/// Bounds of the patrol rectangle, inclusive, in grid units. Top/bottom are rows (z) and
	/// left/right are columns (x).
	/// </summary>
	private int m_pathTop;
	private int m_pathBottom;
	private int m_pathLeft;
	private int m_pathRight;
	/// <summary>
	/// Set once by EventOnPlayerLose; afterwards CheckCatchPlayer always fails, though friends can
	/// still be caught.
	/// </summary>
	private bool m_bPlayerLose = false;
	private bool m_isDead = false;
	/// <summary>
	/// Flat index of the starting cell; -1 until Start runs.
	/// </summary>
	private int m_originIndex = -1;
	/// <summary>
	/// An explicit flat grid index for the path vertex, supplied through SetPathVertexToGrid; -1
	/// means derive it from m_pathVertex's position.
	/// </summary>
	private int m_pathToGridIndex = -1;

    public override void Awake()
    {
		// In challenge mode the wolf is switched off before registering any listener, which is why
		// OnDestroy checks the same flag.
		if (GlobalValue.challengeFlag)
		{
			this.gameObject.SetActive(false);
		}
		else
		{
			base.Awake();
			EventManager.AddEventListener(this.gameObject, "CinmaticMode", OnCinematicMode);
			EventManager.AddEventListener(this.gameObject, "ExitCinmaticMode", OnExitCinematicMode);
			EventManager.AddEventListener(this.gameObject, "GamePlayRestart", EventGamePlayRestart);
			EventManager.AddEventListener(this.gameObject, "PuzzleGameVictory", EventPlayerVictory);
			EventManager.AddEventListener(this.gameObject, "BatShockWave", EventOnShock);
			EventManager.AddEventListener(this.gameObject, "OnPlayerLose", EventOnPlayerLose);
			EventManager.AddEventListener(this.gameObject, "OnRunOver", EventOnRunOver);
			EventManager.AddEventListener(this.gameObject, "ElementListReady", OnElementListReady);
		}
    }

    public override void OnDestroy() 
    {
		// Unregisters only when Awake registered, mirroring its challenge-flag test.
		if (!GlobalValue.challengeFlag)
		{
			base.OnDestroy();
			EventManager.RemoveEventListener(this.gameObject, "CinmaticMode", OnCinematicMode);
			EventManager.RemoveEventListener(this.gameObject, "ExitCinmaticMode", OnExitCinematicMode);
			EventManager.RemoveEventListener(this.gameObject, "GamePlayRestart", EventGamePlayRestart);
			EventManager.RemoveEventListener(this.gameObject, "PuzzleGameVictory", EventPlayerVictory);
			EventManager.RemoveEventListener(this.gameObject, "BatShockWave", EventOnShock);
			EventManager.RemoveEventListener(this.gameObject, "OnPlayerLose", EventOnPlayerLose);
			EventManager.RemoveEventListener(this.gameObject, "OnRunOver", EventOnRunOver);
			EventManager.RemoveEventListener(this.gameObject, "ElementListReady", OnElementListReady);
		}
    }

    // Use this for initialization
    public override void Start() 
    {
		if (GlobalValue.challengeFlag)
			return;

		base.Start();

		// Must follow any SetPathVertexToGrid call, which has to happen before Start. Position
		// form rounds to the nearest cell, e.g. gridSize 2, x 3.2: (3.2+1)/2=2.1 → column 2. Index
		// form splits by map width, e.g. width 10, index 37 → column 7, row 3.
		if (m_pathToGridIndex == -1)
		{
			m_pathGrid.x = (int)((m_pathVertex.transform.position.x + PuzzleGameF.Instance.m_gridSize / 2f) / PuzzleGameF.Instance.m_gridSize);
			m_pathGrid.y = (int)((m_pathVertex.transform.position.z + PuzzleGameF.Instance.m_gridSize / 2f) / PuzzleGameF.Instance.m_gridSize);
		}
		else
		{
			m_pathGrid.x = m_pathToGridIndex % PuzzleGameF.Instance.m_mapWidth;
			m_pathGrid.y = m_pathToGridIndex / PuzzleGameF.Instance.m_mapWidth;
		}
		// m_pathGrid.y is compared with m_currGrid.z because the vertex's row is stored in y.
		// Taking min/max lets the vertex lie on either side of the start.
		m_pathTop = Mathf.Max(m_pathGrid.y, m_currGrid.z);
		m_pathBottom = Mathf.Min(m_pathGrid.y, m_currGrid.z);
		m_pathLeft = Mathf.Min(m_pathGrid.x, m_currGrid.x);
		m_pathRight = Mathf.Max(m_pathGrid.x, m_currGrid.x);

		// Row-major flat index: column plus row times map width.
		m_originIndex = m_currGrid.x + m_currGrid.z * PuzzleGameF.Instance.m_mapWidth;
		// Wraps yaw into 0..359, then picks the axis within 45 degrees. For example, 100 gives
		// Right/EAST and 200 gives Down/SOUTH.
		int angleY = (int)transform.eulerAngles.y;
		if (angleY < 0)
		{
			angleY = 360 - (-angleY % 360);
		}
		else if (angleY > 360)
		{
			angleY = angleY % 360;
		}
		if (angleY >= 315 || angleY < 45)
		{
			this.m_direction = PuzzleDirection.Up;
			//Up == NORTH
			m_originDirection = GridSystemTypes.DIRECTION.NORTH;
		}
		else if (angleY >= 45 && angleY < 135)
		{
			this.m_direction = PuzzleDirection.Right;
			//Right == EAST
			m_originDirection = GridSystemTypes.DIRECTION.EAST;
		}
		else if (angleY >= 135 && angleY < 225)
		{
			this.m_direction = PuzzleDirection.Down;
			//Down == SOUTH
			m_originDirection = GridSystemTypes.DIRECTION.SOUTH;
		}
		else
		{
			this.m_direction = PuzzleDirection.Left;
			//Left == WEST
			m_originDirection = GridSystemTypes.DIRECTION.WEST;
		}
		// Also rebroadcast from OnElementListReady, so the wolf is announced whether it starts
		// before or after that event.
		EventManager.Broadcast("AddElementTutorial", this.gameObject, true, "EnemyWolf");
		// A one-cell rectangle (vertex on the start cell) leaves nothing to patrol, so the wolf
		// stands still.
		if (m_pathTop == m_pathBottom && m_pathLeft == m_pathRight)
		{
			SetState(MyState.Idle);
		}
		else
		{
			SetState(MyState.Run);
		}
        
    }

    private bool CheckCatchPlayer(bool catchNext = true)
    {
        // After a loss the player can no longer be caught.
        if (m_bPlayerLose)
            return false;
        // Grid y is the vertical layer; a target on another layer is never caught. Otherwise it
        // matches the wolf's current cell or, when catchNext is set, the cell it is stepping into.
        iVector3 playerGrid = MotionPlayer.instance.GetPosGrid();
        if (playerGrid.y != m_posGrid.y)
            return false;
        if (playerGrid.x == m_posGrid.x && playerGrid.z == m_posGrid.z)
        {
            return true;
        }
        if (catchNext && playerGrid.x == m_nextGrid.x && playerGrid.z == m_nextGrid.z)
        {
            return true;
        }
        return false;
    }

    private bool CheckCatchFriend(bool catchNext = true)
    {
        // With no friend present, nothing can be caught here.
        if (MotionFriend.instance == null)
            return false;

        iVector3 playerGrid = MotionFriend.instance.GetPosGrid();
        if (playerGrid.y != m_posGrid.y)
            return false;
        if (playerGrid.x == m_posGrid.x && playerGrid.z == m_posGrid.z)
        {
            return true;
        }
        if (catchNext && playerGrid.x == m_nextGrid.x && playerGrid.z == m_nextGrid.z)
        {
            return true;
        }
        return false;
    }

	private void ReachNextGrid() 
	{
		// m_nextGrid still equals the new current cell after this swap, so the ±1 edits below step
		// one cell on from it.
		m_prevGrid = m_currGrid;
		m_currGrid = m_nextGrid;

		// Off the map: no turn or block checks, just restart the cell timer.
		if (m_currGrid.x < 0 || m_currGrid.x >= m_gameComp.m_mapWidth || m_currGrid.z < 0 || m_currGrid.z >= m_gameComp.m_mapLength)
		{
			m_gridTimer = 0;
			return;
		}

		// Walks the rectangle border: keep going until the edge row or column in the heading
		// direction, then turn along the perpendicular edge. Example with left 2, right 4, bottom
		// 1, top 3, starting at (2,1) heading Up: reaching (2,3) at top-left turns Right. (4,3)
		// turns Down, (4,1) turns Left, and back at (2,1) it turns Up.
		switch (m_direction)
		{
			case PuzzleDirection.Up:
				if (m_currGrid.z == m_pathTop)
				{
					// A single-column path has no sideways edge, so the wolf reverses instead.
					if (m_pathLeft == m_pathRight)
					{
						m_direction = PuzzleDirection.Down;
						m_nextGrid.z -= 1;
					}
					else if (m_currGrid.x == m_pathLeft)
					{
						m_direction = PuzzleDirection.Right;
						m_nextGrid.x += 1;
					}
					else
					{
						m_direction = PuzzleDirection.Left;
						m_nextGrid.x -= 1;
					}
				}
				else
				{
					m_nextGrid.z += 1;
				}
				break;
			case PuzzleDirection.Down:
				if (m_currGrid.z == m_pathBottom)
				{
					if (m_pathLeft == m_pathRight)
					{
						m_direction = PuzzleDirection.Up;
						m_nextGrid.z += 1;
					}
					else if (m_currGrid.x == m_pathLeft)
					{
						m_direction = PuzzleDirection.Right;
						m_nextGrid.x += 1;
					}
					else
					{
						m_direction = PuzzleDirection.Left;
						m_nextGrid.x -= 1;
					}
				}
				else
				{
					m_nextGrid.z -= 1;
				}
				break;
			case PuzzleDirection.Left:
				if (m_currGrid.x == m_pathLeft)
				{
					// A single-row path likewise just reverses.
					if (m_pathTop == m_pathBottom)
					{
						m_direction = PuzzleDirection.Right;
						m_nextGrid.x += 1;
					}
					else if (m_currGrid.z == m_pathTop)
					{
						m_direction = PuzzleDirection.Down;
						m_nextGrid.z -= 1;
					}
					else
					{
						m_direction = PuzzleDirection.Up;
						m_nextGrid.z += 1;
					}
				}
				else
				{
					m_nextGrid.x -= 1;
				}
				break;
			case PuzzleDirection.Right:
				if (m_currGrid.x == m_pathRight)
				{
					if (m_pathTop == m_pathBottom)
					{
						m_direction = PuzzleDirection.Left;
						m_nextGrid.x -= 1;
					}
					else if (m_currGrid.z == m_pathTop)
					{
						m_direction = PuzzleDirection.Down;
						m_nextGrid.z -= 1;
					}
					else
					{
						m_direction = PuzzleDirection.Up;
						m_nextGrid.z += 1;
					}
				}
				else
				{
					m_nextGrid.x += 1;
				}
				break;
			case PuzzleDirection.Stop:
				{
					// A Stop heading set by the block check below makes the wolf halt and idle on
					// its next arrival.
					m_nextGrid = m_currGrid;
					SetState(MyState.Idle);
				}
				break;
		}

		// A next cell off the map skips the element lookup, which indexes m_mapElement by that
		// cell.
		if (m_nextGrid.x < 0 || m_nextGrid.x >= m_gameComp.m_mapWidth || m_nextGrid.z < 0 || m_nextGrid.z >= m_gameComp.m_mapLength)
		{
			m_gridTimer = 0;
			return;
		}

		switch (PuzzleGameF.Instance.m_mapElement[m_nextGrid.x, m_nextGrid.z].type)
		{
			// These element types block the wolf. It heads back to the previous cell, and the
			// heading is recomputed from that step. For example, current (3,3) and previous (2,3)
			// give dx -1 and heading Left. A zero or non-adjacent difference gives Stop.
			case ElementType.BrokenBox:
			case ElementType.PushingBox:
			case ElementType.BounceWall:
			case ElementType.NoisyBat:
				m_nextGrid = m_prevGrid;
				int dx = m_nextGrid.x - m_currGrid.x;
				int dz = m_nextGrid.z - m_currGrid.z;
				if (dx == 0)
				{
					if (dz == 1)
					{
						m_direction = PuzzleDirection.Up;
					}
					else if (dz == -1)
					{
						m_direction = PuzzleDirection.Down;
					}
					else
					{
						m_direction = PuzzleDirection.Stop;
					}
				}
				else if (dz == 0)
				{
					if (dx == 1)
					{
						m_direction = PuzzleDirection.Right;
					}
					else if (dx == -1)
					{
						m_direction = PuzzleDirection.Left;
					}
					else
					{
						m_direction = PuzzleDirection.Stop;
					}
				}
				else
				{
					m_direction = PuzzleDirection.Stop;
				}
				break;
			default:
				break;
		}

		// Restarts the per-cell timer so the next step starts from zero.
		m_gridTimer = 0;
	}

	private void SetState(MyState nextState)
	{
		// Exit action: leaving Run turns off the running smoke, even when re-entering Run.
		switch (m_currState)
		{
			case MyState.Run:
				PlayEffect(m_effectList.RunSmoke, false);
				break;
			default:
				break;
		}

		// Entry actions; they run before m_currState changes, so code here still sees the old
		// state.
		switch (nextState)
		{
			case MyState.Idle:
				{
					PlayAnimation(m_animClip.Idle, 0f);
				}
				break;
			case MyState.Run:
				{
					// Clears any leftover fall speed before running again.
					m_fallSpeed = 0f;
					// Picks one of the Run clips at random. The array must hold at least one clip,
					// or the index is out of range.
					int index = UnityEngine.Random.Range(0, m_animClip.Run.Length);
					PlayAnimation(m_animClip.Run[index], 0.2f);
					PlayEffect(m_effectList.RunSmoke, true);
				}
				break;
			case MyState.Catch:
				{
					PlayAnimation(m_animClip.Catch, 0.2f);
					Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "Audio_Laugh", gameObject);
				}
				break;
			case MyState.Fall:
                {
					// Marks death at fall start so EventOnRunOver ignores the falling wolf.
					m_isDead = true;
					m_isFalling = true;
					PlayAnimation(m_animClip.Fall, 0.2f);
					Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "Audio_Death", gameObject);
				}
				break;
			case MyState.Fall_Dead:
			{
				// Effect is optional; a null result just skips it.
				GameObject obj = EffectChooser.instance.GetHitGroundEffect();
				if (obj != null)
				{
					PlayEffect(obj, true);
				}
				// Landing sound depends on whether the fall ended in water.
				if (!m_isFallWater)
				{
					Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioHitGround", this.gameObject);
				}
				else
				{
					Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "AudioFallWater", this.gameObject);
				}
				// Defeat is reported on landing rather than at fall start.
				EventManager.Broadcast("EnemyDefeat", this.gameObject);
				}
				break;
			case MyState.Dead_Destroy:
				PlayEffect(m_effectList.DeathSmoke, true);
				// Destroys this object; the wolf does nothing further after this state.
				Destroy(this.gameObject);
				break;
			case MyState.Hit:
				{
					PlayAnimation(m_animClip.Hit, 0.2f);
					// Death is set here too so repeated run-over events cannot re-enter Hit.
					m_isDead = true;
					EventManager.Broadcast("EnemyDefeat", this.gameObject);
					Telmeno.EventManager.SendObjectEvent(m_audioEventHandler, "Audio_Death", gameObject);
				}
				break;
			case MyState.Shock:
				PlayAnimation(m_animClip.Shock, 0.2f, true);
				// Shock lasts exactly one play of its clip.
				m_shockTaketime = m_animClip.Shock.length;
				// Hint goes on the wolf's cell at ground height (y 0), converting grid coordinates
				// back to world by gridSize.
				Vector3 hintPos = new Vector3(m_posGrid.x * PuzzleGameF.Instance.m_gridSize, 0f, m_posGrid.z * PuzzleGameF.Instance.m_gridSize);
				if (m_effectList.StopHint != null)
				{
					GameObject.Instantiate(m_effectList.StopHint, hintPos, Quaternion.identity);
				}
				if (m_effectList.StopEffect != null)
				{
					GameObject.Instantiate(m_effectList.StopEffect, transform.position, transform.rotation);
				}
				break;
		}

		// Recorded only after entry actions, and mirrored as text for inspection.
		m_currState = nextState;
		m_debugState = m_currState.ToString();

		// Every state change restarts the timer that Fall_Dead, Hit and Shock measure against.
		m_stateTimer = 0f;
	}

	private void UpdateState()
	{
		m_stateTimer += Time.deltaTime;
		// Counts down a pending restore and replays the current state's base clip when it expires.
		if (m_restoreAnimTimer > 0)
		{
			m_restoreAnimTimer -= Time.deltaTime;
			if (m_restoreAnimTimer <= 0)
			{
				RestoreAnimation();
			}
		}
		switch (m_currState)
		{
			case MyState.Idle:
				break;
			case MyState.Run:
				// Ground is tested every frame while running, so a missing floor under the wolf
				// starts a fall even mid-step.
				if (UpdatePosition())
				{
					ReachNextGrid();
				}
				if (!CheckGround())
				{
					SetState(MyState.Fall);
				}
				else
				{
					// Player is checked before friend, so if both are in reach only the player is
					// caught. The wolf faces its target on the horizontal plane before entering
					// Catch.
					if (CheckCatchPlayer())
					{
						EventManager.SendObjectEvent(MotionPlayer.instance.gameObject, "OnCatch", this.gameObject);
						Vector3 dir = MotionPlayer.instance.transform.position - this.transform.position;
						dir.y = 0;
						TurnToward(dir.normalized);
						SetState(MyState.Catch);
					}
                    else if (CheckCatchFriend())
                    {
                        EventManager.SendObjectEvent(MotionFriend.instance.gameObject, "OnCatch", this.gameObject);
                        Vector3 dir = MotionFriend.instance.transform.position - this.transform.position;
                        dir.y = 0;
                        TurnToward(dir.normalized);
                        SetState(MyState.Catch);
                    }
				}
				break;
			case MyState.Fall:
				//falling towards a grid without ground
				UpdatePosition();
				// Keeps moving while falling; lands once m_isFalling is cleared.
				if (!m_isFalling)
				{
					SetState(MyState.Fall_Dead);
				}
				break;
			case MyState.Fall_Dead:
				// Both death paths wait m_deathTaketime before removal.
				if (m_stateTimer >= m_deathTaketime)
				{
					SetState(MyState.Dead_Destroy);
				}
				break;
			case MyState.Hit:
				if (m_stateTimer >= m_deathTaketime)
				{
					SetState(MyState.Dead_Destroy);
				}
				break;
			case MyState.Shock:
				{
					// Next-cell checks are off here because a shocked wolf is not moving toward
					// another cell.
					if (CheckCatchPlayer(false))
					{
						EventManager.SendObjectEvent(MotionPlayer.instance.gameObject, "OnCatch", this.gameObject);
						Vector3 dir = MotionPlayer.instance.transform.position - this.transform.position;
						dir.y = 0;
						TurnToward(dir.normalized);
						SetState(MyState.Catch);
					}
					else if (CheckCatchFriend(false))
					{
						EventManager.SendObjectEvent(MotionFriend.instance.gameObject, "OnCatch", this.gameObject);
						Vector3 dir = MotionFriend.instance.transform.position - this.transform.position;
						dir.y = 0;
						TurnToward(dir.normalized);
						SetState(MyState.Catch);
					}
					else
					{
						// When the shock wears off, the wolf resumes as in Start: Idle on a
						// one-cell path, otherwise Run.
						if (m_stateTimer > m_shockTaketime)
						{
							SetState(m_pathTop == m_pathBottom && m_pathLeft == m_pathRight ? MyState.Idle : MyState.Run);
						}
					}
				}
				break;
		}
	}

	private void RestoreAnimation()
	{
		// Only Idle and Run have a base clip to go back to; other states keep their current
		// animation.
		switch (m_currState)
		{
			case MyState.Idle:
				{
					PlayAnimation(m_animClip.Idle, 0.2f);
				}
				break;
			case MyState.Run:
				{
					PlayAnimation(m_animClip.Run[UnityEngine.Random.Range(0, m_animClip.Run.Length)], 0.2f);
				}
				break;
			default:
				break;
		}
	}

	#region Event Handlers

	private bool OnCinematicMode(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		return true;
	}

	private bool OnExitCinematicMode(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		return true;
	}

	private bool EventGamePlayRestart( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		return true;
	}

	private bool EventPlayerVictory( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		// A falling or landed wolf finishes its death rather than idling at victory.
		if (m_currState != MyState.Fall && m_currState != MyState.Fall_Dead)
		{
			SetState(MyState.Idle);
		}
		return true;
	}

	private bool EventOnShock(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		// Only a standing or running wolf can be shocked; dying, caught or already shocked wolves
		// ignore it.
		if (m_currState == MyState.Idle || m_currState == MyState.Run)
		{
			SetState(MyState.Shock);
		}
		return true;
	}

	private bool EventOnRunOver(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		// Expects paramEX to hold the run-over cell as boxed ints: column at 0, row at 1. Returns
		// false when no data is given or the wolf is already dead.
		if (paramEX == null || m_isDead)
			return false;

		int evX = (int) paramEX[0];
		int evZ = (int) paramEX[1];
		// Hits only when the event's cell matches the wolf's current cell.
		if (evX == m_posGrid.x && evZ == m_posGrid.z)
		{
			SetState(MyState.Hit);
		}

		return true;
	}

	private bool OnElementListReady(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		EventManager.Broadcast("AddElementTutorial", this.gameObject, true, "EnemyWolf");
		return true;
	}
	private bool EventOnPlayerLose(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		// Only blocks further player catches; the current state is left unchanged.
		m_bPlayerLose = true;
		return true;
	}

	private bool EventPlayAnim(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (m_animHandler == null)
			return false;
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

	#endregion

	public int GetPathVertextGridIndex()
	{
		// Lets callers read the vertex index before Start, computing it from the vertex position
		// once if still unset.
		if (m_pathGrid.x == -1 && m_pathGrid.y == -1)
		{
			m_pathGrid.x = (int)((m_pathVertex.transform.position.x + PuzzleGameF.Instance.m_gridSize / 2f) / PuzzleGameF.Instance.m_gridSize);
			m_pathGrid.y = (int)((m_pathVertex.transform.position.z + PuzzleGameF.Instance.m_gridSize / 2f) / PuzzleGameF.Instance.m_gridSize);
		}
		// Same row-major index as used for the origin.
		int ret = m_pathGrid.x + m_pathGrid.y * PuzzleGameF.Instance.m_mapWidth;
		return ret;
	}

	public void SetPathVertexToGrid(int gridIndex)
	{
		// Read only in Start, so this must be called before Start to change the path.
		m_pathToGridIndex = gridIndex;
	}

	public int GetOriginIndex()
	{
		// Before Start the index is recomputed from the current position each call, without
		// caching.
		if (m_originIndex == -1)
		{
			int tX = (int)((this.gameObject.transform.position.x + PuzzleGameF.Instance.m_gridSize / 2f) / PuzzleGameF.Instance.m_gridSize);
			int tZ = (int)((this.gameObject.transform.position.z + PuzzleGameF.Instance.m_gridSize / 2f) / PuzzleGameF.Instance.m_gridSize);
			return tX + tZ * PuzzleGameF.Instance.m_mapWidth;
		}
		return m_originIndex;
	}

	public int GetOriginDirection()
	{
		// After Start, returns the stored direction; before it, falls back to 0-3 from the current
		// yaw, using the same sectors as Start.
		if (m_originDirection != GridSystemTypes.DIRECTION.NO_DIRECTION)
		{
			return (int)m_originDirection;
		}
		else
		{
			int angleY = (int)transform.eulerAngles.y;
			if (angleY < 0)
			{
				angleY = 360 - (-angleY % 360);
			}
			else if (angleY > 360)
			{
				angleY = angleY % 360;
			}
			if (angleY >= 315 || angleY < 45)
			{
				//Up == NORTH
				return 0;
			}
			else if (angleY >= 45 && angleY < 135)
			{
				//Right == EAST
				return 1;
			}
			else if (angleY >= 135 && angleY < 225)
			{
				//Down == SOUTH
				return 2;
			}
			else
			{
				//Left == WEST
				return 3;
			}
		}
	}

	void Update() 
	{
		// All per-frame behaviour goes through the state machine.
		UpdateState();
	}

	/// <summary>
	/// Clip sets assigned in the inspector. Run needs at least one entry; Shock's length sets the
	/// shock duration.
	/// </summary>
	[System.Serializable]
	public class MyAnimClip
	{
		public AnimationClip Idle;
		public AnimationClip[] IdleAction;
		public AnimationClip[] Run;
		public AnimationClip Fall;
		public AnimationClip Fall_Dead;
		public AnimationClip Hit;
		public AnimationClip Catch;
		public AnimationClip Shock;
	}

	/// <summary>
	/// Effect prefabs. StopHint and StopEffect may be left empty; Shock checks each for null before
	/// use.
	/// </summary>
	[System.Serializable]
	public class EffectList
	{
		public GameObject RunSmoke;
		public GameObject DeathSmoke;
		public GameObject StopHint;
		public GameObject StopEffect;
	}

	/// <summary>
	/// UpdateState has no case for Catch, Idle or Dead_Destroy. Only SetState calls from event
	/// handlers move the wolf out of Catch or Idle.
	/// </summary>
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
		Catch,
		Shock
	}
}
