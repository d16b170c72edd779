/*
 * Holds server-supplied global variables behind static getters that return the caller's default
 * until downMessage is set. Init creates one persistent object carrying this component, and its
 * Awake starts a coroutine that waits for the server session to be created, sends a
 * global-variable request, then polls each frame until downMessage arrives or the timeout callback
 * fires. IsInit turns true once that wait ends, even on timeout, while IsSync reports whether a
 * message actually came.
 */
using System.Collections;
using System.Xml.Serialization;

using UnityEngine;

public class VariableManager : MonoBehaviour 
{
    public static DGlobalVariable downMessage = null;

    private static bool bInitComplete = false;
    private static bool bInit = false;
    private static bool bTimeout = false;
    public static GameObject variableDummy = null;

    public static bool IsInit()
    {
        return (bInit && bInitComplete);
    }

    public static bool IsSync()
    {
        return (downMessage != null);
    }

	// Use this for initialization
    public static void Init()
    {
        // Repeated calls do nothing once bInit is set.
        if (!bInit)
        {
            if (variableDummy == null)
            {
                variableDummy = new GameObject("_VariableManager");
                DontDestroyOnLoad(variableDummy);
                variableDummy.AddComponent<VariableManager>();
            }
            bInit = true;
        }
    }

    public static bool GetBool(string key, bool defaultValue = false)
    {
        bool result = defaultValue;

        if (downMessage != null)
        {
            result = downMessage.GetBool(key, defaultValue);
        }

        return result;
    }

    public static string GetString(string key, string defaultValue = null)
    {
        string result = defaultValue;

        if (downMessage != null)
        {
            result = downMessage.GetString(key, defaultValue);
        }

        return result;
    }

    public static float GetFloat(string key, float defaultValue = 0)
    {
        float result = defaultValue;

        if (downMessage != null)
        {
            result = downMessage.GetFloat(key, defaultValue);
        }

        return result;
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        int result = defaultValue;

        if (downMessage != null)
        {
            result = downMessage.GetInt(key, defaultValue);
        }

        return result;
    }    
    
    private static void OnTimeout(object obj)
    {
        ServerSessionMgr.NormalMessageTimeOut(obj);
        bTimeout = true;
    }

    void Awake()
    {
        // variableDummy is assigned before AddComponent, so Awake already sees it; any
        // VariableManager on another object removes itself, leaving only one coroutine sending the
        // request.
        if (variableDummy != this.gameObject)
        {
            Destroy(this);
            return;
        }

        StartCoroutine(GetGlobalVariables());
    }

    IEnumerator GetGlobalVariables()
    {
        while (ServerSessionMgr.GetCurrState() < ServerSessionMgr.eSessionState_Created)
            yield return null;

        UGlobalVariable ul = new UGlobalVariable();
        
        ul.Send(OnTimeout);

        while (downMessage == null)
        {
            if (bTimeout)
            {
                Debug.LogWarning("VaraibleManager: Message time out.");
                break;
            }

            yield return null;
        }        

        // Set on both arrival and timeout, so callers need IsSync to tell whether values came from
        // the server.
        bInitComplete = true;
        Debug.Log("VaraibleManager: Message return");
    }
}
