/*
 * Runs one grid puzzle stage. It scans tagged scene objects into per-cell grids, lets the player
 * place direction pieces by tapping, dragging or stroking across cells, then runs the stage,
 * scores it and saves the result. Start builds the grids through SetupMapData and picks the first
 * state. From then on Update drives a state machine in which SetState calls LeaveState for the old
 * state before EnterState for the new one. UI and game objects reach this class through named
 * events registered in Awake, and those events change the state or the piece stock that the input,
 * state and result code all share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PuzzleGameF : MonoBehaviour
{
	/// <summary>
	/// Scales the experience awarded after a loss. EventLosePanelStart multiplies the EXP that
	/// LevelManager gives for the loss score by this value, so a score worth 800 EXP on a win gives
	/// 400 after a loss.
	/// </summary>
	private const float m_loseExpMultiply = 0.5f;
	/// <summary>
	/// Set by the first Awake. OnDestroy clears it only if it still points at the object being
	/// destroyed, so tearing down a second copy leaves the live one registered.
	/// </summary>
	public static PuzzleGameF Instance;
	/// <summary>
	/// Public text copy of m_currState, refreshed on every SetState.
	/// </summary>
	public string m_debugState;
	public GameObject m_UIGame;
	public GameObject m_audioEventHandler;
	/// <summary>
	/// The grids are indexed [x, z] and are m_mapWidth by m_mapLength in size. SetupMapData creates
	/// each cell object once and fills each cell from the tagged scene objects that fall inside it.
	/// </summary>
	public GridGround[,] m_mapGround;
	public GridElement[,] m_mapElement;
	public GridArrow[,] m_mapArrow;
	public GridArrow[,] m_mapSpecialArrow;
	public GridPickup[,] m_mapPickup;
	/// <summary>
	/// Static, so it outlives scene loads. It records player-placed pieces per cell for the stage
	/// named in m_recorderStage, and SetupMapData replays them when that stage loads again outside
	/// challenge mode. An arrowID of -1 marks an empty cell and any other value an occupied one;
	/// placements write 0.
	/// </summary>
	private static GridArrow[,] m_arrowRecorder;
	/// <summary>
	/// Stage the recorder belongs to. EnterState(Victory) clears it, so the next load after a win
	/// starts from an empty board instead of replaying the winning layout.
	/// </summary>
	private static string m_recorderStage = string.Empty;
	/// <summary>
	/// Filled through RegisterMotionObject; entering Run sends PuzzleStart to each object in it.
	/// </summary>
	private List<GameObject> m_motionObjectList;
	public int m_mapWidth = 5;
	public int m_mapLength = 5;
	/// <summary>
	/// Stock of each piece type. The index is the same int used for m_prefabArrow and for the
	/// ArrowOnSelect, SetPieceText, ArrowChange and LockArrow event suffixes. In test mode Start
	/// zeroes it and UseArrow counts upward, so it tallies the pieces placed.
	/// </summary>
	public int[] m_arrowAmount = new int[5];
	/// <summary>
	/// Copy of the inspector stock that Start takes before resume extras or test mode change it;
	/// CreateLevelInfo exports this copy.
	/// </summary>
	private int[] m_startArrowAmount;
	/// <summary>
	/// One shared stock for all piece types in challenge mode. SetupMapData reads it from the save
	/// data (default 5) and adds any pieces bought during a resumed run.
	/// </summary>
	private int m_challengeArrow = 5;
	/// <summary>
	/// Seconds since the last SetState. The Victory state compares it with m_victoryTaketime to
	/// move on to Result.
	/// </summary>
	private float m_stateTimer;
	public GameObject[] m_prefabArrow;
	public bool m_testMode;
	public bool m_testChallenge;
	public GameObject m_dragHintHorizon;
	public GameObject m_dragHintVertical;
	private Vector3 m_centerMap;
	private GameObject m_currDragObj;
	private PuzzleArrow m_currDragComp;
	/// <summary>
	/// Piece type being dragged, or -1 when no drag is active. UpdateControl only begins a new
	/// pick-up, tap placement or double-tap spawn while it is -1.
	/// </summary>
	private int m_currDragArrow = -1;
	/// <summary>
	/// Counter behind RegisterArrowId. It starts at 0 and is incremented before use, so ids begin
	/// at 1 and never equal the -1 empty marker.
	/// </summary>
	private int m_arrowIdRegister;
	/// <summary>
	/// Net pieces taken from stock: UseArrow adds one on a pick and removes one on a refund.
	/// </summary>
	private int m_numArrowUsed;
	/// <summary>
	/// Cell and touch time of the last tap that began a stroke on an empty cell. A second tap on
	/// the same cell within m_doubleClickSpace seconds spawns piece type 4 for dragging.
	/// </summary>
	private iVector2 m_immediateJumpPos = new iVector2(-1, -1);
	private float m_immediateJumpTime;
	/// <summary>
	/// Largest gap in seconds between the two touch begin times that still counts as a double tap.
	/// </summary>
	private float m_doubleClickSpace = 0.3f;
	public GameObject m_drawHintBox;
	/// <summary>
	/// Piece type chosen in the panel for tap placement, or -1 for none. ClickSelectArrow toggles
	/// it and keeps the panel highlight in step.
	/// </summary>
	private int m_currSelectArrow = -1;
	/// <summary>
	/// Stroke-drawing cursor. Both cells are -1 when no stroke is active. UpdateControl places a
	/// piece on the previous cell pointing toward the cell the finger has just entered.
	/// </summary>
	private iVector2 m_prevDrawPlace = new iVector2(-1, -1);
	private iVector2 m_currDrawPlace = new iVector2(-1, -1);
	/// <summary>
	/// Direction of the last stroke step. A new piece is placed only when a step's direction
	/// differs from this, so a straight stroke places one piece.
	/// </summary>
	private ArrowType m_prevDrawType = ArrowType.Empty;
	/// <summary>
	/// How the current drag began; the release code picks the analytics call and the cancel sound
	/// from it.
	/// </summary>
	private PuzzleGameF.SetPanelType m_currSetType;
	/// <summary>
	/// World units per cell. Cell centres sit at whole multiples of this on x and z, and a world x
	/// maps to column (int)((x + size / 2) / size). With 15, x = 20 gives 27.5 / 15 = 1.83, so
	/// column 1.
	/// </summary>
	public float m_gridSize = 15f;
	/// <summary>
	/// How long before the end of Victory the firework starts. With the default 5 s victory time,
	/// EnterState(Victory) sends ShowWinFirework with a delay of 5 - 1.5 = 3.5 s.
	/// </summary>
	private float m_winFireworkTaketime = 1.5f;
	/// <summary>
	/// Height that SetupMapData lifts a pickup to when it sits on a BounceWall cell.
	/// </summary>
	public float m_wallHeight = 8f;
	/// <summary>
	/// Bonus multiplier for the current bonus group. It restarts at 1 when a new group id arrives
	/// and grows by 0.5 for each bonus.
	/// </summary>
	private float m_bonusMultiply = 1f;
	public string[] m_blockerTag;
	private GameObject m_mainCamera;
	/// <summary>
	/// Stage that Win-Next leads to, or "StageClear" after the last stage of a list; Start fills it
	/// in.
	/// </summary>
	private string m_nextLevel = string.Empty;
	/// <summary>
	/// Seconds Victory lasts before Result. A float passed with PuzzleGameVictory overwrites it and
	/// the value stays for later victories in the same scene.
	/// </summary>
	private float m_victoryTaketime = 5f;
	private PuzzleGameF.GameState m_currState = PuzzleGameF.GameState.None;
	/// <summary>
	/// Tutorial id from StartTutorial. UpdateControl compares it with fixed stage ids to allow
	/// stroke drawing and to advance the tutorial conversation.
	/// </summary>
	private string m_tutorialID = string.Empty;
	public GameObject m_prefabChallengeTutorial;
	public bool m_isEditPlay;
	/// <summary>
	/// Id of the last bonus group reported by PlayerGetBonus; a different id resets
	/// m_bonusMultiply.
	/// </summary>
	private int m_bonusGroup;
	/// <summary>
	/// Stars on the board. Outside challenge mode they are counted from the scene; in challenge
	/// mode SetupMapData places them at random.
	/// </summary>
	private int m_starAmount;
	/// <summary>
	/// Stars collected so far. It is kept as a float so the rank and percentage formulas can divide
	/// it without casting.
	/// </summary>
	private float m_starFound;
	/// <summary>
	/// Seconds spent in the Place state. LeaveState(Place) writes only the part added since the
	/// last write, and m_savedThinkTime remembers how much was already added to CLEAR_TIME.
	/// </summary>
	private float m_thinkTime;
	private float m_savedThinkTime;
	private bool m_bUseHintShowed;
	/// <summary>
	/// After this many seconds in Place outside challenge mode, the use-hint highlight is shown
	/// once.
	/// </summary>
	public float m_showUseHintTime = 60f;
	private int m_numEnemyDefeated;
	public GameObject m_prefabChallengeStar;
	/// <summary>
	/// Fraction of free cells that receive a star in challenge mode; see SetupMapData for a worked
	/// count.
	/// </summary>
	public float m_challengeStarRatio = 0.8f;
	private bool m_reachTrophyCopper;
	private bool m_reachTrophySilver;
	private bool m_reachTrophyGold;
	/// <summary>
	/// Trophy thresholds as fractions of m_starAmount. GameSetup swaps silver and gold if silver is
	/// not below gold, so the tiers stay in rising order.
	/// </summary>
	public float m_trophyRatioCopper = 0.2f;
	public float m_trophyRatioSilver = 0.5f;
	public float m_trophyRatioGold = 0.9f;
	/// <summary>
	/// Star counts needed for each trophy, computed in SetupMapData in challenge mode and compared
	/// in EventPlayerGetStar and HandleVictoryResult.
	/// </summary>
	private int m_trophyCopperAmount;
	private int m_trophySilverAmount;
	private int m_trophyGoldAmount;
	/// <summary>
	/// Best rank on record. HandleVictoryResult loads it, and EventFirstAwardConfirm passes it with
	/// the new rank to the award lookup before raising it.
	/// </summary>
	private int m_rankHigh;
	/// <summary>
	/// Static flag that EnterState sets true or false per state and OnDestroy resets to false.
	/// </summary>
	public static bool m_hideOptionPanel;
	/// <summary>
	/// True only from entering Run until a loss or Victory. While it is false, fast-forward
	/// requests are ignored and the game time scale stays at 1.
	/// </summary>
	private bool m_bAbleSpeedUp;
	public float m_speedUpMultiply = 2f;
	private bool m_bSpeedUp;
	/// <summary>
	/// Static challenge flag that GameSetup sets from GlobalValue.challengeFlag or m_testChallenge.
	/// WinToRetry and LoseToRetry copy it back into GlobalValue so a retry keeps the same mode.
	/// </summary>
	public static bool m_challengeMode;
	/// <summary>
	/// Makes SetupMapData return at once if it is called a second time.
	/// </summary>
	private bool m_mapSetupComplete;
	/// <summary>
	/// Set by WinUnlockChallenge events; together with m_firstUnlockChallenge these decide when the
	/// challenge unlock animation may start.
	/// </summary>
	private bool m_readyUnlockStar;
	private bool m_readyUnlockShare;
	private bool m_firstUnlockChallenge;
	/// <summary>
	/// Set when this win unlocks the first stage of the next chapter for the first time; WinToMap
	/// then sends LeaveStory instead of going to the map.
	/// </summary>
	private bool m_isFirstEndChapter;
	/// <summary>
	/// Rank of the last finished run: 0 to 3 stars in normal mode, or 0 to 3 trophy tiers in
	/// challenge mode.
	/// </summary>
	public static int m_currRank;
	/// <summary>
	/// Coin multipliers for challenge trophy ranks 1, 2 and 3 or above, applied in
	/// HandleVictoryResult.
	/// </summary>
	public static float m_trophyMultiplyCopper = 1.5f;
	public static float m_trophyMultiplySilver = 2f;
	public static float m_trophyMultiplyGold = 3f;
	/// <summary>
	/// True when the saved in-progress stage name matches this stage. A resumed run keeps bought
	/// extras and skips the challenge start panel.
	/// </summary>
	private bool m_isRevertStage;
	public GameObject m_prefabPhotoCameraSystem;
	/// <summary>
	/// Cleared once the photo camera system is created, so the help screenshot is set up once per
	/// scene.
	/// </summary>
	private bool needTakeHelpScreenShot = true;
	/// <summary>
	/// While true, UpdateControl ignores touches; PuzzleGameLocker sets it.
	/// </summary>
	private bool m_lockControl;
	/// <summary>
	/// Rough difficulty score: one point per special ground, element and default piece, five per
	/// DyeWater cell, plus the size of the piece stock. Only builds other than release show it, in
	/// the level name.
	/// </summary>
	private int m_stageDifficulty;
	private string m_currStageName = string.Empty;
	/// <summary>
	/// Set by ItemSkip. The next result scores 0 and destroys the token object.
	/// </summary>
	private bool m_isUseSkipToken;
	/// <summary>
	/// Seconds in Place before the skip-token tutorial may start.
	/// </summary>
	private float m_skipTokenTutorialTime = 300f;
	/// <summary>
	/// Export built by CreateLevelInfo when Run begins, and reused by WriteStageToCSV and
	/// UploadLevelToServer.
	/// </summary>
	private ConstructLevelInfo levelInfo;
	public SkipTokenObjectData[] m_SkipTokenObjs;
	private GameObject m_skipToken;
	/// <summary>
	/// Static retry counter keyed by stage name. LoseToRetry clears it whenever a different stage
	/// is retried, so it holds at most one entry.
	/// </summary>
	private static System.Collections.Generic.Dictionary<string, int> m_retryCountDict = new System.Collections.Generic.Dictionary<string, int>();

	public PuzzleGameF.GameState currState {
		get { return this.m_currState; }
	}

	public bool isRevertStage {
		get { return this.m_isRevertStage; }
	}

	/// <summary>
	/// Claims Instance and registers each event handler on this object. OnDestroy removes the same
	/// list, so a handler added here needs a matching removal there.
	/// </summary>
	private void Awake()
	{
		if (PuzzleGameF.Instance == null) {
			PuzzleGameF.Instance = this;
		} else {
			Debug.LogError("Duplicated PuzzleGame!");
			UnityEngine.Object.Destroy(this);
		}
		// Starts each scene with no motion objects, no drag in progress and no pieces used;
		// RegisterArrowId will hand out 1 first.
		this.m_motionObjectList = new List<GameObject>();
		this.m_arrowIdRegister = 0;
		this.m_currDragArrow = -1;
		this.m_numArrowUsed = 0;
		Telmeno.EventManager.AddEventListener(base.gameObject, "GameplayPanelReady", new Telmeno.ParamEventDelegate(this.EventGameplayPanelReady));
		Telmeno.EventManager.AddEventListener(base.gameObject, "GamePlayGo", new Telmeno.ParamEventDelegate(this.EventPuzzleStart));
		Telmeno.EventManager.AddEventListener(base.gameObject, "GamePlayRestart", new Telmeno.ParamEventDelegate(this.EventGamePlayRestart));
		Telmeno.EventManager.AddEventListener(base.gameObject, "RecyclePiece", new Telmeno.ParamEventDelegate(this.EventRecycleArrow));
		Telmeno.EventManager.AddEventListener(base.gameObject, "ArrowDrag", new Telmeno.ParamEventDelegate(this.EventArrowOnDrag));
		Telmeno.EventManager.AddEventListener(base.gameObject, "ArrowSelected", new Telmeno.ParamEventDelegate(this.EventArrowSelect));
		Telmeno.EventManager.AddEventListener(base.gameObject, "PlayerGetStar", new Telmeno.ParamEventDelegate(this.EventPlayerGetStar));
		Telmeno.EventManager.AddEventListener(base.gameObject, "EnemyDefeat", new Telmeno.ParamEventDelegate(this.EventEnemyDefeat));
		Telmeno.EventManager.AddEventListener(base.gameObject, "PlayerGetBonus", new Telmeno.ParamEventDelegate(this.EventPlayerGetBonus));
		Telmeno.EventManager.AddEventListener(base.gameObject, "EditorStartPlay", new Telmeno.ParamEventDelegate(this.EventEditorStartPlay));
		Telmeno.EventManager.AddEventListener(base.gameObject, "BackButtonPressed", new Telmeno.ParamEventDelegate(this.OnBackButtonPressed));
		Telmeno.EventManager.AddEventListener(base.gameObject, "GamePause", new Telmeno.ParamEventDelegate(this.EventGamePause));
		Telmeno.EventManager.AddEventListener(base.gameObject, "GameFastForward", new Telmeno.ParamEventDelegate(this.EventFastForward));
		Telmeno.EventManager.AddEventListener(base.gameObject, "PuzzleGameVictory", new Telmeno.ParamEventDelegate(this.EventPuzzleGameVictory));
		Telmeno.EventManager.AddEventListener(base.gameObject, "SkipVictoryAnim", new Telmeno.ParamEventDelegate(this.EventSkipVictoryAnim));
		Telmeno.EventManager.AddEventListener(base.gameObject, "ChallengePlayStart", new Telmeno.ParamEventDelegate(this.EventChallengePlayStart));
		Telmeno.EventManager.AddEventListener(base.gameObject, "ItemSkip", new Telmeno.ParamEventDelegate(this.EventItemSkip));
		Telmeno.EventManager.AddEventListener(base.gameObject, "ItemExtra", new Telmeno.ParamEventDelegate(this.EventItemExtra));
		Telmeno.EventManager.AddEventListener(base.gameObject, "ExtraArrowTutorialStart", new Telmeno.ParamEventDelegate(this.OnExtraArrowTutorialStart));
		Telmeno.EventManager.AddEventListener(base.gameObject, "StartExtraArrowTutorial", new Telmeno.ParamEventDelegate(this.EventStartExtraArrowTutorial));
		Telmeno.EventManager.AddEventListener(base.gameObject, "EnterWinState", new Telmeno.ParamEventDelegate(this.EventEnterWinState));
		Telmeno.EventManager.AddEventListener(base.gameObject, "WinUnlockChallenge", new Telmeno.ParamEventDelegate(this.EventWinUnlockChallenge));
		Telmeno.EventManager.AddEventListener(base.gameObject, "NextStageInfo", new Telmeno.ParamEventDelegate(this.EventNextStageInfo));
		Telmeno.EventManager.AddEventListener(base.gameObject, "Win-Map", new Telmeno.ParamEventDelegate(this.WinToMap));
		Telmeno.EventManager.AddEventListener(base.gameObject, "Win-Retry", new Telmeno.ParamEventDelegate(this.WinToRetry));
		Telmeno.EventManager.AddEventListener(base.gameObject, "Win-Next", new Telmeno.ParamEventDelegate(this.WinToNext));
		Telmeno.EventManager.AddEventListener(base.gameObject, "Win-Challenge", new Telmeno.ParamEventDelegate(this.WinToChallenge));
		Telmeno.EventManager.AddEventListener(base.gameObject, "FirstAwardConfirm", new Telmeno.ParamEventDelegate(this.EventFirstAwardConfirm));
		Telmeno.EventManager.AddEventListener(base.gameObject, "EnterLoseState", new Telmeno.ParamEventDelegate(this.EventEnterLoseState));
		Telmeno.EventManager.AddEventListener(base.gameObject, "LosePanelStart", new Telmeno.ParamEventDelegate(this.EventLosePanelStart));
		Telmeno.EventManager.AddEventListener(base.gameObject, "Lose-Retry", new Telmeno.ParamEventDelegate(this.LoseToRetry));
		Telmeno.EventManager.AddEventListener(base.gameObject, "Lose-Map", new Telmeno.ParamEventDelegate(this.LoseToMap));
		Telmeno.EventManager.AddEventListener(base.gameObject, "INeedHelp", new Telmeno.ParamEventDelegate(this.INeedHelp));
		Telmeno.EventManager.AddEventListener(base.gameObject, "OnPlayerLose", new Telmeno.ParamEventDelegate(this.EventOnPlayerLose));
		Telmeno.EventManager.AddEventListener(base.gameObject, "OnPlayerDead", new Telmeno.ParamEventDelegate(this.EventOnPlayerDead));
		Telmeno.EventManager.AddEventListener(base.gameObject, "CinmaticMode", new Telmeno.ParamEventDelegate(this.OnCinmaticMode));
		Telmeno.EventManager.AddEventListener(base.gameObject, "ExitCinmaticMode", new Telmeno.ParamEventDelegate(this.OnExitCinmaticMode));
		Telmeno.EventManager.AddEventListener(base.gameObject, "StartTutorial", new Telmeno.ParamEventDelegate(this.EventStartTutorial));
		Telmeno.EventManager.AddEventListener(base.gameObject, "TutorialHintStart", new Telmeno.ParamEventDelegate(this.EventTutorialHintStart));
		Telmeno.EventManager.AddEventListener(base.gameObject, "PhotoButtonPressed", new Telmeno.ParamEventDelegate(this.OnPhotoButtonPressed));
		Telmeno.EventManager.AddEventListener(base.gameObject, "LeavePhotoMode", new Telmeno.ParamEventDelegate(this.OnLeavePhotoMode));
		Telmeno.EventManager.AddEventListener(base.gameObject, "PuzzleGameLocker", new Telmeno.ParamEventDelegate(this.EventPuzzleGameLocker));
	}

	/// <summary>
	/// Calls LeaveState with isOnDestroy set, so leaving Place does not write CLEAR_TIME during
	/// teardown, while the UI broadcasts for the old state still run.
	/// </summary>
	private void OnDestroy()
	{
		PuzzleGameF.m_hideOptionPanel = false;
		if (PuzzleGameF.Instance == this) {
			PuzzleGameF.Instance = null;
		}
		this.LeaveState(this.m_currState, true);
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "GameplayPanelReady", new Telmeno.ParamEventDelegate(this.EventGameplayPanelReady));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "GamePlayGo", new Telmeno.ParamEventDelegate(this.EventPuzzleStart));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "GamePlayRestart", new Telmeno.ParamEventDelegate(this.EventGamePlayRestart));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "RecyclePiece", new Telmeno.ParamEventDelegate(this.EventRecycleArrow));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "ArrowDrag", new Telmeno.ParamEventDelegate(this.EventArrowOnDrag));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "ArrowSelected", new Telmeno.ParamEventDelegate(this.EventArrowSelect));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "PlayerGetStar", new Telmeno.ParamEventDelegate(this.EventPlayerGetStar));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "EnemyDefeat", new Telmeno.ParamEventDelegate(this.EventEnemyDefeat));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "PlayerGetBonus", new Telmeno.ParamEventDelegate(this.EventPlayerGetBonus));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "EditorStartPlay", new Telmeno.ParamEventDelegate(this.EventEditorStartPlay));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "BackButtonPressed", new Telmeno.ParamEventDelegate(this.OnBackButtonPressed));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "GamePause", new Telmeno.ParamEventDelegate(this.EventGamePause));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "GameFastForward", new Telmeno.ParamEventDelegate(this.EventFastForward));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "PuzzleGameVictory", new Telmeno.ParamEventDelegate(this.EventPuzzleGameVictory));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "SkipVictoryAnim", new Telmeno.ParamEventDelegate(this.EventSkipVictoryAnim));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "ChallengePlayStart", new Telmeno.ParamEventDelegate(this.EventChallengePlayStart));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "ItemSkip", new Telmeno.ParamEventDelegate(this.EventItemSkip));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "ItemExtra", new Telmeno.ParamEventDelegate(this.EventItemExtra));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "ExtraArrowTutorialStart", new Telmeno.ParamEventDelegate(this.OnExtraArrowTutorialStart));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "StartExtraArrowTutorial", new Telmeno.ParamEventDelegate(this.EventStartExtraArrowTutorial));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "EnterWinState", new Telmeno.ParamEventDelegate(this.EventEnterWinState));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "WinUnlockChallenge", new Telmeno.ParamEventDelegate(this.EventWinUnlockChallenge));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "NextStageInfo", new Telmeno.ParamEventDelegate(this.EventNextStageInfo));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "Win-Map", new Telmeno.ParamEventDelegate(this.WinToMap));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "Win-Retry", new Telmeno.ParamEventDelegate(this.WinToRetry));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "Win-Next", new Telmeno.ParamEventDelegate(this.WinToNext));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "Win-Challenge", new Telmeno.ParamEventDelegate(this.WinToChallenge));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "FirstAwardConfirm", new Telmeno.ParamEventDelegate(this.EventFirstAwardConfirm));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "EnterLoseState", new Telmeno.ParamEventDelegate(this.EventEnterLoseState));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "LosePanelStart", new Telmeno.ParamEventDelegate(this.EventLosePanelStart));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "Lose-Retry", new Telmeno.ParamEventDelegate(this.LoseToRetry));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "Lose-Map", new Telmeno.ParamEventDelegate(this.LoseToMap));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "INeedHelp", new Telmeno.ParamEventDelegate(this.INeedHelp));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "OnPlayerLose", new Telmeno.ParamEventDelegate(this.EventOnPlayerLose));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "OnPlayerDead", new Telmeno.ParamEventDelegate(this.EventOnPlayerDead));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "CinmaticMode", new Telmeno.ParamEventDelegate(this.OnCinmaticMode));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "ExitCinmaticMode", new Telmeno.ParamEventDelegate(this.OnExitCinmaticMode));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "StartTutorial", new Telmeno.ParamEventDelegate(this.EventStartTutorial));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "TutorialHintStart", new Telmeno.ParamEventDelegate(this.EventTutorialHintStart));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "PhotoButtonPressed", new Telmeno.ParamEventDelegate(this.OnPhotoButtonPressed));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "LeavePhotoMode", new Telmeno.ParamEventDelegate(this.OnLeavePhotoMode));
		Telmeno.EventManager.RemoveEventListener(base.gameObject, "PuzzleGameLocker", new Telmeno.ParamEventDelegate(this.EventPuzzleGameLocker));
	}

	/// <summary>
	/// Setup order matters here. The stock copy is taken before resume extras are added, the
	/// difficulty counts the stock before recorded pieces are replayed, and test mode zeroes the
	/// stock only after SetupMapData has replayed pieces against it.
	/// </summary>
	private void Start()
	{
		Telmeno.EventManager.Broadcast("LoadPhotoFramePanel", base.gameObject, true);
		// Extra stages take their name from GlobalValue instead of the loaded scene, so save keys,
		// analytics and the next-stage lookup all use that name.
		if (GlobalValue.extraStageFlag) {
			this.m_currStageName = GlobalValue.currExtraStage;
		} else {
			this.m_currStageName = UnityEngine.Application.loadedLevelName;
		}
		this.m_isEditPlay = (PuzzleEditor.Instance != null);
		// The stock the stage starts with, before a resume or test mode changes it, is what the
		// level export writes.
		this.m_startArrowAmount = (int[])this.m_arrowAmount.Clone();
		// Stores the stage name as the map position as soon as the stage starts.
		SaveSlot.instance.SaveData(SaveSlot.savetype.MAP_POSITION, this.m_currStageName, null);
		// The editor play scene is never treated as a resumable stage.
		if (LevelInfoManager.instance != null && this.m_currStageName != "EditPlay") {
			this.CheckRevertStageInfo();
		}
		this.GameSetup();
		if (!GlobalValue.extraStageFlag) {
			if (LevelInfoManager.instance != null) {
				this.m_nextLevel = LevelInfoManager.instance.GetNextLevelName(this.m_currStageName);
			}
		} else {
			// For extra stages, the next stage is the entry after this one in the saved chapter
			// list, and the last entry leads to "StageClear". If this stage is not in the list,
			// m_nextLevel stays empty.
			System.Collections.ArrayList stageList = SaveSlot.instance.GetData(SaveSlot.savetype.EXTRA_STAGES_IN_CHAPTER_LIST, GlobalValue.currExtraChapter, 0) as System.Collections.ArrayList;
			for (int i = 0; i < stageList.Count; i++) {
				Dictionary<string, object> stageInfo = stageList [i] as Dictionary<string, object>;
				if (GlobalValue.currExtraStage == System.Convert.ToString(stageInfo ["stage_name"])) {
					if (i == stageList.Count - 1) {
						this.m_nextLevel = "StageClear";
					} else {
						Dictionary<string, object> nextStageInfo = stageList [i + 1] as Dictionary<string, object>;
						this.m_nextLevel = System.Convert.ToString(nextStageInfo ["stage_name"]);
					}
				}
			}
		}
		// Adds the stock after resume extras but before SetupMapData replays recorded pieces out
		// of it.
		this.m_stageDifficulty += this.GetNumArrowHave();
		this.SetupMapData();
		// Test mode starts every type at 0 so that UseArrow, which counts upward in test mode,
		// tallies placements.
		if (this.m_testMode) {
			for (int j = 0; j < this.m_arrowAmount.Length; j++) {
				this.m_arrowAmount [j] = 0;
			}
		}
		this.SyncArrowUIAmount();
		// Adds a hint manager only if none exists yet.
		if (PuzzleHintManager.instance == null) {
			base.gameObject.AddComponent<PuzzleHintManager>();
		}
		// Release builds show an empty level name.
		if (DebugMenu.isRelease) {
			Telmeno.EventManager.Broadcast("SetLevelName", this, true, string.Empty);
		} else {
			Telmeno.EventManager.Broadcast("SetLevelName", this, true, this.m_currStageName + "," + this.m_stageDifficulty);
		}
		this.m_mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
		// Sets a first state only if none was set during the earlier setup. A resumed challenge
		// run goes straight to Place because GameSetup already broadcast GiveArrow instead of
		// loading the start panel.
		if (!this.m_isEditPlay) {
			if (this.m_currState == PuzzleGameF.GameState.None) {
				if (PuzzleGameF.m_challengeMode && !this.m_isRevertStage) {
					this.SetState(PuzzleGameF.GameState.PrepareChallenge);
				} else {
					this.SetState(PuzzleGameF.GameState.Place);
				}
			}
			// Applies the player's costume to the motion player's object when both the player and
			// the item manager exist.
			if (MotionPlayer.instance != null) {
				GameObject myGameObject = MotionPlayer.instance.gameObject;
				if (myGameObject != null && AvatarItemManager.instance != null) {
					AvatarStoreSystem.CostumeExchange(myGameObject);
				}
			}
		} else {
			// Inside the editor the stage starts in Edit; EditorStartPlay later moves it to Place.
			this.SetState(PuzzleGameF.GameState.Edit);
		}
	}

	/// <summary>
	/// Decides whether this load resumes an unfinished run. If the saved stage name equals this
	/// stage, the run counts as resumed and, outside challenge mode, each piece type gets back the
	/// extras bought earlier. For example, a saved extra count of 2 turns a stock of 3 into 5 for
	/// every type. It then saves the current stage, challenge and extra flags so the next load can
	/// make the same check.
	/// </summary>
	private void CheckRevertStageInfo()
	{
		string savedStageName = SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "StageName", 0).ToString();
		if (savedStageName != "0" && !string.IsNullOrEmpty(savedStageName) && savedStageName == this.m_currStageName) {
			this.m_isRevertStage = true;
			MainMenuSystem.SetCurrentChapter();
		}
		// Challenge extras are restored separately in SetupMapData from the ChallengePiece key.
		if (this.m_isRevertStage && !GlobalValue.challengeFlag) {
			int extraArrowCount = int.Parse(SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "UseArrowExtraCount", 0).ToString());
			for (int i = 0; i < this.m_arrowAmount.Length; i++) {
				this.m_arrowAmount [i] += extraArrowCount;
				Debug.Log("Revert m_arrowAmount[i]=" + this.m_arrowAmount [i]);
			}
		}
		SaveSlot.instance.SaveData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, this.m_currStageName, "StageName");
		SaveSlot.instance.SaveData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, GlobalValue.challengeFlag.ToString(), "ChallengeFlag");
		SaveSlot.instance.SaveData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, GlobalValue.extraStageFlag.ToString(), "ExtraStageFlag");
	}

	/// <summary>
	/// Creates the game UI if none exists yet and decides the play mode. When a UI already exists,
	/// the test flags are forced off, so test mode only applies when this class creates the UI
	/// itself.
	/// </summary>
	private void GameSetup()
	{
		if (APUIGame.s_UIGame == null) {
			if (this.m_UIGame != null) {
				UnityEngine.Object.Instantiate(this.m_UIGame);
			}
			if (APUIGame.s_UIGame != null) {
				APUIGame.s_UIGame.ForceStart("UIGame.Gameplay");
			}
		} else {
			this.m_testMode = false;
			this.m_testChallenge = false;
		}
		// Challenge mode comes from the global flag or the inspector test flag, and every later
		// branch in the class reads this static value.
		PuzzleGameF.m_challengeMode = (GlobalValue.challengeFlag || this.m_testChallenge);
		if (PuzzleGameF.m_challengeMode) {
			Telmeno.EventManager.Broadcast("UIGame.Challengeplay", this, true);
			Telmeno.EventManager.Broadcast("SetScoreCoin", base.gameObject, true, "0");
			Telmeno.EventManager.Broadcast("SetScoreBar", base.gameObject, true, "0");
			Telmeno.EventManager.Broadcast("SetScorePercentage", base.gameObject, true, "0");
			this.m_reachTrophyCopper = false;
			this.m_reachTrophySilver = false;
			this.m_reachTrophyGold = false;
			// The first challenge ever played saves the unlock, tells the server and shows the
			// tutorial prefab. Later challenges show the start panel, and a resumed one hands out
			// pieces at once through GiveArrow.
			if (System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "FirstChallenge2", 0)) == 0) {
				SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, (object)1, "FirstChallenge2");
				ServerSessionMgr.UpdateChapterLock("FirstChallenge2", 1);
				UnityEngine.Object.Instantiate(this.m_prefabChallengeTutorial);
			} else if (!this.isRevertStage) {
				Telmeno.EventManager.Broadcast("LoadChallengeStartPanel", base.gameObject, true, string.Empty);
			} else {
				Telmeno.EventManager.Broadcast("GiveArrow", base.gameObject, true, string.Empty);
			}
			// Keeps silver below gold so the rank checks in HandleVictoryResult test thresholds in
			// rising order.
			if (this.m_trophyRatioSilver >= this.m_trophyRatioGold) {
				Debug.LogError("Silver trophy ratio is higher than gold !!");
				float trophyRatioSilver = this.m_trophyRatioSilver;
				this.m_trophyRatioSilver = this.m_trophyRatioGold;
				this.m_trophyRatioGold = trophyRatioSilver;
			}
		} else {
			Telmeno.EventManager.Broadcast("UIGame.Gameplay", this, true, string.Empty);
			if (!GlobalValue.extraStageFlag) {
				Telmeno.EventManager.Broadcast("LoadGameplayPanel", base.gameObject, true, string.Empty);
                Telmeno.EventManager.Broadcast("HideGamePlay", base.gameObject, false, "Immediate");
			}
            else{
				Telmeno.EventManager.Broadcast("LoadGameplayPanelExtra", base.gameObject, true, string.Empty);
			}
		}
		// Clears the highlight of every piece slot, one event per type index.
		int arrowTypeCount = this.m_arrowAmount.Length;
		for (int i = 0; i < arrowTypeCount; i++) {
			Telmeno.EventManager.Broadcast("ArrowOnSelect" + i, base.gameObject, false, string.Empty);
		}
		// Resets game speed in case a previous scene left it fast-forwarded.
		TimeManager.SetTimeScale("Game", 1f);
	}

	/// <summary>
	/// Builds the cell grids from tagged scene objects in a fixed order: ground, elements, blocker
	/// tags, star blockers, default pieces, replayed pieces, then pickups. Later passes can
	/// overwrite what earlier ones wrote to m_mapArrow and m_mapPickup, so the order decides which
	/// kind of object wins a cell.
	/// </summary>
	private void SetupMapData()
	{
		if (this.m_mapSetupComplete) {
			return;
		}
		this.m_mapGround = new GridGround[this.m_mapWidth, this.m_mapLength];
		this.m_mapElement = new GridElement[this.m_mapWidth, this.m_mapLength];
		this.m_mapArrow = new GridArrow[this.m_mapWidth, this.m_mapLength];
		this.m_mapSpecialArrow = new GridArrow[this.m_mapWidth, this.m_mapLength];
		this.m_mapPickup = new GridPickup[this.m_mapWidth, this.m_mapLength];
		for (int i = 0; i < this.m_mapWidth; i++) {
			for (int j = 0; j < this.m_mapLength; j++) {
				this.m_mapArrow [i, j] = new GridArrow();
				this.m_mapSpecialArrow [i, j] = new GridArrow();
				this.m_mapGround [i, j] = new GridGround();
				this.m_mapElement [i, j] = new GridElement();
				this.m_mapPickup [i, j] = new GridPickup();
			}
		}
		// The drag hint bars are sized from the grid: with a grid size of 15 the scale is 1.5, so
		// a 5-cell-wide map gets a horizontal bar scaled 7.5 on x.
		float hintScale = this.m_gridSize / 10f;
		this.m_dragHintHorizon.transform.localScale = new Vector3((float)this.m_mapWidth * hintScale, 1f, hintScale);
		this.m_dragHintHorizon.renderer.enabled = false;
		this.m_dragHintVertical.transform.localScale = new Vector3(hintScale, 1f, (float)this.m_mapLength * hintScale);
		this.m_dragHintVertical.renderer.enabled = false;
		// Centre of the board in world space. For 5 by 5 cells of size 15, it is (4 × 15 / 2, 0, 4
		// × 15 / 2) = (30, 0, 30), which is where the hint bars are centred.
		this.m_centerMap = new Vector3((float)(this.m_mapWidth - 1) * this.m_gridSize / 2f, 0f, (float)(this.m_mapLength - 1) * this.m_gridSize / 2f);
		// Pairs portals by group. The first portal of a group waits in this dictionary, the second
		// links both cells to each other and removes the entry, and a third starts a new pair.
		// Anything left over at the end is logged as an error.
		Dictionary<int, iVector2> unpairedPortals = new Dictionary<int, iVector2>();
		GameObject[] grounds = GameObject.FindGameObjectsWithTag("PuzzleGround");
		for (int k = 0; k < grounds.Length; k++) {
			GameObject groundObj = grounds [k];
			// World position to cell, as described for m_gridSize. Objects outside 0..width-1 or
			// 0..length-1 after the cast are ignored.
			int gridX = (int)((groundObj.transform.position.x + this.m_gridSize / 2f) / this.m_gridSize);
			int gridZ = (int)((groundObj.transform.position.z + this.m_gridSize / 2f) / this.m_gridSize);
			if (gridX >= 0 && gridX < this.m_mapWidth && gridZ >= 0 && gridZ < this.m_mapLength) {
				GroundDefiner groundDefiner = groundObj.GetComponent<GroundDefiner>();
				if (groundDefiner != null) {
					this.m_mapGround [gridX, gridZ].type = groundDefiner.groundType;
					switch (groundDefiner.groundType) {
					case GroundType.Portal:
						Telmeno.EventManager.Broadcast("AddElementTutorial", base.gameObject, true, groundDefiner.groundType.ToString());
						{
							int portalGroup = groundObj.GetComponent<PuzzlePortal>().m_portalGroup;
							if (unpairedPortals.ContainsKey(portalGroup)) {
								iVector2 coordinate;
								if (unpairedPortals.TryGetValue(portalGroup, out coordinate)) {
									this.m_mapGround [gridX, gridZ].portalTarget = coordinate;
									this.m_mapGround [coordinate.x, coordinate.y].portalTarget = new iVector2(gridX, gridZ);
									unpairedPortals.Remove(portalGroup);
								}
							} else {
								unpairedPortals.Add(portalGroup, new iVector2(gridX, gridZ));
							}
						}
						this.m_stageDifficulty++;
						break;
					case GroundType.JumpGear:
						Telmeno.EventManager.Broadcast("AddElementTutorial", base.gameObject, true, groundDefiner.groundType.ToString());
						// Jump gears receive a piece id so they can be told apart from player
						// pieces.
						this.m_mapGround [gridX, gridZ].specialId = this.RegisterArrowId();
						this.m_stageDifficulty++;
						break;
					case GroundType.OnceGround:
						Telmeno.EventManager.Broadcast("AddElementTutorial", base.gameObject, true, groundDefiner.groundType.ToString());
						this.m_stageDifficulty++;
						break;
					case GroundType.DyeWater:
						Telmeno.EventManager.Broadcast("AddElementTutorial", base.gameObject, true, groundDefiner.groundType.ToString());
						this.m_stageDifficulty += 5;
						break;
					case GroundType.Hole:
						Telmeno.EventManager.Broadcast("AddElementTutorial", base.gameObject, true, groundDefiner.groundType.ToString());
						break;
					}
					// Ground that blocks pieces also blocks pickups, so challenge stars are never
					// spawned on it.
					if (!groundDefiner.blockArrow) {
						this.m_mapArrow [gridX, gridZ].type = ArrowType.Empty;
						this.m_mapPickup [gridX, gridZ].type = PickupType.None;
					} else {
						this.m_mapArrow [gridX, gridZ].type = ArrowType.Blocked;
						this.m_mapPickup [gridX, gridZ].type = PickupType.Block;
					}
				} else {
					// Ground without a definer counts as normal and open.
					this.m_mapGround [gridX, gridZ].type = GroundType.Normal;
					this.m_mapArrow [gridX, gridZ].type = ArrowType.Empty;
					this.m_mapPickup [gridX, gridZ].type = PickupType.None;
				}
				this.m_mapGround [gridX, gridZ].obj = groundObj;
			}
		}
		if (unpairedPortals.Count > 0) {
			Debug.LogError("Portal count errors!");
		}
		GameObject[] elements = GameObject.FindGameObjectsWithTag("PuzzleElement");
		for (int l = 0; l < elements.Length; l++) {
			GameObject elementObj = elements [l];
			int gridX = (int)((elementObj.transform.position.x + this.m_gridSize / 2f) / this.m_gridSize);
			int gridZ = (int)((elementObj.transform.position.z + this.m_gridSize / 2f) / this.m_gridSize);
			if (gridX >= 0 && gridX < this.m_mapWidth && gridZ >= 0 && gridZ < this.m_mapLength) {
				ElementDefiner elementDefiner = elementObj.GetComponent<ElementDefiner>();
				if (elementDefiner != null) {
					this.m_mapElement [gridX, gridZ].type = elementDefiner.elementType;
					switch (elementDefiner.elementType) {
					case ElementType.BounceWall:
						Telmeno.EventManager.Broadcast("AddElementTutorial", base.gameObject, true, elementDefiner.elementType.ToString());
						this.m_mapElement [gridX, gridZ].specialId = this.RegisterArrowId();
						this.m_stageDifficulty++;
						break;
					case ElementType.BrokenBox:
					case ElementType.PushingBox:
					case ElementType.NoisyBat:
						Telmeno.EventManager.Broadcast("AddElementTutorial", base.gameObject, true, elementDefiner.elementType.ToString());
						this.m_stageDifficulty++;
						break;
					}
					// A blocking element overrides the open state that the ground pass gave the
					// cell.
					if (elementDefiner.blockArrow) {
						this.m_mapArrow [gridX, gridZ].type = ArrowType.Blocked;
						this.m_mapPickup [gridX, gridZ].type = PickupType.Block;
					}
				} else {
					this.m_mapElement [gridX, gridZ].type = ElementType.None;
				}
				this.m_mapElement [gridX, gridZ].obj = elementObj;
			}
		}
		// Every object carrying one of the inspector blocker tags closes its cell to both pieces
		// and pickups.
		for (int m = 0; m < this.m_blockerTag.Length; m++) {
			GameObject[] blockers = GameObject.FindGameObjectsWithTag(this.m_blockerTag [m]);
			for (int n = 0; n < blockers.Length; n++) {
				GameObject blockerObj = blockers [n];
				int gridX = (int)((blockerObj.transform.position.x + this.m_gridSize / 2f) / this.m_gridSize);
				int gridZ = (int)((blockerObj.transform.position.z + this.m_gridSize / 2f) / this.m_gridSize);
				if (gridX >= 0 && gridX < this.m_mapWidth && gridZ >= 0 && gridZ < this.m_mapLength) {
					this.m_mapArrow [gridX, gridZ].type = ArrowType.Blocked;
					this.m_mapPickup [gridX, gridZ].type = PickupType.Block;
				}
			}
		}
		// Star blockers only block pickups, leaving pieces allowed, and the marker objects are
		// then destroyed.
		GameObject[] starBlockers = GameObject.FindGameObjectsWithTag("StarBlocker");
		for (int i = 0; i < starBlockers.Length; i++) {
			GameObject starBlockerObj = starBlockers [i];
			int gridX = (int)((starBlockerObj.transform.position.x + this.m_gridSize / 2f) / this.m_gridSize);
			int gridZ = (int)((starBlockerObj.transform.position.z + this.m_gridSize / 2f) / this.m_gridSize);
			if (gridX >= 0 && gridX < this.m_mapWidth && gridZ >= 0 && gridZ < this.m_mapLength) {
				this.m_mapPickup [gridX, gridZ].type = PickupType.Block;
			}
			UnityEngine.Object.Destroy(starBlockerObj);
		}
		// Default pieces belong to the stage. They get an id and the isDefault flag, which stops
		// UpdateControl from picking them up and EventRecycleArrow from removing them. If the
		// piece's type is Blocked or Empty, the cell keeps the type the earlier passes gave it.
		GameObject[] defaultArrows = GameObject.FindGameObjectsWithTag("DefaultArrow");
		for (int i = 0; i < defaultArrows.Length; i++) {
			GameObject arrowObj = defaultArrows [i];
			int gridX = (int)((arrowObj.transform.position.x + this.m_gridSize / 2f) / this.m_gridSize);
			int gridZ = (int)((arrowObj.transform.position.z + this.m_gridSize / 2f) / this.m_gridSize);
			if (gridX >= 0 && gridX < this.m_mapWidth && gridZ >= 0 && gridZ < this.m_mapLength) {
				this.m_mapArrow [gridX, gridZ].arrowID = this.RegisterArrowId();
				this.m_mapArrow [gridX, gridZ].obj = arrowObj;
				this.m_mapArrow [gridX, gridZ].isDefault = true;
				PuzzleArrow arrowComp = arrowObj.GetComponent<PuzzleArrow>();
				if (arrowComp.m_arrowType != ArrowType.Blocked && arrowComp.m_arrowType != ArrowType.Empty) {
					this.m_mapArrow [gridX, gridZ].type = arrowComp.m_arrowType;
					this.m_mapArrow [gridX, gridZ].isOnce = arrowComp.m_onceArrow;
					if (arrowComp.m_onceArrow) {
						Telmeno.EventManager.Broadcast("AddElementTutorial", base.gameObject, true, "OnceArrow");
					}
				}
				this.m_stageDifficulty++;
			}
		}
		// Replays the recorded layout only for a reload of the same stage outside challenge mode,
		// and never for "RandomScene". Otherwise a blank recorder is made for this stage.
		if (PuzzleGameF.m_recorderStage != "RandomScene" && PuzzleGameF.m_recorderStage == this.m_currStageName && !PuzzleGameF.m_challengeMode && PuzzleGameF.m_arrowRecorder != null) {
			for (int i = 0; i < this.m_mapWidth; i++) {
				for (int j = 0; j < this.m_mapLength; j++) {
					// Each recorded piece is charged to the stock as if placed again, without a UI
					// sync because Start syncs afterwards. Pieces the stock can no longer pay for
					// are skipped: with 1 Right piece in stock and 2 recorded, the second is
					// dropped.
					if (PuzzleGameF.m_arrowRecorder [i, j].arrowID != -1 && (int)PuzzleGameF.m_arrowRecorder [i, j].type >= 0) {
						int arrowType = (int)PuzzleGameF.m_arrowRecorder [i, j].type;
						if (this.AbleUseArrow(arrowType)) {
							this.UseArrow(arrowType, true, false);
							Vector3 position = new Vector3((float)i * this.m_gridSize, 0f, (float)j * this.m_gridSize);
							this.m_mapArrow [i, j].arrowID = this.RegisterArrowId();
							this.m_mapArrow [i, j].obj = UnityEngine.Object.Instantiate(this.m_prefabArrow [arrowType], position, this.m_prefabArrow [arrowType].transform.rotation) as GameObject;
							this.m_mapArrow [i, j].type = PuzzleGameF.m_arrowRecorder [i, j].type;
							this.m_mapArrow [i, j].isOnce = PuzzleGameF.m_arrowRecorder [i, j].isOnce;
							if (this.m_mapArrow [i, j].isOnce) {
								this.m_mapArrow [i, j].obj.GetComponent<PuzzleArrow>().m_onceArrow = true;
								Telmeno.EventManager.SendObjectEvent(this.m_mapArrow [i, j].obj, "SetArrowColor", base.gameObject, true, string.Empty);
							}
						}
					}
				}
			}
		} else {
			// A blank recorder uses -1 ids and Empty types, so a later replay skips every cell
			// until the player places something.
			PuzzleGameF.m_recorderStage = this.m_currStageName;
			PuzzleGameF.m_arrowRecorder = new GridArrow[this.m_mapWidth, this.m_mapLength];
			for (int i = 0; i < this.m_mapWidth; i++) {
				for (int j = 0; j < this.m_mapLength; j++) {
					PuzzleGameF.m_arrowRecorder [i, j] = new GridArrow();
					PuzzleGameF.m_arrowRecorder [i, j].arrowID = -1;
					PuzzleGameF.m_arrowRecorder [i, j].type = ArrowType.Empty;
				}
			}
		}
		// Normal mode keeps the authored pickups. A cell that is open or blocked accepts one
		// pickup, stars are counted for ranking, and a second pickup on an occupied cell is
		// destroyed. A pickup on a bounce wall is raised to m_wallHeight.
		GameObject[] pickups = GameObject.FindGameObjectsWithTag("Pickup");
		if (!PuzzleGameF.m_challengeMode) {
			for (int i = 0; i < pickups.Length; i++) {
				GameObject pickupObj = pickups [i];
				int gridX = (int)((pickupObj.transform.position.x + this.m_gridSize / 2f) / this.m_gridSize);
				int gridZ = (int)((pickupObj.transform.position.z + this.m_gridSize / 2f) / this.m_gridSize);
				if (this.m_mapPickup [gridX, gridZ].type == PickupType.None || this.m_mapPickup [gridX, gridZ].type == PickupType.Block) {
					PickupDefiner pickupDefiner = pickupObj.GetComponent<PickupDefiner>();
					if (pickupDefiner != null) {
						if (pickupDefiner.pickupType == PickupType.Star) {
							this.m_starAmount++;
						}
						this.m_mapPickup [gridX, gridZ].type = pickupDefiner.pickupType;
						this.m_mapPickup [gridX, gridZ].obj = pickupObj;
						if (this.m_mapElement [gridX, gridZ].type == ElementType.BounceWall) {
							Vector3 position = pickupObj.transform.position;
							position.y = this.m_wallHeight;
							pickupObj.transform.position = position;
							Telmeno.EventManager.Broadcast("AddElementTutorial", base.gameObject, true, "MushroomItem");
						}
					} else {
						Debug.LogError("Undefined item! :" + pickupObj.name);
					}
				} else {
					Debug.LogError(string.Format("Two Items in same grid! :{0} and {1}", pickupObj.name, this.m_mapPickup [gridX, gridZ].obj));
					UnityEngine.Object.Destroy(pickupObj);
				}
			}
		} else {
			// Challenge mode ignores authored stars and scatters its own. Authored stars and
			// undefined pickups are destroyed, and other pickups are kept one per cell.
			this.m_challengeArrow = System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.CHALLENGEPIECE, null, 5));
			if (this.m_isRevertStage) {
				int extraPieces = int.Parse(SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "ChallengePiece", 0).ToString());
				this.m_challengeArrow += extraPieces;
				Debug.Log("Revert m_challengeArrow=" + this.m_challengeArrow);
			}
			for (int i = 0; i < pickups.Length; i++) {
				GameObject pickupObj = pickups [i];
				PickupDefiner pickupDefiner = pickupObj.GetComponent<PickupDefiner>();
				if (pickupDefiner == null || pickupDefiner.pickupType == PickupType.Star) {
					UnityEngine.Object.Destroy(pickupObj);
				} else {
					int gridX = (int)((pickupObj.transform.position.x + this.m_gridSize / 2f) / this.m_gridSize);
					int gridZ = (int)((pickupObj.transform.position.z + this.m_gridSize / 2f) / this.m_gridSize);
					if (this.m_mapPickup [gridX, gridZ].type == PickupType.None || this.m_mapPickup [gridX, gridZ].type == PickupType.Block) {
						this.m_mapPickup [gridX, gridZ].type = pickupDefiner.pickupType;
						this.m_mapPickup [gridX, gridZ].obj = pickupObj;
						if (this.m_mapElement [gridX, gridZ].type == ElementType.BounceWall) {
							Vector3 position = pickupObj.transform.position;
							position.y = this.m_wallHeight;
							pickupObj.transform.position = position;
						}
					} else {
						Debug.LogError("Two Items in same grid! :" + pickupObj.name);
						UnityEngine.Object.Destroy(pickupObj);
					}
				}
			}
			// Only cells still marked None can receive a star; blocked cells and cells with a
			// pickup are left out.
			List<iVector2> freeCells = new List<iVector2>();
			for (int i = 0; i < this.m_mapWidth; i++) {
				for (int j = 0; j < this.m_mapLength; j++) {
					if (this.m_mapPickup [i, j].type == PickupType.None) {
						freeCells.Add(new iVector2(i, j));
					}
				}
			}
			// Star count is the free-cell count times the ratio, rounded down: 10 free cells at
			// 0.8 give 8 stars.
			this.m_starAmount = (int)((float)freeCells.Count * this.m_challengeStarRatio);
			int starsPlaced = 0;
			// Each pick removes its cell from the list, so no cell gets two stars.
			while (starsPlaced < this.m_starAmount) {
				int index = UnityEngine.Random.Range(0, freeCells.Count);
				iVector2 cell = freeCells [index];
				Vector3 position = new Vector3((float)cell.x * this.m_gridSize, 0f, (float)cell.y * this.m_gridSize);
				this.m_mapPickup [cell.x, cell.y].type = PickupType.Star;
				this.m_mapPickup [cell.x, cell.y].obj = (UnityEngine.Object.Instantiate(this.m_prefabChallengeStar, position, this.m_prefabChallengeStar.transform.rotation) as GameObject);
				freeCells.RemoveAt(index);
				starsPlaced++;
			}
			// Trophy thresholds round down: 8 stars with ratios 0.2, 0.5 and 0.9 need 1, 4 and 7
			// stars.
			this.m_trophyCopperAmount = (int)((float)this.m_starAmount * this.m_trophyRatioCopper);
			this.m_trophySilverAmount = (int)((float)this.m_starAmount * this.m_trophyRatioSilver);
			this.m_trophyGoldAmount = (int)((float)this.m_starAmount * this.m_trophyRatioGold);
			Telmeno.EventManager.Broadcast("SetReachGoldDistanceLabel", base.gameObject, true, this.m_trophyGoldAmount.ToString());
			// The copper and silver marks are placed on the bar as fractions of the gold count; 1
			// and 4 against 7 give about 0.14 and 0.57.
			float copperRatio = (float)this.m_trophyCopperAmount / (float)this.m_trophyGoldAmount;
			Telmeno.EventManager.Broadcast("SetTrophyBarCopper", base.gameObject, true, string.Empty, new object[]{
				copperRatio
			});
			float silverRatio = (float)this.m_trophySilverAmount / (float)this.m_trophyGoldAmount;
			Telmeno.EventManager.Broadcast("SetTrophyBarSilver", base.gameObject, true, string.Empty, new object[]{
				silverRatio
			});
		}
		this.m_mapSetupComplete = true;
	}

	/// <summary>
	/// Objects added here receive PuzzleStart when Run begins; they must remove themselves before
	/// being destroyed.
	/// </summary>
	public void RegisterMotionObject(GameObject obj)
	{
		this.m_motionObjectList.Add(obj);
	}

	public void RemoveMotionObject(GameObject obj)
	{
		this.m_motionObjectList.Remove(obj);
	}

	/// <summary>
	/// Returns a new id on each call, starting at 1.
	/// </summary>
	private int RegisterArrowId()
	{
		this.m_arrowIdRegister++;
		return this.m_arrowIdRegister;
	}

	/// <summary>
	/// In challenge mode any type is allowed while the shared pool is above zero. Test mode always
	/// allows, and normal mode checks that type's own count.
	/// </summary>
	private bool AbleUseArrow(int ArrowType)
	{
		if (PuzzleGameF.m_challengeMode) {
			return this.m_challengeArrow > 0;
		}
		if (this.m_testMode) {
			return true;
		}
		return this.m_arrowAmount [ArrowType] > 0;
	}

	/// <summary>
	/// isPick true takes a piece and false returns one. Test mode runs the counts the other way, so
	/// there the stock tallies placements. Pass doSync false when several changes are made in a row
	/// and sync once afterwards.
	/// </summary>
	private void UseArrow(int ArrowType, bool isPick, bool doSync = true)
	{
		if (isPick) {
			if (PuzzleGameF.m_challengeMode) {
				this.m_challengeArrow--;
			} else if (!this.m_testMode) {
				this.m_arrowAmount [ArrowType] -= 1;
			} else {
				this.m_arrowAmount [ArrowType] += 1;
			}
			this.m_numArrowUsed++;
		} else {
			if (PuzzleGameF.m_challengeMode) {
				this.m_challengeArrow++;
			} else if (!this.m_testMode) {
				this.m_arrowAmount [ArrowType] += 1;
			} else {
				this.m_arrowAmount [ArrowType] -= 1;
			}
			this.m_numArrowUsed--;
		}
		if (doSync) {
			this.SyncArrowUIAmount();
		}
	}

	/// <summary>
	/// Tapping the selected slot again clears the selection. Choosing another slot moves the
	/// highlight to it and plays the select sound, and -1 clears without a sound.
	/// </summary>
	private void ClickSelectArrow(int arrowId)
	{
		if (this.m_currSelectArrow == arrowId && this.m_currSelectArrow != -1) {
			Telmeno.EventManager.Broadcast("ArrowOnSelect" + this.m_currSelectArrow, base.gameObject, false, string.Empty);
			this.m_currSelectArrow = -1;
			return;
		}
		if (this.m_currSelectArrow != -1) {
			Telmeno.EventManager.Broadcast("ArrowOnSelect" + this.m_currSelectArrow, base.gameObject, false, string.Empty);
		}
		if (arrowId != -1) {
			Telmeno.EventManager.Broadcast("ArrowOnSelect" + arrowId, base.gameObject, true, string.Empty);
			Telmeno.EventManager.SendObjectEvent(this.m_audioEventHandler, "AudioArrow_Select", base.gameObject, true, string.Empty);
		}
		this.m_currSelectArrow = arrowId;
	}

	/// <summary>
	/// Pushes the stock to the panel and locks slots that are empty. In challenge mode every slot
	/// shows the shared pool and all slots lock or unlock together. In test mode no slot is locked.
	/// </summary>
	private void SyncArrowUIAmount()
	{
		if (!PuzzleGameF.m_challengeMode) {
			for (int i = 0; i < this.m_arrowAmount.Length; i++) {
				Telmeno.EventManager.Broadcast("SetPieceText" + i, this, true, this.m_arrowAmount [i].ToString());
				if (this.m_arrowAmount [i] <= 0 && !this.m_testMode) {
					Telmeno.EventManager.Broadcast("ArrowChange" + i, base.gameObject, false, string.Empty);
					Telmeno.EventManager.Broadcast("LockArrow" + i, base.gameObject, true, string.Empty);
				} else {
					Telmeno.EventManager.Broadcast("ArrowChange" + i, base.gameObject, true, string.Empty);
					Telmeno.EventManager.Broadcast("LockArrow" + i, base.gameObject, false, string.Empty);
				}
			}
		} else {
			for (int j = 0; j < this.m_arrowAmount.Length; j++) {
				Telmeno.EventManager.Broadcast("SetPieceText" + j, this, true, this.m_challengeArrow.ToString());
			}
			if (this.m_challengeArrow <= 0) {
				for (int k = 0; k < this.m_arrowAmount.Length; k++) {
					Telmeno.EventManager.Broadcast("ArrowChange" + k, base.gameObject, false, string.Empty);
					Telmeno.EventManager.Broadcast("LockArrow" + k, base.gameObject, true, string.Empty);
				}
			} else {
				for (int l = 0; l < this.m_arrowAmount.Length; l++) {
					Telmeno.EventManager.Broadcast("ArrowChange" + l, base.gameObject, true, string.Empty);
					Telmeno.EventManager.Broadcast("LockArrow" + l, base.gameObject, false, string.Empty);
				}
			}
		}
	}

	/// <summary>
	/// Creates the photo camera system once when the panel is ready and asks it for a help
	/// screenshot; UpdateState does the same for challenge runs.
	/// </summary>
	private bool EventGameplayPanelReady(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
        if (PhotoCameraSystem.instance == null)
        {
            this.needTakeHelpScreenShot = false;
            UnityEngine.Object.Instantiate(this.m_prefabPhotoCameraSystem);
            Telmeno.EventManager.Broadcast("ShotHelpScreen", base.gameObject, true, null, null, new Vector2(0.1f, 0.1f));
        }
        return true;
   	}

	/// <summary>
	/// Starting only works from Place. The saved in-progress data is deleted on every GamePlayGo,
	/// so a run started once is no longer resumable.
	/// </summary>
	private bool EventPuzzleStart(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (this.m_currState == PuzzleGameF.GameState.Place) {
			// The level export keeps the board as it stands before the run moves or takes anything.
			this.CreateLevelInfo();
			this.SetState(PuzzleGameF.GameState.Run);
		}
		SaveSlot.instance.DelData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, null);
		return true;
	}

	/// <summary>
	/// A restart during Run is handled as a loss.
	/// </summary>
	private bool EventGamePlayRestart(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (this.m_currState == PuzzleGameF.GameState.Run) {
			this.SetState(PuzzleGameF.GameState.Lose);
		}
		return true;
	}

	/// <summary>
	/// Returns every player-placed piece to the stock and clears it from the board and the
	/// recorder; default pieces stay. The paramString "StartRecycle" suppresses the trash-button
	/// analytics. The changed event and UI sync are sent even when the state is not Place.
	/// </summary>
	private bool EventRecycleArrow(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (this.m_currState == PuzzleGameF.GameState.Place) {
			if (paramString != "StartRecycle") {
				APAnalytics.LogLevelTrashButton(this.m_currStageName);
			}
			for (int i = 0; i < this.m_mapWidth; i++) {
				for (int j = 0; j < this.m_mapLength; j++) {
					if (this.m_mapArrow [i, j].arrowID != -1 && !this.m_mapArrow [i, j].isDefault) {
						int arrowType = (int)this.m_mapArrow [i, j].type;
						this.UseArrow(arrowType, false, true);
						UnityEngine.Object.Destroy(this.m_mapArrow [i, j].obj);
						this.m_mapArrow [i, j].type = ArrowType.Empty;
						this.m_mapArrow [i, j].arrowID = -1;
						if (!PuzzleGameF.m_challengeMode) {
							PuzzleGameF.m_arrowRecorder [i, j].arrowID = -1;
							PuzzleGameF.m_arrowRecorder [i, j].type = ArrowType.Empty;
							PuzzleGameF.m_arrowRecorder [i, j].isOnce = false;
						}
					}
				}
			}
		}
		Telmeno.EventManager.Broadcast("OnArrowChanged", base.gameObject, true, string.Empty);
		this.SyncArrowUIAmount();
		return true;
	}

	/// <summary>
	/// Starts a drag from the panel. paramString is the piece type index. The piece spawns at the
	/// touch's point on the ground plane, or off-board at (-100, 0, -100) if no touch is found, and
	/// it is charged to the stock at once. UpdateControl refunds it if it is dropped on an occupied
	/// cell or off the board.
	/// </summary>
	private bool EventArrowOnDrag(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		int arrowType = int.Parse(paramString);
		if (this.m_currDragArrow == -1 && this.AbleUseArrow(arrowType)) {
			Vector3 position = new Vector3(-100f, 0f, -100f);
			DORTARENTouch dortaRenTouch;
			if (DORTARENControl.touches.TryGetValue(0, out dortaRenTouch)) {
				Plane plane = new Plane(new Vector3(0f, 1f, 0f), new Vector3(0f, 0f, 0f));
				Ray ray = this.m_mainCamera.camera.ScreenPointToRay(new Vector3(dortaRenTouch.position.x, dortaRenTouch.position.y, 0f));
				float distance;
				if (plane.Raycast(ray, out distance)) {
					position = ray.GetPoint(distance);
				}
			} else {
				MonoBehaviour.print("Touches[0] Not Found");
			}
			this.m_currDragObj = (UnityEngine.Object.Instantiate(this.m_prefabArrow [arrowType], position, this.m_prefabArrow [arrowType].transform.rotation) as GameObject);
			this.m_currDragArrow = arrowType;
			this.m_currDragComp = this.m_currDragObj.GetComponent<PuzzleArrow>();
			this.UseArrow(arrowType, true, true);
			// Dragging a different type than the selected one clears the tap selection.
			if (arrowType != this.m_currSelectArrow) {
				this.ClickSelectArrow(-1);
			}
			this.m_currSetType = PuzzleGameF.SetPanelType.Drag_Set;
		}
		return true;
	}

	private bool EventArrowSelect(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		int arrowId = int.Parse(paramString);
		this.ClickSelectArrow(arrowId);
		return true;
	}

	/// <summary>
	/// Total pieces left across all types. This is the normal-mode stock, even in challenge mode.
	/// </summary>
	private int GetNumArrowHave()
	{
		int total = 0;
		for (int i = 0; i < this.m_arrowAmount.Length; i++) {
			total += this.m_arrowAmount [i];
		}
		return total;
	}

	/// <summary>
	/// Counts a star. In challenge mode it also updates the score bar and trophy tiers. The
	/// percentage uses integer division and is capped at 100: 3 stars against a gold count of 7
	/// gives 300 / 7 = 42.
	/// </summary>
	private bool EventPlayerGetStar(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		this.m_starFound += 1f;
		if (PuzzleGameF.m_challengeMode) {
			Telmeno.EventManager.Broadcast("SetScoreCoin", base.gameObject, true, this.m_starFound.ToString());
			int percent = (int)(this.m_starFound * 100f) / this.m_trophyGoldAmount;
			if (percent > 100) {
				percent = 100;
			}
			Telmeno.EventManager.Broadcast("SetScoreBar", base.gameObject, true, percent.ToString());
			Telmeno.EventManager.Broadcast("SetScorePercentage", base.gameObject, true, percent.ToString() + "%");
			if (this.m_starFound >= (float)this.m_trophyGoldAmount) {
				Telmeno.EventManager.Broadcast("SetReachGoldDistanceLabel", base.gameObject, true, string.Empty);
			} else {
				int starsToGold = this.m_trophyGoldAmount - (int)this.m_starFound;
				Telmeno.EventManager.Broadcast("SetReachGoldDistanceLabel", base.gameObject, true, starsToGold.ToString());
			}
			// Each tier flag makes its reach broadcast fire only once, even when one star crosses
			// several thresholds.
			if (this.m_starFound >= (float)this.m_trophyCopperAmount && !this.m_reachTrophyCopper) {
				this.m_reachTrophyCopper = true;
				Telmeno.EventManager.Broadcast("ReachCopperCup", base.gameObject, true, string.Empty);
				Telmeno.EventManager.Broadcast("ReachTrophyScale", base.gameObject, true, string.Empty);
			}
			if (this.m_starFound >= (float)this.m_trophySilverAmount && !this.m_reachTrophySilver) {
				this.m_reachTrophySilver = true;
				Telmeno.EventManager.Broadcast("ReachSilverCup", base.gameObject, true, string.Empty);
				Telmeno.EventManager.Broadcast("ReachTrophyScale", base.gameObject, true, string.Empty);
			}
			if (this.m_starFound >= (float)this.m_trophyGoldAmount && !this.m_reachTrophyGold) {
				this.m_reachTrophyGold = true;
				Telmeno.EventManager.Broadcast("ReachGoldCup", base.gameObject, true, string.Empty);
				Telmeno.EventManager.Broadcast("ReachTrophyScale", base.gameObject, true, string.Empty);
			}
		}
		return true;
	}

	/// <summary>
	/// paramString is the bonus group id. A new group resets the multiplier to 1 before adding 0.5,
	/// so the first bonus in a group shows x1.5 and the next x2.0.
	/// </summary>
	private bool EventPlayerGetBonus(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		int bonusGroup = Convert.ToInt32(paramString);
		if (bonusGroup != this.m_bonusGroup) {
			this.m_bonusGroup = bonusGroup;
			this.m_bonusMultiply = 1f;
		}
		this.m_bonusMultiply += 0.5f;
		if (this.m_bonusMultiply > 1f) {
			Telmeno.EventManager.Broadcast("SetBonusText", base.gameObject, true, string.Format("Bonus x{0:0.0}", this.m_bonusMultiply));
		} else {
			Telmeno.EventManager.Broadcast("SetBonusText", base.gameObject, true, string.Empty);
		}
		return true;
	}

	private bool EventEnemyDefeat(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		this.m_numEnemyDefeated++;
		return true;
	}

	private bool EventEditorStartPlay(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		this.SetState(PuzzleGameF.GameState.Place);
		return true;
	}

    /// <summary>
    /// The back key does what the current state's own exit would do: a leave dialog in Place,
    /// skipping conversation in Cinematic, leaving photo mode, jumping from Victory to Result,
    /// closing the first-award dialog or story panel or going back in Result, and going to the map
    /// from Lose.
    /// </summary>
    private bool OnBackButtonPressed(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
        if (this.m_currState == PuzzleGameF.GameState.Place) {
            DialogSystem.RequestDialog("DialogYesNo", ConversationTextMapping.GetText("LeaveStageBackKey"), "PageBack");
        } else if (this.m_currState == PuzzleGameF.GameState.Cinematic) {
            if (Telmeno.UISystem.GetObject("DialogConversationPanel") != null) {
                Telmeno.EventManager.Broadcast("CloseDialogYesNo", base.gameObject, false, string.Empty);
                Telmeno.EventManager.Broadcast("SkipConversation", base.gameObject, true, string.Empty);
            }
        } else if (this.m_currState == GameState.Photo) {
            Telmeno.EventManager.Broadcast("LeavePhotoMode", base.gameObject, true, string.Empty);
        } else if (this.m_currState == GameState.Victory) {
            this.SetState(GameState.Result);
        } else if (this.m_currState == GameState.Result) {
            if (Telmeno.UISystem.GetObject("DialogPanel-GetCupFirst") != null) {
                Telmeno.EventManager.Broadcast("CloseDialogOK", base.gameObject, true, string.Empty);
                Telmeno.EventManager.Broadcast("FirstAwardConfirm", base.gameObject, true, string.Empty);
            } else if(Telmeno.UISystem.GetObject("LeaveStoryPanel") != null){
                Telmeno.EventManager.Broadcast("Win-Next", base.gameObject, false, string.Empty);
                Telmeno.EventManager.Broadcast("DisableStorySkipButton", base.gameObject, true, string.Empty);
            }else{
                Telmeno.EventManager.Broadcast("ResultBackButton", base.gameObject, true, string.Empty);
            }
        } else if (this.m_currState == PuzzleGameF.GameState.Lose) {
            Telmeno.EventManager.Broadcast("Lose-Map", base.gameObject, true, string.Empty);
            Telmeno.EventManager.Broadcast("DestroyLosePanel", base.gameObject, true, string.Empty);
        }
        return true;
    }

	private bool EventGamePause(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		MonoBehaviour.print("GamePuaseBy:" + origSource.name + "||" + paramBool);
		return true;
	}

	/// <summary>
	/// Fast forward only sticks while speed-up is allowed; UpdateSpeedUp applies it each frame
	/// during Run.
	/// </summary>
	private bool EventFastForward(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (this.m_bAbleSpeedUp) {
			this.m_bSpeedUp = paramBool;
		} else {
			this.m_bSpeedUp = false;
		}
		return true;
	}

	/// <summary>
	/// Finds the skip-token prefab whose owner name matches the player's character, attaches a copy
	/// to the player, and triggers Victory and its skip after that character's token animation
	/// length. Without a match the delay would stay 2 s, but only the sound plays and no victory is
	/// sent.
	/// </summary>
	private bool EventItemSkip(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		this.m_isUseSkipToken = true;
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		float delay = 2f;
		GameObject originalObject = null;
		SkipTokenObjectData[] mSkipTokenObjs = this.m_SkipTokenObjs;
		for (int i = 0; i < mSkipTokenObjs.Length; i++) {
			SkipTokenObjectData skipTokenObjectData = mSkipTokenObjs [i];
			MotionPlayer motionPlayer = player.GetComponent<MotionPlayer>();
			if (skipTokenObjectData.ownerName == motionPlayer.m_myCharacterName) {
				originalObject = skipTokenObjectData.tokenObj;
				delay = motionPlayer.m_animClip.SkipToken.length;
				break;
			}
		}
		Telmeno.EventManager.SendObjectEvent(this.m_audioEventHandler, "Audio_ItemSkip", base.gameObject, true, string.Empty);
		if (originalObject != null) {
			this.m_skipToken = (UnityEngine.Object.Instantiate(originalObject, player.transform.position, player.transform.rotation) as GameObject);
			this.m_skipToken.transform.parent = player.transform;
			Telmeno.EventManager.SendObjectEvent(player, "UseSkipToken", base.gameObject, true, null);
			Telmeno.EventManager.Broadcast("PuzzleGameVictory", base.gameObject, true, null, null, new Vector2(delay, delay));
			Telmeno.EventManager.Broadcast("SkipVictoryAnim", base.gameObject, true, null, null, new Vector2(delay, delay));
		}
		return true;
	}

	/// <summary>
	/// Adds one piece of each type, or five to the challenge pool, and adds the same amount to the
	/// saved count so a resumed run restores the purchase through CheckRevertStageInfo or
	/// SetupMapData.
	/// </summary>
	private bool EventItemExtra(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (!PuzzleGameF.m_challengeMode) {
			for (int i = 0; i < this.m_arrowAmount.Length; i++) {
				this.m_arrowAmount [i]++;
			}
			int extraArrowCount = int.Parse(SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "UseArrowExtraCount", 0).ToString()) + 1;
			SaveSlot.instance.SaveData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, extraArrowCount, "UseArrowExtraCount");
		} else {
			this.m_challengeArrow += 5;
			int challengePieceCount = int.Parse(SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "ChallengePiece", 0).ToString()) + 5;
			SaveSlot.instance.SaveData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, challengePieceCount, "ChallengePiece");
		}
		this.SyncArrowUIAmount();
		return true;
	}

	/// <summary>
	/// Starts the extra-piece tutorial dialog only the first time and never in challenge mode.
	/// </summary>
	private bool OnExtraArrowTutorialStart(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "ExtraArrowTutorial", 0)) == 0 && !PuzzleGameF.m_challengeMode) {
			Telmeno.EventManager.Broadcast("OPStart_Dialog_1", base.gameObject, paramBool, paramString, paramEX);
		}
		return true;
	}

	/// <summary>
	/// The first time it also marks the tutorial as done and grants 3 pieces; either way it shows
	/// the saved item count.
	/// </summary>
	private bool EventStartExtraArrowTutorial(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "ExtraArrowTutorial", 0)) == 0 && !PuzzleGameF.m_challengeMode) {
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, (object)1, "ExtraArrowTutorial");
			Telmeno.EventManager.Broadcast("AddArrows", base.gameObject, true, "3");
			Telmeno.EventManager.Broadcast("SetTutorialItemExtraNum", base.gameObject, true, SaveSlot.instance.GetData(SaveSlot.savetype.ARROW_COUNT, null, 0).ToString());
		} else {
			Telmeno.EventManager.Broadcast("SetTutorialItemExtraNum", base.gameObject, true, SaveSlot.instance.GetData(SaveSlot.savetype.ARROW_COUNT, null, 0).ToString());
		}
		return true;
	}

	private bool EventPuzzleGameVictory(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		// A boxed float in paramEX[0] is the delay before Result. Otherwise (a Telmeno relay puts
		// itself there), the previous m_victoryTaketime (5 s by default) is used.
		if (paramEX != null && paramEX [0] is float) {
			this.m_victoryTaketime = (float)paramEX [0];
		}
		this.SetState(PuzzleGameF.GameState.Victory);
		return true;
	}

	/// <summary>
	/// Skipping only applies during Victory; otherwise the timer in UpdateState ends it.
	/// </summary>
	private bool EventSkipVictoryAnim(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (this.m_currState == PuzzleGameF.GameState.Victory) {
			this.SetState(PuzzleGameF.GameState.Result);
		}
		return true;
	}

	private bool EventChallengePlayStart(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (this.m_currState == PuzzleGameF.GameState.PrepareChallenge) {
			this.SetState(PuzzleGameF.GameState.Place);
		}
		return true;
	}

	/// <summary>
	/// Picks the energy cost of loading a stage and loads it only if the player can pay. Challenge
	/// uses the challenge cost and a loss retry the retry cost, which is 2 for extra stages. A
	/// stage with 3 or more saved stars costs the minimum play cost, and any other stage the full
	/// play cost; extra stages use 5 for both of these. Without a level manager the cost is 0.
	/// </summary>
	private void TryLoadLevel(string levelName, bool isLoseRetry = false)
	{
		int energy;
		if (LevelInfoManager.instance == null) {
			energy = 0;
		} else if (GlobalValue.challengeFlag) {
			energy = LevelInfoManager.instance.GetChallengeEnergy(levelName);
		} else if (isLoseRetry) {
			if (GlobalValue.extraStageFlag) {
				energy = 2;
			} else {
				energy = LevelInfoManager.instance.GetRetryEnergy(levelName);
			}
		} else if (Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND, levelName, 0)) >= 3) {
			if (GlobalValue.extraStageFlag) {
				energy = 5;
			} else {
				energy = LevelInfoManager.instance.GetPlayEnergyMin(levelName);
			}
		} else {
			if (GlobalValue.extraStageFlag) {
				energy = 5;
			} else {
				energy = LevelInfoManager.instance.GetPlayEnergy(levelName);
			}
		}

		// Checks before spending. When the player cannot pay, the panel shown depends on whether
		// the energy tutorial has been seen.
		if (EnergyManager.TrySubCurrEnergy(energy)) {
			EnergyManager.SubCurrEnergy(energy);
			Telmeno.EventManager.Broadcast("UIGame.StageLoading", this, true);
			Telmeno.EventManager.Broadcast("UIGameLoadLevel", null, true, levelName);
		} else if (Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "EnergyTutorial", 0)) == 0) {
			Telmeno.EventManager.Broadcast("LoadNoLifeWithoutBook", null, true, string.Empty);
			return;
		} else {
			Telmeno.EventManager.Broadcast("LoadNoLifePanel", null, true, string.Empty);
		}
	}

	/// <summary>
	/// Loads the win panel that matches the mode; extra stages take priority over challenge.
	/// </summary>
	private bool EventEnterWinState(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (GlobalValue.extraStageFlag) {
			Telmeno.EventManager.Broadcast("LoadExtraWinPanel", base.gameObject, true, string.Empty);
		} else if (!PuzzleGameF.m_challengeMode) {
			Telmeno.EventManager.Broadcast("LoadWinPanel", base.gameObject, true, string.Empty);
		} else {
			Telmeno.EventManager.Broadcast("LoadChallengeWinPanel", base.gameObject, true, string.Empty);
		}
		return true;
	}

	private bool EventEnterLoseState(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (GlobalValue.extraStageFlag) {
			Telmeno.EventManager.Broadcast("LoadExtraLosePanel", base.gameObject, true, string.Empty);
		} else {
			Telmeno.EventManager.Broadcast("LoadLosePanel", base.gameObject, true, string.Empty);
		}
		return true;
	}

	/// <summary>
	/// Records which of the star and share steps has finished. The unlock animation starts only
	/// after both have and this win unlocked challenge mode.
	/// </summary>
	private bool EventWinUnlockChallenge(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (paramString == "star") {
			this.m_readyUnlockStar = true;
		} else if (paramString == "share") {
			this.m_readyUnlockShare = true;
		}
		if (this.m_readyUnlockStar && this.m_readyUnlockShare && this.m_firstUnlockChallenge && LevelInfoManager.instance != null) {
			Telmeno.EventManager.Broadcast("EnableUnlockChallengeAnim", base.gameObject, true, string.Empty);
			int challengeEnergy = LevelInfoManager.instance.GetChallengeEnergy(this.m_currStageName);
			Telmeno.EventManager.Broadcast("SetChallengeEnergy", base.gameObject, true, challengeEnergy.ToString());
		}
		return true;
	}

	/// <summary>
	/// From an edited stage it returns to the editor. Otherwise it clears the win panels and shows
	/// the next stage's info, or leaves the story after the last stage.
	/// </summary>
	private bool EventNextStageInfo(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (GlobalValue.editStageFlag) {
			GlobalValue.editStageFlag = false;
			Telmeno.EventManager.Broadcast("UIGameLoadLevel", null, true, "EditStage", null);
			return true;
		}
		Telmeno.EventManager.Broadcast("DestroyWhiteMask", base.gameObject, true, string.Empty);
		Telmeno.EventManager.Broadcast("DestroyWinPanel", base.gameObject, true, string.Empty);
		if (LevelInfoManager.instance != null) {
			if (this.m_nextLevel != "StageClear") {
				Telmeno.EventManager.Broadcast("ActiveStageInfo", null, true, this.m_nextLevel);
				Telmeno.EventManager.Broadcast("Ads-ShowInterstitial", null, true, null);
			} else {
				Telmeno.EventManager.Broadcast("LeaveStory", base.gameObject, true, string.Empty);
			}
		}
		return true;
	}

	/// <summary>
	/// Retries in the same mode; GlobalValue carries the mode into the reloaded scene.
	/// </summary>
	private bool WinToRetry(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		APAnalytics.LogLevelWinRetry(this.m_currStageName);
		GlobalValue.challengeFlag = PuzzleGameF.m_challengeMode;
		this.TryLoadLevel(UnityEngine.Application.loadedLevelName, false);
		return true;
	}

	/// <summary>
	/// Goes back to the editor for an edited stage, to the chapter menu after the last stage of a
	/// list, or shows the next stage's info and an interstitial.
	/// </summary>
	private bool WinToNext(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		APAnalytics.LogLevelWinNext(this.m_currStageName);
		if (GlobalValue.editStageFlag) {
			GlobalValue.editStageFlag = false;
			Telmeno.EventManager.Broadcast("UIGameLoadLevel", null, true, "EditStage", null);
		} else if (this.m_nextLevel == "StageClear") {
			GlobalValue.goChapterFlag = true;
			Telmeno.EventManager.Broadcast("GoMainMenu", this, true);
			if (!GlobalValue.extraStageFlag) {
                Debug.Log("askForReview begin");
                Debug.Log("askForReview Android");
                EtceteraAndroid.askForReview(1, 0, 1, ConversationTextManager.GetText("ReviewTitle", true), ConversationTextManager.GetText("ReviewMessage", true), false);
                Debug.Log("askForReview end");
                    }
            } else {
			if (!GlobalValue.extraStageFlag) {
				Telmeno.EventManager.Broadcast("ActiveStageInfo", null, true, this.m_nextLevel);
			} else {
				Telmeno.EventManager.Broadcast("ActiveStageInfoExtra", null, true, this.m_nextLevel);
			}
			Telmeno.EventManager.Broadcast("Ads-ShowInterstitial", null, true);
		}
		return true;
	}

	/// <summary>
	/// Reloads the same scene in challenge mode, paying the challenge energy cost.
	/// </summary>
	private bool WinToChallenge(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		GlobalValue.challengeFlag = true;
		this.TryLoadLevel(UnityEngine.Application.loadedLevelName, false);
		return true;
	}

	/// <summary>
	/// Returns to the editor for edited stages. Otherwise it goes to the map, unless this win
	/// opened a new chapter, in which case it leaves the story.
	/// </summary>
	private bool WinToMap(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (GlobalValue.editStageFlag) {
			GlobalValue.editStageFlag = false;
			Telmeno.EventManager.Broadcast("UIGameLoadLevel", null, true, "EditStage", null);
			return true;
		}
		APAnalytics.LogLevelWinMap(this.m_currStageName);
		if (!this.m_isFirstEndChapter) {
			GlobalValue.goMapFlag = true;
			Telmeno.EventManager.Broadcast("GoMainMenu", this, true);
		} else {
			Telmeno.EventManager.Broadcast("LeaveStory", base.gameObject, true, string.Empty);
		}
		return true;
	}

	/// <summary>
	/// Fills the lose panel. The score counts stars only, 2000 each in challenge and 3000 each
	/// otherwise, and the experience is halved by m_loseExpMultiply. The stage's running EXP total
	/// is saved and sent to the server with the other fields 0. The energy shown is the retry cost,
	/// or 2 for extra stages.
	/// </summary>
	private bool EventLosePanelStart(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		Telmeno.EventManager.Broadcast("SetStageName", origSource, true, this.m_currStageName, paramEX);
		int score = 0;
		if (PuzzleGameF.m_challengeMode) {
			score += (int)(this.m_starFound * 2000f);
			Telmeno.EventManager.Broadcast("SetResultCoin", origSource, true, ((int)this.m_starFound).ToString());
		} else {
			score += (int)(this.m_starFound * 3000f);
		}
		Telmeno.EventManager.Broadcast("SetResultScore", origSource, true, score.ToString(), paramEX);
		int highScore = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.HIGH_SCORE, this.m_currStageName, 0));
		Telmeno.EventManager.Broadcast("SetResultHighScore", this, false, highScore.ToString());
		// Example: 2 stars in normal mode give a score of 6000, and if LevelManager gives 600 EXP
		// for that, 300 is awarded.
		int exp = (int)((float)LevelManager.instance.GetEXP(score) * m_loseExpMultiply);
		SaveSlot.instance.SaveData(SaveSlot.savetype.TOTAL_HIGH_SCORE, exp, null);
		int stageExp = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.EXP, this.m_currStageName, 0));
		SaveSlot.instance.SaveData(SaveSlot.savetype.EXP, stageExp + exp, this.m_currStageName);
		Telmeno.EventManager.Broadcast("SetResultScoreToServer", this, true, null, new object[]{
			0, 
			0, 
			stageExp + exp, 
			0
		});
		Telmeno.EventManager.Broadcast("SetResultExp", this, true, exp.ToString());
		int energy = 0;
		if (!GlobalValue.extraStageFlag) {
			if (LevelInfoManager.instance != null) {
				if (PuzzleGameF.m_challengeMode) {
					energy = LevelInfoManager.instance.GetChallengeEnergy(this.m_currStageName);
				} else {
					energy = LevelInfoManager.instance.GetRetryEnergy(this.m_currStageName);
				}
			}
		} else {
			energy = 2;
		}
		Telmeno.EventManager.Broadcast("SetPlayEnergy", base.gameObject, true, energy.ToString());
		return true;
	}

	/// <summary>
	/// Counts consecutive retries of one stage. After more than 4, UpdateState may start the
	/// skip-token tutorial.
	/// </summary>
	private bool LoseToRetry(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (m_retryCountDict.ContainsKey(this.m_currStageName)) {
			m_retryCountDict [this.m_currStageName]++;
		} else {
			m_retryCountDict.Clear();
			m_retryCountDict.Add(this.m_currStageName, 1);
		}
		GlobalValue.challengeFlag = PuzzleGameF.m_challengeMode;
		this.TryLoadLevel(UnityEngine.Application.loadedLevelName, true);
		return true;
	}

	private bool LoseToMap(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (GlobalValue.editStageFlag) {
			GlobalValue.editStageFlag = false;
			Telmeno.EventManager.Broadcast("UIGameLoadLevel", null, true, "EditStage", null);
			return true;
		}
		GlobalValue.goMapFlag = true;
		Telmeno.EventManager.Broadcast("GoMainMenu", null, true, string.Empty);
		return true;
	}

	/// <summary>
	/// Shares the help screenshot taken earlier by the photo camera system, passing the screen
	/// aspect ratio so the panel can frame it.
	/// </summary>
	private bool INeedHelp(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		APAnalytics.LogAskHelpPhoto(this.m_currStageName);
		Texture2D screenShot = PhotoCameraSystem.instance.GetScreenShot;
		FacebookConnect.SetPhoto(screenShot, true);
		Telmeno.EventManager.Broadcast("LoadPhotoSharePanel", base.gameObject, true, string.Empty);
		float aspectRatio = (float)Screen.width / (float)Screen.height;
		Telmeno.EventManager.Broadcast("SetPhotoTexture", base.gameObject, true, string.Empty, new object[]{
			screenShot,
			aspectRatio
		});
		Telmeno.EventManager.Broadcast("SetPhotoShareTitle", base.gameObject, true, ConversationTextManager.GetText("PhotoShareHelpTitle", true));
		Telmeno.EventManager.Broadcast("SetPhotoShareContent", base.gameObject, true, ConversationTextManager.GetText("PhotoHelpDefaultLine", true));
		return true;
	}

	/// <summary>
	/// On a loss, speed-up is switched off and normal speed restored before the Lose state.
	/// </summary>
	private bool EventOnPlayerLose(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		this.m_bAbleSpeedUp = false;
		this.m_bSpeedUp = false;
		TimeManager.SetTimeScale("Game", 1f);
		return true;
	}

	private bool EventOnPlayerDead(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		this.SetState(PuzzleGameF.GameState.Lose);
		return true;
	}

	/// <summary>
	/// Entering Cinematic twice in a row is ignored, so its enter broadcasts run once.
	/// </summary>
	private bool OnCinmaticMode(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (this.m_currState != PuzzleGameF.GameState.Cinematic) {
			this.SetState(PuzzleGameF.GameState.Cinematic);
		}
		return true;
	}

	/// <summary>
	/// After a cinematic, normal play returns to Place and challenge play to the start panel; the
	/// puzzle camera is enabled again either way.
	/// </summary>
	private bool OnExitCinmaticMode(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (!PuzzleGameF.m_challengeMode) {
			this.SetState(PuzzleGameF.GameState.Place);
		} else {
			Telmeno.EventManager.Broadcast("LoadChallengeStartPanel", base.gameObject, true, string.Empty);
			this.SetState(PuzzleGameF.GameState.PrepareChallenge);
		}
		PuzzleCamera.SetEnable(true);
		return true;
	}

	private bool EventStartTutorial(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		this.m_tutorialID = paramString;
		this.SetState(PuzzleGameF.GameState.Tutorial);
		return true;
	}

	/// <summary>
	/// Resumes the conversation, shows the hint and returns to Place. The first time it grants 4
	/// hints, and either way it shows the saved hint count.
	/// </summary>
	private bool EventTutorialHintStart(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		Telmeno.EventManager.Broadcast("NextConversationForWait", base.gameObject, true, string.Empty, null, new Vector2(0.2f, 0.2f));
		Telmeno.EventManager.Broadcast("SpawnTutorialHint", base.gameObject, true, string.Empty);
		this.SetState(PuzzleGameF.GameState.Place);
		if (System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "HintTutorial", 0)) == 0) {
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, (object)1, "HintTutorial");
			Telmeno.EventManager.Broadcast("AddHints", base.gameObject, true, "4");
			Telmeno.EventManager.Broadcast("SetTutorialItemHintNum", base.gameObject, true, SaveSlot.instance.GetData(SaveSlot.savetype.HINT_COUNT, null, 0).ToString());
		} else {
			Telmeno.EventManager.Broadcast("SetTutorialItemHintNum", base.gameObject, true, SaveSlot.instance.GetData(SaveSlot.savetype.HINT_COUNT, null, 0).ToString());
		}
		return true;
	}

	/// <summary>
	/// Photo mode can only be entered from Place, and leaving it always returns to Place.
	/// </summary>
	private bool OnPhotoButtonPressed(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (this.m_currState == PuzzleGameF.GameState.Place) {
			this.SetState(PuzzleGameF.GameState.Photo);
			APAnalytics.LogEntryPhotoMode(this.m_currStageName);
		}
		return true;
	}

	private bool OnLeavePhotoMode(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		this.SetState(PuzzleGameF.GameState.Place);
		return true;
	}

	private bool EventPuzzleGameLocker(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		this.m_lockControl = paramBool;
		return true;
	}

	/// <summary>
	/// Called each frame during Run; anything else leaves the game time scale at 1.
	/// </summary>
	private void UpdateSpeedUp()
	{
		if (this.m_bAbleSpeedUp && this.m_bSpeedUp) {
			TimeManager.SetTimeScale("Game", this.m_speedUpMultiply);
		} else {
			TimeManager.SetTimeScale("Game", 1f);
		}
	}

	/// <summary>
	/// Handles touch input in Place and Tutorial, using only touch 0. A touch that begins on the
	/// board either picks up a placed piece, spawns the selected piece, spawns piece 4 on a double
	/// tap, or starts a stroke. While a piece is held it follows the touch and is placed or
	/// refunded on release. While a stroke is active, each change of direction between cells places
	/// a piece.
	/// </summary>
	private void UpdateControl()
	{
		if (TimeManager.IsPaused() || PurchaseManager.IsBuying()) {
			return;
		}
		if (this.m_lockControl) {
			return;
		}
		DORTARENTouch dortaRenTouch;

		if (DORTARENControl.touches.TryGetValue(0, out dortaRenTouch)) {
			if (this.m_currDragArrow == -1 && !dortaRenTouch.locked && dortaRenTouch.phase == UnityEngine.TouchPhase.Began) {
				Plane plane = new Plane(new Vector3(0f, 1f, 0f), new Vector3(0f, 0f, 0f));
				Ray ray = this.m_mainCamera.camera.ScreenPointToRay(new Vector3(dortaRenTouch.position.x, dortaRenTouch.position.y, 0f));
				float distance;
				if (plane.Raycast(ray, out distance)) {
					Vector3 point = ray.GetPoint(distance);
					// The board spans from minus half a cell to width cells minus half a cell;
					// with 5 cells of 15 units, x must lie in (-7.5, 67.5).
					if (point.x > -this.m_gridSize / 2f && point.x < (float)this.m_mapWidth * this.m_gridSize - this.m_gridSize / 2f && point.z > -this.m_gridSize / 2f && point.z < (float)this.m_mapLength * this.m_gridSize - this.m_gridSize / 2f) {
						int gridX = (int)((point.x + this.m_gridSize / 2f) / this.m_gridSize);
						int gridZ = (int)((point.z + this.m_gridSize / 2f) / this.m_gridSize);
						// Picking up a player piece clears its cell and recorder entry without
						// refunding it. The refund happens only if it is dropped somewhere it
						// cannot stay, and dropping it on another empty cell moves it at no cost.
						if (this.m_mapArrow [gridX, gridZ].arrowID != -1 && !this.m_mapArrow [gridX, gridZ].isDefault) {
							this.m_currDragArrow = (int)this.m_mapArrow [gridX, gridZ].type;
							this.m_currDragObj = this.m_mapArrow [gridX, gridZ].obj;
							this.m_currDragComp = this.m_currDragObj.GetComponent<PuzzleArrow>();
							this.m_mapArrow [gridX, gridZ].arrowID = -1;
							this.m_mapArrow [gridX, gridZ].obj = null;
							this.m_mapArrow [gridX, gridZ].type = ArrowType.Empty;
							if (!PuzzleGameF.m_challengeMode) {
								PuzzleGameF.m_arrowRecorder [gridX, gridZ].arrowID = -1;
								PuzzleGameF.m_arrowRecorder [gridX, gridZ].type = ArrowType.Empty;
							}
							this.ClickSelectArrow(-1);
							this.m_currSetType = PuzzleGameF.SetPanelType.Cancel;
							Telmeno.EventManager.Broadcast("OnArrowChanged", base.gameObject, true, string.Empty);
						} else if (this.m_currSelectArrow != -1 && this.AbleUseArrow(this.m_currSelectArrow)) {
							this.m_currDragObj = (UnityEngine.Object.Instantiate(this.m_prefabArrow [this.m_currSelectArrow], point, this.m_prefabArrow [this.m_currSelectArrow].transform.rotation) as GameObject);
							this.m_currDragArrow = this.m_currSelectArrow;
							this.m_currDragComp = this.m_currDragObj.GetComponent<PuzzleArrow>();
							this.UseArrow(this.m_currSelectArrow, true, true);
							this.m_currSetType = PuzzleGameF.SetPanelType.Click_Set;
						} else if (gridX == this.m_immediateJumpPos.x && gridZ == this.m_immediateJumpPos.y && this.AbleUseArrow(4) && dortaRenTouch.beginTime - this.m_immediateJumpTime < this.m_doubleClickSpace) {
							int jumpArrowType = 4;
							this.m_currDragObj = (UnityEngine.Object.Instantiate(this.m_prefabArrow [jumpArrowType], point, this.m_prefabArrow [jumpArrowType].transform.rotation) as GameObject);
							this.m_currDragArrow = jumpArrowType;
							this.m_currDragComp = this.m_currDragObj.GetComponent<PuzzleArrow>();
							this.UseArrow(jumpArrowType, true, true);
							this.m_currSetType = PuzzleGameF.SetPanelType.Drag_Set;
						} else if (this.m_currState != PuzzleGameF.GameState.Tutorial || this.m_tutorialID == "Stage01-07") {
							this.m_currDrawPlace.x = gridX;
							this.m_currDrawPlace.y = gridZ;
							if (this.m_mapArrow [gridX, gridZ].type == ArrowType.Empty) {
								this.m_immediateJumpPos.x = gridX;
								this.m_immediateJumpPos.y = gridZ;
								this.m_immediateJumpTime = dortaRenTouch.beginTime;
							}
							// Stroke steps only produce Right, Left, Up or Down, so setting Jump
							// here makes the first step always count as a change and place a
							// piece.
							this.m_prevDrawType = ArrowType.Jump;
						}
					}
				}
			}
			// Moves the held piece each frame. The Began phase is included, so a piece picked up
			// this frame is moved at once.
			if (this.m_currDragArrow != -1) {
				Plane plane = new Plane(new Vector3(0f, 1f, 0f), new Vector3(0f, 0f, 0f));
				Ray ray = this.m_mainCamera.camera.ScreenPointToRay(new Vector3(dortaRenTouch.position.x, dortaRenTouch.position.y, 0f));
				Debug.DrawRay(ray.origin, ray.direction * 300f, Color.yellow);
				float distance;
				if (plane.Raycast(ray, out distance)) {
					Vector3 point = ray.GetPoint(distance);
					if (point.x > -this.m_gridSize / 2f && point.x < (float)this.m_mapWidth * this.m_gridSize - this.m_gridSize / 2f && point.z > -this.m_gridSize / 2f && point.z < (float)this.m_mapLength * this.m_gridSize - this.m_gridSize / 2f) {
						int gridX = (int)((point.x + this.m_gridSize / 2f) / this.m_gridSize);
						int gridZ = (int)((point.z + this.m_gridSize / 2f) / this.m_gridSize);
						if (dortaRenTouch.phase == UnityEngine.TouchPhase.Began || dortaRenTouch.phase == UnityEngine.TouchPhase.Moved || dortaRenTouch.phase == UnityEngine.TouchPhase.Ended || dortaRenTouch.phase == UnityEngine.TouchPhase.Canceled) {
							// Held pieces float 1 unit above the ground while dragged.
							point.y = 1f;
							this.m_currDragObj.transform.position = point;
							// Over an empty cell the piece is shown as placeable and the row and
							// column hint bars mark the cell. Over any other cell it is shown as
							// not placeable.
							if (this.m_mapArrow [gridX, gridZ].type == ArrowType.Empty) {
								Telmeno.EventManager.SendObjectEvent(this.m_currDragObj, "SetArrowColor", base.gameObject, true, string.Empty);
								this.m_dragHintHorizon.renderer.enabled = true;
								this.m_dragHintHorizon.transform.position = new Vector3(this.m_centerMap.x, 0.5f, (float)gridZ * this.m_gridSize);
								this.m_dragHintVertical.renderer.enabled = true;
								this.m_dragHintVertical.transform.position = new Vector3((float)gridX * this.m_gridSize, 0.5f, this.m_centerMap.z);
							} else if (this.m_mapGround [gridX, gridZ].type == GroundType.DyeWater) {
								if (!this.m_currDragComp.m_onceArrow) {
									this.m_currDragComp.m_onceArrow = true;
									Telmeno.EventManager.SendObjectEvent(this.m_currDragObj, "OnArrowDyed", base.gameObject, true, string.Empty);
									Telmeno.EventManager.SendObjectEvent(this.m_mapGround [gridX, gridZ].obj, "OnDyeArrow", base.gameObject, true, string.Empty);
									Telmeno.EventManager.SendObjectEvent(this.m_audioEventHandler, "AudioTrap_DyePool", base.gameObject, true, string.Empty);
								}
								Telmeno.EventManager.SendObjectEvent(this.m_currDragObj, "SetArrowColor", base.gameObject, true, string.Empty);
								this.m_dragHintHorizon.renderer.enabled = false;
								this.m_dragHintVertical.renderer.enabled = false;
							} else {
								Telmeno.EventManager.SendObjectEvent(this.m_currDragObj, "SetArrowColor", base.gameObject, false, string.Empty);
								this.m_dragHintHorizon.renderer.enabled = false;
								this.m_dragHintVertical.renderer.enabled = false;
							}
						}
						if (dortaRenTouch.phase == UnityEngine.TouchPhase.Ended || dortaRenTouch.phase == UnityEngine.TouchPhase.Canceled) {
							// Releasing over an empty cell snaps the piece to the cell centre and
							// writes it into the grid and, outside challenge mode, the recorder.
							// The type and once flag come from the held piece's component, so a
							// dyed piece stays a once piece.
							if (this.m_mapArrow [gridX, gridZ].type == ArrowType.Empty) {
								Vector3 cellPos = new Vector3((float)gridX * this.m_gridSize, 0f, (float)gridZ * this.m_gridSize);
								this.m_currDragObj.transform.position = cellPos;
								this.m_mapArrow [gridX, gridZ].arrowID = this.RegisterArrowId();
								this.m_mapArrow [gridX, gridZ].obj = this.m_currDragObj;
								this.m_mapArrow [gridX, gridZ].type = this.m_currDragComp.m_arrowType;
								this.m_mapArrow [gridX, gridZ].isOnce = this.m_currDragComp.m_onceArrow;
								if (!PuzzleGameF.m_challengeMode) {
									PuzzleGameF.m_arrowRecorder [gridX, gridZ].arrowID = 0;
									PuzzleGameF.m_arrowRecorder [gridX, gridZ].type = this.m_currDragComp.m_arrowType;
									PuzzleGameF.m_arrowRecorder [gridX, gridZ].isOnce = this.m_currDragComp.m_onceArrow;
								}
								Telmeno.EventManager.SendObjectEvent(this.m_currDragObj, "ArrowOnPlace", base.gameObject, true, string.Empty);
								Telmeno.EventManager.SendObjectEvent(this.m_audioEventHandler, "AudioArrow_Placing", base.gameObject, true, string.Empty);
								this.m_currDragObj = null;
								this.m_currDragComp = null;
								Telmeno.EventManager.Broadcast("OnArrowChanged", base.gameObject, true, string.Empty);
								if (this.m_currSetType == PuzzleGameF.SetPanelType.Click_Set) {
									APAnalytics.LogLevelControlClick(this.m_currStageName, cellPos);
								} else if (this.m_currSetType == PuzzleGameF.SetPanelType.Drag_Set) {
									APAnalytics.LogLevelControlDrag(this.m_currStageName, cellPos);
								}
								// In tutorial "Stage01-02A", placing a piece advances the
								// tutorial.
								if (this.m_currState == PuzzleGameF.GameState.Tutorial && this.m_tutorialID == "Stage01-02A") {
									Telmeno.EventManager.Broadcast("DestroyTutorial01-01", base.gameObject, true, string.Empty);
									Telmeno.EventManager.Broadcast("NextConversationForWait", base.gameObject, true, string.Empty);
								}
							} else {
								UnityEngine.Object.Destroy(this.m_currDragObj);
								this.m_currDragObj = null;
								this.m_currDragComp = null;
								this.UseArrow(this.m_currDragArrow, false, true);
								this.m_currDragArrow = -1;
								Telmeno.EventManager.SendObjectEvent(this.m_audioEventHandler, "AudioUI_Clean", base.gameObject, true, string.Empty);
								if (this.m_currSetType == PuzzleGameF.SetPanelType.Cancel) {
									APAnalytics.LogLevelControlDragCancel(this.m_currStageName);
								}
							}
							this.m_dragHintHorizon.renderer.enabled = false;
							this.m_dragHintVertical.renderer.enabled = false;
							// Clears the drag and the tap selection after every release, placed or
							// not.
							this.m_currDragArrow = -1;
							this.ClickSelectArrow(-1);
							this.m_currSetType = PuzzleGameF.SetPanelType.None;
						}
					} else {
						// Off the board the piece still follows the touch and shows as not
						// placeable; releasing there destroys and refunds it.
						if (dortaRenTouch.phase == UnityEngine.TouchPhase.Began || dortaRenTouch.phase == UnityEngine.TouchPhase.Moved) {
							Telmeno.EventManager.SendObjectEvent(this.m_currDragObj, "SetArrowColor", base.gameObject, false, string.Empty);
							this.m_currDragObj.transform.position = point;
						} else if (dortaRenTouch.phase == UnityEngine.TouchPhase.Ended || dortaRenTouch.phase == UnityEngine.TouchPhase.Canceled) {
							UnityEngine.Object.Destroy(this.m_currDragObj);
							this.m_currDragObj = null;
							this.m_currDragComp = null;
							this.UseArrow(this.m_currDragArrow, false, true);
							this.m_currDragArrow = -1;
							if (this.m_currSetType == PuzzleGameF.SetPanelType.Cancel) {
								APAnalytics.LogLevelControlDragCancel(this.m_currStageName);
								Telmeno.EventManager.SendObjectEvent(this.m_audioEventHandler, "AudioUI_Clean", base.gameObject, true, string.Empty);
							}
							this.m_currSetType = PuzzleGameF.SetPanelType.None;
						}
						this.m_dragHintHorizon.renderer.enabled = false;
						this.m_dragHintVertical.renderer.enabled = false;
					}
				}
			} else if (this.m_currDrawPlace.x != -1 && this.m_currDrawPlace.y != -1) {
				if (this.m_currDrawPlace.x != this.m_prevDrawPlace.x || this.m_currDrawPlace.y != this.m_prevDrawPlace.y) {
					Vector3 position = new Vector3((float)this.m_currDrawPlace.x * this.m_gridSize, 1f, (float)this.m_currDrawPlace.y * this.m_gridSize);
					UnityEngine.Object.Instantiate(this.m_drawHintBox, position, this.m_drawHintBox.transform.rotation);
					this.m_prevDrawPlace.x = this.m_currDrawPlace.x;
					this.m_prevDrawPlace.y = this.m_currDrawPlace.y;
				}
				Plane plane = new Plane(new Vector3(0f, 1f, 0f), new Vector3(0f, 0f, 0f));
				Ray ray = this.m_mainCamera.camera.ScreenPointToRay(new Vector3(dortaRenTouch.position.x, dortaRenTouch.position.y, 0f));
				Debug.DrawRay(ray.origin, ray.direction * 300f, Color.yellow);
				float distance;
				if (plane.Raycast(ray, out distance)) {
					Vector3 point = ray.GetPoint(distance);
					// The cast truncates toward zero, so a point just left of the board would land
					// in column 0. At x = -10 with size 15: (-10 + 7.5) / 15 = -0.17, truncated to
					// 0, then lowered to -1 so the step reads as leaving the board. The z axis is
					// handled the same way.
					int gridX = (int)((point.x + this.m_gridSize / 2f) / this.m_gridSize);
					if (point.x < -this.m_gridSize / 2f) {
						gridX--;
					}
					int gridZ = (int)((point.z + this.m_gridSize / 2f) / this.m_gridSize);
					if (point.z < -this.m_gridSize / 2f) {
						gridZ--;
					}
					if (dortaRenTouch.phase == UnityEngine.TouchPhase.Moved || dortaRenTouch.phase == UnityEngine.TouchPhase.Ended || dortaRenTouch.phase == UnityEngine.TouchPhase.Canceled) {
						ArrowType arrowType = ArrowType.Empty;
						// Horizontal movement wins over vertical, so a diagonal step counts as
						// Right or Left.
						if (gridX > this.m_currDrawPlace.x) {
							arrowType = ArrowType.Right;
						} else if (gridX < this.m_currDrawPlace.x) {
							arrowType = ArrowType.Left;
						} else if (gridZ > this.m_currDrawPlace.y) {
							arrowType = ArrowType.Up;
						} else if (gridZ < this.m_currDrawPlace.y) {
							arrowType = ArrowType.Down;
						}
						bool touchEnded = false;
						// A piece goes on the cell being left, pointing at the new cell, and only
						// when the direction changes and that cell is empty and the type is in
						// stock. A stroke right from (1,1) through (2,1) to (3,1), then up to
						// (3,2), places Right at (1,1) and Up at (3,1).
						if (arrowType != ArrowType.Empty && arrowType != this.m_prevDrawType) {
							this.m_prevDrawType = arrowType;
							if (this.m_mapArrow [this.m_prevDrawPlace.x, this.m_prevDrawPlace.y].type == ArrowType.Empty && this.AbleUseArrow((int)arrowType)) {
								Vector3 cellPos = new Vector3((float)this.m_prevDrawPlace.x * this.m_gridSize, 0f, (float)this.m_prevDrawPlace.y * this.m_gridSize);
								GameObject arrowObj = UnityEngine.Object.Instantiate(this.m_prefabArrow [(int)arrowType], cellPos, this.m_prefabArrow [(int)arrowType].transform.rotation) as GameObject;
								this.m_mapArrow [this.m_prevDrawPlace.x, this.m_prevDrawPlace.y].obj = arrowObj;
								this.m_mapArrow [this.m_prevDrawPlace.x, this.m_prevDrawPlace.y].arrowID = this.RegisterArrowId();
								this.m_mapArrow [this.m_prevDrawPlace.x, this.m_prevDrawPlace.y].type = arrowType;
								this.m_mapArrow [this.m_prevDrawPlace.x, this.m_prevDrawPlace.y].isOnce = false;
								this.UseArrow((int)arrowType, true, true);
								if (!PuzzleGameF.m_challengeMode) {
									PuzzleGameF.m_arrowRecorder [this.m_prevDrawPlace.x, this.m_prevDrawPlace.y].arrowID = 0;
									PuzzleGameF.m_arrowRecorder [this.m_prevDrawPlace.x, this.m_prevDrawPlace.y].type = arrowType;
									PuzzleGameF.m_arrowRecorder [this.m_prevDrawPlace.x, this.m_prevDrawPlace.y].isOnce = false;
								}
								Telmeno.EventManager.SendObjectEvent(arrowObj, "ArrowOnPlace", base.gameObject, true, string.Empty);
								Telmeno.EventManager.SendObjectEvent(this.m_audioEventHandler, "AudioArrow_Placing", base.gameObject, true, string.Empty);
								Telmeno.EventManager.Broadcast("OnArrowChanged", base.gameObject, true, string.Empty);
								APAnalytics.LogLevelControlDraw(this.m_currStageName, cellPos);
								// In tutorial "Stage01-07", a drawn piece advances the tutorial.
								if (this.m_currState == PuzzleGameF.GameState.Tutorial && this.m_tutorialID == "Stage01-07") {
									Telmeno.EventManager.Broadcast("DestroyTutorialDrawArrow", base.gameObject, true, string.Empty);
									Telmeno.EventManager.Broadcast("NextConversationForWait", base.gameObject, true, string.Empty);
								}
							}
						}
						if (dortaRenTouch.phase == UnityEngine.TouchPhase.Ended || dortaRenTouch.phase == UnityEngine.TouchPhase.Canceled) {
							touchEnded = true;
						}
						// The stroke ends when the touch ends or leaves the board; both cursors
						// are then reset to -1.
						if (gridX >= 0 && gridX < this.m_mapWidth && gridZ >= 0 && gridZ < this.m_mapLength && !touchEnded) {
							this.m_currDrawPlace.x = gridX;
							this.m_currDrawPlace.y = gridZ;
						} else {
							this.m_currDrawPlace.x = (this.m_currDrawPlace.y = -1);
							this.m_prevDrawPlace.x = (this.m_prevDrawPlace.y = -1);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Pays the trophy award for moving from the old best rank to the current one, then stores the
	/// new rank as the best.
	/// </summary>
	private bool EventFirstAwardConfirm(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (LevelInfoManager.instance != null) {
			MoneyMgr.Add(LevelInfoManager.instance.GetTrophyAward(this.m_currStageName, PuzzleGameF.m_currRank, this.m_rankHigh).ToString(), MoneyType.CHALLENGE, false);
			this.m_rankHigh = PuzzleGameF.m_currRank;
			SaveSlot.instance.SaveData(SaveSlot.savetype.CHALLENGE_GRADE, PuzzleGameF.m_currRank, this.m_currStageName);
		}
		return true;
	}

	/// <summary>
	/// Works out the win: unlocks the next stage or chapter, scores the run, stores the high score,
	/// EXP and rank, and sets up the result panel's buttons and energy costs. Extra stages skip the
	/// unlocking.
	/// </summary>
	private void HandleVictoryResult()
	{
		if (!GlobalValue.extraStageFlag) {
			// After the last stage, the first stage of the next chapter (the entry whose Stage is
			// 1) is unlocked and becomes the player position if it was still locked; that first
			// unlock also sets m_isFirstEndChapter. The loop stops at the first stage numbered 1,
			// unlocked or not.
			if (this.m_nextLevel == "StageClear") {
				string nextChapter = LevelInfoManager.instance.GetLevelInfo(this.m_currStageName).NextChapter;
				ChapterInfo chapterInfo = LevelInfoManager.instance.GetChapterInfo(nextChapter);
				using (List<LevelInfo>.Enumerator enumerator = chapterInfo.stageList.GetEnumerator()) {
					while (enumerator.MoveNext()) {
						LevelInfo stage = enumerator.Current;
						if (stage.Stage != 1) {
							continue;
						}
						if (System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, stage.LevelName, 0)) == 0) {
							SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, (object)1, stage.LevelName);
							ServerSessionMgr.UpdateChapterLock(stage.LevelName, 1);
							SaveSlot.instance.SaveData(SaveSlot.savetype.PLAYER_POSITION, stage.LevelName, null);
							this.m_isFirstEndChapter = true;
						}
						break;
					}
				}
			} else {
				// Otherwise the next stage is unlocked and becomes the player position the first
				// time only.
				if (System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, this.m_nextLevel, 0)) == 0) {
					SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, (object)1, this.m_nextLevel);
					ServerSessionMgr.UpdateChapterLock(this.m_nextLevel, 1);
					SaveSlot.instance.SaveData(SaveSlot.savetype.PLAYER_POSITION, this.m_nextLevel, null);
				}
			}
			if (LevelInfoManager.instance != null) {
				LevelInfo levelInfo = LevelInfoManager.instance.GetLevelInfo(this.m_currStageName);
				if (levelInfo != null) {
					// A stage whose next chapter differs from its own unlocks that chapter on
					// every win.
					if (levelInfo.Chapter != levelInfo.NextChapter) {
						SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, (object)1, levelInfo.NextChapter);
						ServerSessionMgr.UpdateChapterLock(levelInfo.NextChapter, 1);
					}
				}
			}
		}
		// Score parts: 3000 for clearing, 3000 per star (2000 in challenge), 30 per second under
		// 100 s of think time, 1000 per defeated enemy, and 400 per piece left over, capped at
		// 4000. A run with 2 stars, 40 s, 1 enemy and 12 pieces left scores 3000 + 6000 + 1800 +
		// 1000 + 4000 = 15800. A skip-token win scores 0.
		Dictionary<string, object> scoreDetail = new Dictionary<string, object>();
		int score = 0;
		// CLEAR_TIME is the total time in Place that LeaveState accumulated over this attempt; it
		// is deleted once read.
		float clearTime = System.Convert.ToSingle(SaveSlot.instance.GetData(SaveSlot.savetype.CLEAR_TIME, this.m_currStageName, 0));
		if (this.m_isUseSkipToken) {
			this.m_isUseSkipToken = false;
			scoreDetail ["scoretype"] = "gamenormal_win";
			scoreDetail ["clearscore"] = score;
			scoreDetail ["starscore"] = 0;
			scoreDetail ["thinktimescore"] = 0;
			scoreDetail ["enemydefeatscore"] = 0;
			scoreDetail ["usedpiecescore"] = 0;
			if (this.m_skipToken != null) {
				UnityEngine.Object.Destroy(this.m_skipToken);
			}
		} else {
			score = 3000;
			scoreDetail ["scoretype"] = "gamenormal_win";
			scoreDetail ["clearscore"] = score;
			if (!PuzzleGameF.m_challengeMode) {
				int starScore = (int)(this.m_starFound * 3000f);
				score += starScore;
				scoreDetail ["starscore"] = starScore;
			} else {
				int starScore = (int)(this.m_starFound * 2000f);
				score += starScore;
				scoreDetail ["starscore"] = starScore;
			}
			if (clearTime < 100f) {
				int thinkTimeScore = (int)((100f - clearTime) * 30f);
				score += thinkTimeScore;
				scoreDetail ["thinktimescore"] = thinkTimeScore;
			}
			int enemyScore = this.m_numEnemyDefeated * 1000;
			score += enemyScore;
			scoreDetail ["enemydefeatscore"] = enemyScore;
			int numArrowHave = this.GetNumArrowHave();
			int pieceScore = numArrowHave * 400;
			if (pieceScore > 4000) {
				pieceScore = 4000;
			}
			score += pieceScore;
			scoreDetail ["usedpiecescore"] = pieceScore;
		}
		if (score < 0) {
			score = 0;
		}
		Telmeno.EventManager.Broadcast("SetResultScore", this, true, score.ToString(), new object[]{
			scoreDetail
		});
		Telmeno.EventManager.Broadcast("SetClearTime", this, true, ((int)clearTime).ToString() + " sec.", null);
		SaveSlot.instance.DelData(SaveSlot.savetype.CLEAR_TIME, this.m_currStageName);
		if (PuzzleGameF.m_challengeMode) {
			SaveSlot.instance.SaveData(SaveSlot.savetype.CHALLENGE_CLEAR, (object)1, this.m_currStageName);
		}
		int prevHighScore = System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.HIGH_SCORE, this.m_currStageName, 0));
		Telmeno.EventManager.Broadcast("SetPrevHighScore", this, true, prevHighScore.ToString());
		Telmeno.EventManager.Broadcast("SetLabelHighScore", base.gameObject, true, prevHighScore.ToString());
		// Only a higher score replaces the saved high score; the flag on SetResultHighScore tells
		// the panel whether a new record was set.
		if (score > prevHighScore) {
			SaveSlot.instance.SaveData(SaveSlot.savetype.HIGH_SCORE, (object)score, this.m_currStageName);
			Telmeno.EventManager.Broadcast("SetResultHighScore", this, true, score.ToString());
		} else {
			Telmeno.EventManager.Broadcast("SetResultHighScore", this, false, prevHighScore.ToString());
		}
		Telmeno.EventManager.Broadcast("SetStageName", base.gameObject, true, this.m_currStageName);
		// EXP is awarded on every win, added to the stage's running total and sent as the total
		// high score entry.
		int exp = LevelManager.instance.GetEXP(score);
		SaveSlot.instance.SaveData(SaveSlot.savetype.TOTAL_HIGH_SCORE, exp, null);
		int stageExp = System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.EXP, this.m_currStageName, 0));
		SaveSlot.instance.SaveData(SaveSlot.savetype.EXP, (object)(stageExp + exp), this.m_currStageName);
		Telmeno.EventManager.Broadcast("SetResultExp", this, true, exp.ToString());
		this.m_rankHigh = 0;
		if (!PuzzleGameF.m_challengeMode) {
			this.m_rankHigh = System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND, this.m_currStageName, 0));
			if (this.m_starAmount > 0) {
				// Normal-mode rank is found stars scaled to 3 and rounded down: 2 of 3 stars give
				// 2, and 1 of 4 gives 0.75, so 0. With no stars on the board the rank keeps its
				// previous value.
				PuzzleGameF.m_currRank = (int)(this.m_starFound * 3f / (float)this.m_starAmount);
				if (PuzzleGameF.m_currRank > this.m_rankHigh) {
					this.m_rankHigh = PuzzleGameF.m_currRank;
					SaveSlot.instance.SaveData(SaveSlot.savetype.STARFOUND, (object)PuzzleGameF.m_currRank, this.m_currStageName);
					// Reaching 3 stars for the first time, outside extra stages, flags the
					// challenge unlock and locks the retry button.
					if (this.m_rankHigh >= 3 && !GlobalValue.extraStageFlag) {
						this.m_firstUnlockChallenge = true;
						Telmeno.EventManager.Broadcast("LockRetryButton", base.gameObject, true, string.Empty);
					}
					Telmeno.EventManager.Broadcast("UpdatePlayerTotalStar", base.gameObject, true, string.Empty);
				}
				for (int i = 1; i <= 3; i++) {
					Telmeno.EventManager.Broadcast("ReachStar" + i, base.gameObject, i <= PuzzleGameF.m_currRank, string.Empty);
				}
			}
			// An earlier 3-star result offers the challenge button instead of retry; a first-time
			// unlock keeps retry shown.
			if (this.m_rankHigh >= 3 && !this.m_firstUnlockChallenge && !GlobalValue.extraStageFlag) {
				Telmeno.EventManager.Broadcast("ShowChallengeButton", base.gameObject, true, string.Empty);
				Telmeno.EventManager.Broadcast("ShowRetryButton", base.gameObject, false, string.Empty);
			} else {
				Telmeno.EventManager.Broadcast("ShowChallengeButton", base.gameObject, false, string.Empty);
				Telmeno.EventManager.Broadcast("ShowRetryButton", base.gameObject, true, string.Empty);
			}
			Telmeno.EventManager.Broadcast("SetResultScoreToServer", this, true, null, new object[]{
				score, 
				this.m_rankHigh, 
				stageExp + exp, 
				0
			});
		} else {
			// Challenge rank is the highest trophy tier reached. A new best only shows the
			// first-award dialog, and the best is saved when the player confirms it.
			this.m_rankHigh = System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.CHALLENGE_GRADE, this.m_currStageName, 0));
			if (this.m_starAmount > 0) {
				PuzzleGameF.m_currRank = 0;
				if (this.m_starFound < (float)this.m_trophyCopperAmount) {
					PuzzleGameF.m_currRank = 0;
				} else if (this.m_starFound < (float)this.m_trophySilverAmount) {
					PuzzleGameF.m_currRank = 1;
				} else if (this.m_starFound < (float)this.m_trophyGoldAmount) {
					PuzzleGameF.m_currRank = 2;
				} else {
					PuzzleGameF.m_currRank = 3;
				}
				if (PuzzleGameF.m_currRank > this.m_rankHigh) {
					Telmeno.EventManager.Broadcast("SetShowFirstTrophyAward", base.gameObject, true, string.Empty, new object[]{
						PuzzleGameF.m_currRank, 
						this.m_rankHigh
					});
				}
				// Coins are the stars found times the tier multiplier, rounded down: 5 stars at
				// silver give 5 × 2 = 10.
				int coins = (int)this.m_starFound;
				if (PuzzleGameF.m_currRank == 1) {
					coins = (int)((float)coins * PuzzleGameF.m_trophyMultiplyCopper);
				} else if (PuzzleGameF.m_currRank == 2) {
					coins = (int)((float)coins * PuzzleGameF.m_trophyMultiplySilver);
				} else if (PuzzleGameF.m_currRank >= 3) {
					coins = (int)((float)coins * PuzzleGameF.m_trophyMultiplyGold);
				}
				MoneyMgr.Add(coins.ToString(), MoneyType.CHALLENGE, false);
				Telmeno.EventManager.Broadcast("SetResultCoin", base.gameObject, false, this.m_starFound.ToString());
				Telmeno.EventManager.Broadcast("SetResultCoin", base.gameObject, true, coins.ToString());
				if (PuzzleGameF.m_currRank > 0) {
					Telmeno.EventManager.Broadcast("SetWinTrophyRank" + PuzzleGameF.m_currRank, base.gameObject, true, string.Empty);
					Telmeno.EventManager.Broadcast("SetResultRank", base.gameObject, true, PuzzleGameF.m_currRank.ToString());
				} else {
					Telmeno.EventManager.Broadcast("SetWinTrophyRank1", base.gameObject, false, string.Empty);
				}
				Telmeno.EventManager.Broadcast("ShowChallengeButton", base.gameObject, false, string.Empty);
				Telmeno.EventManager.Broadcast("ShowRetryButton", base.gameObject, true, string.Empty);
			}
			// The server receives the better of this rank and the saved best.
			int bestRank = (PuzzleGameF.m_currRank <= this.m_rankHigh) ? this.m_rankHigh : PuzzleGameF.m_currRank;
			Telmeno.EventManager.Broadcast("SetResultScoreToServer", this, true, null, new object[]{
				score, 
				0, 
				stageExp + exp, 
				bestRank
			});
		}
		// Extra stages always show a retry cost of 5. Below 3 stars, or in challenge, the
		// challenge button is disabled and the retry cost follows the same rules as TryLoadLevel.
		// At 3 stars in normal mode, retry is disabled and both the play and challenge costs are
		// shown.
		if (GlobalValue.extraStageFlag) {
			int retryEnergy = 5;
			Telmeno.EventManager.Broadcast("SetRetryEnergy", base.gameObject, true, retryEnergy.ToString());
		} else if (this.m_rankHigh < 3 || PuzzleGameF.m_challengeMode) {
			Telmeno.EventManager.Broadcast("DisableChallengeButton", base.gameObject, true, string.Empty);
			if (LevelInfoManager.instance != null) {
				if (PuzzleGameF.m_challengeMode) {
					int challengeEnergy = LevelInfoManager.instance.GetChallengeEnergy(this.m_currStageName);
					Telmeno.EventManager.Broadcast("SetRetryEnergy", base.gameObject, true, challengeEnergy.ToString());
				} else if (System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND, this.m_currStageName, 0)) >= 3) {
					int playEnergyMin = LevelInfoManager.instance.GetPlayEnergyMin(this.m_currStageName);
					Telmeno.EventManager.Broadcast("SetRetryEnergy", base.gameObject, true, playEnergyMin.ToString());
				} else {
					int playEnergy = LevelInfoManager.instance.GetPlayEnergy(this.m_currStageName);
					Telmeno.EventManager.Broadcast("SetRetryEnergy", base.gameObject, true, playEnergy.ToString());
				}
			}
		} else {
			Telmeno.EventManager.Broadcast("DisableRetryButton", base.gameObject, true, string.Empty);
			if (LevelInfoManager.instance != null) {
				int playEnergy = LevelInfoManager.instance.GetPlayEnergy(this.m_currStageName);
				Telmeno.EventManager.Broadcast("SetRetryEnergy", base.gameObject, true, playEnergy.ToString());
				int challengeEnergy = LevelInfoManager.instance.GetChallengeEnergy(this.m_currStageName);
				Telmeno.EventManager.Broadcast("SetChallengeEnergy", base.gameObject, true, challengeEnergy.ToString());
			}
		}
		APAnalytics.LogLevelComplete(this.m_currStageName, score, (int)this.m_starFound, (int)clearTime);
		APAnalytics.LogLevelStartEnd(false, this.m_currStageName);
	}

	/// <summary>
	/// Leaves the old state, enters the new one, then records it. During both calls m_currState
	/// still holds the old state, and the state timer restarts at 0.
	/// </summary>
	private void SetState(PuzzleGameF.GameState nextState)
	{
		this.LeaveState(nextState, false);
		this.EnterState(nextState);
		this.m_currState = nextState;
		this.m_debugState = this.m_currState.ToString();
		this.m_stateTimer = 0f;
	}

	/// <summary>
	/// Undoes what the current state set up, switching on m_currState rather than the next state.
	/// Leaving Place adds the think time since the last write to the saved CLEAR_TIME: entering
	/// with 0 saved and leaving at 30 s adds 30, and leaving again at 45 s adds 15.
	/// </summary>
	private void LeaveState(PuzzleGameF.GameState nextState, bool isOnDestroy = false)
	{
		switch (this.m_currState) {
		case PuzzleGameF.GameState.Cinematic:
			Telmeno.EventManager.Broadcast("LockGameplayPanel", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("LockItemPanel", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("UISystemLocker", base.gameObject, false, string.Empty);
			break;
		case PuzzleGameF.GameState.Tutorial:
			Telmeno.EventManager.Broadcast("TutorialLocker", base.gameObject, false, string.Empty);
			break;
		case PuzzleGameF.GameState.Place:
			Telmeno.EventManager.Broadcast("ShowGameplayArrow", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("HideGamePlayItem", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("HideCameraButton", base.gameObject, false, string.Empty);
			if (!isOnDestroy) {
				float clearTime = System.Convert.ToSingle(SaveSlot.instance.GetData(SaveSlot.savetype.CLEAR_TIME, this.m_currStageName, 0));
				clearTime += this.m_thinkTime - this.m_savedThinkTime;
				this.m_savedThinkTime = this.m_thinkTime;
				SaveSlot.instance.SaveData(SaveSlot.savetype.CLEAR_TIME, (object)clearTime, this.m_currStageName);
			}
			break;
		case PuzzleGameF.GameState.Run:
			Telmeno.EventManager.Broadcast("HideGamePlay", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("DestroyResetHintPanel", base.gameObject, false, string.Empty);
			break;
		case PuzzleGameF.GameState.Victory:
			Telmeno.EventManager.Broadcast("DestroyWinCameraPanel", base.gameObject, true, string.Empty);
			break;
		case PuzzleGameF.GameState.Photo:
			Telmeno.EventManager.Broadcast("DestroyPhotoModePanel", base.gameObject, true, string.Empty);
			Telmeno.EventManager.Broadcast("Ads-ShowBanner", base.gameObject, true, string.Empty);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Sets up the UI and flags for the state being entered.
	/// </summary>
	private void EnterState(PuzzleGameF.GameState nextState)
	{
		switch (nextState) {
		case PuzzleGameF.GameState.Cinematic:
			Telmeno.EventManager.Broadcast("HideGamePlay", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("HideCameraButton", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("ShowGameplayArrow", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("HideGamePlayItem", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("LockGameplayPanel", base.gameObject, true, string.Empty);
			Telmeno.EventManager.Broadcast("LockItemPanel", base.gameObject, true, string.Empty);
			Telmeno.EventManager.Broadcast("UISystemLocker", base.gameObject, true, string.Empty);
			Telmeno.EventManager.Broadcast("ShowStartArrow", base.gameObject, false, string.Empty);
			// Cinematic and Tutorial both send RecyclePiece. EventRecycleArrow only clears pieces
			// while m_currState is Place, and SetState records the new state only after this
			// method returns.
			Telmeno.EventManager.Broadcast("RecyclePiece", base.gameObject, true, string.Empty);
			PuzzleGameF.m_hideOptionPanel = true;
			break;
		case PuzzleGameF.GameState.Tutorial:
			Telmeno.EventManager.Broadcast("TutorialLocker", base.gameObject, true, string.Empty);
			Telmeno.EventManager.Broadcast("ShowStartArrow", base.gameObject, true, string.Empty);
			Telmeno.EventManager.Broadcast("RecyclePiece", base.gameObject, true, string.Empty);
			PuzzleGameF.m_hideOptionPanel = true;
			break;
		case PuzzleGameF.GameState.PrepareChallenge:
			this.SyncArrowUIAmount();
			if (EXPInfoManager.instance != null) {
				int totalScore = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.TOTAL_HIGH_SCORE, null, 0));
				int expLevel = EXPInfoManager.instance.GetEXPLevel(totalScore);
				Telmeno.EventManager.Broadcast("SetLV", base.gameObject, true, expLevel.ToString());
			}
			Telmeno.EventManager.Broadcast("HideGamePlay", base.gameObject, true, string.Empty);
			Telmeno.EventManager.Broadcast("HideCameraButton", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("ShowGameplayArrow", base.gameObject, true, string.Empty);
			break;
		case PuzzleGameF.GameState.Place:
			Telmeno.EventManager.Broadcast("HideGamePlay", base.gameObject, true, string.Empty);
			Telmeno.EventManager.Broadcast("HideCameraButton", base.gameObject, true, string.Empty);
			Telmeno.EventManager.Broadcast("HideGamePlayItem", base.gameObject, true, string.Empty);
			Telmeno.EventManager.Broadcast("ShowGameplayArrow", base.gameObject, true, string.Empty);
			Telmeno.EventManager.Broadcast("UISystemLocker", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("ChangePlayButton", base.gameObject, true, string.Empty);
			Telmeno.EventManager.Broadcast("ChangeResetButton", base.gameObject, true, string.Empty);
			if (PuzzleGameF.m_challengeMode) {
				Telmeno.EventManager.Broadcast("HideScoreBoard", base.gameObject, true, string.Empty);
			}
			// The skip button is active only when this stage is the saved player position.
			if (this.m_currStageName == (string)SaveSlot.instance.GetData(SaveSlot.savetype.PLAYER_POSITION,null,0))
				Telmeno.EventManager.Broadcast("SetSkipButtonActivate", base.gameObject, true, string.Empty);
			else
				Telmeno.EventManager.Broadcast("SetSkipButtonActivate", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("MainMenuLocker", base.gameObject, false, string.Empty);
			PuzzleGameF.m_hideOptionPanel = false;
			break;
		case PuzzleGameF.GameState.Run:
			Telmeno.EventManager.Broadcast("ChangePlayButton", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("ChangeResetButton", base.gameObject, false, string.Empty);
			this.m_bAbleSpeedUp = true;
			foreach (GameObject motionObj in this.m_motionObjectList) {
				Telmeno.EventManager.SendObjectEvent(motionObj, "PuzzleStart", base.gameObject, true, string.Empty);
			}
			PuzzleGameF.m_hideOptionPanel = false;
			break;
		case PuzzleGameF.GameState.Victory:
			Telmeno.EventManager.Broadcast("LoadWinCameraPanel", base.gameObject, true, string.Empty);
			// The firework is timed to fire m_winFireworkTaketime before Victory ends, never with
			// a negative delay.
			float fireworkDelay = Mathf.Max(0f, this.m_victoryTaketime - this.m_winFireworkTaketime);
			Telmeno.EventManager.Broadcast("ShowWinFirework", base.gameObject, true, string.Empty, null, new Vector2(fireworkDelay, fireworkDelay));
			PuzzleGameF.m_hideOptionPanel = true;
			if (PuzzleGameF.m_challengeMode) {
				Telmeno.EventManager.Broadcast("HideScoreBoard", base.gameObject, false, string.Empty);
			}
			this.m_bAbleSpeedUp = false;
			this.m_bSpeedUp = false;
			TimeManager.SetTimeScale("Game", 1f);
			// Clearing the recorder stage here makes the next load of this stage start with an
			// empty board.
			PuzzleGameF.m_recorderStage = string.Empty;
			break;
		case PuzzleGameF.GameState.Result:
			Telmeno.EventManager.Broadcast("UIGame.Win", this, true);
			// Result is entered once per win, and HandleVictoryResult saves the score and rank
			// during that entry. The in-progress save is then deleted so the stage is not resumed.
			this.HandleVictoryResult();
			PuzzleGameF.m_hideOptionPanel = true;
			SaveSlot.instance.DelData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, null);
			break;
		case PuzzleGameF.GameState.Lose:
			Telmeno.EventManager.Broadcast("UIGame.Lose", base.gameObject, true, string.Empty);
			PuzzleGameF.m_hideOptionPanel = true;
			break;
		case PuzzleGameF.GameState.Photo:
			Telmeno.EventManager.Broadcast("HideGamePlay", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("HideGamePlayItem", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("ShowGameplayArrow", base.gameObject, false, string.Empty);
			Telmeno.EventManager.Broadcast("LoadPhotoModePanel", base.gameObject, true, string.Empty);
			Telmeno.EventManager.Broadcast("EnterPhotoMode", base.gameObject, true, string.Empty);
			Telmeno.EventManager.Broadcast("Ads-ShowBanner", base.gameObject, false, string.Empty);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Per-frame work for the current state. Input is handled only in Tutorial and Place, think
	/// time only accrues in Place, fast-forward applies in Run, and Victory moves to Result when
	/// its time runs out.
	/// </summary>
	private void UpdateState()
	{
		this.m_stateTimer += Time.deltaTime;
		switch (this.m_currState) {
		case PuzzleGameF.GameState.Tutorial:
			this.UpdateControl();
			break;
		case PuzzleGameF.GameState.Place:
			this.UpdateControl();
			this.m_thinkTime += Time.deltaTime;
			if (this.m_thinkTime > this.m_showUseHintTime && !this.m_bUseHintShowed && !PuzzleGameF.m_challengeMode) {
				Telmeno.EventManager.Broadcast("HighlightUseHint", base.gameObject, true, string.Empty);
				this.m_bUseHintShowed = true;
			}
			// Outside challenge mode, on the stage at the player position, the skip-token tutorial
			// starts once after m_skipTokenTutorialTime seconds of thinking or more than 4
			// retries, granting 2 tokens.
			if (SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "SkipTokenTutorial", 0).ToString() != "1" && !PuzzleGameF.m_challengeMode && m_currStageName == (string)SaveSlot.instance.GetData(SaveSlot.savetype.PLAYER_POSITION,null,0)) {
				if (this.m_thinkTime > this.m_skipTokenTutorialTime || (PuzzleGameF.m_retryCountDict.ContainsKey(this.m_currStageName) && PuzzleGameF.m_retryCountDict [this.m_currStageName] > 4)) {
					SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, (object)1, "SkipTokenTutorial");
					Telmeno.EventManager.Broadcast("StartSkipTutorial", base.gameObject, true, "TutorialPass01");
					Telmeno.EventManager.Broadcast("AddSkipToken", base.gameObject, true, "2");
				}
			}
			// Challenge runs take the help screenshot here instead of in EventGameplayPanelReady,
			// once the loading screen and start panel are gone.
			if (this.needTakeHelpScreenShot && PuzzleGameF.m_challengeMode && PhotoCameraSystem.instance == null && Telmeno.UISystem.GetObject("LoadingScreenPanel") == null && Telmeno.UISystem.GetObject("ChallengeStartPanel") == null) {
				this.needTakeHelpScreenShot = false;
				UnityEngine.Object.Instantiate(this.m_prefabPhotoCameraSystem);
				Telmeno.EventManager.Broadcast("ShotHelpScreen", base.gameObject, true, null, null, new Vector2(0.1f, 0.1f));
			}
			break;
		case PuzzleGameF.GameState.Run:
			this.UpdateSpeedUp();
			break;
		case PuzzleGameF.GameState.Victory:
			if (this.m_stateTimer >= this.m_victoryTaketime) {
				this.SetState(PuzzleGameF.GameState.Result);
			}
			break;
		default:
			break;
		}
	}

	private void Update()
	{
		this.UpdateState();
	}

	/// <summary>
	/// Maps an object's yaw to the nearest of four directions in 90-degree sectors centred on 0,
	/// 90, 180 and 270: 100 gives EAST, 300 gives WEST and 350 gives NORTH. A negative yaw is
	/// folded into range first, so -30 becomes 330 and counts as NORTH.
	/// </summary>
	private GridSystemTypes.DIRECTION GetObjectDirection(GameObject obj)
	{
		int yaw = (int)obj.transform.eulerAngles.y;
		if (yaw < 0) {
			yaw = 360 - -yaw % 360;
		} else if (yaw > 360) {
			yaw %= 360;
		}
		if (yaw < 45 || yaw >= 315) {
			return GridSystemTypes.DIRECTION.NORTH;
		}
		if (yaw < 135) {
			return GridSystemTypes.DIRECTION.EAST;
		}
		if (yaw < 225) {
			return GridSystemTypes.DIRECTION.SOUTH;
		}
		return GridSystemTypes.DIRECTION.WEST;
	}

	/// <summary>
	/// Called when Run begins, and by the export methods if nothing was built yet. It describes the
	/// board as it stands at that moment.
	/// </summary>
	public bool CreateLevelInfo()
	{
		// The level is exported as parallel lists. Each object adds one entry to Others, Dir,
		// TileIndex, SpecialData and SlotStatus, so every branch must add to all five to keep the
		// indexes aligned. SlotStatus 8 is the slot type ConstructStage creates an object for.
		this.levelInfo = new ConstructLevelInfo();

		this.levelInfo.GroundWidth = this.m_mapWidth;
		this.levelInfo.GroundHeight = this.m_mapLength;
		this.levelInfo.GameClass = "Game/GridPuzzle/PuzzleGameF";
		this.levelInfo.Backgrounds = new ArrayList();
		this.levelInfo.Dir = new ArrayList();
		this.levelInfo.TileIndex = new ArrayList();
		this.levelInfo.SpecialData = new ArrayList();
		this.levelInfo.SlotStatus = new ArrayList();
		this.levelInfo.ArrowAmount = new ArrayList();
		this.levelInfo.Others = new ArrayList();

		// Backgrounds keep their full transform: local position and scale, and world euler angles.
		GameObject[] bgArray = GameObject.FindGameObjectsWithTag("Background");
		Dictionary<string,object> data = null;
		foreach (GameObject bgo in bgArray) {
			data = new Dictionary<string, object>();
			data ["assetName"] = this.GetAssetPathName(bgo);
			data ["TX"] = bgo.transform.localPosition.x;
			data ["TY"] = bgo.transform.localPosition.y;
			data ["TZ"] = bgo.transform.localPosition.z;

			data ["RX"] = bgo.transform.eulerAngles.x;
			data ["RY"] = bgo.transform.eulerAngles.y;
			data ["RZ"] = bgo.transform.eulerAngles.z;

			data ["SX"] = bgo.transform.localScale.x;
			data ["SY"] = bgo.transform.localScale.y;
			data ["SZ"] = bgo.transform.localScale.z;

			this.levelInfo.Backgrounds.Add(data);
		}

		bgArray = GameObject.FindGameObjectsWithTag("BackgroundControl");
		foreach (GameObject bgo in bgArray) {
			data = new Dictionary<string, object>();
			data ["assetName"] = this.GetAssetPathName(bgo);
			data ["TX"] = bgo.transform.localPosition.x;
			data ["TY"] = bgo.transform.localPosition.y;
			data ["TZ"] = bgo.transform.localPosition.z;

			data ["RX"] = bgo.transform.eulerAngles.x;
			data ["RY"] = bgo.transform.eulerAngles.y;
			data ["RZ"] = bgo.transform.eulerAngles.z;

			data ["SX"] = bgo.transform.localScale.x;
			data ["SY"] = bgo.transform.localScale.y;
			data ["SZ"] = bgo.transform.localScale.z;

			this.levelInfo.Backgrounds.Add(data);
		}

		GameObject bgm = GameObject.FindGameObjectWithTag("BGM");
		if (bgm != null) {
			this.levelInfo.BGM = this.GetAssetPathName(bgm);
		} else {
			// Without a BGM-tagged object, the literal name "BGM" is stored.
			this.levelInfo.BGM = "BGM";
		}

		GameObject[] hintBoxes = GameObject.FindGameObjectsWithTag("Hintbox");
		foreach (GameObject hintBox in hintBoxes) {
			this.levelInfo.Dir.Add((int)this.GetObjectDirection(hintBox));
			int gridX = (int)((hintBox.transform.position.x + this.m_gridSize / 2f) / this.m_gridSize);
			int gridZ = (int)((hintBox.transform.position.z + this.m_gridSize / 2f) / this.m_gridSize);
			this.levelInfo.Others.Add(this.GetAssetPathName(hintBox));
			// Cells are stored as one index, x + z × width: cell (2, 3) on a 5-wide map becomes
			// 17.
			this.levelInfo.TileIndex.Add(gridX + gridZ * this.m_mapWidth);
			this.levelInfo.SpecialData.Add(0);
			this.levelInfo.SlotStatus.Add(8);
		}

		GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
		if (mainCamera != null) {
			this.levelInfo.MainCamera = this.GetAssetPathName(mainCamera);
		}
		GameObject[] playerArray = GameObject.FindGameObjectsWithTag("Player");
		string assetName;
		foreach (GameObject playerObj in playerArray) {
			assetName = this.GetAssetPathName(playerObj);
			// Player objects whose asset name is empty are left out of every list.
			if (assetName != string.Empty) {
				this.levelInfo.Dir.Add((int)this.GetObjectDirection(playerObj));
				int gridX = (int)((playerObj.transform.position.x + this.m_gridSize / 2f) / this.m_gridSize);
				int gridZ = (int)((playerObj.transform.position.z + this.m_gridSize / 2f) / this.m_gridSize);
				this.levelInfo.Others.Add(this.GetAssetPathName(playerObj));
				this.levelInfo.TileIndex.Add(gridX + gridZ * this.m_mapWidth);
				this.levelInfo.SpecialData.Add(0);
				this.levelInfo.SlotStatus.Add(8);
			}
		}

		GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
		for (int i = 0; i < enemies.Length; i++) {
			GameObject enemyObj = enemies [i];
			int gridX = (int)((enemyObj.transform.position.x + this.m_gridSize / 2f) / this.m_gridSize);
			int gridZ = (int)((enemyObj.transform.position.z + this.m_gridSize / 2f) / this.m_gridSize);
			this.levelInfo.Others.Add(this.GetAssetPathName(enemyObj));
			this.levelInfo.Dir.Add((int)this.GetObjectDirection(enemyObj));
			this.levelInfo.TileIndex.Add(gridX + gridZ * this.m_mapWidth);
			this.levelInfo.SpecialData.Add(0);
			this.levelInfo.SlotStatus.Add(8);
		}

		// Path wolves supply their own starting cell, direction and path vertex data instead of
		// their current transform.
		GameObject[] GameObjectPathWolf = GameObject.FindGameObjectsWithTag("PathWolf");
		for (int i = 0; i < GameObjectPathWolf.Length; i++) {
			GameObject wolfObj = GameObjectPathWolf [i];
			MotionPathWolf mpw = wolfObj.GetComponent<MotionPathWolf>();
			if (mpw != null) {
				this.levelInfo.Others.Add(this.GetAssetPathName(wolfObj));
				this.levelInfo.Dir.Add(mpw.GetOriginDirection());
				this.levelInfo.TileIndex.Add(mpw.GetOriginIndex());

				this.levelInfo.SpecialData.Add(mpw.GetPathVertextGridIndex());
				this.levelInfo.SlotStatus.Add(8);
			}
		}

		GameObject[] grounds = GameObject.FindGameObjectsWithTag("PuzzleGround");
		for (int i = 0; i < grounds.Length; i++) {
			GameObject groundObj = grounds [i];
			int gridX = (int)((groundObj.transform.position.x + this.m_gridSize / 2f) / this.m_gridSize);
			int gridZ = (int)((groundObj.transform.position.z + this.m_gridSize / 2f) / this.m_gridSize);
			if (gridX >= 0 && gridX < this.m_mapWidth && gridZ >= 0 && gridZ < this.m_mapLength) {
				GroundDefiner groundDefiner = groundObj.GetComponent<GroundDefiner>();
				if (groundDefiner != null) {
					this.levelInfo.Others.Add(this.GetAssetPathName(groundObj));
					this.levelInfo.Dir.Add((int)this.GetObjectDirection(groundObj));
					this.levelInfo.TileIndex.Add(gridX + gridZ * this.m_mapWidth);
					// A portal's group goes into SpecialData so the pairs can be rebuilt; the
					// other ground cells write 0.
					if (groundDefiner.groundType == GroundType.Portal) {
						PuzzlePortal portal = groundObj.GetComponent<PuzzlePortal>();
						if (portal != null) {
							this.levelInfo.SpecialData.Add(portal.m_portalGroup);
						} else {
							this.levelInfo.SpecialData.Add(0);
						}
					} else {
						this.levelInfo.SpecialData.Add(0);
					}
					this.levelInfo.SlotStatus.Add(8);
				} else {
					this.levelInfo.Others.Add(this.GetAssetPathName(groundObj));
					this.levelInfo.Dir.Add((int)this.GetObjectDirection(groundObj));
					this.levelInfo.TileIndex.Add(gridX + gridZ * this.m_mapWidth);
					this.levelInfo.SpecialData.Add(0);
					this.levelInfo.SlotStatus.Add(8);
				}
			}
		}

		GameObject[] elements = GameObject.FindGameObjectsWithTag("PuzzleElement");
		for (int i = 0; i < elements.Length; i++) {
			GameObject elementObj = elements [i];
			int gridX = (int)((elementObj.transform.position.x + this.m_gridSize / 2f) / this.m_gridSize);
			int gridZ = (int)((elementObj.transform.position.z + this.m_gridSize / 2f) / this.m_gridSize);
			if (gridX >= 0 && gridX < this.m_mapWidth && gridZ >= 0 && gridZ < this.m_mapLength) {
				ElementDefiner elementDefiner = elementObj.GetComponent<ElementDefiner>();
				if (elementDefiner != null) {
					// Only goals, boxes, bounce walls and bats are exported from the element pass;
					// other element types are left out.
					if (elementDefiner.elementType == ElementType.Goal || elementDefiner.elementType == ElementType.BrokenBox || elementDefiner.elementType == ElementType.PushingBox || elementDefiner.elementType == ElementType.BounceWall || elementDefiner.elementType == ElementType.NoisyBat) {
						this.levelInfo.Dir.Add((int)this.GetObjectDirection(elementObj));
						this.levelInfo.Others.Add(this.GetAssetPathName(elementObj));
						this.levelInfo.TileIndex.Add(gridX + gridZ * this.m_mapWidth);
						this.levelInfo.SpecialData.Add(0);
						this.levelInfo.SlotStatus.Add(8);
					}
				}
			}
		}

		GameObject[] defaultArrows = GameObject.FindGameObjectsWithTag("DefaultArrow");
		for (int i = 0; i < defaultArrows.Length; i++) {
			GameObject arrowObj = defaultArrows [i];
			int gridX = (int)((arrowObj.transform.position.x + this.m_gridSize / 2f) / this.m_gridSize);
			int gridZ = (int)((arrowObj.transform.position.z + this.m_gridSize / 2f) / this.m_gridSize);
			if (gridX >= 0 && gridX < this.m_mapWidth && gridZ >= 0 && gridZ < this.m_mapLength) {
				this.levelInfo.Others.Add(this.GetAssetPathName(arrowObj));
				this.levelInfo.Dir.Add((int)this.GetObjectDirection(arrowObj));
				this.levelInfo.TileIndex.Add(gridX + gridZ * this.m_mapWidth);
				this.levelInfo.SpecialData.Add(0);
				this.levelInfo.SlotStatus.Add(8);
			}
		}

		GameObject[] pickups = GameObject.FindGameObjectsWithTag("Pickup");
		// Only stars and hammers are exported, and only outside challenge mode, where the stars
		// are authored rather than random.
		if (!PuzzleGameF.m_challengeMode) {
			for (int i = 0; i < pickups.Length; i++) {
				GameObject pickupObj = pickups [i];
				int gridX = (int)((pickupObj.transform.position.x + this.m_gridSize / 2f) / this.m_gridSize);
				int gridZ = (int)((pickupObj.transform.position.z + this.m_gridSize / 2f) / this.m_gridSize);
				PickupDefiner pickupDefiner = pickupObj.GetComponent<PickupDefiner>();
				if (pickupDefiner != null) {
					if (pickupDefiner.pickupType == PickupType.Star || pickupDefiner.pickupType == PickupType.Hammer) {
						this.levelInfo.Others.Add(this.GetAssetPathName(pickupObj));
						this.levelInfo.Dir.Add((int)this.GetObjectDirection(pickupObj));
						this.levelInfo.TileIndex.Add(gridX + gridZ * this.m_mapWidth);
						this.levelInfo.SpecialData.Add(0);
						this.levelInfo.SlotStatus.Add(8);
					}
				}
			}
		}

		// Exports the stock the stage started with, as copied in Start, for the first five piece
		// types.
		for (int i = 0; i < 5; i++) {
			this.levelInfo.ArrowAmount.Add(this.m_startArrowAmount [i]);
		}

		return true;
	}

	/// <summary>
	/// Example: an object named "Arrow(Clone)" is exported as "Puzzle/Arrow".
	/// </summary>
	private string GetAssetPathName(GameObject go)
	{
		// The stage's objects are instances of the prefabs under Prefabs/Puzzle/, named after them.
		return "Puzzle/" + go.name.Replace("(Clone)", string.Empty);
	}

	/// <summary>
	/// Builds the export if none exists yet, then writes it through SaveToCSV under the fixed name
	/// "ttt".
	/// </summary>
	public bool WriteStageToCSV()
	{
		if (this.levelInfo == null) {
			this.CreateLevelInfo();
		}
		this.levelInfo.SaveToCSV("ttt", true);
		return true;
	}

	/// <summary>
	/// Builds the export if needed and hands it to the server with the given chapter, stage, price
	/// and difficulty; it returns false only if no export could be built.
	/// </summary>
	public bool UploadLevelToServer(string chapterName, string stageName, string stagePrice, string stageDifficulty)
	{
		if (this.levelInfo == null) {
			this.CreateLevelInfo();
		}
		if (this.levelInfo != null) {
			ServerSessionMgr.UploadLevelData(this.levelInfo, chapterName, stageName, stagePrice, stageDifficulty);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Overwrites the stock from index 0 in list order; each entry is parsed from its text form as
	/// an int.
	/// </summary>
	public void SetArrowAmount(ArrayList AA)
	{
		int index = 0;
		foreach (object amount in AA) {
			this.m_arrowAmount [index] = int.Parse(amount.ToString());
			index++;
		}
	}

	/// <summary>
	/// Moves the player onto an element of the given type and sends TeleTo with the cell. The break
	/// leaves only the inner loop, so the match used is the last column that has one, and the first
	/// match within that column. If no cell matches, the player stays put and TeleTo still gets
	/// cell (0, 0).
	/// </summary>
	public void Teleport(ElementType type)
	{
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		if (player != null) {
			GameObject target = null;
			int x = 0;
			int z = 0;
			for (int i = 0; i < this.m_mapWidth; i++) {
				for (int j = 0; j < this.m_mapLength; j++) {
					if (this.m_mapElement [i, j].type == type) {
						target = this.m_mapElement [i, j].obj;
						x = i;
						z = j;
						break;
					}
				}
			}
			if (target != null) {
				player.transform.position = target.transform.position;
			}
			Telmeno.EventManager.SendObjectEvent(player, "TeleTo", base.gameObject, true, null, new object[]{
				x, 
				0, 
				z
			});
		}
	}

	/// <summary>
	/// None is the value before the first SetState; Start only chooses a first state while the
	/// value is still None.
	/// </summary>
	public enum GameState
	{
		None = -1,
		Cinematic,
		Tutorial,
		Place,
		Run,
		Victory,
		Result,
		Lose,
		Edit,
		PrepareChallenge,
		Photo
	}

	/// <summary>
	/// How the current drag began. Click_Set is a tap on the board with a piece selected, Drag_Set
	/// is a drag from the panel or a double tap, and Cancel is picking up a placed piece.
	/// </summary>
	private enum SetPanelType
	{
		None,
		Click_Set,
		Drag_Set,
		Cancel
	}
}
