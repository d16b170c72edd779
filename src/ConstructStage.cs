/*
 * Builds a puzzle stage at runtime from level data that arrives by event: either a level object
 * passed in the event's extra parameters, or a JSON record read from the save slot. Each builder
 * spawns background prefabs with their stored transforms, optional music and camera prefabs, and
 * one object per slot record of type 8, placed on its grid cell with one of four facings. It then
 * hands the map size and arrow amounts to PuzzleGameF. Prefabs are cached by path, and every
 * spawned instance is tracked so OnDestroy can destroy them. Grid size, cell array and cell length
 * are static, so DrawGridMap and other code share them, and m_Inited makes every builder refuse
 * after one build has finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ConstructStage : MonoBehaviour
{
    /// <summary>
    /// Reallocated as [width, height] by each builder before its slot loop. Within this class,
    /// cells are only read: by the parameterless SetEmptySlot, and by DrawGridMap, which draws
    /// nothing while this is still null.
    /// </summary>
    public static GridSystemTypes.SLOT_STATUS[,] GridArray;
    /// <summary>
    /// Output of the SetEmptySlot overloads; builders read them right after the call to turn a cell
    /// into a world position.
    /// </summary>
    private int iRandomX, iRandomY;
    private int[] arrayDirections = new int[4];
    /// <summary>
    /// Inclusive bounds for SetNumGrids; its +1 makes the max reachable, because Random.Range's int
    /// overload excludes its upper bound.
    /// </summary>
    public int iMinGridWidth = 5;
    public int iMinGridHeight = 5;
    public int iMaxGridWidth = 7;
    public int iMaxGridHeight = 7;
    public int iMaxNumHoles = 6;
    public int iMaxNumFragiles = 6;
    public int iMaxNumArrowOnces = 3;
    public int iMaxNumEmpties = 6;
    /// <summary>
    /// Indexed by a portal's group number; a group outside this array leaves the prefab's own
    /// portal color.
    /// </summary>
    public Color[] m_portalColors;


    //------
    public static int iGridWidth = 5;  //grid width
    public static int iGridHeight = 5; //grid height

    /// <summary>
    /// World position is cell index times this length, so column 2, row 3 spawns at (30, 0, 45).
    /// </summary>
    public static int iGridSize = 15; //Length of a Grid
    public static int iNumStars = 3; //Default number of stars
    public static Vector3 startPos;
    public static Vector3 goalPos;
    public static Vector3[] arrayStarPositions;

    /// <summary>
    /// Set only at the very end of a successful build. An early return or a thrown parse error
    /// leaves it false. Nothing here clears it, so later build events on this component return
    /// false.
    /// </summary>
    bool m_Inited;

    /// <summary>
    /// Keyed by the "Prefabs/"-prefixed path, so a name used for many slots loads once. Only
    /// successful loads are stored, so a missing prefab is requested again on every use.
    /// </summary>
    Dictionary<string, Object> assetLoadList;
    /// <summary>
    /// Holds every instance created through LoadPrefabAndCreateObject, so OnDestroy can remove them
    /// all.
    /// </summary>
    List<GameObject> objectLoadList;

    void Awake()
    {
        // Runs before the listeners register, so the cache and instance list exist before any
        // build event can arrive.
        Init();

        // Four events route to the scene builders; the last two turn game outcomes into
        // random-stage broadcasts.
        Telmeno.EventManager.AddEventListener(gameObject, "ConstructTestSceneFromMessage", CreateTestSceneFromMessage);
        Telmeno.EventManager.AddEventListener(gameObject, "ConstructTestSceneFromSaveSlot", CreateTestSceneFromSaveSlot);
        Telmeno.EventManager.AddEventListener(gameObject, "ConstructSceneFromSaveSlot", CreateSceneFromSaveSlot);
        Telmeno.EventManager.AddEventListener(gameObject, "ConstructSceneFromCSV", CreateSceneFromCSV);
        Telmeno.EventManager.AddEventListener(gameObject, "PuzzleGameVictory", EventPuzzleGameVictory);
        Telmeno.EventManager.AddEventListener(gameObject, "OnPlayerDead", EventOnPlayerDead);
    }

	/// <summary>
	/// Removes the same six listeners Awake added, so the event manager stops calling into a
	/// destroyed component.
	/// </summary>
	void OnDestroy() 
    {
        //in the case that the gameObject will not destroy
        Telmeno.EventManager.RemoveEventListener(gameObject, "ConstructTestSceneFromMessage", CreateTestSceneFromMessage);
        Telmeno.EventManager.RemoveEventListener(gameObject, "ConstructTestSceneFromSaveSlot", CreateTestSceneFromSaveSlot);
        Telmeno.EventManager.RemoveEventListener(gameObject, "ConstructSceneFromSaveSlot", CreateSceneFromSaveSlot);
        Telmeno.EventManager.RemoveEventListener(gameObject, "ConstructSceneFromCSV", CreateSceneFromCSV);
        Telmeno.EventManager.RemoveEventListener(gameObject, "PuzzleGameVictory", EventPuzzleGameVictory);
        Telmeno.EventManager.RemoveEventListener(gameObject, "OnPlayerDead", EventOnPlayerDead);

        // Instances are destroyed before the unload below, so the prefab assets they used can
        // count as unused.
        foreach (GameObject obj in objectLoadList)
        {
            DestroyObject(obj);
        }

        assetLoadList.Clear();
        // Clearing the cache first drops this class's references to the loaded prefabs, letting
        // Unity free them here.
        Resources.UnloadUnusedAssets();

        if (null != objectLoadList)
        {
            objectLoadList.Clear();
        }

        if (null != assetLoadList)
        {
            assetLoadList.Clear();
        }

	}

    /// <summary>
    /// Re-broadcasts a victory as RandomStageNextLevel with fixed arguments; the incoming
    /// parameters are ignored.
    /// </summary>
    private bool EventPuzzleGameVictory(string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX)
    {
        Telmeno.EventManager.Broadcast("RandomStageNextLevel", null, true, string.Empty, null, Vector2.zero);
        return true;
    }

    /// <summary>
    /// Re-broadcasts a player death as RandomStageEnd with fixed arguments; the incoming parameters
    /// are ignored.
    /// </summary>
    private bool EventOnPlayerDead(string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX)
    {
        Telmeno.EventManager.Broadcast("RandomStageEnd", null, true, string.Empty, null, Vector2.zero);
        return true;
    }

    private void Init()
    {
        assetLoadList = new Dictionary<string, Object>();
        objectLoadList = new List<GameObject>();
    }

    /// <summary>
    /// Prefixes the name with "Prefabs/", takes the prefab from the cache or loads it through
    /// ResourceCenter with a ".prefab" extension, then instantiates it at pos and objectAngle and
    /// records the instance. For example, "Wolf" is cached under "Prefabs/Wolf". Returns null when
    /// the prefab cannot be found or the instance cannot be created, and callers must check for
    /// that.
    /// </summary>
    private GameObject LoadPrefabAndCreateObject(string prefabName, Vector3 pos, Quaternion objectAngle, bool setTransform = false)
    {
        GameObject retObject = null;
        GameObject newObject = null;

        prefabName = "Prefabs/" + prefabName;

        if (assetLoadList.ContainsKey(prefabName))
        {
            retObject = (GameObject)assetLoadList[prefabName];
        }
        else
        {
            retObject = (GameObject)ResourceCenter.instance.getResource(prefabName, ".prefab");
            if (retObject)
            {
                assetLoadList.Add(prefabName, retObject);
            }
        }

        if (retObject)
        {
            newObject = Instantiate(retObject, pos, objectAngle) as GameObject;
            if (newObject)
            {
                objectLoadList.Add(newObject);

                // When true, the prefab's own local position, rotation and scale replace pos and
                // objectAngle; every call in this class passes false.
                if (setTransform)
                {
                    newObject.transform.localPosition = retObject.transform.localPosition;
                    newObject.transform.localRotation = retObject.transform.localRotation;
                    newObject.transform.localScale = retObject.transform.localScale;
                }
            }
        }

        return newObject;
    }

    /// <summary>
    /// Takes a DLevel from the first extra parameter and returns false if the stage is already
    /// built or that value is not a DLevel. Build order: grid size, backgrounds, music, camera,
    /// slot objects, then the game class. Unlike the save-slot builders, it loads music and camera
    /// without a presence check, reads SpecialData for every slot, and logs slot prefabs it cannot
    /// find.
    /// </summary>
    bool CreateTestSceneFromMessage(string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX)
    {
        DLevel pLevel = paramEX[0] as DLevel;

        if (m_Inited == true)
        {
            return false;
        }

        if (pLevel == null)
        {
            return false;
        }

        iGridWidth = pLevel.GroundWidth;
        iGridHeight = pLevel.GroundHeight;
        // Allocated from the level's ground size before any slot is placed, so SetEmptySlot(int)
        // decodes indices against the new width.
        GridArray = new GridSystemTypes.SLOT_STATUS[iGridWidth, iGridHeight];

        Vector3 objectPosition;
        objectPosition.x = 0;
        objectPosition.y = 0;
        objectPosition.z = 0;

        //start to create the scene
        int arrayIndex = 0;

        ArrayList backgroundArray = pLevel.Backgrounds;
        Vector3 setPos;

        Dictionary<string, object> node = null;

        GameObject newBG = null;
        // Each node is a dictionary with assetName and nine numeric strings: TX..TZ for position,
        // RX..RZ for Euler angles, SX..SZ for scale. A missing key or non-numeric value throws and
        // stops the build partway, leaving m_Inited false.
        foreach (object item in backgroundArray)
        {
            node = (Dictionary<string, object>)item;

            newBG = LoadPrefabAndCreateObject(node["assetName"].ToString(), objectPosition, Quaternion.identity, false);
            if (newBG != null)
            {
                setPos.x = float.Parse(node["TX"].ToString());
                setPos.y = float.Parse(node["TY"].ToString());
                setPos.z = float.Parse(node["TZ"].ToString());
                newBG.transform.localPosition = setPos;

                setPos.x = float.Parse(node["RX"].ToString());
                setPos.y = float.Parse(node["RY"].ToString());
                setPos.z = float.Parse(node["RZ"].ToString());
                newBG.transform.eulerAngles = setPos;

                setPos.x = float.Parse(node["SX"].ToString());
                setPos.y = float.Parse(node["SY"].ToString());
                setPos.z = float.Parse(node["SZ"].ToString());
                newBG.transform.localScale = setPos;
            }
        }


        objectPosition.x = 0;
        objectPosition.y = 0;
        objectPosition.z = 0;

        //create a BGM Audio Source
        LoadPrefabAndCreateObject(pLevel.BGM, objectPosition, Quaternion.identity, false); ;

        objectPosition.x = 0;
        objectPosition.y = 0;
        objectPosition.z = 0;

        //create a Main Camera 
        LoadPrefabAndCreateObject(pLevel.MainCamera, objectPosition, Quaternion.identity, false); ;

        objectPosition.x = 0;
        objectPosition.y = 0;
        objectPosition.z = 0;

        int tileIndex = 0;
        int specialData = 0;
        int spaceType = 0;
        Vector3 objectAngle = new Vector3(0, 0, 0);

        int numShuffle = 0;
        // SlotStatus, TileIndex, SpecialData, Dir and Others are parallel lists read at the same
        // arrayIndex. That index advances for every record, including ones that spawn nothing, so
        // the lists stay aligned.
        foreach (object item in pLevel.SlotStatus)
        {
            spaceType = int.Parse(item.ToString());

            tileIndex = int.Parse(pLevel.TileIndex[arrayIndex].ToString());

            specialData = int.Parse(pLevel.SpecialData[arrayIndex].ToString());

            // Records with any other slot type spawn nothing in this loop.
            if (spaceType == 8)
            {
                // The index overload always returns true and decodes the row-major cell: with
                // width 5, tileIndex 13 gives column 3, row 2, which places the object at world
                // (45, 0, 30).
                if (SetEmptySlot(tileIndex) == true)
                {
                    objectPosition.x = iRandomX * iGridSize;
                    objectPosition.z = iRandomY * iGridSize;

                    // Dir 0 to 3 maps to 0, 90, 180 or 270 degrees about Y. Any other value keeps
                    // the angle of the previous spawned slot, starting from zero.
                    if (int.Parse(pLevel.Dir[arrayIndex].ToString()) == 0)
                    {
                        objectAngle = new Vector3(0, 0, 0);
                    }
                    else if (int.Parse(pLevel.Dir[arrayIndex].ToString()) == 1)
                    {
                        objectAngle = new Vector3(0, 90, 0);
                    }
                    else if (int.Parse(pLevel.Dir[arrayIndex].ToString()) == 2)
                    {
                        objectAngle = new Vector3(0, 180, 0);
                    }
                    else if (int.Parse(pLevel.Dir[arrayIndex].ToString()) == 3)
                    {
                        objectAngle = new Vector3(0, 270, 0);
                    }

                    // Others holds the prefab name for this slot.
                    GameObject newObject = LoadPrefabAndCreateObject(pLevel.Others[arrayIndex].ToString(), objectPosition, Quaternion.Euler(objectAngle), false);
                    if (newObject != null)
                    {
                        // Objects with MotionPathWolf receive this slot's special data through
                        // SetPathVertexToGrid.
                        MotionPathWolf tempRotateFollower = newObject.GetComponent<MotionPathWolf>();
                        if (tempRotateFollower != null)
                        {
                            tempRotateFollower.SetPathVertexToGrid(specialData);
                        }

                        // A portal takes the special data as its group, and takes a color only
                        // when that group indexes m_portalColors; for example, group 5 with four
                        // colors keeps the prefab's color.
                        PuzzlePortal tempPortalSender = newObject.GetComponent<PuzzlePortal>();
                        if (tempPortalSender != null)
                        {
                            tempPortalSender.m_portalGroup = specialData;
                            if (specialData >= 0 && specialData < m_portalColors.Length)
                            {
                                tempPortalSender.m_portalColor = m_portalColors[specialData];
                            }
                        }

                    }
                    else
                    {
                        // A missing slot prefab is logged and skipped; the loop continues with the
                        // next record.
                        Debug.LogError("Missing Prefab: " + pLevel.Others[arrayIndex].ToString());
                    }

                }
            }

            arrayIndex += 1;
        }

        objectPosition.x = 0;
        objectPosition.y = 0;
        objectPosition.z = 0;
        //create the game class
        LoadPrefabAndCreateObject(pLevel.GameClass, objectPosition, Quaternion.identity, false);
        // PuzzleGameF gets the ground height as m_mapLength. These values are set right after the
        // game-class prefab is instantiated.
        PuzzleGameF.Instance.m_mapWidth = iGridWidth;
        PuzzleGameF.Instance.m_mapLength = iGridHeight;
        PuzzleGameF.Instance.SetArrowAmount(pLevel.ArrowAmount);

        // Reached only after every step above succeeds.
        m_Inited = true;
        return true;
    }

    /// <summary>
    /// Looks up the stage named by paramString in EXTRA_STAGE_LIST, turns the stored value into a
    /// string and parses it as JSON. Returns false when nothing is stored, the JSON is not an
    /// object, or a stage is already built; the data is checked before m_Inited. Backgrounds, BGM
    /// and MainCamera are optional keys, and every other key read here must be present or the
    /// dictionary indexer throws.
    /// </summary>
    bool CreateTestSceneFromSaveSlot(string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX)
    {
        object stageDataRaw = SaveSlot.instance.GetData(SaveSlot.savetype.EXTRA_STAGE_LIST, paramString, 0);
        Dictionary<string, object> stageData = null;

        if (null != stageDataRaw)
        {
            stageData = fastJSON.JSON.Instance.Parse(stageDataRaw.ToString()) as Dictionary<string, object>;
        }
        else
        {
            return false;
        }

        if (null == stageData)
        {
            return false;
        }

        if (m_Inited == true)
        {
            return false;
        }

        Vector3 objectPosition;
        // JSON numbers arrive as objects; ToString followed by int.Parse turns them into ints
        // whatever numeric type the parser produced.
        iGridWidth = int.Parse(stageData["GroundWidth"].ToString());
        iGridHeight = int.Parse(stageData["GroundHeight"].ToString());
        GridArray = new GridSystemTypes.SLOT_STATUS[iGridWidth, iGridHeight];

        objectPosition.x = 0;
        objectPosition.y = 0;
        objectPosition.z = 0;

        //start to create the scene
        int arrayIndex = 0;

        if (stageData.ContainsKey("Backgrounds"))
        {
            ArrayList backgroundArray = (ArrayList)stageData["Backgrounds"];

            Dictionary<string, object> node = null;
            Vector3 setPos;

            GameObject newBG = null;
            foreach (object item in backgroundArray)
            {
                node = (Dictionary<string, object>)item;

                newBG = LoadPrefabAndCreateObject(node["assetName"].ToString(), objectPosition, Quaternion.identity, false);
                if (newBG != null)
                {
                    setPos.x = float.Parse(node["TX"].ToString());
                    setPos.y = float.Parse(node["TY"].ToString());
                    setPos.z = float.Parse(node["TZ"].ToString());
                    newBG.transform.localPosition = setPos;

                    setPos.x = float.Parse(node["RX"].ToString());
                    setPos.y = float.Parse(node["RY"].ToString());
                    setPos.z = float.Parse(node["RZ"].ToString());
                    newBG.transform.eulerAngles = setPos;

                    setPos.x = float.Parse(node["SX"].ToString());
                    setPos.y = float.Parse(node["SY"].ToString());
                    setPos.z = float.Parse(node["SZ"].ToString());
                    newBG.transform.localScale = setPos;
                }
            }
        }


        objectPosition.x = 0;
        objectPosition.y = 0;
        objectPosition.z = 0;
        //create a BGM Audio Source
        if (stageData.ContainsKey("BGM"))
        {
            LoadPrefabAndCreateObject(stageData["BGM"].ToString(), objectPosition, Quaternion.identity, false);
        }

        objectPosition.x = 0;
        objectPosition.y = 0;
        objectPosition.z = 0;
        //create a Main Camera 
        if (stageData.ContainsKey("MainCamera"))
        {
            LoadPrefabAndCreateObject(stageData["MainCamera"].ToString(), objectPosition, Quaternion.identity, false);
        }

        objectPosition.x = 0;
        objectPosition.y = 0;
        objectPosition.z = 0;

        int tileIndex = 0;
        int specialData = 0;
        int spaceType = 0;
        Vector3 objectAngle = new Vector3(0, 0, 0);

        int numShuffle = 0;

        // These lists must be at least as long as SlotStatus, or indexing them at arrayIndex
        // throws.
        ArrayList slotStatusArray = (ArrayList)stageData["SlotStatus"];
        ArrayList tileIndexArray = (ArrayList)stageData["TileIndex"];
        ArrayList specialDataArray = (ArrayList)stageData["SpecialData"];
        ArrayList dirArray = (ArrayList)stageData["Dir"];
        ArrayList othersArray = (ArrayList)stageData["Others"];

        foreach (object item in slotStatusArray)
        {
            spaceType = int.Parse(item.ToString());

            tileIndex = int.Parse(tileIndexArray[arrayIndex].ToString());

            if (spaceType == 8)
            {
                if (SetEmptySlot(tileIndex) == true)
                {
                    objectPosition.x = iRandomX * iGridSize;
                    objectPosition.z = iRandomY * iGridSize;

                    if (int.Parse(dirArray[arrayIndex].ToString()) == 0)
                    {
                        objectAngle = new Vector3(0, 0, 0);
                    }
                    else if (int.Parse(dirArray[arrayIndex].ToString()) == 1)
                    {
                        objectAngle = new Vector3(0, 90, 0);
                    }
                    else if (int.Parse(dirArray[arrayIndex].ToString()) == 2)
                    {
                        objectAngle = new Vector3(0, 180, 0);
                    }
                    else if (int.Parse(dirArray[arrayIndex].ToString()) == 3)
                    {
                        objectAngle = new Vector3(0, 270, 0);
                    }

                    GameObject newObject = LoadPrefabAndCreateObject(othersArray[arrayIndex].ToString(), objectPosition, Quaternion.Euler(objectAngle), false);
                    if (newObject != null)
                    {
                        MotionPathWolf tempRotateFollower = newObject.GetComponent<MotionPathWolf>();
                        if (tempRotateFollower != null)
                        {
                            // SpecialData is parsed only when the spawned object has
                            // MotionPathWolf or PuzzlePortal, so other slots may hold any value
                            // there.
                            tempRotateFollower.SetPathVertexToGrid(int.Parse(specialDataArray[arrayIndex].ToString()));
                        }

                        PuzzlePortal tempPortalSender = newObject.GetComponent<PuzzlePortal>();
                        if (tempPortalSender != null)
                        {
                            int group = int.Parse(specialDataArray[arrayIndex].ToString());
                            tempPortalSender.m_portalGroup = group;
                            if (group >= 0 && group < m_portalColors.Length)
                            {
                                tempPortalSender.m_portalColor = m_portalColors[group];
                            }
                        }


                    }
                }
            }

            arrayIndex += 1;
        }

        objectPosition.x = 0;
        objectPosition.y = 0;
        objectPosition.z = 0;
        //create the game class
        LoadPrefabAndCreateObject(stageData["GameClass"].ToString(), objectPosition, Quaternion.identity, false);
        PuzzleGameF.Instance.m_mapWidth = iGridWidth;
        PuzzleGameF.Instance.m_mapLength = iGridHeight;

        // Arrow amounts go to SetArrowAmount as the parsed list, without conversion.
        ArrayList arrowAmounts = (ArrayList)stageData["ArrowAmount"];
        PuzzleGameF.Instance.SetArrowAmount(arrowAmounts);
        m_Inited = true;
        return true;
    }

    /// <summary>
    /// Same reading and checks as CreateTestSceneFromSaveSlot, but the stage key comes from
    /// GlobalValue.currExtraStage and the event's string is ignored. The game class is instantiated
    /// and given the map size before any background or slot object, and arrow amounts are set only
    /// at the end.
    /// </summary>
    bool CreateSceneFromSaveSlot(string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX)
    {
        object stageDataRaw = SaveSlot.instance.GetData(SaveSlot.savetype.EXTRA_STAGE_LIST, GlobalValue.currExtraStage, 0);
        Dictionary<string, object> stageData = null;

        if (null != stageDataRaw)
        {
            stageData = fastJSON.JSON.Instance.Parse(stageDataRaw.ToString()) as Dictionary<string, object>;
        }
        else
        {
            return false;
        }

        if (null == stageData)
        {
            return false;
        }

        if (m_Inited == true)
        {
            return false;
        }

        Vector3 objectPosition;
        iGridWidth = int.Parse(stageData["GroundWidth"].ToString());
        iGridHeight = int.Parse(stageData["GroundHeight"].ToString());

        objectPosition.x = 0;
        objectPosition.y = 0;
        objectPosition.z = 0;
        //create the game class
        LoadPrefabAndCreateObject(stageData["GameClass"].ToString(), objectPosition, Quaternion.identity, false);
        PuzzleGameF.Instance.m_mapWidth = iGridWidth;
        PuzzleGameF.Instance.m_mapLength = iGridHeight;

        // Allocated after PuzzleGameF is configured, but still before the slot loop that decodes
        // indices against the new width.
        GridArray = new GridSystemTypes.SLOT_STATUS[iGridWidth, iGridHeight];

        objectPosition.x = 0;
        objectPosition.y = 0;
        objectPosition.z = 0;

        //start to create the scene
        int arrayIndex = 0;

        if (stageData.ContainsKey("Backgrounds"))
        {
            ArrayList backgroundArray = (ArrayList)stageData["Backgrounds"];

            Dictionary<string, object> node = null;
            Vector3 setPos;

            GameObject newBG = null;
            foreach (object item in backgroundArray)
            {
                node = (Dictionary<string, object>)item;

                newBG = LoadPrefabAndCreateObject(node["assetName"].ToString(), objectPosition, Quaternion.identity, false);
                if (newBG != null)
                {
                    setPos.x = float.Parse(node["TX"].ToString());
                    setPos.y = float.Parse(node["TY"].ToString());
                    setPos.z = float.Parse(node["TZ"].ToString());
                    newBG.transform.localPosition = setPos;

                    setPos.x = float.Parse(node["RX"].ToString());
                    setPos.y = float.Parse(node["RY"].ToString());
                    setPos.z = float.Parse(node["RZ"].ToString());
                    newBG.transform.eulerAngles = setPos;

                    setPos.x = float.Parse(node["SX"].ToString());
                    setPos.y = float.Parse(node["SY"].ToString());
                    setPos.z = float.Parse(node["SZ"].ToString());
                    newBG.transform.localScale = setPos;
                }
            }
        }


        objectPosition.x = 0;
        objectPosition.y = 0;
        objectPosition.z = 0;
        //create a BGM Audio Source
        if (stageData.ContainsKey("BGM"))
        {
            LoadPrefabAndCreateObject(stageData["BGM"].ToString(), objectPosition, Quaternion.identity, false);
        }

        objectPosition.x = 0;
        objectPosition.y = 0;
        objectPosition.z = 0;
        //create a Main Camera 
        if (stageData.ContainsKey("MainCamera"))
        {
            LoadPrefabAndCreateObject(stageData["MainCamera"].ToString(), objectPosition, Quaternion.identity, false);
        }

        objectPosition.x = 0;
        objectPosition.y = 0;
        objectPosition.z = 0;

        int tileIndex = 0;
        int specialData = 0;
        int spaceType = 0;
        Vector3 objectAngle = new Vector3(0, 0, 0);

        int numShuffle = 0;

        ArrayList slotStatusArray = (ArrayList)stageData["SlotStatus"];
        ArrayList tileIndexArray = (ArrayList)stageData["TileIndex"];
        ArrayList specialDataArray = (ArrayList)stageData["SpecialData"];
        ArrayList dirArray = (ArrayList)stageData["Dir"];
        ArrayList othersArray = (ArrayList)stageData["Others"];

        foreach (object item in slotStatusArray)
        {
            spaceType = int.Parse(item.ToString());

            tileIndex = int.Parse(tileIndexArray[arrayIndex].ToString());

            if (spaceType == 8)
            {
                if (SetEmptySlot(tileIndex) == true)
                {
                    objectPosition.x = iRandomX * iGridSize;
                    objectPosition.z = iRandomY * iGridSize;

                    if (int.Parse(dirArray[arrayIndex].ToString()) == 0)
                    {
                        objectAngle = new Vector3(0, 0, 0);
                    }
                    else if (int.Parse(dirArray[arrayIndex].ToString()) == 1)
                    {
                        objectAngle = new Vector3(0, 90, 0);
                    }
                    else if (int.Parse(dirArray[arrayIndex].ToString()) == 2)
                    {
                        objectAngle = new Vector3(0, 180, 0);
                    }
                    else if (int.Parse(dirArray[arrayIndex].ToString()) == 3)
                    {
                        objectAngle = new Vector3(0, 270, 0);
                    }

                    GameObject newObject = LoadPrefabAndCreateObject(othersArray[arrayIndex].ToString(), objectPosition, Quaternion.Euler(objectAngle), false);
                    if (newObject != null)
                    {
                        MotionPathWolf tempRotateFollower = newObject.GetComponent<MotionPathWolf>();
                        if (tempRotateFollower != null)
                        {
                            tempRotateFollower.SetPathVertexToGrid(int.Parse(specialDataArray[arrayIndex].ToString()));
                        }

                        PuzzlePortal tempPortalSender = newObject.GetComponent<PuzzlePortal>();
                        if (tempPortalSender != null)
                        {
                            int group = int.Parse(specialDataArray[arrayIndex].ToString());
                            tempPortalSender.m_portalGroup = group;
                            if (group >= 0 && group < m_portalColors.Length)
                            {
                                tempPortalSender.m_portalColor = m_portalColors[group];
                            }
                        }
                    }
                }
            }

            arrayIndex += 1;
        }

        ArrayList arrowAmounts = (ArrayList)stageData["ArrowAmount"];
        PuzzleGameF.Instance.SetArrowAmount(arrowAmounts);
        m_Inited = true;
        return true;
    }

    /// <summary>
    /// Builds nothing and leaves m_Inited unchanged, yet reports true.
    /// </summary>
    bool CreateSceneFromCSV(string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX)
    {
        return true;
    }

    /// <summary>
    /// Picks a random size within the inclusive bounds; min 5 and max 7 can yield 5, 6 or 7 on each
    /// axis.
    /// </summary>
    void SetNumGrids()
    {
        iGridWidth = Random.Range(iMinGridWidth, iMaxGridWidth + 1);
        iGridHeight = Random.Range(iMinGridHeight, iMaxGridHeight + 1);
    }

    /// <summary>
    /// Draws random cells and recurses until it finds one whose GridArray value equals 0, the
    /// enum's default. GridArray must already be allocated to at least the current width and
    /// height.
    /// </summary>
    void SetEmptySlot()
    {
        iRandomX = Random.Range(0, iGridWidth);
        iRandomY = Random.Range(0, iGridHeight);

        //recursively find a free spot :(
        if (GridArray[iRandomX, iRandomY] != 0)
        {
            SetEmptySlot();
        }
    }

    /// <summary>
    /// Decodes a row-major index into column and row without any bounds check, and always returns
    /// true. For width 5, index 13 gives column 3, row 2. iGridWidth must be nonzero.
    /// </summary>
    bool SetEmptySlot(int iIndex)
    {
        iRandomX = iIndex % iGridWidth;
        iRandomY = iIndex / iGridWidth;

        return true;
    }

    //reload this scene again, e.g. we are going to reset the level
	public static void ReloadRandomScene()
	{
		Application.LoadLevel("RandomScene");
	}

    void Update()
    {
    }

	void OnGUI()
	{
	}

    void OnApplicationPause(bool pauseStatus) 
    {
        if (pauseStatus)
        {
        }
    }

    /// <summary>
    /// Draws debug lines in the XZ plane at y 0 through cell positions, not cell borders. A 5 by 5
    /// grid gives five vertical lines at x 0, 15, 30, 45 and 60, each running from z 0 to 60, and
    /// five matching horizontal lines. Debug.DrawLine lines show only in the Scene view, so this
    /// must be called again each frame to stay visible.
    /// </summary>
    public static void DrawGridMap()
    {
        if (GridArray == null)
        {
            return;
        }
        Vector3 lineStart;
        lineStart.x = 0;
        lineStart.y = 0;
        lineStart.z = 0;

        Vector3 lineEnd;
        lineEnd.x = 0;
        lineEnd.y = 0;
        lineEnd.z = 0;

        //Find the Vertical lines
        for (int i = 0; i < ConstructStage.iGridWidth; i++)
        {
            lineStart.x = i * ConstructStage.iGridSize;
            lineStart.z = 0;

            lineEnd.x = i * ConstructStage.iGridSize;
            lineEnd.z = ConstructStage.iGridSize * (ConstructStage.iGridHeight - 1);

            Debug.DrawLine(lineStart, lineEnd, Color.blue);
        }

        //draw the horizontal lines
        for (int i = 0; i < ConstructStage.iGridHeight; i++)
        {
            lineStart.x = 0;
            lineStart.z = i * ConstructStage.iGridSize;

            lineEnd.x = ConstructStage.iGridSize * (ConstructStage.iGridWidth - 1);
            lineEnd.z = i * ConstructStage.iGridSize;

            Debug.DrawLine(lineStart, lineEnd, Color.blue);
        }
    }

}
