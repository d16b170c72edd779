/*
 * Drives a legacy Animation component by hand instead of letting it play clips itself. SetAnim
 * stores per-clip settings in animInfoMap and queues weight targets in crossfade: the outgoing
 * clip fades toward 0 and the new clip toward 1. Each frame, UpdateAnim moves weights toward those
 * targets, advances each weighted state's time by its speed, samples the pose once, then disables
 * every state. Finished clips are detected per state, and any event array attached to that clip is
 * broadcast once.
 */
using UnityEngine;
using System.Collections;
using Telmeno;

public class AnimHandler : MonoBehaviour {
    /// <summary>
    /// Per-clip AnimInfo keyed by clip name, created on first SetAnim or on the first completion
    /// check for that clip.
    /// </summary>
    Hashtable animInfoMap = new Hashtable();

    public bool         showDebug;
    public bool         useTimeScale = true;
    public Animation    target;
    public bool         recvEvent;

    /// <summary>
    /// Clip name to CrossFadeData; an entry lives only until that clip's weight reaches its target.
    /// </summary>
    Hashtable   crossfade = new Hashtable();
    string      currAnim;
    bool        bInit;

    public AnimHandler() {}

    /// <summary>
    /// Convenience overload that builds a SetAnimInfo from the clip name and fade time.
    /// </summary>
    public static void SetAnim(GameObject go, string clipName, float xfadeTime = 0.3f) {
        SetAnimInfo info = new SetAnimInfo(clipName);
        info.xfadeTime = xfadeTime;
        SetAnim(go, info);
    }

    /// <summary>
    /// Adds an AnimHandler to the object if it has none, so callers need not set one up first.
    /// </summary>
    public static void SetAnim(GameObject go, SetAnimInfo setAnimInfo)
    {
        AnimHandler animHandler = go.GetComponent<AnimHandler>();
        if (animHandler == null) {
            animHandler = go.AddComponent<AnimHandler>();
        }

        if (animHandler != null) {
            animHandler.SetAnim(setAnimInfo);
        }
    }

    /// <summary>
    /// Guarded by bInit so it runs once, whether reached from Awake or from SetAnim. The target
    /// falls back to this object's Animation, then to one in its children. The clip already playing
    /// becomes currAnim so the first SetAnim fades it out. The target is then stopped so only
    /// UpdateAnim moves time.
    /// </summary>
    void Init()
    {
        if(bInit)
        {
            return;
        }

        bInit = true;
        if (target == null)
        {
            target = animation;
        }
        if (target == null)
        {
            target = GetComponentInChildren<Animation>();
        }
        if (target != null)
        {
            foreach(AnimationState state in target)
            {
                if(target.IsPlaying(state.name))
                {
                    currAnim = state.name;
                }
            }
            target.Stop();
        }
    }

    void Awake() {
        Init();
    }

    void SetCrossFadeData(string animName, float time, float targetWeight) {
        if (crossfade.ContainsKey(animName)) {
            CrossFadeData cf = crossfade[animName] as CrossFadeData;
            cf.time = time;
            cf.targetWeight = targetWeight;
        }
        else {
            CrossFadeData cf = new CrossFadeData();
            cf.time = time;
            cf.targetWeight = targetWeight;
            crossfade[animName] = cf;
        }
    }

    /// <summary>
    /// A clip counts as done at or past its end when playing forward, or at or before 0 when
    /// reversed.
    /// </summary>
    bool CheckAnimDone(AnimationState state)
    {
        if (state == null)
        {
            return false;
        }

        bool bDone = false;
        AnimInfo ai = null;

        if (!animInfoMap.ContainsKey(state.name))
        {
            animInfoMap[state.name] = new AnimInfo(state.name);
        }

        ai = animInfoMap[state.name] as AnimInfo;

        if (ai.speed >= 0.0f)
        {
            if (state.time >= state.length)
            {
                bDone = true;
                if (this.gameObject.name == "Lock" && state.name != "Idle")
                {
                    DebugMenu.AddDebugMessage(this.gameObject.name + "," + state.name + " done");
                }
            }
        }
        else
        {
            if (state.time <= 0.0f)
            {
                bDone = true;
            }
        }

        if (bDone && ai.eventArray != null)
        {
            if (this.gameObject.name == "Lock" && state.name != "Idle")
            {
                DebugMenu.AddDebugMessage(this.gameObject.name + "," + state.name + " on done event");
            }

            EventArray ea = ai.eventArray;
            // Cleared before broadcasting, so each attached event array fires at most once.
            ai.eventArray = null;

            ea.Broadcast(this.gameObject, this);
        }

        return bDone;
    }

    void SetAnim(SetAnimInfo setAnimInfo) {
        Init();
        
        if (target == null || setAnimInfo.clipName == null)
        {
            return;
        }

        if (currAnim != null)
        {
            // The clip being replaced fades to weight 0. If it is the same clip as the new one,
            // the target is overwritten to 1 below.
            SetCrossFadeData(currAnim, setAnimInfo.xfadeTime, 0f);
        }

        AnimInfo ai = null;

        // Updata AnimInfo
        if (!animInfoMap.ContainsKey(setAnimInfo.clipName))
        {
            ai = new AnimInfo(setAnimInfo);
            animInfoMap[setAnimInfo.clipName] = ai;
        }
        else
        {
            ai = animInfoMap[setAnimInfo.clipName] as AnimInfo;
            if (ai != null)
            {
                ai.Set(setAnimInfo);
            }
        }

        // Processing Animation
        AnimationState state = target[setAnimInfo.clipName];

        if (state != null)
        {
            state.speed = ai.speed;

            // A positive startFrom wins. Otherwise a reversed clip starts at its end so it can run
            // back to 0.
            if (ai.startFrom > 0.0f)
            {
                state.time = ai.startFrom;
            }
            else if (state.speed >= 0.0f)
            {
                state.time = 0.0f;
            }
            else
            {
                state.time = state.length;
            }
        }

        SetCrossFadeData(setAnimInfo.clipName, setAnimInfo.xfadeTime, 1f);

        currAnim = setAnimInfo.clipName;
        // With a zero delta this applies instant fades (xfadeTime 0 or less) and samples the start
        // pose without advancing time.
        UpdateAnim(true);
    }

    void Update() {
        UpdateAnim();
    }

    void UpdateAnim(bool init = false)
    {
        if (target == null)
        {
            return;
        }

        // useTimeScale selects Unity's scaled Time.deltaTime; otherwise the value comes from
        // TimeManager.
        float deltaTime = useTimeScale ? Time.deltaTime : TimeManager.deltaTime;

        if (init)
        {
            deltaTime = 0f;
        }
        else if (deltaTime <= 0f)
        {
            // A zero or negative delta skips the frame entirely, including sampling and the
            // completion checks.
            return;
        }

        foreach (AnimationState state in target)
        {
            if (crossfade != null && crossfade.ContainsKey(state.name)) {
                CrossFadeData cf = crossfade[state.name] as CrossFadeData;
                float targetWeight = cf.targetWeight;
                float weightDiff = targetWeight - state.weight;
                float absWeightDiff = Mathf.Abs(weightDiff);
                // Weights move linearly over the remaining fade time. Example: weight 0, target 1,
                // time 0.3, delta 0.1. Time drops to 0.2 and weight rises by 0.1*1/0.2 to 0.5.
                // Next, time drops to 0.1 and weight rises by 0.1*0.5/0.1 to 1. The next frame
                // finds no difference and removes the entry.
                if ((absWeightDiff > 0f && cf.time - deltaTime <= 0f) || absWeightDiff == 0f) {
                    state.weight = targetWeight;
                    crossfade.Remove(state.name);
                }
                else if(absWeightDiff > 0f) {
                    cf.time -= deltaTime;
                    state.weight += deltaTime * weightDiff / cf.time;
                }
            }
            
            // Only states with weight above 0 have their time advanced.
            state.enabled = state.weight > 0f;
            if (state.enabled) {
                state.time += state.speed * deltaTime;
            }
        }

        target.Sample();

        // check anim done
        foreach(AnimationState state in target)
        {
            // States are disabled again after Sample so the Animation component never advances
            // them itself between frames.
            state.enabled = false;

            if(CheckAnimDone(state))
            {
            }
        }
    }

    /// <summary>
    /// Debug panel shown when showDebug is set. It has a global time-scale slider and, per state, a
    /// button that calls SetAnim plus direct editors for weight, normalized time, time and speed.
    /// </summary>
    void OnGUI() {
        if (showDebug == false)
        {
            return;
        }

        GUILayoutOption goWidth = GUILayout.Width(100);
        Time.timeScale = GUILayout.HorizontalSlider(Time.timeScale, 0, 1 ,GUILayout.Width(100));

        if (animation != null)
        {
            foreach (AnimationState state in animation)
            {
                GUILayout.BeginHorizontal( goWidth );
                if (GUILayout.Button(state.name, goWidth))
                {
                    SetAnim(new SetAnimInfo(state.name));
                }
                state.weight        = GUILayout.HorizontalSlider(state.weight,        0, 1, goWidth);
                state.normalizedTime = GUILayout.HorizontalSlider(state.normalizedTime, 0, 1, goWidth);
                state.time          = float.Parse(GUILayout.TextField(state.time.ToString(), goWidth));
                GUILayout.Label(state.speed + "/" + state.normalizedSpeed, goWidth);
                state.speed         = GUILayout.HorizontalSlider(state.speed,       -1, 1, goWidth);
                GUILayout.EndHorizontal();
            }
            animation.Sample();
        }
    }
}
