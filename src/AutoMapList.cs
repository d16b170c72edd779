/*
 * Spawns one numbered stage button for each stage of the current chapter, passing this GameObject
 * to EventToUISpawner with StageButtonObject as the template. Each button is moved to a position
 * read from the MapButtonPosList on ChapterList[0], lifted further when that list reports a range
 * for the index, and renamed to the level name of the matching stage. All of this runs once, in
 * Start.
 */
using UnityEngine;

[RequireComponent(typeof(UITable))]
public class AutoMapList : MonoBehaviour
{
    public GameObject StageButtonObject;
    public GameObject[] ChapterList;
	// Use this for initialization
	void Start () 
    {
        string sCurrChapter = string.Empty;
        sCurrChapter = APUIGame.GetCurrChapter();

        // A null chapter info makes Start do nothing, so no buttons appear.
        ChapterInfo chapterInfo = LevelInfoManager.instance.GetChapterInfo(sCurrChapter);
        if(chapterInfo != null)
        {
            for (int i = 0; i < chapterInfo.stageList.Count; i++)
            {
                GameObject lvlBtn = Spawn();
                UILabel btnLabel = lvlBtn.GetComponentInChildren<UILabel>();
                if (btnLabel != null)
                {
                    // Labels are 1-based: the stage at index 0 shows "1".
                    btnLabel.text = (i + 1).ToString();
                }

                // Only the first ChapterList entry is read, and it is read again for every stage.
                MapButtonPosList buttonList = ChapterList[0].GetComponent<MapButtonPosList>();
                if (buttonList)
                {
                    Transform bgPos = buttonList.GetTransform(i);
                    // The world position is copied from the slot first, so the offset below is
                    // added on top of it.
                    lvlBtn.transform.transform.position = bgPos.position;

                    int iRange = buttonList.IsInRange(i);
                    if (iRange > 0)
                    {
                        Vector3 vPos = lvlBtn.transform.localPosition;
                        // Each range step lifts the button 120 local units; for example, iRange 2
                        // raises y by 240.
                        vPos.y += iRange * 120;
                        lvlBtn.transform.localPosition = vPos;
                    }

                    // Stage IDs are taken to be index + 1. If no stage has that ID, the button's
                    // name becomes an empty string.
                    lvlBtn.name = GetLevelNameByStageID((i + 1), chapterInfo);
                }

            }
        }
	
	}

    /// <summary>
    /// Scans every stage without stopping early, so the last stage with a matching Stage value
    /// wins. Returns string.Empty when none matches.
    /// </summary>
    string GetLevelNameByStageID(int id, ChapterInfo cpinfo)
    {
        string sLevelID = string.Empty;
        for (int i = 0; i < cpinfo.stageList.Count; i++)
        {
            if (cpinfo.stageList[i].Stage == id)
            {
                sLevelID = cpinfo.stageList[i].LevelName;
            }
        }
        
        return sLevelID;
    }

	// Update is called once per frame
	void Update () 
    {
	
	}

    GameObject GetCurrCamObj()
    {
        GameObject ret = null;
        ret = gameObject;

        return ret;
    }

    GameObject Spawn()
    {
        GameObject nTmp = EventToUISpawner.SpawnUI(StageButtonObject, gameObject, null, null, null, false);

        return nTmp;
    }
}
