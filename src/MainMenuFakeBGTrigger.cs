/*
 * Adds a fake main-menu background in test builds by listening for two events on its own
 * GameObject. When the map event arrives, the release flag is off and the debug toggle is on, a
 * coroutine waits a quarter second, looks up any unassigned scene objects by name and attaches a
 * MainMenuFakeBG component with those references and the shader. The fade-out event removes that
 * component again. Listeners are added in Awake and removed in OnDestroy, so the two lists must
 * stay paired.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Facebook.MiniJSON;
using fastJSON;
using Telmeno;

using UnityEngine;

public class MainMenuFakeBGTrigger : MonoBehaviour
{
    // Link to other stuff
    public GameObject m_StateChapterSelect = null;
    public GameObject m_Environment = null;
    public GameObject m_Additional = null;
    public GameObject m_FSManager = null;

    public Shader FakeBGShader = null;

    /** Utility/ **/
    // API to allow use to turn on/off this script once release.
    public static bool isRelease
    {
        // The value lives in DebugMenuIsRelease, so setting it here changes the flag for every
        // reader, not just this script.
        set
        {
            DebugMenuIsRelease.isRelease = value;
        }
        get { return DebugMenuIsRelease.isRelease; }
    }
    /** /Utility **/

    void Awake()
    {
        EventManager.AddEventListener(gameObject, "UIGame.Map", OnUIGameMap);
        EventManager.AddEventListener(gameObject, "FadeoutMapPanel", OnFadeoutMapPanel);
    }

    void OnDestroy()
    {
        EventManager.RemoveEventListener(gameObject, "UIGame.Map", OnUIGameMap);
        EventManager.RemoveEventListener(gameObject, "FadeoutMapPanel", OnFadeoutMapPanel);
    }

    // Use this for initialization
    void Start()
    {

    }

    /** Event/ **/
    private bool OnUIGameMap(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        /** Release Guard/ **/
        if (isRelease)
        {
            // In release the coroutine never starts, so no fake background is ever added.
            return true;
        }
        /** /Release Guard **/

        /** TestMode/ **/
        if (DebugMenu.fakeBackgroundToggle)
        {
            // Each map event starts its own coroutine, and the component check in the coroutine
            // keeps repeated events from adding a second copy.
            StartCoroutine(AddMainMenuFakeBG());
        }
        /** /TestMode **/

        return true;
    }

    // Remove the fake bg
    private bool OnFadeoutMapPanel(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (gameObject.GetComponent<MainMenuFakeBG>() != null)
        {
            // The component is removed at once rather than at frame end, so a later add check no
            // longer sees it.
            DestroyImmediate(gameObject.GetComponent<MainMenuFakeBG>());
        }

        return true;
    }
    /** /Event **/

    // Method that actually adds the fake bg part
    IEnumerator AddMainMenuFakeBG()
    {
        // Wait for a 0.25 sec to make sure stuff have been loaded
        yield return new WaitForSeconds(0.25f);

        // Link
        if (m_StateChapterSelect == null)
        {
            // GameObject.Find returns null when no active object has that name, and a null
            // reference is then passed on unchanged.
            m_StateChapterSelect = GameObject.Find("StateChapterSelect");
        }
        if (m_Environment == null)
        {
            m_Environment = GameObject.Find("Environment");
        }
        if (m_Additional == null)
        {
            m_Additional = GameObject.Find("_Additional");
        }
        if (m_FSManager == null)
        {
            m_FSManager = GameObject.Find("FS_ShadowManager");
        }

        // Handle double load
        if (gameObject.GetComponent<MainMenuFakeBG>() == null)
        {
            // Init
            gameObject.AddComponent<MainMenuFakeBG>();
            // The references are copied once, when the component is created, so assigning these
            // fields later does not reach an existing component.
            gameObject.GetComponent<MainMenuFakeBG>().m_StateChapterSelect = m_StateChapterSelect;
            gameObject.GetComponent<MainMenuFakeBG>().m_Environment = m_Environment;
            gameObject.GetComponent<MainMenuFakeBG>().m_Additional = m_Additional;
            gameObject.GetComponent<MainMenuFakeBG>().m_FSManager = m_FSManager;
            gameObject.GetComponent<MainMenuFakeBG>().FakeBGShader = FakeBGShader;
        }
    }
}
