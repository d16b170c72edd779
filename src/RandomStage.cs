/*
 * Builds a random grid puzzle level at runtime, and turns the puzzle's victory and death events
 * into next-level and end broadcasts. Either of two event handlers takes a level description, from
 * a message or from RandomLevelInfoManager, and allocates the static GridArray. It then places
 * holes, the player, the goal, stars, fragiles and one-shot arrows on random free cells through
 * SetEmptySlot, marking each cell's status, and lastly lays the tile prefab over the cells that
 * remain walkable. The grid, its size, the player's start position and the goal and star positions
 * are kept in static fields, and m_Inited stops the level from being built twice.
 */
using UnityEngine;
using System;
using Telmeno;

public partial class RandomStage : MonoBehaviour {
	/// <summary>
	/// One status per cell, indexed [x, y]; it is reallocated by each scene build and is null until
	/// the first one, which DrawGridMap checks.
	/// </summary>
	public static GridSystemTypes.SLOT_STATUS[,] GridArray;

	/// <summary>
	/// Grid size in cells, overwritten from the level data; cell (x, y) sits at world (x *
	/// iGridSize, 0, y * iGridSize), so with iGridSize 15 cell (2, 1) is at (30, 0, 15).
	/// </summary>
	public static int iGridWidth = 5;
	public static int iGridHeight = 5;
	public static int iGridSize = 15;
	public static int iNumStars = 3;
	public int iMinGridWidth = 5;
	public int iMinGridHeight = 5;
	public int iMaxGridWidth = 7;
	public int iMaxGridHeight = 7;
	public int iMaxNumHoles = 6;
	public int iMaxNumFragiles = 6;
	public int iMaxNumArrowOnces = 3;
	public int iMaxNumEmpties = 6;
	
	/// <summary>
	/// Output of SetEmptySlot; each caller reads these right after the call, before the next call
	/// replaces them.
	/// </summary>
	int iRandomX;
	int iRandomY;
	
	UnityEngine.Object backgroundObj;
	UnityEngine.Object holeObj;
	UnityEngine.Object playerObj;
	UnityEngine.Object goalObj;
	UnityEngine.Object BGMObj;
	UnityEngine.Object puzzleStarObj;
	UnityEngine.Object mainCamObj;
	UnityEngine.Object fragileObj;
	UnityEngine.Object puzzleArrowOnceObj;
	UnityEngine.Object tileObj;
	UnityEngine.Object puzzleGameObj;
	
	public static Vector3 startPos;
	public static Vector3 goalPos;
	public static Vector3[] arrayStarPositions;
	
	/// <summary>
	/// Cleared before every SetInitialDirection attempt so no entries from the previous candidate
	/// cell remain.
	/// </summary>
	int[] arrayDirections = new int[4];

	/// <summary>
	/// Shared by both create handlers and set only after a build completes, so an early return
	/// leaves it false and a later event can still build the level.
	/// </summary>
	protected bool m_Inited = false;

	void Awake()
	{
		// Either a store connection or a message can trigger a build; whichever arrives first wins
		// because of m_Inited.
		EventManager.AddEventListener(gameObject,"PurchaseManagerConnectToStore", CreateScene);
		EventManager.AddEventListener(gameObject,"CreateSceneFromMessage", CreateSceneFromMessage);
		EventManager.AddEventListener(gameObject,"PuzzleGameVictory", EventPuzzleGameVictory);
		EventManager.AddEventListener(gameObject, "OnPlayerDead", EventOnPlayerDead);
	}
	
	void OnDestroy()
	{
		// Removes exactly the four handlers Awake added, so later broadcasts no longer reach this
		// destroyed object.
		EventManager.RemoveEventListener(gameObject,"PurchaseManagerConnectToStore",CreateScene);
		EventManager.RemoveEventListener(gameObject,"CreateSceneFromMessage", CreateSceneFromMessage);
		EventManager.RemoveEventListener(gameObject, "PuzzleGameVictory", EventPuzzleGameVictory);
		EventManager.RemoveEventListener(gameObject, "OnPlayerDead", EventOnPlayerDead);
	}

	protected bool EventPuzzleGameVictory(
		string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX
	)
	{
		// Victory in the puzzle game becomes a request for the next random level.
		EventManager.Broadcast("RandomStageNextLevel");
		return true;
	}

	protected bool EventOnPlayerDead(
		string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX
	)
	{
		// Player death ends the random stage run instead of advancing it.
		EventManager.Broadcast("RandomStageEnd");
		return true;
	}

	// Use this for initialization
	void Start () 
	{
	
	}
	
	/// <summary>
	/// Builds the level from a DRandomLevel passed in paramEX[0]; an object of another type becomes
	/// null through 'as', and the handler returns false without building.
	/// </summary>
	protected bool CreateSceneFromMessage(
		string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX
	)
	{
		DRandomLevel randomLevel = paramEX[0] as DRandomLevel;

		if(m_Inited)
			return false;

		Vector3 vecPos;
		Vector3 vecPlayerEuler = new Vector3(0,0,0);
		int iPlayerDir = 0;

		// Without a level manager the handler returns false and leaves m_Inited unset, so a later
		// event can try again.
		if(RandomLevelInfoManager.instance == null)
			return false;

		RandomLevelInfoManager.instance.GetRandomScene();

		if(randomLevel == null) return false;
		
		iGridWidth = randomLevel.m_iGroundWidth;
		iGridHeight = randomLevel.m_iGroundHeight;
		
		// Allocated before any SetEmptySlot call, since that method reads this array; fresh
		// elements hold the enum's zero value.
		GridArray = new GridSystemTypes.SLOT_STATUS[iGridWidth,iGridHeight];
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		// Load Background
		backgroundObj = ResourceCenter.instance.getResource(randomLevel.m_sBackground, ".prefab");
		Instantiate(backgroundObj, vecPos, Quaternion.identity);
		
		// Load Holes
		holeObj = ResourceCenter.instance.getResource(randomLevel.m_sHole, ".prefab");
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		// Integer Random.Range excludes its upper bound, so the +1 makes the maximum reachable: a
		// maximum of 6 yields 0 to 6 holes.
		int iNumHoles = UnityEngine.Random.Range(0, randomLevel.m_iMaxNumHoles+1);
		for(int i = 0; i < iNumHoles; i++) {
			
			SetEmptySlot();
			
			vecPos.x = iRandomX * iGridSize;
			vecPos.z = iRandomY * iGridSize;
			
			// Holes are placed first and marked NOT_WALKABLE, so later placements skip them and
			// the tile pass leaves them bare.
			GridArray[iRandomX,iRandomY] = GridSystemTypes.SLOT_STATUS.NOT_WALKABLE;
			
			Instantiate(holeObj,
				vecPos
				, Quaternion.identity);
		}
		
		// Load Player
		
		playerObj = ResourceCenter.instance.getResource(randomLevel.m_sPlayer, ".prefab");
		
		bool bSettedInitialDirection = false;
		
		// Draws new random free cells until SetInitialDirection accepts one; a rejected cell stays
		// UNOCCUPIED because the grid is only marked after the loop.
		while(bSettedInitialDirection == false) {
			
			SetEmptySlot();
			
			Array.Clear(arrayDirections, 0, arrayDirections.Length);
			
			bSettedInitialDirection = SetInitialDirection(ref vecPlayerEuler, ref iPlayerDir);
		}
		
		vecPos.x = iRandomX * iGridSize;
		vecPos.z = iRandomY * iGridSize;
		
		GridArray[iRandomX,iRandomY] = GridSystemTypes.SLOT_STATUS.OCCUPIED;
		
		GameObject go = Instantiate(playerObj,
			vecPos
			, Quaternion.identity
			) as GameObject;

		// The rotation chosen for the accepted cell is applied to the spawned player after
		// Instantiate.
		go.transform.eulerAngles = vecPlayerEuler;
		
		// startPos is the cell one step ahead of the player in its facing direction: with the
		// player at (30, 0, 15) and direction 0 (Up), startPos becomes (30, 0, 30).
		startPos = vecPos;
		
		if(iPlayerDir == 0) {
			
			startPos.z += iGridSize;
			
			MotionPlayer.instance.SetDirection(PuzzleDirection.Up);
		} else if(iPlayerDir == 1) {
			
			startPos.x += iGridSize;
			
			MotionPlayer.instance.SetDirection(PuzzleDirection.Right);
		} else if(iPlayerDir == 2) {
			
			startPos.z -= iGridSize;
			
			MotionPlayer.instance.SetDirection(PuzzleDirection.Down);
		} else if(iPlayerDir == 3) {
			
			startPos.x -= iGridSize;
			
			MotionPlayer.instance.SetDirection(PuzzleDirection.Left);
		}

		// Load Goal
		goalObj = ResourceCenter.instance.getResource(randomLevel.m_sGoal, ".prefab");
		
		// The goal is placed after the player, on any free cell, and its position is kept in
		// goalPos.
		SetEmptySlot();
		
		vecPos.x = iRandomX * iGridSize;
		vecPos.z = iRandomY * iGridSize;
		
		GridArray[iRandomX,iRandomY] = GridSystemTypes.SLOT_STATUS.GOAL;

		Instantiate(goalObj,
			vecPos
			, Quaternion.identity);
		
		goalPos = vecPos;
		
		// Load BGM
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		BGMObj = ResourceCenter.instance.getResource(randomLevel.m_sBGM, ".prefab");
		
		Instantiate(BGMObj, vecPos, Quaternion.identity);
		
		// Load Stars
		puzzleStarObj = ResourceCenter.instance.getResource(randomLevel.m_sStars, ".prefab");
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		
		// One recorded position per star, in placement order.
		arrayStarPositions = new Vector3[randomLevel.m_inumStars];
		
		for(int i = 0; i < randomLevel.m_inumStars; i++) {
			
			SetEmptySlot();
			
			vecPos.x = iRandomX * iGridSize;
			vecPos.z = iRandomY * iGridSize;
			
			GridArray[iRandomX,iRandomY] = GridSystemTypes.SLOT_STATUS.STAR;
			
			Instantiate(puzzleStarObj,
				vecPos
				, Quaternion.identity);
			
			arrayStarPositions[i] = vecPos;
		}

		// Main camera
		mainCamObj = ResourceCenter.instance.getResource(randomLevel.m_sMainCamera, ".prefab");
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		Instantiate(mainCamObj, vecPos, Quaternion.identity);
		
		// Load Fragiles
		fragileObj = ResourceCenter.instance.getResource(randomLevel.m_sFragile, ".prefab");
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		int iNumFragiles = UnityEngine.Random.Range(0, randomLevel.m_iMaxNumFragiles+1);
		for(int i = 0; i < iNumFragiles; i++) {
			
			SetEmptySlot();
			
			vecPos.x = iRandomX * iGridSize;
			vecPos.z = iRandomY * iGridSize;
			
			GridArray[iRandomX,iRandomY] = GridSystemTypes.SLOT_STATUS.EXCLUSIVE_OCCUPIED;
			
			Instantiate(fragileObj,
				vecPos
				, Quaternion.identity);
		}
		
		// Load ArrowOnces
		puzzleArrowOnceObj = ResourceCenter.instance.getResource(randomLevel.m_sArrowOnces, ".prefab");
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		// Uses the same inclusive count rule as the holes.
		int iNumArrowOnces = UnityEngine.Random.Range(0, randomLevel.m_iMaxNumArrowOnces+1);
		for(int i = 0; i < iNumArrowOnces; i++) {
			
			bSettedInitialDirection = false;
			while(bSettedInitialDirection == false)
			{
				SetEmptySlot();
				
				Array.Clear(arrayDirections, 0, arrayDirections.Length);
				
				// Reuses the player's direction variables; the player's rotation has already been
				// applied, so overwriting them here affects only this arrow.
				bSettedInitialDirection = SetInitialDirection(ref vecPlayerEuler, ref iPlayerDir);
			}

			vecPos.x = iRandomX * iGridSize;
			vecPos.z = iRandomY * iGridSize;
			
			GridArray[iRandomX,iRandomY] = GridSystemTypes.SLOT_STATUS.OCCUPIED;
			
			// Each arrow is spawned with the rotation that SetInitialDirection chose for its own
			// cell.
			Instantiate(puzzleArrowOnceObj,
				vecPos
				, Quaternion.Euler(vecPlayerEuler));
		}
		
		// Load Tiles
		tileObj = ResourceCenter.instance.getResource(randomLevel.m_sTile, ".prefab");
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		// Runs last because it reads the statuses set by every placement above; vecPos.z restarts
		// for each column so tile positions match the cell formula.
		for(int i = 0; i < iGridWidth ; i++) {
			
			vecPos.z = 0;
			
			for(int j = 0; j < iGridHeight ; j++) {
				
				// Tiles go on cells whose status orders before NOT_WALKABLE in the enum, plus the
				// goal cell.
				if(GridArray[i,j] < GridSystemTypes.SLOT_STATUS.NOT_WALKABLE || GridArray[i,j] == GridSystemTypes.SLOT_STATUS.GOAL) {
					
					Instantiate(tileObj,
							vecPos
							, Quaternion.identity);
				}
				
				vecPos.z += iGridSize;
			}
			
			vecPos.x += iGridSize;
		}
		
		// Load PuzzleGame
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		puzzleGameObj = ResourceCenter.instance.getResource(randomLevel.m_sGameClass, ".prefab");
		
		Instantiate(puzzleGameObj,
			vecPos
			, Quaternion.identity);

		// PuzzleGameF.Instance is read only after the game prefab has been instantiated.
		PuzzleGameF.Instance.m_mapWidth = iGridWidth;
		PuzzleGameF.Instance.m_mapLength = iGridHeight;
		
		// Set only after every placement succeeded, so both create handlers refuse any further
		// build.
		m_Inited = true;

		return true;
	}

	/// <summary>
	/// Runs the same build as CreateSceneFromMessage, but from a RandomLevelInfo that
	/// RandomLevelInfoManager.GetRandomScene returns when the store connects; a null result returns
	/// false. Changes to placement order or rules have to be made in both handlers.
	/// </summary>
	protected bool CreateScene(
		string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX
	)
	{
		if(m_Inited)
			return false;

		Vector3 vecPos;
		Vector3 vecPlayerEuler = new Vector3(0,0,0);
		int iPlayerDir = 0;

		if(RandomLevelInfoManager.instance == null)
			return false;

		RandomLevelInfo randomLevel = RandomLevelInfoManager.instance.GetRandomScene();

		if(randomLevel == null) return false;
		
		iGridWidth = randomLevel.GroundWidth;
		iGridHeight = randomLevel.GroundHeight;
		
		GridArray = new GridSystemTypes.SLOT_STATUS[iGridWidth,iGridHeight];
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		// Load Background
		backgroundObj = ResourceCenter.instance.getResource(randomLevel.Background, ".prefab");
		Instantiate(backgroundObj, vecPos, Quaternion.identity);
		
		// Load Holes
		holeObj = ResourceCenter.instance.getResource(randomLevel.Hole, ".prefab");
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		int iNumHoles = UnityEngine.Random.Range(0, randomLevel.MaxNumHoles+1);
		for(int i = 0; i < iNumHoles; i++) {
			
			SetEmptySlot();
			
			vecPos.x = iRandomX * iGridSize;
			vecPos.z = iRandomY * iGridSize;
			
			GridArray[iRandomX,iRandomY] = GridSystemTypes.SLOT_STATUS.NOT_WALKABLE;
			
			Instantiate(holeObj,
				vecPos
				, Quaternion.identity);
		}
		
		// Load Player
		
		playerObj = ResourceCenter.instance.getResource(randomLevel.Player, ".prefab");
		
		bool bSettedInitialDirection = false;
		
		while(bSettedInitialDirection == false) {
			
			SetEmptySlot();
			
			Array.Clear(arrayDirections, 0, arrayDirections.Length);
			
			bSettedInitialDirection = SetInitialDirection(ref vecPlayerEuler, ref iPlayerDir);
		}
		
		vecPos.x = iRandomX * iGridSize;
		vecPos.z = iRandomY * iGridSize;
		
		GridArray[iRandomX,iRandomY] = GridSystemTypes.SLOT_STATUS.OCCUPIED;
		
		GameObject go = Instantiate(playerObj,
			vecPos
			, Quaternion.identity
			) as GameObject;

		go.transform.eulerAngles = vecPlayerEuler;
		
		startPos = vecPos;
		
		if(iPlayerDir == 0) {
			
			startPos.z += iGridSize;
			
			MotionPlayer.instance.SetDirection(PuzzleDirection.Up);
		} else if(iPlayerDir == 1) {
			
			startPos.x += iGridSize;
			
			MotionPlayer.instance.SetDirection(PuzzleDirection.Right);
		} else if(iPlayerDir == 2) {
			
			startPos.z -= iGridSize;
			
			MotionPlayer.instance.SetDirection(PuzzleDirection.Down);
		} else if(iPlayerDir == 3) {
			
			startPos.x -= iGridSize;
			
			MotionPlayer.instance.SetDirection(PuzzleDirection.Left);
		}

		// Load Goal
		goalObj = ResourceCenter.instance.getResource(randomLevel.Goal, ".prefab");
		
		SetEmptySlot();
		
		vecPos.x = iRandomX * iGridSize;
		vecPos.z = iRandomY * iGridSize;
		
		GridArray[iRandomX,iRandomY] = GridSystemTypes.SLOT_STATUS.GOAL;

		Instantiate(goalObj,
			vecPos
			, Quaternion.identity);
		
		goalPos = vecPos;
		
		// Load BGM
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		BGMObj = ResourceCenter.instance.getResource(randomLevel.BGM, ".prefab");
		
		Instantiate(BGMObj, vecPos, Quaternion.identity);
		
		// Load Stars
		puzzleStarObj = ResourceCenter.instance.getResource(randomLevel.Stars, ".prefab");
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		
		arrayStarPositions = new Vector3[randomLevel.numStars];
		
		for(int i = 0; i < randomLevel.numStars; i++) {
			
			SetEmptySlot();
			
			vecPos.x = iRandomX * iGridSize;
			vecPos.z = iRandomY * iGridSize;
			
			GridArray[iRandomX,iRandomY] = GridSystemTypes.SLOT_STATUS.STAR;
			
			Instantiate(puzzleStarObj,
				vecPos
				, Quaternion.identity);
			
			arrayStarPositions[i] = vecPos;
		}

		// Main camera
		mainCamObj = ResourceCenter.instance.getResource(randomLevel.MainCamera, ".prefab");
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		Instantiate(mainCamObj, vecPos, Quaternion.identity);
		
		// Load Fragiles
		fragileObj = ResourceCenter.instance.getResource(randomLevel.Fragile, ".prefab");
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		int iNumFragiles = UnityEngine.Random.Range(0, randomLevel.MaxNumFragiles+1);
		for(int i = 0; i < iNumFragiles; i++) {
			
			SetEmptySlot();
			
			vecPos.x = iRandomX * iGridSize;
			vecPos.z = iRandomY * iGridSize;
			
			GridArray[iRandomX,iRandomY] = GridSystemTypes.SLOT_STATUS.EXCLUSIVE_OCCUPIED;
			
			Instantiate(fragileObj,
				vecPos
				, Quaternion.identity);
		}
		
		// Load ArrowOnces
		puzzleArrowOnceObj = ResourceCenter.instance.getResource(randomLevel.ArrowOnces, ".prefab");
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		int iNumArrowOnces = UnityEngine.Random.Range(0, randomLevel.MaxNumArrowOnces+1);
		for(int i = 0; i < iNumArrowOnces; i++) {
			
			bSettedInitialDirection = false;
			while(bSettedInitialDirection == false)
			{
				SetEmptySlot();
				
				Array.Clear(arrayDirections, 0, arrayDirections.Length);
				
				bSettedInitialDirection = SetInitialDirection(ref vecPlayerEuler, ref iPlayerDir);
			}

			vecPos.x = iRandomX * iGridSize;
			vecPos.z = iRandomY * iGridSize;
			
			GridArray[iRandomX,iRandomY] = GridSystemTypes.SLOT_STATUS.OCCUPIED;
			
			Instantiate(puzzleArrowOnceObj,
				vecPos
				, Quaternion.Euler(vecPlayerEuler));
		}
		
		// Load Tiles
		tileObj = ResourceCenter.instance.getResource(randomLevel.Tile, ".prefab");
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		for(int i = 0; i < iGridWidth ; i++) {
			
			vecPos.z = 0;
			
			for(int j = 0; j < iGridHeight ; j++) {
				
				if(GridArray[i,j] < GridSystemTypes.SLOT_STATUS.NOT_WALKABLE || GridArray[i,j] == GridSystemTypes.SLOT_STATUS.GOAL) {
					
					Instantiate(tileObj,
							vecPos
							, Quaternion.identity);
				}
				
				vecPos.z += iGridSize;
			}
			
			vecPos.x += iGridSize;
		}
		
		// Load PuzzleGame
		
		vecPos.x = 0;
		vecPos.y = 0;
		vecPos.z = 0;
		
		puzzleGameObj = ResourceCenter.instance.getResource(randomLevel.GameClass, ".prefab");
		
		Instantiate(puzzleGameObj,
			vecPos
			, Quaternion.identity);

		PuzzleGameF.Instance.m_mapWidth = iGridWidth;
		PuzzleGameF.Instance.m_mapLength = iGridHeight;
		
		m_Inited = true;

		return true;
	}
	
	void SetNumGrids() {

		// Each dimension is drawn inclusively, so the defaults give widths and heights from 5 to
		// 7.
		iGridWidth = UnityEngine.Random.Range(iMinGridWidth, iMaxGridWidth + 1);
		iGridHeight = UnityEngine.Random.Range(iMinGridHeight, iMaxGridHeight + 1);
	}
	
	/// <summary>
	/// Picks a cell uniformly in [0, iGridWidth) x [0, iGridHeight) and recurses until it hits an
	/// UNOCCUPIED one, so callers must leave at least one such cell or it never returns. With
	/// maxima of 6 holes, 3 stars, 6 fragiles and 3 arrows, plus the player and the goal, at most
	/// 20 of a 5x5 grid's 25 cells are filled.
	/// </summary>
	void SetEmptySlot() {
		
		iRandomX = UnityEngine.Random.Range(0, iGridWidth);
		iRandomY = UnityEngine.Random.Range(0, iGridHeight);
		
		if(GridArray[iRandomX, iRandomY] != GridSystemTypes.SLOT_STATUS.UNOCCUPIED)
			SetEmptySlot();
	}

	// Update is called once per frame
	void Update () 
	{
	
	}
	
	/// <summary>
	/// Loads the scene named RandomScene through Application.LoadLevel, replacing the current
	/// scene's objects.
	/// </summary>
	static public void ReloadRandomScene () 
	{
		Application.LoadLevel("RandomScene");
	}
	
	void OnGUI() {

	}
	
	void OnApplicationPause(bool pauseStatus) {
		
		if(pauseStatus == true) {}
	}
	
	/// <summary>
	/// Debug.DrawLine lasts one frame, so this must be called every frame to stay visible. The
	/// lines run through cell origins from the first cell to the last, not along cell borders: a
	/// 5x5 grid with size 15 gives five lines at x 0 to 60, each from z 0 to z 60.
	/// </summary>
	public static void DrawGridMap()
	{
		if(GridArray == null)
			return;
		
		Vector3 startPoint;
		startPoint.x = 0;
		startPoint.y = 0;
		startPoint.z = 0;

		Vector3 endPoint;
		endPoint.x = 0;
		endPoint.y = 0;
		endPoint.z = 0;

		for(int i = 0; i < iGridWidth ; i ++)
		{
			startPoint.x = i * iGridSize;
			startPoint.z = 0;
			
			endPoint.x = i * iGridSize;
			endPoint.z = iGridSize * (iGridHeight-1);
			Debug.DrawLine(startPoint, endPoint, Color.blue);
		}
		
		for(int j = 0; j < iGridHeight ; j++)
		{
			startPoint.x = 0;
			startPoint.z = j * iGridSize;
			
			endPoint.x = iGridSize * (iGridWidth-1);
			endPoint.z = j * iGridSize;
			Debug.DrawLine(startPoint, endPoint, Color.blue);
		}
	}
}
