/*
 * An enemy on the puzzle grid that keeps the heading it was placed with and, each time the player
 * moves, sidesteps at most one grid toward the player's coordinate on the axis across that
 * heading. Its events drive a small state machine: PuzzleStart begins the run, and Update then
 * moves it, checks ground, and catches the player or friend when grids match. Falling off the
 * ground ends in Fall_Dead, and being run over at the goal grid ends in Hit; both lead to
 * self-destruction after m_deathTaketime. In challenge mode the object switches itself off and
 * none of this is wired up.
 */
using UnityEngine;
using Telmeno;

public class MotionBroom : MotionObject {

	/// <summary>
	/// Only Run, Fall, Fall_Dead and Hit have per-frame logic in UpdateState; Idle, Cinematic and
	/// Catch just hold until an event changes the state.
	/// </summary>
	private enum MyState {
		None = 0,
		Cinematic,
		Idle,
		Run,
		Fall,
		Fall_Dead,
		Dead_Destroy,
		Catch,
		Hit
	};

	#region  Inspector Variable Here

	/// <summary>
	/// Animation clips set in the Inspector. The Move_Left and Move_Right clips are picked per
	/// heading in EventPlayerOnMove, so the same grid step can use either clip.
	/// </summary>
	[System.Serializable]
	public class MyAnimClip {
		public AnimationClip Idle;
		public AnimationClip Move_Right;
		public AnimationClip Move_Left;
		public AnimationClip Fall;
		public AnimationClip Fall_Dead;
		public AnimationClip Catch;
		public AnimationClip Hit;
	};

	/// <summary>
	/// Effect prefabs set in the Inspector. StartArrow is spawned twice in Start as the pre-run
	/// direction hints.
	/// </summary>
	[System.Serializable]
	public class EffectList {

		public GameObject StartArrow;
		public GameObject RunSmoke;
		public GameObject FallFountain;
		public GameObject DeathSmoke;
	};

	//For debug display on Inspector Panel
	public string m_debugState = string.Empty;

	/// <summary>
	/// Changed only through SetState, which also runs that state's exit and entry actions and
	/// resets m_stateTimer.
	/// </summary>
	private MyState m_currState = MyState.None;

	public MyAnimClip m_animClip = null;
	public GameObject m_audioEventHandler;
	public EffectList m_effectList = null;

	public float m_jumpTakeoffTaketime = 0.3f;

	public float m_jumpLandingTaketime = 0.3f;

	/// <summary>
	/// Seconds spent in Fall_Dead or Hit before the object is destroyed; with the default of 1.2
	/// the death effect shows for 1.2 s.
	/// </summary>
	public float m_deathTaketime = 1.2f;

	#endregion

	/// <summary>
	/// Set only on entering Hit, so a second run-over report is ignored.
	/// </summary>
	private bool m_isDead = false;

	#region MonoBehaviour Functions
	
	// Use this for initialization
	public override void Awake () {
		// In challenge mode no listeners are registered, and the object deactivates itself
		// instead.
		if(GlobalValue.challengeFlag == false)
		{
			base.Awake();
			EventManager.AddEventListener(gameObject,"PuzzleStart",EventPuzzleStart);
			EventManager.AddEventListener(gameObject,"CinmaticMode",OnCinematicMode);
			EventManager.AddEventListener(gameObject,"ExitCinmaticMode",OnExitCinematicMode);
			EventManager.AddEventListener(gameObject,"GamePlayRestart",EventGamePlayRestart);
			EventManager.AddEventListener(gameObject,"PuzzleGameVictory",EventPlayerVictory);

			EventManager.AddEventListener(gameObject,"PlayerOnMove",EventPlayerOnMove);
			EventManager.AddEventListener(gameObject,"OnRunOver",EventOnRunOver);

			EventManager.AddEventListener(gameObject,"ElementListReady",OnElementListReady);
			EventManager.AddEventListener(gameObject,"EnterPortraitCamera",EventEnterPortraitCamera);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	// Use this for destroy
	public override void OnDestroy(){
		// Mirrors Awake: listeners are removed only when they were added under the same flag.
		if(GlobalValue.challengeFlag == false)
		{
			base.OnDestroy();	
			EventManager.RemoveEventListener(gameObject,"PuzzleStart",EventPuzzleStart);
			EventManager.RemoveEventListener(gameObject,"CinmaticMode",OnCinematicMode);
			EventManager.RemoveEventListener(gameObject,"ExitCinmaticMode",OnExitCinematicMode);
			EventManager.RemoveEventListener(gameObject,"GamePlayRestart",EventGamePlayRestart);
			EventManager.RemoveEventListener(gameObject,"PuzzleGameVictory",EventPlayerVictory);

			EventManager.RemoveEventListener(gameObject,"PlayerOnMove",EventPlayerOnMove);
			EventManager.RemoveEventListener(gameObject,"OnRunOver",EventOnRunOver);

			EventManager.RemoveEventListener(gameObject,"ElementListReady",OnElementListReady);
			EventManager.RemoveEventListener(gameObject,"EnterPortraitCamera",EventEnterPortraitCamera);
		}
	}
	
	// Use this for initialization
	public override void Start () {
		if(GlobalValue.challengeFlag == false)
		{
			base.Start();	
			// The yaw is snapped to one of four headings. For example, -30 becomes 330 and reads
			// as Up, 370 becomes 10 and also reads as Up, and 100 reads as Right.
			int angleY = (int)transform.eulerAngles.y ;
			if( angleY< 0)
				angleY = 360-(-angleY) % 360;
			else if( angleY > 360)
				angleY %= 360;
			
			if (angleY >= 315 || angleY < 45)
			{
			m_direction = PuzzleDirection.Up;
			}
			else if (angleY < 135)
			{
			m_direction = PuzzleDirection.Right;
			}
			else if (angleY < 225)
			{
			m_direction = PuzzleDirection.Down;
			}
			else
			{
			m_direction = PuzzleDirection.Left;
			}		
			
			// The two hint arrows are spawned on opposite yaws, 90 degrees off the facing
			// quadrant. Facing Up (yaw near 0) gives arrows at 90 and 270, matching the sideways
			// axis the broom can step along.
			switch (m_direction) {
			case PuzzleDirection.Right:
			case PuzzleDirection.Left:
				m_goDirHintL = (GameObject)Instantiate (m_effectList.StartArrow, transform.position, Quaternion.Euler (0f, 0f, 0f));
				m_goDirHintR = (GameObject)Instantiate (m_effectList.StartArrow, transform.position, Quaternion.Euler (0f, 180f, 0f));
				break;
			case PuzzleDirection.Up:
			case PuzzleDirection.Down:
				m_goDirHintL = (GameObject)Instantiate (m_effectList.StartArrow, transform.position, Quaternion.Euler (0f, 90f, 0f));
				m_goDirHintR = (GameObject)Instantiate (m_effectList.StartArrow, transform.position, Quaternion.Euler (0f, 270f, 0f));
				break;
			}
			
			//ready for explore
			EventManager.Broadcast("AddElementTutorial",gameObject,true,"EnemyBroomhound",null,Vector2.zero);
			
			//Idle
			SetState(MyState.Idle);
		}
	}
	
	/// <summary>
	/// Starts the run: the hint arrows are removed and the state switches to Run, where UpdateState
	/// begins moving the broom each frame.
	/// </summary>
	private bool EventPuzzleStart(string eventID,UnityEngine.Object origSource,bool paramBool,string paramString,params object[] paramEX)
	{
		// reset the grid timer
		m_gridTimer = 0;
		
		if (m_goDirHintL != null && m_goDirHintR != null) {
			Destroy (m_goDirHintL);
			Destroy (m_goDirHintR);		
		}
		
		SetState (MyState.Run);
		
		return true;
	}
	
	/// <summary>
	/// paramEX[2] must hold the player's grid as an iVector3. The move is ignored while falling,
	/// dead, catching or hit.
	/// </summary>
	private bool EventPlayerOnMove(string eventID,UnityEngine.Object origSource,bool paramBool,string paramString,params object[] paramEX)
	{	
		if (paramEX == null)
			return false;
		
		if( m_currState == MyState.Fall || m_currState == MyState.Fall_Dead || m_currState == MyState.Catch || m_currState == MyState.Hit )
			return false;
		
		// Commits the previous target before picking the next one, so each player move advances at
		// most one grid sideways.
		m_currGrid = m_nextGrid;
		
		iVector3 playerGrid = (iVector3)paramEX[2];
		// Up and Down compare x, while Left and Right compare z. Opposite headings swap the left
		// and right clips. For example, facing Up at x=3 with the player at x=5 sets the next x to
		// 4 and plays Move_Right. An equal coordinate plays Idle and stops the smoke.
		switch(m_direction){
		case PuzzleDirection.Up:
			if( playerGrid.x > m_currGrid.x )
			{
				m_nextGrid.x += 1;
				PlayAnimation( m_animClip.Move_Right,0);
				PlayEffect(m_effectList.RunSmoke,true);
			}
			else if(playerGrid.x < m_currGrid.x )
			{
				m_nextGrid.x -= 1;
				PlayAnimation(m_animClip.Move_Left,0);
				PlayEffect(m_effectList.RunSmoke,true);
			}
			else
			{
				PlayAnimation(m_animClip.Idle,0.1f);
				PlayEffect(m_effectList.RunSmoke,false);
			}
			break;
		case PuzzleDirection.Down:
			if( playerGrid.x > m_currGrid.x )
			{
				m_nextGrid.x += 1;
				PlayAnimation( m_animClip.Move_Left,0);
				PlayEffect(m_effectList.RunSmoke,true);
			}
			else if(playerGrid.x < m_currGrid.x )
			{
				m_nextGrid.x -= 1;
				PlayAnimation(m_animClip.Move_Right,0);
				PlayEffect(m_effectList.RunSmoke,true);
			}
			else
			{
				PlayAnimation(m_animClip.Idle,0.1f);
				PlayEffect(m_effectList.RunSmoke,false);
			}
			break;
		case PuzzleDirection.Left:
			if( playerGrid.z > m_currGrid.z )
			{
				m_nextGrid.z += 1;
				PlayAnimation( m_animClip.Move_Right,0);
				PlayEffect(m_effectList.RunSmoke,true);
			}
			else if(playerGrid.z < m_currGrid.z )
			{
				m_nextGrid.z -= 1;
				PlayAnimation(m_animClip.Move_Left,0);
				PlayEffect(m_effectList.RunSmoke,true);
			}
			else
			{
				PlayAnimation(m_animClip.Idle,0.1f);
				PlayEffect(m_effectList.RunSmoke,false);
			}
			break;
		case PuzzleDirection.Right:
			if( playerGrid.z > m_currGrid.z )
			{
				m_nextGrid.z += 1;
				PlayAnimation( m_animClip.Move_Left,0);
				PlayEffect(m_effectList.RunSmoke,true);
			}
			else if(playerGrid.z < m_currGrid.z )
			{
				m_nextGrid.z -= 1;
				PlayAnimation(m_animClip.Move_Right,0);
				PlayEffect(m_effectList.RunSmoke,true);
			}
			else
			{
				PlayAnimation(m_animClip.Idle,0.1f);
				PlayEffect(m_effectList.RunSmoke,false);
			}
			break;
		}
		
		ReachNextGrid();
		
		return true;
	}
	
	
	/// <summary>
	/// paramEX[0] and [1] are the goal grid's x and z as ints. Only x and z are compared, so height
	/// is ignored.
	/// </summary>
	private bool EventOnRunOver(string eventID,UnityEngine.Object origSource,bool paramBool,string paramString,params object[] paramEX)
	{
		if (paramEX == null || m_isDead) {
			return false;
		}

		int goalGridX = (int)paramEX[0];
		int goalGridZ = (int)paramEX[1];
		// check if this runner collide with goal
		if(goalGridX == m_posGrid.x && goalGridZ == m_posGrid.z){
			SetState(MyState.Hit);
		}
		
		return true;
	}
	
	/// <summary>
	/// Works on m_currGrid, the grid just committed. A OnceGround tile is told it was stepped on
	/// and then turned into a Hole in the shared map. Leaving the map bounds skips the obstacle
	/// check below.
	/// </summary>
	private void ReachNextGrid()
	{
		// ground
		if (m_currGrid.x >= 0 && m_currGrid.x < PuzzleGameF.Instance.m_mapWidth
		    && m_currGrid.z >=0 && m_currGrid.z < PuzzleGameF.Instance.m_mapLength) {
			
			GroundType type = PuzzleGameF.Instance.m_mapGround [m_currGrid.x, m_currGrid.z].type;
			
			if (type == GroundType.OnceGround) {
				EventManager.SendObjectEvent (PuzzleGameF.Instance.m_mapGround [m_currGrid.x, m_currGrid.z].obj, "OnStepOver", gameObject , true, string.Empty, null);
				PuzzleGameF.Instance.m_mapGround [m_currGrid.x, m_currGrid.z].type = GroundType.Hole;
			}
			
		}
		else
		{
			m_gridTimer = 0;
			return;
		}
		
		// element
		if (m_nextGrid.x >= 0 && m_nextGrid.x < PuzzleGameF.Instance.m_mapWidth
		    && m_nextGrid.z >= 0 && m_nextGrid.z < PuzzleGameF.Instance.m_mapLength) {
			
			ElementType type = PuzzleGameF.Instance.m_mapElement [m_nextGrid.x, m_nextGrid.z].type;
			
			// A box in the target grid cancels the sidestep by keeping the next grid equal to the
			// current one.
			if(type == ElementType.BrokenBox || type ==ElementType.PushingBox){
				m_nextGrid = m_currGrid;
			}
		}
		
		m_gridTimer = 0;
	}


	private void SetState(MyState nextState)
	{
		// Exit action: run smoke is stopped whenever Run is left, whatever the next state is.
		switch(m_currState){
		case MyState.Run:
			PlayEffect(m_effectList.RunSmoke,false);
			break;
		}
		
		switch (nextState) {
		case MyState.Idle:
			PlayAnimation(m_animClip.Idle,0);
			break;
		case MyState.Run:
			m_fallSpeed = 0;
			break;
		case MyState.Catch:
			PlayAnimation(m_animClip.Catch,.1f);
			EventManager.SendObjectEvent(m_audioEventHandler, "AudioBroom_Catch", gameObject, true, string.Empty, null);
			break;
		case MyState.Fall:
			m_isFalling = true;
			PlayAnimation(m_animClip.Fall, 0.2f);
			break;
		case MyState.Fall_Dead:
			// A fall into water plays the fountain effect. Any other fall plays the ground-hit
			// sound and the chooser's effect, if it returns one. Both broadcast EnemyDefeat.
			EventManager.SendObjectEvent(m_audioEventHandler, "AudioBroom_Death", gameObject, true, string.Empty, null);
			if( m_isFallWater == false )
			{
				EventManager.SendObjectEvent(m_audioEventHandler, "AudioHitGround", gameObject, true, string.Empty, null);
				var hitGroundEffect = EffectChooser.instance.GetHitGroundEffect();
				if( hitGroundEffect != null )
					PlayEffect(hitGroundEffect,true);
			}
			else
			{
				EventManager.SendObjectEvent(m_audioEventHandler, "AudioFallWater", gameObject, true, string.Empty, null);
				PlayEffect(m_effectList.FallFountain,true);
			}
			EventManager.Broadcast("EnemyDefeat",gameObject,true,string.Empty,null);
			break;
		case MyState.Dead_Destroy:
			PlayEffect(m_effectList.DeathSmoke,true);
			// The death smoke is started before Destroy, so it is not lost with this object.
			Destroy(gameObject);
			break;
		case MyState.Hit:
			PlayAnimation(m_animClip.Hit,0.1f);
			EventManager.SendObjectEvent(m_audioEventHandler, "AudioBroom_Death", gameObject, true, string.Empty, null);
			m_isDead = true;
			break;
		}
		
		// Assigned after the entry actions, so during them m_currState still holds the old state.
		m_currState = nextState;
		m_debugState = m_currState.ToString ();
		m_stateTimer = 0;
	}
	
	/// <summary>
	/// Seconds since the last SetState; Fall_Dead and Hit compare it with m_deathTaketime.
	/// </summary>
	float m_stateTimer = 0;
	
	private void UpdateState()
	{
		m_stateTimer += Time.deltaTime;
		switch (m_currState) {
		case MyState.Run:
			UpdatePosition();
			// With no ground under it the broom switches to Fall, which skips the catch checks for
			// that frame.
			if(CheckGround() == false){
				SetState(MyState.Fall);
			}else{
				
				// check if this runner collide with player
				iVector3 posGrid = MotionPlayer.instance.GetPosGrid();
				// A catch needs all three grid coordinates to match. The broom turns flat toward
				// its target, ignoring height, and then enters Catch, which stops further
				// movement.
				if( posGrid.x == m_posGrid.x && posGrid.y == m_posGrid.y && posGrid.z == m_posGrid.z ){
					EventManager.SendObjectEvent(MotionPlayer.instance.gameObject, "OnCatch", gameObject, true, string.Empty, null);
					Vector3 dir = MotionPlayer.instance .transform.position - transform.position;
					dir.y = 0;
					TurnToward(dir.normalized,true);
					SetState(MyState.Catch);
				}
				// friend
				if(MotionFriend.instance!=null){
					iVector3 friendPosGrid = MotionFriend.instance.GetPosGrid();
					if( friendPosGrid.x == m_posGrid.x && friendPosGrid.y == m_posGrid.y && friendPosGrid.z == m_posGrid.z ){
						EventManager.SendObjectEvent(MotionFriend.instance.gameObject, "OnCatch", gameObject, true, string.Empty, null);
						Vector3 dir = MotionFriend.instance .transform.position - transform.position;
						dir.y = 0;
						TurnToward(dir.normalized,true);
						SetState(MyState.Catch);
					}
				}
			}
			break;
		case MyState.Fall:
			UpdatePosition();
			// Fall keeps moving until m_isFalling has been cleared, then settles into Fall_Dead.
			if(m_isFalling == false){
				SetState(MyState.Fall_Dead);
			}
			break;
		case MyState.Fall_Dead:
			if(m_stateTimer >= m_deathTaketime){
				SetState(MyState.Dead_Destroy);
			}
			break;

		case MyState.Hit:
			if(m_stateTimer >= m_deathTaketime){
				SetState(MyState.Dead_Destroy);
			}
			break;
		
		}
	}
	#endregion
	
	#region Cinematic Camera Functions

	/// <summary>
	/// Cinematic has no per-frame work, so the broom freezes in place until the exit event.
	/// </summary>
	private bool OnCinematicMode(string eventID,UnityEngine.Object origSource,bool paramBool,string paramString,params object[] paramEX)
	{
		SetState(MyState.Cinematic);
		return true;
	}
	
	/// <summary>
	/// Leaving cinematic mode, or a restart, returns to Idle rather than Run, so the broom waits
	/// for the next PuzzleStart.
	/// </summary>
	private bool OnExitCinematicMode(string eventID,UnityEngine.Object origSource,bool paramBool,string paramString,params object[] paramEX)
	{
		SetState(MyState.Idle);
		return true;
	}
	
	private bool EventGamePlayRestart(string eventID,UnityEngine.Object origSource,bool paramBool,string paramString,params object[] paramEX)
	{
		SetState(MyState.Idle);
		return true;
	}

	
	/// <summary>
	/// Re-sends the same tutorial registration that Start broadcasts, for listeners whose element
	/// list became ready later.
	/// </summary>
	private bool OnElementListReady(string eventID,UnityEngine.Object origSource,bool paramBool,string paramString,params object[] paramEX)
	{
		EventManager.Broadcast("AddElementTutorial",gameObject,true,"EnemyBroomhound",null,Vector2.zero);		
		return true;
	}
	
	/// <summary>
	/// Direction hint arrows spawned in Start and destroyed on PuzzleStart. After that, Unity's
	/// null check makes the portrait-camera handler do nothing.
	/// </summary>
	GameObject m_goDirHintL = null;
	GameObject m_goDirHintR = null;
	
	private bool EventEnterPortraitCamera(string eventID,UnityEngine.Object origSource,bool paramBool,string paramString,params object[] paramEX)
	{
		// paramBool true means the portrait camera is entering, so the hints are hidden; false
		// shows them again.
		if(paramBool == true)
		{
			//hide
			if( m_goDirHintL != null && m_goDirHintR != null){
				m_goDirHintL.SetActive(false);
				m_goDirHintR.SetActive(false);
			}
		}
		else
		{
			//show
			if( m_goDirHintL != null && m_goDirHintR != null){
				m_goDirHintL.SetActive(true);
				m_goDirHintR.SetActive(true);
			}
		}
		return true;
	}

	private bool EventPlayerVictory(string eventID,UnityEngine.Object origSource,bool paramBool,string paramString,params object[] paramEX)
	{
		// Only a running broom is removed on victory, and it goes straight to Dead_Destroy with no
		// fall or hit phase.
		if( m_currState == MyState.Run )
			SetState(MyState.Dead_Destroy);
		return true;
	}
	#endregion
	
	private void Update()
	{
		UpdateState();

		// While m_testAnimation is ticked in the Inspector, the Hit clip is replayed every frame
		// whatever the state.
		if(m_testAnimation)
		PlayAnimation(m_animClip.Hit, 0.1f);
	}
	
	public bool m_testAnimation = false;
}
