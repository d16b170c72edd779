using UnityEngine;

/// <summary>
/// Util class for loading screen. this class bloadcast after finish loading.
/// </summary>
public class LoadingScreenManager : MonoBehaviour
{
    /// <summary>
    /// Finish load bloadcast after load finish. the event param asset from this class. 
    /// </summary>
    public Telmeno.EventElement EndLoadEvent;

    /// <summary>
    /// The minimum total loading time, when fast than minimumLoadingTime, make it up the gap, 
    /// but other delay time are not made up
    /// </summary>
    public float minimumLoadingTime = 1f;
    /// <summary>
    /// Start load event ID. When get event will Start record time, for make-up time at end of loading
    /// </summary>
    public string StartLoadEventID = string.Empty;
    /// <summary>
    /// Check Close load event ID. When get event, will start delay farest loading time than tramsmit finish bloadcast.
    /// </summary>
    public string CloseLoadScreenEventID = string.Empty;

    /// <summary>
    /// Start loading sence time
    /// </summary>
    private float startTime;


    void Awake()
    {
        Telmeno.EventManager.AddEventListener(null, StartLoadEventID, EventStartLoad);
        Telmeno.EventManager.AddEventListener(null, CloseLoadScreenEventID, EventStartCloseLoadScreen);
    }
    void OnDestroy()
    {
        Telmeno.EventManager.RemoveEventListener(null, StartLoadEventID, EventStartLoad);
        Telmeno.EventManager.RemoveEventListener(null, CloseLoadScreenEventID, EventStartCloseLoadScreen);
    }

    /// <summary>
    /// Events start load.
    /// </summary>
    /// <param name="eventID">Event I.</param>
    /// <param name="origSource">Original source.</param>
    /// <param name="paramBool">If set to <c>true</c> parameter bool.</param>
    /// <param name="paramString">Parameter string.</param>
    /// <param name="paramEX">Parameter ex.</param>
    /// <returns></returns>
    private bool EventStartLoad(string eventID, Object origSource,
        bool paramBool, string paramString, object[] paramEX)
    {
        startTime = Time.realtimeSinceStartup;
        return true;
    }

    /// <summary>
    /// Events start close load screen.
    /// </summary>
    /// <param name="eventID">Event I.</param>
    /// <param name="origSource">Original source.</param>
    /// <param name="paramBool">If set to <c>true</c> parameter bool.</param>
    /// <param name="paramString">Parameter string.</param>
    /// <param name="paramEX">Parameter ex.</param>
    /// <returns></returns>
    private bool EventStartCloseLoadScreen(string eventID, Object origSource,
        bool paramBool, string paramString, object[] paramEX)
    {
        // make up the time when too fast
        float gap = 0f;
        // realtimeSinceStartup is used so timeScale changes do not distort the measured time. If
        // the start event never came, startTime is 0, so time since startup is measured.
        float loadingTime = Time.realtimeSinceStartup - startTime;
        if (loadingTime < minimumLoadingTime)
        {
            // Only the shortfall is added. Example: minimum 1 s, loading took 0.3 s, so both delay
            // bounds grow by 0.7 s.
            gap += (minimumLoadingTime - loadingTime);
        }

        Vector2 delay = new Vector2(EndLoadEvent.delayTime.x + gap, EndLoadEvent.delayTime.y + gap);
        object[] param = null;
        // this is always non-null inside the method, so the parameter array is always built, with
        // this component first.
        if (this != null || EndLoadEvent.paramObj != null)
            param = new object[] { this, EndLoadEvent.paramObj };

        Telmeno.EventManager.Broadcast(EndLoadEvent.eventID, this.gameObject, EndLoadEvent.paramBool,
            EndLoadEvent.paramString, param, delay);
        return true;
    }
}
