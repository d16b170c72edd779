using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// 角色表情腳本，須輸入事件ID配合表情播放
/// </summary>
public class CharacterEmotion : MonoBehaviour {

    /// <summary>
    /// 表情列表
    /// </summary>
    public EmotionItem[] m_emotionList;

    public Transform m_emotionPosition;
    /// <summary>
    /// 顯示表情事件ID
    /// </summary>
    public string m_showEventId;
    /// <summary>
    /// 停止表情事件ID
    /// </summary>
    public string m_stopEventId;

    Dictionary<string, GameObject> m_emotionDic;

    GameObject m_currEmotion;

	// Use this for initialization
	void Start () {
        m_emotionDic = new Dictionary<string, GameObject>();

        for (int i = 0; i < m_emotionList.Length; i++)
        {
            // Skips null entries, null names, missing prefabs and repeated names. The first entry
            // with a given name wins.
            if (m_emotionList[i] != null && m_emotionList[i].name != null && m_emotionList[i].prefabObj != null && m_emotionDic.ContainsKey(m_emotionList[i].name) == false)
            {
                m_emotionDic.Add(m_emotionList[i].name, m_emotionList[i].prefabObj);
            }
        }

        // With no anchor set, emotions spawn at this object's own position.
        if (m_emotionPosition == null)
        {
            m_emotionPosition = transform;
        }

        // Listening starts only in Start, so events broadcast earlier are missed.
        Telmeno.EventManager.AddEventListener(gameObject, m_showEventId, EventShowEmotion);
        Telmeno.EventManager.AddEventListener(gameObject, m_stopEventId, EventStopEmotion);
	}

    void OnDestroy()
    {
        if (m_currEmotion != null)
        {
            Destroy(m_currEmotion);
        }

        // Removes the same handlers that Start added.
        Telmeno.EventManager.RemoveEventListener(gameObject, m_showEventId, EventShowEmotion);
        Telmeno.EventManager.RemoveEventListener(gameObject, m_stopEventId, EventStopEmotion);
    }

    bool EventShowEmotion(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        // paramString is the emotion name. An unknown name logs an error and leaves the current
        // emotion playing.
        if (m_emotionDic.ContainsKey(paramString))
        {
            // Only one emotion instance lives at a time.
            if (m_currEmotion != null)
            {
                Destroy(m_currEmotion);
            }

            // Position comes from the anchor, rotation from the prefab itself.
            m_currEmotion = (GameObject)Instantiate(m_emotionDic[paramString], m_emotionPosition.position, m_emotionDic[paramString].transform.rotation);
        }
        else
        {
            Debug.LogError("Can't find emotion key:" + paramString);
        }

        return true;
    }

    bool EventStopEmotion(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (m_currEmotion != null)
        {
            Destroy(m_currEmotion);
            m_currEmotion = null;
        }

        return true;
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
