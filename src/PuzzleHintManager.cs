/*
 * Keeps the shared hintUsed flag for a puzzle stage and drives hint box visibility by broadcasting
 * ActivateHintBox. Awake registers the first instance and subscribes to GamePlayGo and ItemHint;
 * Start counts hint answers and restores the flag from the save slot; ItemHint marks the hint used
 * and saves it, while GamePlayGo hides the boxes.
 */
using UnityEngine;

public class PuzzleHintManager : MonoBehaviour
{
    public static PuzzleHintManager instance;

    /// <summary>
    /// Static, so it is shared by all instances; true also stands for a stage that has no hints.
    /// </summary>
    public static bool hintUsed = true;

    int m_answerSize;

    void Awake()
    {
		if(instance == null)
            instance = this;
        else
            Destroy(this);

        Telmeno.EventManager.AddEventListener(gameObject, "GamePlayGo", new Telmeno.ParamEventDelegate(EventPuzzleStart));
        Telmeno.EventManager.AddEventListener(gameObject, "ItemHint", new Telmeno.ParamEventDelegate(EventItemHint));
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }

        Telmeno.EventManager.RemoveEventListener(gameObject, "GamePlayGo", new Telmeno.ParamEventDelegate(EventPuzzleStart));
        Telmeno.EventManager.RemoveEventListener(gameObject, "ItemHint", new Telmeno.ParamEventDelegate(EventItemHint));
    }

    void Start()
    {
        // Each child counts as one hint answer; with none, every object tagged Hintbox in the
        // scene is moved under this one and the children are counted again.
        m_answerSize = transform.childCount;

        // 자식다수 하위 자기꺼를 부모로
        if(m_answerSize == 0)
        {
            GameObject[] subChild = GameObject.FindGameObjectsWithTag("Hintbox");
            foreach (GameObject tr in subChild)
            {
                tr.transform.parent = transform;
            }
            m_answerSize = transform.childCount;
        }

        // 힌트 있을때만
        if (m_answerSize > 0)
        {
            PuzzleGameF puzzle = PuzzleGameF.Instance;

            bool isRecStage = false;
            if(puzzle != null)
            {
                isRecStage = puzzle.isRevertStage;
            }

            bool isRecUseHint = false;
            if (isRecStage == true)
            {
                // Only a revert stage restores the flag; otherwise hints start unused. A missing
                // entry yields 0, which is checked before parsing because bool.Parse rejects it.
                string usedHintString = SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "UseHint", 0).ToString();

                if (usedHintString != "0" && bool.Parse(usedHintString) == true)
                    isRecUseHint = true;
            }

            hintUsed = isRecUseHint;

            // 힌트 컨트롤..
            Telmeno.EventManager.Broadcast("ActivateHintBox", gameObject, hintUsed);
        }
        else // 힌트 없을때
        {
            hintUsed = true;
        }
    }

    bool EventPuzzleStart(string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX)
    {
        // 힌트 즉시 삭제
        Telmeno.EventManager.Broadcast("ActivateHintBox", gameObject, false);

        return true;
    }

    bool EventItemHint(string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX)
    {
        hintUsed = true;
        // Saving "True" under UseHint lets Start restore the used state when this stage is resumed
        // as a revert stage.
        SaveSlot.instance.SaveData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "True", "UseHint");

        // 힌트 즉시
        Telmeno.EventManager.Broadcast("ActivateHintBox", gameObject, true);

        return true;
    }

}
