/*
 * Runs one level as a state machine that goes from a ready/go intro through a timed play phase to
 * time-up, death or a result screen. Update calls UpdateState every frame, and SetState is the
 * only place that changes currState and resets stateTimer. Time-up and death both end in a fade
 * that reloads the current scene. A "GameShowResult" event stops the run and later hands the
 * player's score and remaining time to the result board. The UI buttons registered in Start pause,
 * resume, restart or load other scenes.
 */
using UnityEngine;
using System.Collections;


public class DORTARENGame : MonoBehaviour {

    /// <summary>
    /// Phases of a level; NONE is only the starting value and CanEnterState refuses to switch to
    /// it.
    /// </summary>
    public enum GameState {
        NONE = 0,
        READY_GO,
        PLAYING,
        TIME_UP,
        PLAYER_DEAD,
        FADEOUT,
        RESULT

    };

    public GameObject m_readygoBackground;
    public AudioClip readySound;
    public AudioClip goSound;
    public AudioClip victorySound;
    public AudioClip timeTickSound;
    public GameObject bgmObj;

    public string m_nextLevel = "Demo1";

    public float readyTime = 0.5f;
    public float goTime = 0.5f;
    public float playTime = 120.0f;
    public float timeUpDelay = 3f;
    public float m_deadZoomTime = 1f;
    public float m_deadZoomDelay = 0.5f;
    public float m_fadeoutTIme = 0.3f;
    public float m_showResultDelay = 3f;
    /// <summary>
    /// Seconds left on the clock when ShowResult ran; it is copied into the score shown on the
    /// result board.
    /// </summary>
    float m_clearTime = 0.0f;

    public Font font;
    public GameObject pauseButton;
    public GameObject resumeButton;
    public GameObject m_UI_Restart;
    public GameObject m_UI_SkipLevel;
    public GameObject m_UI_MainMenu;
    public GameObject m_UI_NextLevel;
    public GameObject m_UI_RetryLevel;
    public GameObject uiTimerObj;
    public GameObject uiTimerObjBack;

    public GameObject m_timeUpTexture;
    public GameObject m_EmptyUIText;

    /// <summary>
    /// Start and end scale for the death zoom; UpdateState lerps between them while in PLAYER_DEAD.
    /// </summary>
    static Vector3 m_deadZoomFromScale = new Vector3(5f, 5f, 1f);
    static Vector3 m_deadZoomToScale = new Vector3(1.5f, 1.5f, 1f);
    public GameObject m_deadZoomTexture;
    /// <summary>
    /// Static, so it keeps its value across a scene reload; Start sets it back to false.
    /// </summary>
    public static bool paused = false;

    public GameObject m_fadeoutBlackTexture;
    public GameObject UI_ResultBoard;
    bool resultShowed = false;

    /// <summary>
    /// These two counters grow by Time.fixedDeltaTime each frame, so they keep moving while
    /// Time.timeScale is 0.
    /// </summary>
    float m_timeUpTimer = 0f;
    float m_fadeTimer = 0f;
    bool m_bTimeTickPlayed = false;

    //-state handling
    public static GameState currState = GameState.NONE;
    GameState prevState;
    /// <summary>
    /// Seconds spent in the current state, built from scaled deltaTime, so it stops while timeScale
    /// is 0.
    /// </summary>
    float stateTimer;

    /// <summary>
    /// Intro coroutine started by EnterState(READY_GO); the code before its first yield runs inside
    /// that call, so the music and the "Ready" text start at once.
    /// </summary>
    IEnumerator ReadyGo( ) {
        if(bgmObj && bgmObj.audio) {
            bgmObj.audio.Play();
        }

        GUIText readyGoText = null;
        GameObject hudReadyGo = null;
        if (m_EmptyUIText) {
            hudReadyGo = (GameObject)Instantiate(m_EmptyUIText);
            readyGoText = (GUIText)hudReadyGo.GetComponent(typeof(GUIText));
            readyGoText.transform.position = new Vector3(0.5f, 0.5f,0);
            readyGoText.transform.localScale = new Vector3(0.5f,0.5f,1f);
            readyGoText.alignment =TextAlignment.Center;
            readyGoText.anchor = TextAnchor.MiddleCenter;
            readyGoText.font = font;
            readyGoText.text = "Ready";
        }


        if(readySound) {
            audio.PlayOneShot(readySound);
        }
        // WaitForSeconds uses scaled time, which is why Start sets timeScale to 1 in the same
        // frame.
        yield return new WaitForSeconds(readyTime);

        if(readyGoText) {
            readyGoText.text = "Go";
        }

        if(goSound) {
            audio.PlayOneShot(goSound);
        }


        yield return new WaitForSeconds(goTime);

        
        if (hudReadyGo) {
            Destroy(hudReadyGo);
        }

        if(m_readygoBackground) {
            Destroy(m_readygoBackground);
        }

        // Stops only this object's AudioSource, cutting off a ready or go clip; the music on
        // bgmObj keeps playing.
        audio.Stop();
        SetState(GameState.PLAYING);
    }

    
    // Use this for initialization
	void Start () {
        if (m_timeUpTexture == null) {
            print ("Error in DORTARENGame: missing timeUpTexture !!");
        }
        this.m_timeUpTexture.guiTexture.enabled = false;


        //-dead zoom
        if (m_deadZoomTexture == null) {
            print ("Error in DORTARENGame: missing deadZoomTexture !!");
        }
        this.m_deadZoomTexture.guiTexture.enabled = false;



        // Runs before paused and timeScale are reset, but the intro waits are only measured after
        // this method returns.
        SetState(GameState.READY_GO);
        paused = false;
        Time.timeScale = 1f;

        //-UI buttons
        JalviRex.UIHelpButton.Register (pauseButton, 
                                   new JalviRex.UIHelpButton.onButtonHit (this.PauseButtonPressed));
        JalviRex.UIHelpButton.Register (resumeButton, 
                                   new JalviRex.UIHelpButton.onButtonHit(this.ResumeButtonPressed));
        JalviRex.UIHelpButton.Register (m_UI_Restart, 
                                   new JalviRex.UIHelpButton.onButtonHit(this.RestartLevel));
        JalviRex.UIHelpButton.Register(m_UI_SkipLevel,
                                  new JalviRex.UIHelpButton.onButtonHit(this.GoNextLevel));
        JalviRex.UIHelpButton.Register(m_UI_MainMenu,
                                  new JalviRex.UIHelpButton.onButtonHit(this.GoMainMenu));
        JalviRex.UIHelpButton.Register(m_UI_RetryLevel,
                                  new JalviRex.UIHelpButton.onButtonHit(this.RestartLevel));
        JalviRex.UIHelpButton.Register(m_UI_NextLevel,
                                  new JalviRex.UIHelpButton.onButtonHit(this.GoNextLevel));

    }

    /// <summary>
    /// Its one case, NONE, breaks without doing anything, so the call changes no state.
    /// </summary>
    void LeaveState(GameState _nextState)
    {
        switch (prevState)
        {
        case GameState.NONE:
        {
            break;
        }
        }
    }

    void EnterState(GameState _nextState)
    {
        switch (_nextState)
        {
        case GameState.READY_GO:
            {
                StartCoroutine("ReadyGo");
                break;
            }
        case GameState.PLAYING:
            {
                break;
            }
        case GameState.TIME_UP:
            {
                if(bgmObj && bgmObj.audio) {
                    bgmObj.audio.Stop();
                }
                // Sends DisablePause to the pause button object; TIME_UP and FADEOUT both do this.
                pauseButton.SendMessage("DisablePause");

                //show timeup text
                if (m_timeUpTexture != null) {
                    this.m_timeUpTexture.guiTexture.enabled = true;
                }

                Time.timeScale = 0f;
                // Writes "0.0" so the display does not keep the last small positive value from
                // PLAYING.
                uiTimerObj.guiText.text = "0.0";
                uiTimerObjBack.guiText.text = "0.0";
                m_timeUpTimer = 0f;
                paused = true;
                break;
            }
        case GameState.PLAYER_DEAD:
            {
                if(bgmObj && bgmObj.audio) {
                    bgmObj.audio.Stop();
                }

                //-zoom in dead texture
                this.m_deadZoomTexture.guiTexture.enabled = true;
                this.m_deadZoomTexture.transform.localScale = m_deadZoomFromScale;
                break;
            }
        case GameState.FADEOUT:
            {
                pauseButton.SendMessage("DisablePause");
                this.m_fadeoutBlackTexture.guiTexture.enabled = true;
                // Starts fully transparent; UpdateState then fades this texture toward white.
                this.m_fadeoutBlackTexture.guiTexture.color = Color.clear;
                Time.timeScale = 0f;
                m_fadeTimer = 0f;
                break;
            }

        case GameState.RESULT:
            {
                resultShowed = false;

                break;
            }

        default:
            {
                break;
            }
        }
    }

    /// <summary>
    /// Accepts any state other than NONE, including the current one and moves out of RESULT, so
    /// PlayerDead after a win still switches to PLAYER_DEAD.
    /// </summary>
    bool CanEnterState(GameState _nextState)
    {
        switch (_nextState)
        {
        case GameState.NONE:
            {
                return false;
            }
        }

        return true;
    }

    void SetState(GameState _nextState)
    {
        if (CanEnterState(_nextState))
        {
            LeaveState(_nextState);
            stateTimer = 0f;
            EnterState(_nextState);

            // EnterState has already run, so while it ran currState still held the state being
            // left.
            prevState = currState;
            currState = _nextState;
        }
    }



    void UpdateState()
    {
        switch (currState)
        {
        case GameState.PLAYING:
            {
                UpdatePlayingState();
                break;
            }
        case GameState.TIME_UP:
            {
                // The check comes before the increment. With a 0.02 fixed step and timeUpDelay 3,
                // the switch happens on the 152nd frame, when the sum first passes 3.
                if(m_timeUpTimer > timeUpDelay) {
                    SetState(GameState.FADEOUT);
                }
                m_timeUpTimer += Time.fixedDeltaTime;
                break;
            }
        case GameState.PLAYER_DEAD:
            {
                // With m_deadZoomTime 1 and stateTimer 0.5, t is 0.5 and the scale is (3.25, 3.25,
                // 1). Once t is clamped, the fade starts after 1 + 0.5 = 1.5 s.
                float t = stateTimer/m_deadZoomTime;
                if(t > 1f) {
                    t = 1f;
                    if(stateTimer > (m_deadZoomTime + m_deadZoomDelay)) {
                        SetState(GameState.FADEOUT);
                    }
                }


                this.m_deadZoomTexture.transform.localScale = Vector3.Lerp(m_deadZoomFromScale, m_deadZoomToScale, t);

                break;

            }
        case GameState.FADEOUT:
            {
                //-loose level
                float t = m_fadeTimer/0.5f;
                if(t > 1f) {
                    // Restores time before the reload, because FADEOUT set timeScale to 0 and the
                    // scale would otherwise stay at 0 in the reloaded scene.
                    Time.timeScale = 1.0f;
                    Application.LoadLevel(Application.loadedLevel);
                }
                
                // Color.Lerp clamps t, so a value just over 1 gives plain white.
                this.m_fadeoutBlackTexture.guiTexture.color = Color.Lerp(Color.clear, Color.white, t);
                m_fadeTimer += Time.fixedDeltaTime;

                break;
            }

        case GameState.RESULT:
            {
                // resultShowed keeps the board from being sent again every later frame. This needs
                // an object tagged "Player" that carries DORTARENPlayer.
                if(stateTimer > m_showResultDelay && !resultShowed) {
                    GameObject objPlayer = GameObject.FindGameObjectWithTag("Player");
                    DORTARENPlayer dortarenPlayer = (DORTARENPlayer)objPlayer.GetComponent(typeof(DORTARENPlayer));
                    ResultScore rs = dortarenPlayer.GetPlayerScore();
                    rs.time = m_clearTime;
                    UI_ResultBoard.SendMessage("ShowResult", rs);
                    resultShowed = true;
                }

                break;
            }

        default:
            {
                break;
            }
        }

        // Added after the switch, so a SetState made above leaves stateTimer at one frame's delta
        // rather than 0.
        stateTimer += Time.deltaTime;
    }


    /// <summary>
    /// The _pause value is ignored, so every call stops game time. Play resumes only through
    /// ResumeButtonPressed or a scene load.
    /// </summary>
    void  OnApplicationPause ( bool _pause  ){
        //-disallow game running in background
        paused = true;
        Time.timeScale = 0f;
    }

    /// <summary>
    /// Acts when hit is true, while resume and the level buttons act when it is false.
    /// </summary>
    void PauseButtonPressed(bool hit) {
        if(hit) {
            print("Pause Hit Time:"+Time.time);
            if (!paused)
            {
                Time.timeScale = 0f;
                paused = true;
            }
        }
    }

    void ResumeButtonPressed(bool hit) {
        if(!hit) {
            if (paused)
            {
                Time.timeScale = 1f;
                paused = false;
            }
        }
    }

    //-Level buttons
    void GoNextLevel(bool hit) {
        if(!hit) {
            Application.LoadLevel(this.m_nextLevel);
        }
    }

    /// <summary>
    /// Clears paused and timeScale before reloading, since the reloaded scene starts with these
    /// values.
    /// </summary>
    void RestartLevel(bool hit) {
        if(!hit) {
            Time.timeScale = 1f;
            paused = false;
            Application.LoadLevel(Application.loadedLevel);
        }
    }

    void GoMainMenu(bool hit) {
        if(!hit) {
            Application.LoadLevel("MainMenu");
        }
    }


    //-Event callback
    void Awake() {
        // Registered in Awake and removed in OnDestroy, so the listener lives exactly as long as
        // this object.
        Telmeno.EventManager.AddEventListener(gameObject, "GameShowResult", EventGameShowResult);
    }

    void OnDestroy() {
        Telmeno.EventManager.RemoveEventListener(gameObject, "GameShowResult", EventGameShowResult);
    }

    // The goal broadcasts GameShowResult when the player reaches it.
    bool EventGameShowResult(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX) {
        ShowResult();
        // Always reports the event as handled.
        return true;
    }

    /// <summary>
    /// Not called from this class.
    /// </summary>
    void PlayerDead() {
        SetState(GameState.PLAYER_DEAD);
    }

    void ShowResult() {
        // stateTimer still counts the PLAYING phase here, so with playTime 120 and 45.3 s played,
        // m_clearTime is 74.7.
        m_clearTime = playTime - stateTimer;
        bgmObj.audio.Stop();
        audio.Stop();
        audio.PlayOneShot(victorySound);
        SetState(GameState.RESULT);
    }
    // Update is called once per frame
	void Update () {
        UpdateState();

    }

    void UpdatePlayingState() {
        // With playTime 120, the tick plays once after 110 s and time-up follows after 120 s. The
        // return keeps the timer texts at the "0.0" set by EnterState.
        if (stateTimer > playTime) {
            SetState(GameState.TIME_UP);
            this.audio.Stop();
            return;
        }
        else if(stateTimer >(playTime-10) && timeTickSound && (m_bTimeTickPlayed == false)) {
            print("play time tick");
            this.audio.PlayOneShot(timeTickSound);
            m_bTimeTickPlayed = true;
        }

        if (uiTimerObj && uiTimerObjBack) {
            // F1 rounds to one decimal, so 120 - 37.46 shows as "82.5". Both text objects get the
            // same string.
            uiTimerObj.guiText.text = string.Format("{0:F1}", playTime - stateTimer);
            uiTimerObjBack.guiText.text = string.Format("{0:F1}", playTime - stateTimer);
        }
    }


}
