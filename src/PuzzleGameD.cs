/*
 * Runs the arrow-placement layer of a grid puzzle. It builds a cell map from tagged scene objects,
 * then lets the player put arrow boxes on free cells by dragging from the UI, tapping with a
 * selected arrow, double-tapping for a jump, or drawing strokes across cells. It tracks how many
 * of each arrow remain and drives UI, audio and analytics purely through broadcast events.
 * GameSetup must run before UpdateControl, because it allocates m_mapPiece, prepares the static
 * recorder and restores recorded arrows. Each path that creates a box spends a piece through
 * UsePiece(id, true), and a box thrown away before placement is refunded with UsePiece(id, false).
 */
using UnityEngine;

public class PuzzleGameD : MonoBehaviour {

	public enum GameState {
		Idle,
		None,
		Tutorial,
		Cinmaitc,
		PrepareChallenge,
		Place,
		Run,
		End,
		Result,
		ResultIdle,
		Lose,
	}
	/// <summary>
	/// Only two states are tested in this class: Tutorial gates draw mode and the tutorial
	/// broadcasts, and Run gates the fast-forward time scale.
	/// </summary>
	protected GameState m_currState;

	/// <summary>
	/// Singleton pointer: set by the first InitAwake, and cleared in OnDestroy only while it still
	/// refers to the instance being destroyed.
	/// </summary>
	public static PuzzleGameD s_PuzzleGame;

	public string m_debugState;

	/// <summary>
	/// Static, so it outlives scene loads; EventOnQuitHome resets it to null.
	/// </summary>
	protected static string prevStageName = null;

	public string m_nextLevel = "Level Name";

	/// <summary>
	/// Values 0 to 4 index both m_prefabBox and m_numPieceCount; PIECE_JUMP is 4, which the
	/// double-tap path uses directly as a piece id.
	/// </summary>
	public enum PieceType{
		NONE = -1,
		PIECE_UP,
		PIECE_DOWN,
		PIECE_LEFT,
		PIECE_RIGHT,
		PIECE_JUMP,
	}

	/// <summary>
	/// The first four values follow the same order as PieceType, so a stroke recognised as RIGHT
	/// (3) spawns the same prefab and spends the same stock as a dragged PIECE_RIGHT.
	/// </summary>
	public enum ActionPieceType {
		UP = 0,
		DOWN = 1,
		LEFT = 2,
		RIGHT = 3,
		JUMP = 4,
		MANUAL = 5,
		TOTAL = 6,
	}

	/// <summary>
	/// Objects with these tags that lie on the board mark their cells as free placing spots (-1) in
	/// GameSetup.
	/// </summary>
	public string[] m_placingTag;
	/// <summary>
	/// Blocker-tagged objects force their cells back to -2, overriding any placing spot found
	/// earlier.
	/// </summary>
	public string[] m_blockerTag;
	/// <summary>
	/// Only read in challenge mode, where these objects clear the star flag of their cell.
	/// </summary>
	public string[] m_challengeBlockTag;
	public Transform m_answerParent;

	/// <summary>
	/// Cell (i, j) is centred at world (i*m_gridSize, j*m_gridSize) and spans half a cell either
	/// side; with 5 cells of 15 the board runs from x = -7.5 to x = 67.5.
	/// </summary>
	public int		m_mapWidth = 5;
	public int		m_mapLength = 5;
	public float	m_gridSize = 15f;
	/// <summary>
	/// Two touch begins on the same empty cell closer than this many seconds apart spawn a jump
	/// piece.
	/// </summary>
	public float	m_doubleClickSpace = 0.3f;
	public GameObject m_placeSpotH;
	public GameObject m_placeSpotV;
	public GameObject m_drawHintBox;
	public float	m_showUseHintTime = 60f;

	public bool		m_ableUseItem = true;
	public Transform[] m_prefabBox;
	public bool		m_testMode;
	/// <summary>
	/// Remaining stock per piece id outside challenge mode. In test mode it is zeroed at setup and
	/// counts pieces placed instead.
	/// </summary>
	public int[]	m_numPieceCount;
	protected int		m_numPieceUsed;
	protected int		m_numEnemyDefeated;
	/// <summary>
	/// One shared stock for every arrow type in challenge mode; SyncPieceUI shows this same number
	/// on every arrow label.
	/// </summary>
	protected int		m_challengePiece = 5;
	/// <summary>
	/// Last counts pushed to the UI, so SyncPieceUI only rebroadcasts labels that changed; in
	/// challenge mode only slot 0 is used.
	/// </summary>
	protected int[] m_prevPieceCount;
	public float	m_speedUpMultiply = 2.5f;

	public AudioClip victorySound;
	public GameObject m_effectPlaceArrow;

	//local data
	protected string m_tutorialID;
	protected bool		m_challengeMode;

	/// <summary>
	/// Static, so it survives scene reloads: in normal mode GameSetup replays the arrows recorded
	/// for the same level index, and every placement or removal keeps it in step with m_mapPiece.
	/// </summary>
	protected static PieceRecorder m_pieceRecorder = new PieceRecorder();

	//game runtime
	protected bool		m_bStart;
	protected bool		m_bStageClear;
	protected bool		m_triedLoadLevel;
	
	/// <summary>
	/// m_speedUp is the player's request; m_ableSpeedUp is whether a request is allowed. Both must
	/// be true before UpdateFastForward raises the time scale.
	/// </summary>
	protected bool		m_speedUp;
	protected bool		m_ableSpeedUp = true;
	private bool		m_bHintUsed;
	protected bool		m_bUseHintPanelShowed;

	public GameObject	m_UIGame;

	protected Vector3	m_centerMap;

	//drag
	protected GameObject m_currDragBox;
	protected PuzzleBox	m_currDragComp;
	/// <summary>
	/// Piece id of the box following the finger, or -1 when nothing is dragged; while it is not -1,
	/// new touches neither start another drag nor enter draw mode.
	/// </summary>
	protected int		m_currDragPiece = -1;
	/// <summary>
	/// Arrow highlighted in the UI for tap placement, or -1.
	/// </summary>
	protected int		m_currSelectPiece = -1;
	/// <summary>
	/// beginTime of the last touch that started on an empty cell, compared with the next touch's
	/// beginTime to detect a double tap.
	/// </summary>
	protected float		m_immediateJumpTime = 0f;

	//draw box
	protected int		m_prevDrawType = -1;
	/// <summary>
	/// Cell where the draw hint box was last spawned and where the next drawn arrow will go; (-1,
	/// -1) means no stroke is active.
	/// </summary>
	protected iVector2	m_prevDrawPlace = new iVector2( -1, -1);
	protected iVector2	m_currDrawPlace = new iVector2( -1, -1);
	protected iVector2	m_immediateJump = new iVector2( -1, -1);
	
	//answer piece, directional array
	protected Vector3[] m_answerPiece;
	//hide Position
	protected Vector3 hidePosition = new Vector3(-100.0f, -100.0f, -100.0f);


	//board piece, using array mapping
	protected MapGridBox[ ,] m_mapPiece;
	/// <summary>
	/// True for placing spots, except that in challenge mode cells under challenge-block objects
	/// are cleared again.
	/// </summary>
	protected bool[,] m_challengeStarMap;
	protected int		m_answerSize;
	private int		m_arrowID;

	/// <summary>
	/// Drag tint for a box that can drop on the cell under it.
	/// </summary>
	private Color		m_boxColorNormal = new Color( 0.5f, 0.5f, 0.5f, 1.0f );
	/// <summary>
	/// Tint for a box that is removed after being triggered once; it stays on that box even after
	/// placement.
	/// </summary>
	private Color		m_boxColorOnce = new Color( 0.0f, 1.0f, 0.0f, 1.0f );
	/// <summary>
	/// Drag tint for a cell that is not a free placing spot, or for a position off the board.
	/// </summary>
	private Color		m_boxColorRed = new Color( 1.0f, 0.0f, 0.0f, 1.0f );

	public Color		m_UIColorDisable = new Color( 0.25f, 0.25f, 0.25f, 0.5f );

	//arrow event
	public string		m_arrowEventID = "ArrowChange";
	//end state event
	public string		m_gameStateEnd = "GameStateEndFinished";

	/// <summary>
	/// How the current drag began; only used to pick which analytics call fires when the drag ends.
	/// </summary>
	private SetPanelType m_currSetType;
	enum SetPanelType
	{
		None,
		Click_Set,
		Drag_Set,
		Cancel,
	}

	public PuzzleGameD.GameState GetCurrState(){ return m_currState; }

	/// <summary>
	/// Each arrow label listens on its own event name, "SetPieceText" followed by the index.
	/// </summary>
	void SetPieceText(int i, string str){
		Telmeno.EventManager.Broadcast("SetPieceText"+i, this, true, str, null, Vector2.zero);
	}
	
	// Use this for initialization
	public void InitAwake () {
		if(s_PuzzleGame != null){
			Debug.LogError("Duplicate PuzzleGameD in PuzzleGameD" + this);
			Destroy(this);
		}
		else{
			s_PuzzleGame = this;
		}

		Telmeno.EventManager.AddEventListener(gameObject, "UIGame.PressStart", new Telmeno.ParamEventDelegate(EventOnQuitHome));
		Telmeno.EventManager.AddEventListener(gameObject, "ArrowRemoved", new Telmeno.ParamEventDelegate(EventArrowRemoved));
		Telmeno.EventManager.AddEventListener(gameObject, m_gameStateEnd, new Telmeno.ParamEventDelegate(EventGameStateEndFinished));
		Telmeno.EventManager.AddEventListener(gameObject, "OnEnemyDefeat", new Telmeno.ParamEventDelegate(EventOnEnemyDefeat));
		Telmeno.EventManager.AddEventListener(gameObject, "OnPlayerReachGoal", new Telmeno.ParamEventDelegate(EventStopSpeedUp));
		Telmeno.EventManager.AddEventListener(gameObject, "OnPlayerLose", new Telmeno.ParamEventDelegate(EventStopSpeedUp));

		//analytics
		APAnalytics.LogLevelStart( Application.loadedLevelName );
	}
	/// <summary>
	/// Resets the ID counter so the first RegisterArrowID call returns 1.
	/// </summary>
	void Awake () {
		InitAwake();
		m_arrowID = 0;
	}

	/// <summary>
	/// Unregisters the same six handlers InitAwake added, tells the hint panel to clean up, and
	/// logs the level quit.
	/// </summary>
	protected virtual void OnDestroy(){
		if(s_PuzzleGame == this){
			s_PuzzleGame = null;
		}
		Telmeno.EventManager.RemoveEventListener(gameObject, "UIGame.PressStart", new Telmeno.ParamEventDelegate(EventOnQuitHome));
		Telmeno.EventManager.RemoveEventListener(gameObject, "ArrowRemoved", new Telmeno.ParamEventDelegate(EventArrowRemoved));
		Telmeno.EventManager.RemoveEventListener(gameObject, m_gameStateEnd, new Telmeno.ParamEventDelegate(EventGameStateEndFinished));
		Telmeno.EventManager.RemoveEventListener(gameObject, "OnEnemyDefeat", new Telmeno.ParamEventDelegate(EventOnEnemyDefeat));
		Telmeno.EventManager.RemoveEventListener(gameObject, "OnPlayerReachGoal", new Telmeno.ParamEventDelegate(EventStopSpeedUp));
		Telmeno.EventManager.RemoveEventListener(gameObject, "OnPlayerLose", new Telmeno.ParamEventDelegate(EventStopSpeedUp));

		Telmeno.EventManager.Broadcast("DestroyResetHintPanel", gameObject, false, string.Empty, null, Vector2.zero);

		//analytics
		APAnalytics.LogLevelQuit( Application.loadedLevelName );

	}

	/// <summary>
	/// Forwards the end-of-state event to the virtual hook so subclasses can react without
	/// registering their own listener.
	/// </summary>
	bool EventGameStateEndFinished(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX){
		OnEventGameStateEndFinished();

		return true;
	}

	/// <summary>
	/// Counts enemy defeats raised by other objects; GameSetup resets it to 0.
	/// </summary>
	bool EventOnEnemyDefeat(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX){
		m_numEnemyDefeated++;
		return true;
	}

	/// <summary>
	/// Fired when the player reaches the goal or loses. It blocks any further speed-up and, if
	/// speed-up was on, puts the "Game" time scale back to 1 at once rather than waiting for
	/// UpdateFastForward.
	/// </summary>
	bool EventStopSpeedUp(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX){
		m_ableSpeedUp = false;
		if(m_speedUp){
			TimeManager.SetTimeScale("Game", 1f);
			m_speedUp = false;
		}
		return true;
	}

	protected virtual void OnEventGameStateEndFinished(){}

	/// <summary>
	/// Logs the level as ended without success and clears prevStageName.
	/// </summary>
	bool EventOnQuitHome(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX){
		//analytics
		APAnalytics.LogLevelStartEnd(false, Application.loadedLevelName);

		prevStageName = null;
		return true;
	}
	
	/// <summary>
	/// Expects paramEX[0] to be a boxed Vector3 world position. For example, with a grid of 15, x =
	/// 31 gives (31 + 7.5) / 15 = 2.57, which truncates to column 2. The box is destroyed and the
	/// cell freed; piece counts and the recorder are left as they are.
	/// </summary>
	bool EventArrowRemoved (string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX) {
		
		Vector3 pos = (Vector3)paramEX[0];
		
		iVector2 board;
		board.x = (int)( ( pos.x + m_gridSize/2f) / m_gridSize);
		board.y = (int)( ( pos.z + m_gridSize/2f) / m_gridSize);
		
		if(m_mapPiece[board.x, board.y].boxObject != null){
			Destroy(m_mapPiece[board.x, board.y].boxObject);
			m_mapPiece[board.x, board.y].pieceId = -1;
		}
		return true;
	}

	/// <summary>
	/// Resets counters and flags, rebuilds the cell map from tagged objects, restores recorded
	/// arrows in normal mode, sizes the placement guide lines and hides the answer pieces. The scan
	/// order matters: later passes overwrite earlier ones, so blockers win over placing spots, and
	/// dye water wins over both.
	/// </summary>
	protected void GameSetup () {
		m_bStart = false;
		m_speedUp = false;
		m_ableSpeedUp = false;

		m_numPieceUsed = 0;
		m_numEnemyDefeated = 0;
		
		if(m_challengeMode){
			//challenge;
			Telmeno.EventManager.Broadcast("UIGame.Challengeplay", this, true, null, null, Vector2.zero);
		}
		else{
			Telmeno.EventManager.Broadcast("UIGame.Gameplay", this, true, string.Empty, null, Vector2.zero);
		}
		
		// The recorder is rebuilt when the level index changes, and on every challenge setup. When
		// the same level is replayed in normal mode it is kept, so earlier arrows come back.
		if(m_pieceRecorder.currLevel != Application.loadedLevel || m_challengeMode){
			m_pieceRecorder.currLevel = Application.loadedLevel;
			m_pieceRecorder.mapPiece = new RecorderGridBox[m_mapWidth, m_mapLength];
			for(int i=0; i<m_mapWidth; i++){
				for(int j=0; j<m_mapLength; j++){
					m_pieceRecorder.mapPiece[i,j] = new RecorderGridBox();
					m_pieceRecorder.mapPiece[i,j].pieceId = -1;
					m_pieceRecorder.mapPiece[i,j].onceArrow = false;
				}
			}
		}

		for(int i=0; i<m_numPieceCount.Length; i++){
			Telmeno.EventManager.Broadcast("ArrowOnSelect"+i, gameObject, false, string.Empty, null, Vector2.zero);
		}
		// Test mode starts every count at 0; UsePiece then counts upward as pieces are placed.
		if(m_testMode){
			for(int i=0; i<m_numPieceCount.Length; i++){
				m_numPieceCount[i] = 0;
				SetPieceText(i, "0");
			}
		}

		// Every cell starts blocked (-2), so only cells found under placing-tag objects can ever
		// accept a piece.
		m_mapPiece = new MapGridBox[m_mapWidth, m_mapLength];
		m_challengeStarMap = new bool[m_mapWidth, m_mapLength];

		for(int i=0; i<m_mapWidth; i++){
			for(int j=0; j<m_mapLength; j++){
				m_mapPiece[i,j] = new MapGridBox();
				 m_mapPiece[i,j].pieceId = -2;
				 m_mapPiece[i,j].boxObject = null;
				m_challengeStarMap[i,j] = false;
			}
		}

		// Board bounds in world space are half a cell beyond the first and last cell centres.
		// Objects outside these bounds are ignored, which keeps the computed indices inside the
		// array.
		float minX = -m_gridSize/2f;
		float maxX = m_gridSize*m_mapWidth-m_gridSize/2f;
		float minZ = -m_gridSize/2f;
		float maxZ = m_gridSize*m_mapLength-m_gridSize/2f;
		for(int i=0; i<m_placingTag.Length; i++){
			GameObject[] start = GameObject.FindGameObjectsWithTag(m_placingTag[i]);
			for(int j=0; j<start.Length; j++){
				Vector3 pos = start[j].transform.position;
				if(pos.x > minX &&
				   pos.x < maxX &&
				   pos.z > minZ &&
				   pos.z < maxZ){
					int xx = (int)( ( pos.x + m_gridSize/2f) / m_gridSize);
					int zz = (int)( ( pos.z + m_gridSize/2f) / m_gridSize);
					
					m_mapPiece[xx,zz].pieceId = -1;
					m_challengeStarMap[xx,zz] = true;
				}
			}
		}
		
		// Runs after the placing pass, so an object tagged as a blocker turns a placing spot back
		// into -2. The star flag set in the placing pass is not cleared here.
		for(int i=0; i<m_blockerTag.Length; i++){
			GameObject[] end = GameObject.FindGameObjectsWithTag(m_blockerTag[i]);
			for(int j=0; j<end.Length; j++){
				Vector3 pos2 = end[j].transform.position;
				if(pos2.x > minX &&
				   pos2.x < maxX &&
				   pos2.z > minZ &&
				   pos2.z < maxZ){
					int xx2 = (int)( ( pos2.x + m_gridSize/2f) / m_gridSize);
					int zz2 = (int)( ( pos2.z + m_gridSize/2f) / m_gridSize);
					m_mapPiece[xx2,zz2].pieceId = -2;
				}
			}
		}

		{
			// Dye-water cells become -3. UpdateControl treats them as not free for dropping, but
			// dragging a box over one marks that box as single-use.
			GameObject[] dye = GameObject.FindGameObjectsWithTag("DyeWater");
			for(int j=0; j<dye.Length; j++){
				Vector3 pos = dye[j].transform.position;
				if(pos.x > minX &&
				   pos.x < maxX &&
				   pos.z > minZ &&
				   pos.z < maxZ){
					int xx = (int)( ( pos.x + m_gridSize/2f) / m_gridSize);
					int zz = (int)( ( pos.z + m_gridSize/2f) / m_gridSize);
					
					m_mapPiece[xx,zz].pieceId = -3;
				}
			}
		}

		// Challenge mode never restores recorded arrows; it only removes stars under
		// challenge-block objects.
		if(m_challengeMode){
			for(int i=0; i<m_challengeBlockTag.Length; i++){
				GameObject[] star = GameObject.FindGameObjectsWithTag(m_challengeBlockTag[i]);
				for(int j=0; j<star.Length; j++){
					Vector3 pos = star[j].transform.position;
					if(pos.x > minX &&
					   pos.x < maxX &&
					   pos.z > minZ &&
					   pos.z < maxZ){
						int xx = (int)( ( pos.x + m_gridSize/2f) / m_gridSize);
						int zz = (int)( ( pos.z + m_gridSize/2f) / m_gridSize);
						
						m_challengeStarMap[xx,zz] = false;
					}
				}
			}
		}
		else{
			// Replays recorded arrows. A recorded arrow is only restored while stock allows, and
			// restoring it spends the piece just like a normal placement.
			for(int i=0; i<m_mapWidth; i++){
				for(int j=0; j<m_mapLength; j++){
					if(m_pieceRecorder.mapPiece[i,j].pieceId != -1 && AbleUsePiece(m_pieceRecorder.mapPiece[i,j].pieceId)){
						Vector3 pos = new Vector3( i * m_gridSize, 1f, j*m_gridSize);
						int id = m_pieceRecorder.mapPiece[i,j].pieceId;
						m_mapPiece[i,j].pieceId = id;
						m_mapPiece[i,j].boxObject = (GameObject)Instantiate(m_prefabBox[id].gameObject, 
					                                                   pos, 
					                                                   m_prefabBox[id].rotation);
						// A recorded single-use arrow gets the once colour and is again flagged to
						// destroy itself after triggering.
						if(m_pieceRecorder.mapPiece[i,j].onceArrow){
							m_mapPiece[i,j].boxObject.renderer.material.color = m_boxColorOnce;
							m_mapPiece[i,j].boxObject.GetComponent<PuzzleBox>().m_destroyAfterTriggered = true;
						}

						UsePiece(id, true);
						// When restoring an arrow uses up the last piece of its type, that arrow
						// button is switched off and locked straight away.
						if(m_numPieceCount[id] <= 0 && !m_testMode){
							Telmeno.EventManager.Broadcast(m_arrowEventID+id, gameObject, false, string.Empty, null, Vector2.zero);
							Telmeno.EventManager.Broadcast("LockArrow"+id, gameObject, true, string.Empty, null, Vector2.zero);
						}
					}
				}
			}
		}

		// The guide lines are scaled to span the whole board along one axis and stay hidden until
		// a drag hovers over a free cell.
		m_placeSpotH.transform.localScale = new Vector3(m_mapWidth*1.5f, 1f, 1.5f);
		m_placeSpotH.renderer.enabled = false;
		m_placeSpotV.transform.localScale = new Vector3(1.5f, 1f, m_mapLength*1.5f);
		m_placeSpotV.renderer.enabled = false;

		// World centre of the board; for 5 cells of 15 this is (30, 0, 30). The drag code uses it
		// to centre the guide lines.
		m_centerMap = new Vector3( (m_mapWidth-1)*m_gridSize/2f, 0f, (m_mapLength-1)*m_gridSize/2f);

		// Records where each answer child was placed in the scene, then moves it out of view to
		// hidePosition.
		if(m_answerParent != null){
			m_answerSize = m_answerParent.childCount;
			m_answerPiece = new Vector3[m_answerSize];
			for(int i=0; i< m_answerSize ; i++){
				Transform child = m_answerParent.GetChild(i);
				m_answerPiece[i] = child.position;
				child.position = hidePosition;
			}
		}

		// Time scale starts at normal speed, whatever a previous run left.
		TimeManager.SetTimeScale("Game", 1f);
	}

	/// <summary>
	/// Turns the player's fast-forward toggle (paramBool) into m_speedUp. It is only honoured after
	/// the puzzle has started and while speed-up is allowed; otherwise it is forced off.
	/// </summary>
	protected bool UIEventFastForward(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX){
		if(m_bStart && m_ableSpeedUp){
			m_speedUp = paramBool;
		}
		else{
			m_speedUp = false;
		}
		
		if(m_speedUp){
			APAnalytics.LogLevelFastForward(Application.loadedLevelName);
		}
		return true;
	}

	/// <summary>
	/// Hides the gameplay and item panels and the arrow bar while a tutorial plays.
	/// </summary>
	protected void EnterTutorial() {
		Telmeno.EventManager.Broadcast("HideGamePlay", gameObject, false, string.Empty, null, Vector2.zero);
		Telmeno.EventManager.Broadcast("ShowGameplayArrow", gameObject, false, string.Empty, null, Vector2.zero);
		Telmeno.EventManager.Broadcast("HideGamePlayItem", gameObject, false, string.Empty, null, Vector2.zero);
	}

	protected void LeaveTutorial() {
	}
	
	/// <summary>
	/// Same panel layout as EnterTutorial, used while a cinematic plays.
	/// </summary>
	protected void EnterCinematic() {
		Telmeno.EventManager.Broadcast("HideGamePlay", gameObject, false, string.Empty, null, Vector2.zero);
		Telmeno.EventManager.Broadcast("ShowGameplayArrow", gameObject, false, string.Empty, null, Vector2.zero);
		Telmeno.EventManager.Broadcast("HideGamePlayItem", gameObject, false, string.Empty, null, Vector2.zero);
	}

	protected void LeaveCinematic() {
	}

	/// <summary>
	/// Shows the placement UI. The item panel is visible when item use is allowed or in challenge
	/// mode, and hidden otherwise.
	/// </summary>
	protected void EnterPlacing() {
		Telmeno.EventManager.Broadcast("HideGamePlay", gameObject, true, string.Empty, null, Vector2.zero);
		
		if(m_ableUseItem || m_challengeMode){
			Telmeno.EventManager.Broadcast("HideGamePlayItem", gameObject, true, string.Empty, null, Vector2.zero);
		}
		else{
			Telmeno.EventManager.Broadcast("HideGamePlayItem", gameObject, false, string.Empty, null, Vector2.zero);
		}
		
		Telmeno.EventManager.Broadcast("ShowGameplayArrow", gameObject, true, string.Empty, null, Vector2.zero);
	}

	/// <summary>
	/// Hides all gameplay panels and tells the hint panel to clean up.
	/// </summary>
	protected void LeaveRunning() {
		Telmeno.EventManager.Broadcast("HideGamePlay", gameObject, false, string.Empty, null, Vector2.zero);
		Telmeno.EventManager.Broadcast("ShowGameplayArrow", gameObject, false, string.Empty, null, Vector2.zero);
		Telmeno.EventManager.Broadcast("HideGamePlayItem", gameObject, false, string.Empty, null, Vector2.zero);
		Telmeno.EventManager.Broadcast("DestroyResetHintPanel", gameObject, false, string.Empty, null, Vector2.zero);
	}

	/// <summary>
	/// Hides the arrow bar and item panel. The rest runs only on the first entry of a run: it
	/// broadcasts "PuzzleStart" and enables speed-up.
	/// </summary>
	protected void EnterRunning() {
		Telmeno.EventManager.Broadcast("ShowGameplayArrow", gameObject, false, string.Empty, null, Vector2.zero);
		Telmeno.EventManager.Broadcast("HideGamePlayItem", gameObject, false, string.Empty, null, Vector2.zero);
		
		if(!m_bStart){
			Telmeno.EventManager.Broadcast("PuzzleStart", gameObject, true, string.Empty, null, Vector2.zero);
			
			m_bStart = true;
			m_ableSpeedUp = true;
			
			// Hides the answer children again, in case they were shown during placement.
			for(int i=0; i< m_answerSize ; i++){
				if(m_answerParent != null){
					Transform child = m_answerParent.GetChild(i);
					if(child != null){
						child.position = hidePosition;
					}
				}
			}
		}

	}

	/// <summary>
	/// Returns increasing IDs starting at 1 after Awake; there is no reuse.
	/// </summary>
	public int RegisterArrowID(){
		m_arrowID++;
		return m_arrowID;
	}

	public void SetHintUsed(bool bUsed)
	{
		m_bHintUsed = bUsed;
	}

	public bool IsHintUsed()
	{
		return m_bHintUsed;
	}
	public bool IsTutorial()
	{
		return m_currState == PuzzleGameD.GameState.Tutorial;
	}

	/// <summary>
	/// Counts the pieces left. In challenge mode this is the shared pool; otherwise it is the sum
	/// over all types, which in test mode is the number placed so far.
	/// </summary>
	public int GetNumPieceHave(){
		int total = 0;
		if(m_challengeMode){
			total = m_challengePiece;
		}
		else{
			for(int i=0; i<m_numPieceCount.Length; i++){
				total += m_numPieceCount[i];
			}
		}
		
		return total;
	}

	/// <summary>
	/// With isPick true, one piece of pieceId leaves stock (pool -1 in challenge mode, type count
	/// -1 normally); with false it goes back. Test mode reverses the direction so counts track
	/// pieces on the board. m_numPieceUsed always moves with the pick. The UI is not updated here;
	/// SyncPieceUI does that.
	/// </summary>
	protected void UsePiece(int pieceId, bool isPick){
		if(isPick){
			if(m_challengeMode){
				m_challengePiece--;
			}
			else if(!m_testMode){
				m_numPieceCount[pieceId]--;
			}
			else{
				m_numPieceCount[pieceId]++;
			}
			m_numPieceUsed++;
		}
		else{
			if(m_challengeMode){
				m_challengePiece++;
			}
			else if(!m_testMode){
				m_numPieceCount[pieceId]++;
			}
			else{
				m_numPieceCount[pieceId]--;
			}
			m_numPieceUsed--;
		}
	}

	
	/// <summary>
	/// Clears every placed arrow, refunds it, destroys its box and wipes its recorder entry, but
	/// only before the run starts or when paramBool forces it. The trash-button analytics call is
	/// skipped when paramString is "StartRecycle". The forced UI sync runs even when nothing was
	/// cleared.
	/// </summary>
	protected bool UIEventRecycle(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX){
		if( !m_bStart || paramBool == true){
			if(paramString != "StartRecycle"){
				APAnalytics.LogLevelTrashButton( Application.loadedLevelName );
			}
			for(int i=0; i<m_mapWidth; i++){
				for(int j=0; j<m_mapLength; j++){
					if(m_mapPiece[i,j].pieceId >= 0){
						int piece = m_mapPiece[i,j].pieceId;
						UsePiece(piece, false);
						Destroy(m_mapPiece[i,j].boxObject);
						m_mapPiece[i,j].pieceId = -1;
						if(!m_challengeMode){
							m_pieceRecorder.mapPiece[i,j].pieceId = -1;
							m_pieceRecorder.mapPiece[i,j].onceArrow = false;
						}
					}
				}
			}
		}
		
		SyncPieceUI(true);
		return true;
	}
	/// <summary>
	/// Checks whether one more piece of pieceId may be placed. In challenge mode the type does not
	/// matter, only the shared pool; in test mode it is always true.
	/// </summary>
	protected bool AbleUsePiece(int pieceId){
		if(m_challengeMode){
			return (m_challengePiece > 0);
		}
		else if(m_testMode){
			return true;
		}
		else{
			return (m_numPieceCount[pieceId] > 0);
		}
	}
	/// <summary>
	/// Starts a drag from an arrow button; paramString holds the piece id as text. A new box is
	/// only created when no drag is active and stock allows.
	/// </summary>
	protected bool UIEventArrowDrag(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX){
		int piece = int.Parse(paramString);
		
		if(m_currDragPiece == -1 && AbleUsePiece(piece)){
			// Fallback spawn point, used when no touch is found; the drag loop moves the box under
			// the finger on later frames.
			Vector3 newPos = new Vector3(100f,0f,100f);
			
			DORTARENTouch touch;
			if(DORTARENControl.touches.TryGetValue(0, out touch)){
				GameObject camera = GameObject.FindGameObjectWithTag("MainCamera");
				Plane plane2 = new Plane(new Vector3(0f, 1f, 0f), new Vector3(0f,0f,0f) );
				Ray ray = camera.camera.ScreenPointToRay(new Vector3( touch.position.x, touch.position.y, 0f));
				float dist2;
				if(plane2.Raycast(ray, out dist2)){
					newPos = ray.GetPoint(dist2);
				}
			}
			else{
				print("Touches Not Found");
			}		
			
			m_currDragBox = (GameObject)Instantiate(m_prefabBox[piece].gameObject, newPos, m_prefabBox[piece].rotation);
			m_currDragPiece = piece;
			m_currDragComp = m_currDragBox.GetComponent<PuzzleBox>();
			// The collider stays off while dragging so the box cannot trigger anything until it is
			// dropped.
			m_currDragBox.collider.enabled = false;
			
			//update piece num
			UsePiece(piece, true);

			// Dragging a different arrow than the highlighted one clears the highlight, so tap
			// placement does not keep using the old selection.
			if(piece != m_currSelectPiece){
				SelectPieceUI(-1);
			}

			m_currSetType = SetPanelType.Drag_Set;
		}
		
		return true;
	}
	protected bool UIEventArrowSelected(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX){
		int piece = int.Parse(paramString);
		//change color
		SelectPieceUI(piece);
		
		return true;
	}

	/// <summary>
	/// Locks or unlocks every arrow button together, one broadcast per index.
	/// </summary>
	protected void LockArrow(bool isLock){
		for(int i=0; i<m_numPieceCount.Length; i++){
			Telmeno.EventManager.Broadcast("LockArrow"+i, gameObject, isLock, string.Empty, null, Vector2.zero);
		}
	}
	/// <summary>
	/// The Vector2's y is the world z coordinate. Only cells holding a placed arrow with a live box
	/// are cleared; counts and the recorder are not changed.
	/// </summary>
	protected void DestroyGrid(Vector2 pos){
		int xx = (int)( ( pos.x + m_gridSize/2f) / m_gridSize);
		int zz = (int)( ( pos.y + m_gridSize/2f) / m_gridSize);
		
		if(m_mapPiece[xx, zz].pieceId >= 0 && m_mapPiece[xx, zz].boxObject != null){
			
			//piece gone
			m_mapPiece[xx, zz].pieceId = -1;
			Destroy(m_mapPiece[xx, zz].boxObject);
		}
	}
	
	/// <summary>
	/// Pushes counts to the arrow labels and enables or locks each button: a count of 0 or less
	/// turns the arrow off and locks it, except in test mode. Without forceUpdate, only values that
	/// differ from the cache are sent.
	/// </summary>
	protected void SyncPieceUI(bool forceUpdate = false){
		// The cache is created on the first call that is not forced and is filled with -1, which
		// differs from any real count, so that call updates every label.
		if(!forceUpdate && m_prevPieceCount == null){
			m_prevPieceCount = new int[m_numPieceCount.Length];
			
			for(int i=0; i<m_numPieceCount.Length; i++){
				m_prevPieceCount[i] = -1;
			}
		}
		
		if(!m_challengeMode){
			for(int i=0; i<m_numPieceCount.Length; i++){
				if(forceUpdate || m_prevPieceCount[i] != m_numPieceCount[i]){
					m_prevPieceCount[i] = m_numPieceCount[i];
					
					SetPieceText(i, m_numPieceCount[i].ToString());
					
					if(m_numPieceCount[i] <= 0 && !m_testMode){
						Telmeno.EventManager.Broadcast(m_arrowEventID+i, gameObject, false, string.Empty, null, Vector2.zero);
						Telmeno.EventManager.Broadcast("LockArrow"+i, gameObject, true, string.Empty, null, Vector2.zero);
					}
					else{						
						Telmeno.EventManager.Broadcast(m_arrowEventID+i, gameObject, true, string.Empty, null, Vector2.zero);
						Telmeno.EventManager.Broadcast("LockArrow"+i, gameObject, false, string.Empty, null, Vector2.zero);
					}
				}
			}
		}
		else{
			//challenge mode shares one piece count
			if(forceUpdate || m_prevPieceCount[0] != m_challengePiece){
				// In challenge mode every label shows the pool and every button is enabled or
				// locked together.
				m_prevPieceCount[0] = m_challengePiece;

				for(int i=0; i<m_numPieceCount.Length; i++){
					SetPieceText(i, m_challengePiece.ToString());
				}
				
				if(m_challengePiece <= 0){
					for(int i=0; i<m_numPieceCount.Length; i++){
						Telmeno.EventManager.Broadcast(m_arrowEventID+i, gameObject, false, string.Empty, null, Vector2.zero);
						Telmeno.EventManager.Broadcast("LockArrow"+i, gameObject, true, string.Empty, null, Vector2.zero);
					}
				}
				else{
					for(int i=0; i<m_numPieceCount.Length; i++){
						Telmeno.EventManager.Broadcast(m_arrowEventID+i, gameObject, true, string.Empty, null, Vector2.zero);
						Telmeno.EventManager.Broadcast("LockArrow"+i, gameObject, false, string.Empty, null, Vector2.zero);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Toggles the highlight. Passing the already selected id deselects it; passing -1 clears any
	/// selection. Otherwise the old highlight is removed, the new one is lit, and the select sound
	/// plays.
	/// </summary>
	protected void SelectPieceUI(int pieceId){
		
		//restore the pre selection
		if(m_currSelectPiece == pieceId && m_currSelectPiece != -1){
			//Deselect it
			Telmeno.EventManager.Broadcast("ArrowOnSelect"+m_currSelectPiece, gameObject, false, string.Empty, null, Vector2.zero);
			
			m_currSelectPiece = -1;
		}
		else{
			
			if(m_currSelectPiece != -1){
				//Deselect it
				Telmeno.EventManager.Broadcast("ArrowOnSelect"+m_currSelectPiece, gameObject, false, string.Empty, null, Vector2.zero);
			}
			
			if(pieceId != -1){
				//Select the new one
				Telmeno.EventManager.Broadcast("ArrowOnSelect"+pieceId, gameObject, true, string.Empty, null, Vector2.zero);
				
				Telmeno.EventManager.SendObjectEvent(gameObject, "AudioArrow_Select", 
				                                  gameObject, true, string.Empty, null, Vector2.zero);
			}
			
			m_currSelectPiece = pieceId;
		}
	}
	
	//=============================================================
	//========================= UPDATE ============================
	//=============================================================
	protected void UpdateControl(){

		// While paused or during a purchase, touches are ignored entirely, so no drag or stroke
		// progresses.
		if(TimeManager.IsPaused() || PurchaseManager.IsBuying()){
			return;
		}
		
		GameObject camera = GameObject.FindGameObjectWithTag("MainCamera");
		
		DORTARENTouch touch;
		// Only the touch with id 0 drives placement, so a second finger has no effect.
		if(DORTARENControl.touches.TryGetValue(0, out touch)){
			
			//FIRST TOUCH
			if(m_currDragPiece == -1 && touch.locked == false && touch.phase == TouchPhase.Began){
				// Touches are projected onto the ground plane y = 0 to find the world point under
				// the finger.
				Plane plane2 = new Plane(new Vector3(0f, 1f, 0f), new Vector3(0f,0f,0f) );
				Ray ray = camera.camera.ScreenPointToRay(new Vector3(touch.position.x, touch.position.y, 0f));
				float dist2;
				if(plane2.Raycast(ray, out dist2)){
					
					Vector3 worldPos = ray.GetPoint(dist2);
				
					// Checks the board bounds before indexing, since truncating a negative value
					// would give index 0 instead of a negative one.
					if(		worldPos.x > (-m_gridSize/2f) &&
						worldPos.x < ((m_mapWidth)*m_gridSize - (m_gridSize/2f)) &&
						worldPos.z > (-m_gridSize/2f) &&
						worldPos.z < ((m_mapLength)*m_gridSize - (m_gridSize/2f)) ){
						
						int xx = (int)( ( worldPos.x + m_gridSize/2f) / m_gridSize);
						int zz = (int)( ( worldPos.z + m_gridSize/2f) / m_gridSize);

						// Touching a placed arrow picks it up. Its piece is not refunded here,
						// because dropping it on a free cell reuses it and discarding it refunds
						// it then.
						if(m_mapPiece[xx, zz].pieceId >=0){
							//pick up gridbox
							m_currDragPiece = m_mapPiece[xx,zz].pieceId;
							m_currDragBox = m_mapPiece[xx,zz].boxObject;
							m_currDragBox.collider.enabled = false;
							m_currDragComp = m_currDragBox.GetComponent<PuzzleBox>();
							
							//clear grid pieceId
							m_mapPiece[xx, zz].pieceId = -1;
							m_mapPiece[xx, zz].boxObject = null;
							if(!m_challengeMode){
								m_pieceRecorder.mapPiece[xx, zz].pieceId = -1;
								m_pieceRecorder.mapPiece[xx, zz].onceArrow = false;
							}
							SelectPieceUI(-1);

							// Marks the drag as a pickup, so a failed drop logs a drag-cancel and
							// plays the clean-up sound.
							m_currSetType = SetPanelType.Cancel;
						}
						else if(m_currSelectPiece != -1 && AbleUsePiece(m_currSelectPiece)){
							//make a arrow box of the selected piece in the new position

							m_currDragBox = (GameObject)Instantiate(m_prefabBox[m_currSelectPiece].gameObject, worldPos, m_prefabBox[m_currSelectPiece].rotation);
							// Tap placement: a box of the selected arrow appears under the finger,
							// already spent, and is dropped on the same touch's release if the
							// cell is free.
							m_currDragBox.collider.enabled = false;
							m_currDragPiece = m_currSelectPiece;
							m_currDragComp = m_currDragBox.GetComponent<PuzzleBox>();

							//update piece num
							UsePiece(m_currSelectPiece, true);

							m_currSetType = SetPanelType.Click_Set;
						}
						else if(xx == m_immediateJump.x && 
						        zz == m_immediateJump.y && 
						        touch.beginTime - m_immediateJumpTime < m_doubleClickSpace &&
						        AbleUsePiece((int)PieceType.PIECE_JUMP) ){
							//double click pick up to make a jump piece!!
							m_currDragBox = (GameObject)Instantiate(m_prefabBox[(int)(PieceType.PIECE_JUMP)].gameObject, worldPos, m_prefabBox[(int)(PieceType.PIECE_JUMP)].rotation);
							// Double tap: with a grid of 15 and m_doubleClickSpace 0.3, a first
							// tap at 10.0 s and a second at 10.2 s on the same empty cell give 0.2
							// < 0.3, so a jump box is spawned and spent.
							m_currDragBox.collider.enabled = false;
							m_currDragPiece = (int)(PieceType.PIECE_JUMP);
							m_currDragComp = m_currDragBox.GetComponent<PuzzleBox>();
							
							//update piece num
							UsePiece((int)(PieceType.PIECE_JUMP), true);
						}
						else if(m_currState != GameState.Tutorial || m_tutorialID == "Stage01-07"){ //can only draw in tutorial_7
							//start draw mode
							m_currDrawPlace.x = xx;
							// No arrow was picked, selected or double-tapped, so a stroke starts
							// at this cell. In the tutorial this only happens for "Stage01-07".
							m_currDrawPlace.y = zz;
							
							//reset
							if(m_mapPiece[xx,zz].pieceId == -1){
								// Only a free cell is remembered as the first tap of a possible
								// double tap.
								m_immediateJump.x = xx;
								m_immediateJump.y = zz;
								m_immediateJumpTime = touch.beginTime;
							}
							
							// Clears the last stroke direction so the first movement of this
							// stroke always places an arrow.
							m_prevDrawType = -1;

						}
						
					}
				}
			}
			
			//MOVING & END TOUCH
			if(m_currDragPiece != -1){
				// Once a box is being dragged, each frame moves it under the finger and, on
				// release, either drops it into the cell or discards it.
				Plane plane2 = new Plane(new Vector3(0f, 1f, 0f), new Vector3(0f,0f,0f) );
				Ray ray = camera.camera.ScreenPointToRay(new Vector3( touch.position.x, touch.position.y, 0f));
				Debug.DrawRay(ray.origin, ray.direction*300.0f, Color.yellow);
				float dist2;
				if(plane2.Raycast(ray, out dist2)){
					
					Vector3 worldPos = ray.GetPoint(dist2);
					
					
					// Inside the board the box is tinted and guide lines shown according to the
					// cell under the finger; outside, it turns red.
					if(		worldPos.x > (-m_gridSize/2f) &&
						worldPos.x < ((m_mapWidth-0f)*m_gridSize - (m_gridSize/2f)) &&
						worldPos.z > (-m_gridSize/2f) &&
						worldPos.z < ((m_mapLength-0f)*m_gridSize - (m_gridSize/2f)) ){
						
						int xx = (int)( ( worldPos.x + m_gridSize/2f) / m_gridSize);
						int zz = (int)( ( worldPos.z + m_gridSize/2f) / m_gridSize);
						
						//MOVING TOUCH
						if(	touch.phase == TouchPhase.Began ||
						   touch.phase == TouchPhase.Moved ||
						   touch.phase == TouchPhase.Stationary ||
						   touch.phase == TouchPhase.Canceled){

							// The box floats at y = 1, the same height placed boxes use.
							worldPos.y = 1f;
							m_currDragBox.transform.position = worldPos;
							
							if(m_mapPiece[xx,zz].pieceId == -1){
								
								// A free cell shows the normal tint, or the once tint if the box
								// is already single-use, and the guide lines cross at that cell.
								if(!m_currDragComp.m_destroyAfterTriggered){
									m_currDragBox.renderer.material.color = m_boxColorNormal;
								}
								else{
									m_currDragBox.renderer.material.color = m_boxColorOnce;
								}

								m_placeSpotH.renderer.enabled = true;
								m_placeSpotH.transform.position = new Vector3(m_centerMap.x, 0.5f, zz*m_gridSize);
								m_placeSpotV.renderer.enabled = true;
								m_placeSpotV.transform.position = new Vector3(xx*m_gridSize, 0.5f, m_centerMap.z);
							}
							else if(m_mapPiece[xx,zz].pieceId == -3){
								//dyeing water, set to once
								m_currDragBox.renderer.material.color = m_boxColorOnce;
								// Hovering over dye water makes the box single-use permanently;
								// the flag is never cleared, so it stays single-use even if it is
								// later dropped on a normal cell.
								if(!m_currDragComp.m_destroyAfterTriggered){
									m_currDragComp.m_destroyAfterTriggered = true;
								}
								m_placeSpotH.renderer.enabled = false;
								m_placeSpotV.renderer.enabled = false;
							}
							else{
								// Blocked or occupied cells turn the box red and hide the guide
								// lines.
								m_currDragBox.renderer.material.color = m_boxColorRed;
								m_placeSpotH.renderer.enabled = false;
								m_placeSpotV.renderer.enabled = false;
							}
							
						}
						
						//END TOUCH
						//if in place, succeful, in recyle bin, failed
						if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled){
							
							// Canceled is also handled as movement above, so a cancelled touch is
							// first positioned and then resolved in the same frame. Only a free
							// cell (-1) takes the drop; dye water (-3) does not.
							if(m_mapPiece[xx, zz].pieceId == -1){
								//not occuppied
								Vector3 newWorldPos = new Vector3(0f,100f,0f);
								// Snaps the box to the cell centre, e.g. cell (2, 3) on a grid of
								// 15 goes to (30, 1, 45).
								newWorldPos.x = xx*m_gridSize;
								newWorldPos.z = zz*m_gridSize;
								
								//move up a little
								newWorldPos.y = 1f;
								
								//drop it
								m_mapPiece[xx, zz].pieceId = m_currDragPiece;

								m_currDragBox.transform.position = newWorldPos;
								// The collider is turned back on so the placed box can interact
								// again.
								m_currDragBox.collider.enabled = true;
								m_mapPiece[xx, zz].boxObject = m_currDragBox;
								if(!m_challengeMode){
									m_pieceRecorder.mapPiece[xx, zz].pieceId = m_currDragPiece;
									m_pieceRecorder.mapPiece[xx, zz].onceArrow = m_currDragComp.m_destroyAfterTriggered;
								}
								//play effect
								Telmeno.EventManager.SendObjectEvent(m_currDragBox, "PlayEffectPlace", 
								                                  gameObject, true, string.Empty, null, Vector2.zero);
								
								// The references are cleared so the next touch cannot move the
								// placed box.
								m_currDragBox = null;
								m_currDragComp = null;
								
								Telmeno.EventManager.SendObjectEvent(gameObject, "AudioArrow_Placing", 
								                                  gameObject, true, string.Empty, null, Vector2.zero);
								
								// Other listeners receive the cell index as an iVector2 in
								// paramEX[0].
								iVector2 pos = new iVector2(xx, zz);
								Telmeno.EventManager.Broadcast("OnArrowSet", gameObject, true, string.Empty, 
								                            new object[]{ pos }, Vector2.zero);

								// Click and drag placements log separately; a pickup placed back
								// down logs neither.
								if(m_currSetType == SetPanelType.Click_Set){
									APAnalytics.LogLevelControlClick( Application.loadedLevelName, newWorldPos);
								}
								else if(m_currSetType == SetPanelType.Drag_Set){
									APAnalytics.LogLevelControlDrag( Application.loadedLevelName, newWorldPos);
								}

								// In tutorial step "Stage01-02A", placing an arrow advances the
								// tutorial dialogue.
								if(m_currState == GameState.Tutorial && m_tutorialID == "Stage01-02A"){
									Telmeno.EventManager.Broadcast("DestroyTutorial01-01", gameObject, true, string.Empty, null, Vector2.zero);
									Telmeno.EventManager.Broadcast("NextConversationForWait", gameObject, true, string.Empty, null, Vector2.zero);
								}
							}
							else{
								// A drop on a non-free cell destroys the box and returns its
								// piece, including a piece that was picked up from the board,
								// which is then removed from the board.
								Destroy(m_currDragBox);
								m_currDragBox = null;
								m_currDragComp = null;
								
								//reset used piece
								UsePiece(m_currDragPiece, false);
								m_currDragPiece = -1;

								Telmeno.EventManager.SendObjectEvent(gameObject, "AudioUI_Clean", 
								                                  gameObject, true, string.Empty, null, Vector2.zero);
								if(m_currSetType == SetPanelType.Cancel){
									APAnalytics.LogLevelControlDragCancel( Application.loadedLevelName );
								}
							}
							//disable hint lines
							m_placeSpotH.renderer.enabled = false;
							// Shared clean-up for both outcomes: hide the guides, end the drag,
							// clear the selection and reset the drag kind.
							m_placeSpotV.renderer.enabled = false;
							
							
							m_currDragPiece = -1;
							SelectPieceUI(-1);
							m_currSetType = SetPanelType.None;
						}
						
					}
					else{
						// Off the board, the box follows the finger in red while the touch begins
						// or moves.
						if(touch.phase == TouchPhase.Began ||
						   touch.phase == TouchPhase.Moved ){
							
							m_currDragBox.renderer.material.color = m_boxColorRed;
							m_currDragBox.transform.position = worldPos;
						}
						else if(touch.phase == TouchPhase.Ended ||
						        touch.phase == TouchPhase.Canceled){
							
							// Releasing off the board destroys the box and refunds the piece. The
							// clean-up sound and cancel log only happen when the drag came from
							// the board.
							Destroy(m_currDragBox);
							m_currDragBox = null;
							m_currDragComp = null;
							
							//reset used piece
							UsePiece(m_currDragPiece, false);
							m_currDragPiece = -1;

							// The analytics call and sound fire only for a board pickup, matching
							// the in-board discard above.
							if(m_currSetType == SetPanelType.Cancel){
								APAnalytics.LogLevelControlDragCancel( Application.loadedLevelName );
								Telmeno.EventManager.SendObjectEvent(gameObject, "AudioUI_Clean", 
								                                  gameObject, true, string.Empty, null, Vector2.zero);
							}
							m_currSetType = SetPanelType.None;
						}
						
						//disable hint lines
						m_placeSpotH.renderer.enabled = false;
						// Guide lines stay hidden while the finger is off the board.
						m_placeSpotV.renderer.enabled = false;
					}
				}
			}
			else if(m_currDrawPlace.x != -1 && m_currDrawPlace.y != -1){
				//if position changed, show a draw hint box
				
				if(m_currDrawPlace.x != m_prevDrawPlace.x || m_currDrawPlace.y != m_prevDrawPlace.y){
					// Each time the stroke enters a new cell, a hint box is spawned there and that
					// cell becomes the target for the next drawn arrow.
					Vector3 newWorldPos = new Vector3(0f,100f,0f);
					newWorldPos.x = m_currDrawPlace.x *m_gridSize;
					newWorldPos.z = m_currDrawPlace.y *m_gridSize;
					newWorldPos.y = 1f;

					Instantiate(m_drawHintBox, newWorldPos, m_drawHintBox.transform.rotation);
					
					m_prevDrawPlace.x = m_currDrawPlace.x;
					m_prevDrawPlace.y = m_currDrawPlace.y;
				}
				
				
				// Unlike the drag path, the point is not bounds-checked, because leaving the board
				// is what ends the stroke.
				Plane plane2 = new Plane(new Vector3(0f, 1f, 0f), new Vector3(0f,0f,0f) );
				Ray ray = camera.camera.ScreenPointToRay(new Vector3( touch.position.x, touch.position.y, 0f));
				Debug.DrawRay(ray.origin, ray.direction*300.0f, Color.yellow);
				float dist2;
				if(plane2.Raycast(ray, out dist2)){
					
					Vector3 worldPos = ray.GetPoint(dist2);
					
					int xx = (int)( ( worldPos.x + m_gridSize/2f) / m_gridSize);
					// Truncation rounds toward zero, so the index is shifted down for points left
					// of the board. For example, with a grid of 15, x = -10 gives (-10 + 7.5) / 15
					// = -0.17, which truncates to 0, and this step makes it -1.
					if( worldPos.x < (-m_gridSize/2f)){
						xx--;
					}
					
					// The same shift applies along z, so points below the board give a negative
					// row.
					int zz = (int)( ( worldPos.z + m_gridSize/2f) / m_gridSize);
					if( worldPos.z < (-m_gridSize/2f)){
						zz--;
					}
					
					
					// A stroke is read only on movement or release, never on the touch's first
					// frame.
					if( touch.phase == TouchPhase.Moved ||
						touch.phase == TouchPhase.Ended ||
					    touch.phase == TouchPhase.Canceled){
						
						//recognize the drawing
						int type = -1;
						// The new cell is compared with the stroke's current cell, and x is tested
						// first: moving from (1, 1) to (2, 2) counts as RIGHT, and a larger z
						// counts as UP.
						if( xx > m_currDrawPlace.x ){
							type = (int)ActionPieceType.RIGHT;
						}
						else if( xx < m_currDrawPlace.x){
							type = (int)ActionPieceType.LEFT;
						}
						else if( zz > m_currDrawPlace.y){
							type = (int)ActionPieceType.UP;
						}
						else if( zz < m_currDrawPlace.y){
							type = (int)ActionPieceType.DOWN;
						}
						bool bCanceled = false;
						// An arrow is placed only when the direction changes; staying in the same
						// direction across cells places nothing new.
						if(type != -1 && type != m_prevDrawType){
							m_prevDrawType = type;
							// The arrow goes into the cell the stroke is leaving (m_prevDrawPlace,
							// synced with the current cell above), and only if that cell is a free
							// placing spot and stock allows.
							if(m_mapPiece[m_prevDrawPlace.x, m_prevDrawPlace.y].pieceId == -1 && 
							   AbleUsePiece(type)){
								
								Vector3 newWorldPos = new Vector3(0f,100f,0f);
								newWorldPos.x = m_prevDrawPlace.x * m_gridSize;
								newWorldPos.z = m_prevDrawPlace.y * m_gridSize;
								newWorldPos.y = 1f;
								
								// Drawn arrows are spent immediately and recorded as normal, not
								// single-use, arrows.
								UsePiece(type, true);
								
								m_mapPiece[m_prevDrawPlace.x, m_prevDrawPlace.y].pieceId = type;
								if(!m_challengeMode){
									m_pieceRecorder.mapPiece[m_prevDrawPlace.x, m_prevDrawPlace.y].pieceId = type;
									m_pieceRecorder.mapPiece[m_prevDrawPlace.x, m_prevDrawPlace.y].onceArrow = false;
								}
								
								GameObject newBox = (GameObject)Instantiate(m_prefabBox[type].gameObject, 
								                                            newWorldPos, 
								                                            m_prefabBox[type].rotation);
								
								m_mapPiece[m_prevDrawPlace.x, m_prevDrawPlace.y].boxObject = newBox;
								
								Telmeno.EventManager.SendObjectEvent(newBox, "PlayEffectPlace", 
								                                  gameObject, true, string.Empty, null, Vector2.zero);
								
								Telmeno.EventManager.SendObjectEvent(gameObject, "AudioArrow_Placing", 
								                                  gameObject, true, string.Empty, null, Vector2.zero);
								iVector2 pos = new iVector2(m_prevDrawPlace.x, m_prevDrawPlace.y);
								Telmeno.EventManager.Broadcast("OnArrowSet", gameObject, true, string.Empty, 
								                            new object[]{ pos }, Vector2.zero);

								APAnalytics.LogLevelControlDraw( Application.loadedLevelName, newWorldPos);

								if(m_currState == GameState.Tutorial && m_tutorialID == "Stage01-07"){
									Telmeno.EventManager.Broadcast("DestroyTutorialDrawArrow", gameObject, true, string.Empty, null, Vector2.zero);
									Telmeno.EventManager.Broadcast("NextConversationForWait", gameObject, true, string.Empty, null, Vector2.zero);
								}
							}
						}
						
						// Releasing the finger ends the stroke even when it finishes inside the
						// board.
						if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled){
							bCanceled = true;
						}
						
						// The stroke follows the finger while it stays on the board. Leaving the
						// board or releasing resets both positions to -1, which stops draw mode
						// until a new touch starts one.
						if(xx >=0 && xx < m_mapWidth &&
						   zz >=0 && zz < m_mapLength && !bCanceled){
							
							
							m_currDrawPlace.x = xx;
							m_currDrawPlace.y = zz;
							
						}
						else{
							
							m_currDrawPlace.x = m_currDrawPlace.y = -1;
							m_prevDrawPlace.x = m_prevDrawPlace.y = -1;
						}
						
						
					}
				}
			}
			
		}
		
	}
	/// <summary>
	/// Sets the "Game" time scale each frame during Run, so turning speed-up off takes effect on
	/// the next frame.
	/// </summary>
	protected void UpdateFastForward(){
		//increase time by N times
		
		if(m_currState == GameState.Run){
			if(m_speedUp){
				
				// Frame rate is estimated from this frame's delta time. A delta of 0 or less
				// counts as 0 fps, which rules out speed-up rather than dividing by zero.
				float fps = (Time.deltaTime <= 0)? 0f: 1.0f/Time.deltaTime;
				
				// Speed-up only applies while the game runs at 30 fps or more: a delta of 0.02 s
				// (50 fps) gives m_speedUpMultiply, and a delta of 0.05 s (20 fps) keeps the scale
				// at 1.
				TimeManager.SetTimeScale("Game", fps >= 30? m_speedUpMultiply: 1f);
			}
			else{
				
				TimeManager.SetTimeScale("Game", 1f);
			}
		}
	}
	
	/// <summary>
	/// Loading by name is handed to whatever listens for "UIGameLoadLevel", with the stage name in
	/// paramString.
	/// </summary>
	protected void LoadLevel(string stageName){
		Telmeno.EventManager.Broadcast("UIGameLoadLevel", null, true, stageName, null, Vector2.zero);
	}
	
	/// <summary>
	/// Loading by index calls Application.LoadLevel directly.
	/// </summary>
	protected void LoadLevel(int stateIndex){
		Application.LoadLevel(stateIndex);
	}

}
