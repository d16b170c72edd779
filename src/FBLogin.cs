/*
 * Runs the Facebook login flow and a "waiting to connect" lock screen, all driven by named
 * EventManager events. The first instance registers its handlers in Awake and removes them in
 * OnDestroy. LoginToFB either asks FBMgr to initialise and lets Update call FB.Login once FBMgr
 * reports it is inited, or calls FB.Login at once; LoginCallback then sets the login state or
 * shows an error dialog. OpenSystemLockWindow starts a timer that Update polls, and after
 * timeoutLimit seconds a Retry/Quit dialog appears whose buttons raise Retry_LoginToServer or
 * Exit_Game.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Telmeno;


public class FBLogin : MonoBehaviour
{
	public static FBLogin s_FBLogin = null;

    private float startTime;
    private bool bWaitInit = false;

    private void Awake()
    {
        // DontDestroyOnLoad runs before the singleton check, so a duplicate's GameObject also
        // persists; only the duplicate component is destroyed below.
        DontDestroyOnLoad(gameObject);

        if (s_FBLogin == null)
        {
            s_FBLogin = this;

            //Init
            startTime = Time.realtimeSinceStartup;

            // 註冊事件
            EventManager.AddEventListener(null, "LoginToFB", LoginToFB);
            EventManager.AddEventListener(null, "OpenSystemLockWindow", OpenSystemLockWindow);
            EventManager.AddEventListener(null, "CloseSystemLockWindow", CloseSystemLockWindow);
			EventManager.AddEventListener(null, "Exit_Game", Exit_Game);
			EventManager.AddEventListener(null, "Retry_LoginToServer", Retry_LoginToServer);
		}
        else
        {
            Debug.LogError("Protect Sigleton " + this);
            Destroy(this);
        }
    }

    void Start()
    {

    }

    void OnDestroy()
    {
        // A duplicate destroyed in Awake registered no listeners, so it returns here and leaves
        // the first instance's handlers in place.
        if (s_FBLogin != this)
            return;

        EventManager.RemoveEventListener(null, "LoginToFB", LoginToFB);
        EventManager.RemoveEventListener(null, "OpenSystemLockWindow", OpenSystemLockWindow);
        EventManager.RemoveEventListener(null, "CloseSystemLockWindow", CloseSystemLockWindow);
		EventManager.RemoveEventListener(null, "Exit_Game", Exit_Game);
		EventManager.RemoveEventListener(null, "Retry_LoginToServer", Retry_LoginToServer);
	}

    void Update()
    {
        // Check waiting facebook init success
        if (bWaitInit && FBMgr.instance.isInited)
        {
            // Cleared before FB.Login so the login request is issued only once per LoginToFB call,
            // not on every frame after init.
            bWaitInit = false;
            FBMgr.instance.m_bLogin = true;

            FB.Login("email,user_birthday,publish_actions", LoginCallback);
        }

        if (m_bCheckTimer)
        {
            // Elapsed time since the lock window opened, from raw ticks; e.g. opened at 10:00:00
            // and checked at 10:01:00 gives sec = 60, which reaches the 60-second limit.
            System.TimeSpan time = new System.TimeSpan(System.DateTime.Now.Ticks - m_Timer.Ticks);

            int sec = (int)time.TotalSeconds;
            if (sec >= timeoutLimit)
            {
                SwitchFacebookAccountTimeout();
                // Clearing the flag stops the check, so the timeout dialog fires once per opened
                // lock window.
                m_Timer = System.DateTime.Now;
                m_bCheckTimer = false;
            }
        }
    }

    int timeoutLimit = 60;
    bool m_bCheckTimer = false;
    /// <summary>
    /// Static, so it is shared by every instance; OpenSystemLockWindow resets it each time the lock
    /// opens.
    /// </summary>
    static System.DateTime m_Timer;

    bool LoginToFB(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        // Nothing happens unless ServerSessionMgr reports the login-server connection; the handler
        // returns true either way.
        if (ServerSessionMgr.CheckNetWork(E_ENUM_CONNECTION_STATUS.CONNECT_LOGIN_SERVER, false))
        {
            if (FBMgr.instance.CheckLogin())
            {
                FbDebug.Log("Is logined!!: " + FB.UserId);
            }
            else
            {
                // From IDLE, FB must first be initialised; any other state goes straight to
                // FB.Login.
                if (FBMgr.instance.GetCurrState() == FBMgr.FB_State.IDLE)
                {
                    // Initial FB
                    FBMgr.instance.SetNextState(FBMgr.FB_State.INIT);
                    bWaitInit = true;
                }
                else
                {
                    // FB Login
                    FBMgr.instance.m_bLogin = true;
                    FB.Login("email,user_birthday,publish_actions", LoginCallback);
                }
            }
        }
        return true;
    }

    void LoginCallback(FBResult result)
    {
        string sText = string.Empty;

        // On error the state is left unchanged and no dialog is shown.
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }

        Dictionary<string, object> resultDic = Json.Deserialize(result.Text) as Dictionary<string, object>;

        object isLogged;
        bool bLogin = false;
        // A missing "is_logged_in" key, or a false value, is treated as a failed login.
        if (resultDic.TryGetValue("is_logged_in", out isLogged) && (bool)isLogged)
        {
            bLogin = true;
        }

        if (bLogin)
        {
            FbDebug.Log("call login: " + FB.UserId);
            FBMgr.instance.SetCurrtState(FBMgr.FB_State.LOGIN);
            EventManager.Broadcast("ShowAllFriendPicture", null, false);
        }
        else
        {
            sText = ConversationTextManager.GetText("FacebookError");
            EventManager.Broadcast("FacebookLogin_dialog", null, true, sText);
        }
    }

    /// <summary>
    /// Returns true only when connected and the app state is at or past LOGIN_PROCESS. When
    /// connected at an earlier state, it closes the lock and shows the Retry/Quit dialog.
    /// </summary>
    public static bool CheckNetWork()
    {
        if (ServerSessionMgr.CheckNetWork(E_ENUM_CONNECTION_STATUS.CONNECT_LOGIN_SERVER, false))
        {
            //Exit
            if (ServerSessionMgr.GetCurrState() >= E_ENUM_APPSTATUS.LOGIN_PROCESS)
                return true;

            //Cancel syslock
            EventManager.Broadcast("CloseSystemLockWindow");

            string sText = ConversationTextManager.GetText("NoServerConnection");
            // OK raises Retry_LoginToServer and Cancel raises Exit_Game; the trailing array
            // relabels the buttons and disables the close button.
            DialogSystem.RequestDialog("DialogYesNo", sText, "Retry_LoginToServer", "Exit_Game", new string[]{
                "CMD_BROADCAST_EVENT", "SetOKButtonName", ConversationTextManager.GetText("Retry"),
                "SetCancelButtonName", ConversationTextManager.GetText("Quit"),
                "DisableDialogCloseButton", string.Empty});

            return false;
        }
        return false;
    }

    /// <summary>
    /// Called from Update on timeout; it shows the same dialog as CheckNetWork, and its return
    /// value is not used.
    /// </summary>
    bool SwitchFacebookAccountTimeout()
    {
        //Cancel syslock
        EventManager.Broadcast("CloseSystemLockWindow");

        string sText = ConversationTextManager.GetText("NoServerConnection");
        DialogSystem.RequestDialog("DialogYesNo", sText, "Retry_LoginToServer", "Exit_Game", new string[]{
            "CMD_BROADCAST_EVENT", "SetOKButtonName", ConversationTextManager.GetText("Retry"),
            "SetCancelButtonName", ConversationTextManager.GetText("Quit"),
            "DisableDialogCloseButton", string.Empty});

        return false;
    }

	bool Exit_Game(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
		Application.Quit();
        return true;
    }

	bool Retry_LoginToServer(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
		// Reopening the lock window also restarts the timeout timer before the session is put into
		// its error state.
		EventManager.Broadcast("OpenSystemLockWindow");
		ServerSessionMgr.SetErrorState();

        return true;
	}

    bool OpenSystemLockWindow(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
		EventManager.Broadcast("LoadPurchasingWindow");
		EventManager.Broadcast("SetSystemLoadingLabel", null, true, ConversationTextManager.GetText("WaitToConnect"));

        m_Timer = System.DateTime.Now;

        m_bCheckTimer = true;

        return true;
    }

    bool CloseSystemLockWindow(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
		EventManager.Broadcast("DestroySystemLoading");
		
        // Stops the timeout check, so no Retry/Quit dialog appears once loading has been
        // dismissed.
        m_bCheckTimer = false;
        return true;
    }
}
