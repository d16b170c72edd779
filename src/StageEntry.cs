/*
 * Unity startup component that boots the stage and UI managers, picks the display language and
 * then drives every frame. Start runs Init, which initialises the stage manager, the screen aspect
 * and the UI, switches to the predownload stage, records the configured start stage, applies the
 * language and passes on the touch setting. Start then subscribes to ChangeLanguage events and
 * keeps the object across scene loads. Update sends real-time deltas to the stage and timer
 * managers, and OnGUI has the stage manager draw.
 */
using UnityEngine;
using Telmeno;
using solmetoTool;
using ProduceTool;
using LitJson;

public class StageEntry : MonoBehaviour
{
    private static StageEntry m_instance;
    
    public bool TouchScreenEnter = true;
    public bool m_GetLocalServerInfo = true;

    public Language language;
    public StageType stage;
    public ScreenSimulate screenSimulate;

    //*****************************************************
    //設定預設的語言
    public SystemLanguage DefaultLanguage;
    
    //如果有語言是我們要顯示的，就會用它(單位一，比如英文(美國)、英文(UK)、英文(印度))
    public SystemLanguage[] CanShowLanguage;
    //*****************************************************

    private float currentTime;
    /// <summary>
    /// Starts at 0, so the first Update passes the whole time since startup as its delta.
    /// </summary>
    private float previousTime;


    void Awake()
    {
        // The first instance to wake becomes the shared instance, and later copies do not replace
        // it.
        if (m_instance == null)
        { 
            m_instance = this; 
        }
    }

	// Use this for initialization
	void Start ()
    {
        Init();
        EventManager.AddEventListener(gameObject, "ChangeLanguage", new ParamEventDelegate(OnChangeLanguage));
        DontDestroyOnLoad(this.gameObject);
	}

    /// <summary>
    /// Only when the current stage is the init stage is that stage told to reload its language; in
    /// any other stage the event has no effect, and the handler returns true either way.
    /// </summary>
    bool OnChangeLanguage(string eventID, object origSource, bool paramBool, string paramString , object[] paramEX)
    {
        if (StageManager.instance.getNowStageType() == StageType.STAGE_INIT)
        {
            InitStage init = (InitStage)StageManager.instance.getNowStage();
            init.ChangeLanguage();
        }

        return true;
    }
	
    private void InitLanguage()
    {
        // Only the ByDevice setting consults the device, and any other setting leaves the stage
        // manager's language as it was.
        if (language == Language.ByDevice)
        {
            SystemLanguage ThisDeviceLanguage = Application.systemLanguage;
            SystemLanguage SetLanguage = DefaultLanguage;

            //檢查一下如果包括在我們要顯示的語言內，就佔此為主
            for (int i = 0; i < CanShowLanguage.Length; ++i)
            {
                if (ThisDeviceLanguage == CanShowLanguage[i])
                {
                    SetLanguage = ThisDeviceLanguage;
                    break;
                }
            }

            // Any language without its own case, including a DefaultLanguage outside these cases,
            // maps to English.
            switch (SetLanguage)
            {
                case SystemLanguage.English:
                    StageManager.instance.language = Language.ENGLISH;
                    break;

                case SystemLanguage.Chinese:
                    {
                        //無法辨認中文，因此透過國碼來判斷
                        if (Locale.getAndroidCountryCode() == "CN")
                        {
                            StageManager.instance.language = Language.CHINESE_SIMP;
                        }
                        else
                        {
                            StageManager.instance.language = Language.CHINESE;
                        }
                    }
                    break;

                case SystemLanguage.French:
                    StageManager.instance.language = Language.FRENCH;
                    break;

                case SystemLanguage.German:
                    StageManager.instance.language = Language.GERMAN;
                    break;

                case SystemLanguage.Italian:
                    StageManager.instance.language = Language.ITALIAN;
                    break;

                case SystemLanguage.Spanish:
                    StageManager.instance.language = Language.SPANISH;
                    break;

                case SystemLanguage.Portuguese:
                    StageManager.instance.language = Language.PORTUGUESE;
                    break;

                case SystemLanguage.Japanese:
                    StageManager.instance.language = Language.JAPANESE;
                    break;

                case SystemLanguage.Korean:
                    StageManager.instance.language = Language.KOREAN;
                    break;

                case SystemLanguage.Russian:
                    StageManager.instance.language = Language.RUSSIAN;
                    break;

                default:
                    StageManager.instance.language = Language.ENGLISH;
                    break;
            }
        }
    }

    private void Init()
    {
        StageManager.instance.init();
        AspectUtility.screenSimulate = screenSimulate;
        AspectUtility.SetupAspect();
        UIManager.instance.init();
        // The predownload stage is entered before startStageType is set and before InitLanguage
        // runs, so the device-based language is not yet applied when this change happens.
        StageManager.instance.changeStage(StageType.STAGE_PREDOWNLOAD, null, false, new string[0]);
        StageManager.instance.startStageType = stage;

        InitLanguage();

        StageManager.instance.TouchScreenEnter = TouchScreenEnter;
    }

    void OnDestroy()
    {
        // The new delegate wraps the same method and target as the one added in Start, so under
        // .NET delegate equality it compares equal to it.
        EventManager.RemoveEventListener(gameObject, "ChangeLanguage", new ParamEventDelegate(OnChangeLanguage));
    }
	
	// Update is called once per frame
	void Update ()
    {
        //監聽螢幕方向
        if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
            Screen.orientation = ScreenOrientation.LandscapeRight;
        else if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
            Screen.orientation = ScreenOrientation.LandscapeLeft;

        // Real time since startup ignores Time.timeScale; for example, readings of 10.50 and then
        // 10.52 give a delta of 0.02.
        currentTime = Time.realtimeSinceStartup;
        float deltaTime = 0;
        // If the clock has not moved forward, the delta stays 0, so the managers never receive a
        // negative step.
        if (currentTime > previousTime)
        {
            deltaTime = currentTime - previousTime;
        }
        previousTime = currentTime;

        StageManager.instance.update(deltaTime);
        TimerManager.instance.update(deltaTime);
	}

    /// <summary>
    /// Unity can call OnGUI several times per frame, so draw may run more than once between
    /// updates.
    /// </summary>
    void OnGUI()
    {
        StageManager.instance.draw();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
        }
    }

    /// <summary>
    /// Returns null until an instance has run Awake.
    /// </summary>
    public static StageEntry instance
    {
        get 
        {
            if (m_instance == null)
            { 
                     
            }
            return m_instance; 
        }
    }
}
