/*
 * Switches the game between stages, keeping one cached instance per stage type and driving
 * whichever stage is current through update and draw. A change runs in order: the current stage is
 * suspended, an optional loading UI is shown, and the next stage is created or fetched from the
 * cache. Its preload resources are then packaged and loaded, and the stage is initialised or
 * resumed while a worker thread runs its multiThreadTask. Listeners are notified only after that
 * thread finishes, and then the changingStage flag is cleared. While the flag is set, update polls
 * any pending scene loads instead of ticking a stage.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class StageManager
{
    public StageType startStageType = StageType.STAGE_MAIN;
    public Language language = Language.CHINESE;
    public bool TouchScreenEnter = true;
    public delegate void stageChangeCB(StageType newStageType);

    /// <summary>
    /// Created on the first read of instance; the private constructor below means this is the only
    /// way to get a StageManager.
    /// </summary>
    private static StageManager mInstance = null;
    private StageManager() { }
    public static StageManager instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new StageManager();
            }
            return mInstance;
        }
    }

    const string loadingLevelName = "LoadingScreen";
    BasicStage nowStage;
    private StageType previousStageType;
    private StageType nowStageType;
    private StageType nextStageType;
    public StageType NextStageType
    {
        get { return nextStageType; }
    }

    string[] nextAdditiveLevel;

    /// <summary>
    /// Maps StageType to its BasicStage, so a stage revisited later is reused rather than
    /// constructed again.
    /// </summary>
    Hashtable stageInstance;
    stageChangeCB onStageChange;

    private List<AsyncOperation> m_plaostageAOs;
    private List<AsyncOperation> stageAOs
    {
        get
        {
            if (m_plaostageAOs == null)
            {
                m_plaostageAOs = new List<AsyncOperation>();
            }
            return m_plaostageAOs;
        }
    }
    private AsyncOperation loadingAo = null;

    /// <summary>
    /// Written by the worker thread and spun on by the main thread in onLoadFinish; volatile keeps
    /// the main thread from reading a stale value.
    /// </summary>
    volatile bool threadFinish;

    bool changingStage;

    LoadingUI loadingUI;
    PreDownloadUI preDownloadUI;

    /// <summary>
    /// Handed only to a first-time init and cleared right after, so a resumed stage never sees it.
    /// </summary>
    ChangeStageParamater m_paramForNextStage;

    /// <summary>
    /// Must run before any changeStage, since startChangeStage calls ContainsKey on stageInstance.
    /// </summary>
    public void init()
    {
        stageInstance = new Hashtable();
        changingStage = false;
    }
    public void update(float deltaTime)
    {
        if (changingStage)
        {
            updateLoading();
        }
        else if (nowStage != null)
        {
            nowStage.update(deltaTime);
        }
    }
    public void draw()
    {
        if (changingStage)
        {
        }
        else if (nowStage != null)
        {
            nowStage.draw();
        }
    }

    void updateLoading()
    {
        if (loadingAo != null)
        {
            // Unity holds an async load at 0.9 progress while scene activation is off; turning
            // activation on lets it reach isDone.
            if (loadingAo.progress >= 0.9f && !loadingAo.allowSceneActivation)
            {
                loadingAo.allowSceneActivation = true;
            }

            if (loadingAo.isDone)
            {
                if (loadingUI != null && loadingUI.IsHide() == false)
                {
                    loadingUI.hideUI();
                }
                loadingAo = null;
                // Once the loading scene is done, the target scene and each additive level start
                // loading with activation held back. They are tracked in stageAOs, so
                // nextAdditiveLevel must be non-null here.
                AsyncOperation async = Application.LoadLevelAsync(nextStageType.GetStringValue());
                async.allowSceneActivation = false;
                stageAOs.Add(async);
                for (int i = 0; i < nextAdditiveLevel.Length; i++)
                {
                    async = Application.LoadLevelAdditiveAsync(nextAdditiveLevel[i]);
                    async.allowSceneActivation = false;
                    stageAOs.Add(async);
                }
                nextAdditiveLevel = null;
            }
        }
        else if (stageAOs.Count > 0)
        {
            bool finished = true;
            // The loop does not stop at the first unfinished operation, so every operation that
            // has reached 0.9 gets activation enabled on each pass.
            for (int i = 0; i < stageAOs.Count; i++)
            {
                if (!stageAOs[i].isDone)
                {
                    finished = false;
                }

                if (!stageAOs[i].allowSceneActivation && stageAOs[i].progress >= 0.9f)
                {
                    stageAOs[i].allowSceneActivation = true;
                }
            }

            if (finished)
            {
                loadingAo = null;
                stageAOs.Clear();
                // Only after every tracked scene load is done does the stage switch go on to
                // create or resume the stage.
                startChangeStage(nextStageType);
            }
        }
    }

    public void registerStageChangeCB(stageChangeCB func)
    {
        // Removing before adding keeps one subscription: registering the same callback twice still
        // calls it once per change.
        onStageChange -= func;
        onStageChange += func;
    }
    public void removeStageChangeCB(stageChangeCB func)
    {
        onStageChange -= func;
    }

    public void changeStage(StageType type, ChangeStageParamater paramForNextStage = null, bool hasLoadingBG = true, params string[] addtiveLevel)
    {
        // A request made while a change is in progress is logged and dropped, not queued.
        if (changingStage)
        {
            Debug.LogError("changeStage Error : Changing Stage Now; StageType=" + type);
            return;
        }
        nextStageType = type;
        m_paramForNextStage = paramForNextStage;

        if (nowStage != null)
        {
            Debug.Log("suspend " + nowStage.ToString());
            nowStage.suspend();
        }
        if (hasLoadingBG)
        {
            loadingUI = UIManager.instance.showUI(UIType.UI_LOADING) as LoadingUI;
        }
        // Clearing nowStage makes update and draw skip the old stage until the new one is set.
        nowStage = null;
        changingStage = true;

        if (addtiveLevel != null)
        {
            for (int i = 0; i < addtiveLevel.Length; i++)
            {
                // These additive loads are started without keeping their AsyncOperation, so
                // nothing waits on them.
                Application.LoadLevelAdditiveAsync(addtiveLevel[i]);
            }
        }

        startChangeStage(nextStageType);

        Debug.Log("About to Change Stage: " + type.GetStringValue());
    }

    public bool isChangingStage()
    {
        return changingStage;
    }

    void startChangeStage(StageType type)
    {
        BasicStage nextStage;
        bool isFirstTime;

        bool isSetResume = true;
        if (stageInstance.ContainsKey(type))
        {
            nextStage = stageInstance[type] as BasicStage;
            // A cached main or login stage is still treated as first time, so it gets init with
            // fresh parameters instead of resume.
            if (type == StageType.STAGE_MAIN || type == StageType.STAGE_LOGIN)
            {
                isFirstTime = true;
            }
            else
            {
                isFirstTime = false;
            }
        }
        else
        {
            // The stage's string value is used as a type name for reflection; if no BasicStage can
            // be made, the change stops here and changingStage stays set.
            nextStage = System.Activator.CreateInstance(System.Type.GetType(type.GetStringValue())) as BasicStage;
            if (nextStage != null)
            {
                stageInstance.Add(type, nextStage);
                isFirstTime = true;
            }
            else
            {
                Debug.LogError("Chagne Stage Failed:Can not create " + type);
                return;
            }
        }

        nowStage = nextStage;
        previousStageType = nowStageType;
        nowStageType = type;

        if (nextStage != null)
        {
                List<string> r = new List<string>();
                nextStage.getPreloadResources(r);

                if (r.Count > 0)
                {
                    for (int i = 0; i < r.Count; i++)
                    {
                        // Each preload path goes into a package named after the stage. The
                        // trailing isFirstTime and isSetResume become the args that onLoadFinish
                        // reads.
                        ResourceCenter.instance.addToPackage(r[i], nowStageType.GetStringValue(), ".prefab");
                    }
                    ResourceCenter.instance.LoadPackage(nowStageType.GetStringValue(), onLoadFinish, onProgress, isFirstTime, isSetResume);
                }
                else
                {
                    // With nothing to preload, the finish step runs directly. For example, args
                    // are (true, true), so args[0] is true and init is chosen.
                    onLoadFinish(null, nowStageType.GetStringValue(), isFirstTime, isSetResume);
                }
        }
    }

    void onLoadFinish(UnityEngine.Object obj, string name, params object[] args)
    {
        bool isFirstTime = (bool)args[0];
        // The worker thread's multiThreadTask runs at the same time as init or resume here on the
        // calling thread.
        threadFinish = false;
        Thread thread = new Thread(exeThread);
        thread.Start();

        if (nowStage != null)
        {
            if (isFirstTime)
            {
                nowStage.init(m_paramForNextStage);
                m_paramForNextStage = null;
            }
            else
            {
                nowStage.resume();
            }
        }

        // Every camera without AspectUtility or BackGroundCam gets an AspectUtility, including
        // cameras the new stage just created.
        foreach (Camera cam in Camera.allCameras)
        {
            if (cam.GetComponent<AspectUtility>() == null && cam.GetComponent<BackGroundCam>() == null)
            {
                cam.gameObject.AddComponent<AspectUtility>();
            }
        }
       

        // Blocks the calling thread until exeThread sets threadFinish, so listeners only see a
        // stage whose thread work is complete.
        while (!threadFinish)
        {
        }
        if (onStageChange != null)
        {
            onStageChange(nowStageType);
        }

        changingStage = false;
    }
    void exeThread()
    {
        if (nowStage != null)
        {
            nowStage.multiThreadTask();
        }
        threadFinish = true;
    }
    void onProgress(float progress, string name, params object[] args)
    {
        if (args.Length > 0)
        {
        }
    }

    public BasicStage getNowStage()
    {
        return nowStage;
    }

    public StageType getPreviousStageType()
    {
        return previousStageType;
    }

    public StageType getNowStageType()
    {
        return nowStageType;
    }

    /// <summary>
    /// Returns a cached stage even when it is not the current one, or null if that type was never
    /// created.
    /// </summary>
    public BasicStage getStageByType(StageType type)
    {
        if (stageInstance.ContainsKey(type))
        {
            return stageInstance[type] as BasicStage;
        }
        return null;
    }
}
