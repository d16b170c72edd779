/*
 * Shows a random loading tip on a pooled node and refreshes it, sending the text out through
 * broadcast events. Tips stay hidden until a LoadingTipsManager instance exists, and a static flag
 * records this for every node. After that, the text changes every 5 seconds of real time, on a tap
 * if the static switch is on, and when this node rises from the pool. While the node sits in the
 * recycle pool, Update does nothing.
 */
using UnityEngine;

/// <summary>
/// Script for each node in the Loading Tips pool.
/// </summary>
public class LoadingTips : MonoBehaviour
{
    /// <summary>
    /// Static, so each new pick avoids the key that any node showed last.
    /// </summary>
    private static string lastTipsKey;
    private float tipsLastUpdateTime;
    private bool inRecyclePool = false;
    public static bool tapToUpdateTips = false;
    private static bool tipsDataReady = false; // whether LoadingTipsManager is ready

    private void Awake()
    {
        Telmeno.EventManager.AddEventListener(gameObject, "SinkIntoRecyclePool", EventSinkIntoRecyclePool);
        Telmeno.EventManager.AddEventListener(gameObject, "RiseComplete", EventRiseComplete);
        Telmeno.EventManager.AddEventListener(gameObject, "ClickTipsContent", EventClickTipsContent);
    }

    private void Start()
    {
        // Nodes that start after the data is ready show tips at once; the rest wait for Update to
        // find the manager.
        Telmeno.EventManager.Broadcast("ShowLoadingTips", gameObject, tipsDataReady);
        Telmeno.EventManager.Broadcast("SetLoadingTips", gameObject, true, string.Empty);
        UpdateLoadingTipsText();

        var label = gameObject.GetComponentInChildren<UILabel>();
        label.alignment = NGUIText.Alignment.Left;
    }

    private void Update()
    {
        if (inRecyclePool)
            return;

        // The first node that sees the manager sets the shared flag, so later nodes skip this
        // branch.
        if (!tipsDataReady && LoadingTipsManager.instance != null)
        {
            tipsDataReady = true;
            Telmeno.EventManager.Broadcast("ShowLoadingTips", gameObject, true);
            UpdateLoadingTipsText();
        }

        if (tipsDataReady)
        {
            var currTime = Time.realtimeSinceStartup;
            // Real time keeps the rotation going even when the game's time scale is paused.
            if (currTime - tipsLastUpdateTime > 5.0f)
            {
                UpdateLoadingTipsText();
            }
        }
    }

    private void OnDestroy()
    {
        Telmeno.EventManager.RemoveEventListener(gameObject, "SinkIntoRecyclePool", EventSinkIntoRecyclePool);
        Telmeno.EventManager.RemoveEventListener(gameObject, "RiseComplete", EventRiseComplete);
        Telmeno.EventManager.RemoveEventListener(gameObject, "ClickTipsContent", EventClickTipsContent);
    }

    /// <summary>
    /// Get new random Tips and update text label.
    /// </summary>
    private void UpdateLoadingTipsText()
    {
        if (!tipsDataReady)
            return;

        // Reset on every refresh, so a tap or a rise also restarts the 5-second countdown.
        tipsLastUpdateTime = Time.realtimeSinceStartup;
        var retryTimes = 0;
        var tipsKey = LoadingTipsManager.instance.RandomLoadingTips.textKey;
        // Draws up to 10 more times to avoid a repeat; if the pool holds one tip, that same tip
        // shows after the retries.
        while (tipsKey == lastTipsKey && retryTimes < 10)
        {
            tipsKey = LoadingTipsManager.instance.RandomLoadingTips.textKey;
            retryTimes++;
        }

        Telmeno.EventManager.Broadcast("SetLoadingTips", gameObject, true, ConversationTextManager.GetText(tipsKey, true));
        
        lastTipsKey = tipsKey;
    }

    private bool EventClickTipsContent(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEx)
    {
        if (tapToUpdateTips)
        {
            UpdateLoadingTipsText();
        }

        return true;
    }


    private bool EventSinkIntoRecyclePool(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEx)
    {
        inRecyclePool = true;
        return true;
    }

    /// <summary>
    /// Invoked when the pool object is risen up.
    /// Use it to determine if this is the GameObject which rises up.
    /// </summary>
    private bool EventRiseComplete(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEx)
    {
        // Every node gets this event, but only the one whose name matches paramString leaves the
        // pool and refreshes.
        if (gameObject != null && paramString == gameObject.name)
        {
            inRecyclePool = false;
            UpdateLoadingTipsText();
        }
        return true;
    }
}
