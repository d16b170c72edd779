using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

public class ChapterUnlockManager : MonoBehaviour
{

    // Use this for initialization
    void Awake()
    {
    }
    /// <summary>
    /// 在MainMenu確認換回時呼叫，開啟場景時去呼叫action 改變圖片
    /// 因為 event 必須在場景開啟時MonoBehavior.Awake()時註冊
    /// 采用廣撥方式：將所有朋友圖片都設置一遍，保證秒數快的先顯示。
    /// </summary>
    void Start()
    {
        // Serialized without null values only so the unlock data can be logged.
        Dictionary<string, object> aData = SaveSlot.instance.GetUnlockChapterFBIDs();
        JSONParamters jp = new JSONParamters();
        jp.SerializeNullValues = false;
        string s = JSON.Instance.ToJSON(aData, jp);
        Debug.Log(s);

        int UNLOCK_CHAPTER_FBIDs_Number = 0;
        string FBID = string.Empty;
        Debug.Log(s);
        Debug.Log("ChapterUnlockManager Start() begin");
        string aCurrChapterName = MainMenuSystem.CurrChapterName();
        Debug.Log("CurrChapterName:" + aCurrChapterName);
        //CurrChapterName:Chapter_4_1
        if (aData.ContainsKey(aCurrChapterName))
        {

            // A value that is not an ArrayList gives null, and then no heads are set.
            ArrayList idList = aData[aCurrChapterName] as ArrayList;

            if (idList != null)
            {
                Debug.Log("dic:3");
                for (int i = 0; i < idList.Count; i++)
                {
                    UNLOCK_CHAPTER_FBIDs_Number++;
                    Debug.Log("dic:4");

                    // The counter is incremented first. Entries 1 and 2 go to SetFriendHead01 and
                    // SetFriendHead02. The third entry fires UnlockChapterFromPostProcessing once
                    // and stops the loop. With two or fewer IDs that event is never sent.
                    if (UNLOCK_CHAPTER_FBIDs_Number < 3)
                    {
                        // The counter is 1-based, so counter 1 reads idList[0].
                        FBID = idList[UNLOCK_CHAPTER_FBIDs_Number - 1].ToString();
                        Telmeno.EventManager.Broadcast("SetFriendHead0" + (UNLOCK_CHAPTER_FBIDs_Number).ToString(), gameObject, true, FBID, null);
                        Debug.Log("SetFriendHead0" + (UNLOCK_CHAPTER_FBIDs_Number).ToString());
                        Debug.Log("FBID: " + FBID);

                    }
                    else
                    {
                        Debug.Log("UNLOCK_CHAPTER_FBIDs >= 3!!!");
                        //進行解過關後增加本關的關卡任務
                        Telmeno.EventManager.Broadcast("UnlockChapterFromPostProcessing", gameObject, true, string.Empty, null);
                        break;
                    }
                }
            }
            else {
                Debug.Log("dic:9");
            }
        }
        // This reads 3 when the loop broke on the third entry.
        Debug.Log("ChapterUnlockManager Start() end. Count : " + UNLOCK_CHAPTER_FBIDs_Number.ToString());
    }

    void OnDestroy()
    {
    }
}
