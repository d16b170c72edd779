/*
 * Shows one hat prefab as a child of this object, picked by index, and saves that choice in
 * PlayerPrefs under "AvatarHat" plus the wearer name. Awake registers the change handler for the
 * "ChangeAvatarHat" event with Telmeno.EventManager, and OnDestroy removes it. Start replays the
 * saved index through the same handler.
 */
using UnityEngine;
using System;

public class HatSystem : MonoBehaviour
{
    public GameObject[] m_hatPrefab;
    public string m_wearerName;

    private GameObject m_avatarObject;
	
    // Use this for initialization
    void Awake ()
    {
        Telmeno.EventManager.AddEventListener(gameObject, "ChangeAvatarHat", this.EventChangeAvatarHat);
	}

    void OnDestroy()
    {
        Telmeno.EventManager.RemoveEventListener(gameObject, "ChangeAvatarHat", this.EventChangeAvatarHat);
    }

    void Start()
    {
        if (m_wearerName != String.Empty)
        {
            // -1 is returned when nothing is saved, so the handler spawns no hat.
            int a_index = PlayerPrefs.GetInt("AvatarHat" + m_wearerName, -1);
            EventChangeAvatarHat(string.Empty, gameObject, true, a_index.ToString(), null);
        }
    }

    bool EventChangeAvatarHat(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, System.Object[] paramEX)
    {
        if (m_avatarObject != null)
        {
            Destroy(m_avatarObject);
        }

        // Convert.ToInt32 returns 0 for a null string.
        int l_index = Convert.ToInt32(paramString);
        if (l_index >= 0 && l_index < m_hatPrefab.Length)
        {
            m_avatarObject = (GameObject)Instantiate(m_hatPrefab[l_index], transform.position, Quaternion.identity);
            m_avatarObject.transform.parent = transform;
            // The prefab's own world position and rotation are reused as the offset from the
            // wearer.
            m_avatarObject.transform.localPosition = m_hatPrefab[l_index].transform.position;
            m_avatarObject.transform.localRotation = m_hatPrefab[l_index].transform.rotation;
        }
        // An out-of-range index is still saved, which leaves the wearer with no hat.
        PlayerPrefs.SetInt("AvatarHat" + m_wearerName, l_index);
        return true;
    }
	
    // Update is called once per frame
    void Update ()
    {       
	}
}
