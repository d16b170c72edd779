/*
 * Hides all child objects at start and listens for "LikeValue" events on this object; each event's
 * string parameter is parsed to an integer and passed with the loaded level's name to
 * ServerSessionMgr.UpdateLevelLikerank.
 */
using UnityEngine;
using Telmeno;

public class LikeButton : MonoBehaviour {

    public LikeButton()
    {
    }
    
    private int m_iLikeValue;

    // Use this for initialization
    void Start()
    {
        EventManager.AddEventListener(gameObject, "LikeValue", SetLikeActivate);
        //清除当前显示的分数值
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child != null)
            {
                child.gameObject.SetActive(false);
            }
        }
    }

    void OnDestroy()
    {
        EventManager.RemoveEventListener(gameObject, "LikeValue", SetLikeActivate);
    }

    // 设置当前分数值
    private bool SetLikeActivate ( string eventID, Object origSource, bool paramBool, string paramString, params object[] paramEX ) {
        // int.Parse throws unless paramString holds an integer, e.g. "4" gives 4.
        m_iLikeValue = int.Parse(paramString);
        Debug.Log(m_iLikeValue);

        //保存到数据股
        ServerSessionMgr.UpdateLevelLikerank(Application.loadedLevelName, m_iLikeValue);
        
        return true;
    }
}
