/*
 * Keeps one reusable instance per prefab name, so panels can be hidden and shown again instead of
 * being destroyed and rebuilt. GetItem hands out plain Instantiate copies for objects that are not
 * pooled. For pooled objects it reuses or lazily creates a slot, restores the slot's scale and,
 * when the slot was sunk, marks it Rise and sends StartRise through the hierarchy. RecycleItem
 * does the reverse: it zeroes the scale, marks the slot Sink, sends SinkIntoRecyclePool, and
 * strips listeners, blockers and UI registration. EventListenerRegisterComplete then finishes a
 * rise. Slots are keyed by the object name without its "(Clone)" suffix, and PoolSize and
 * TrashTime decide when sunk slots are destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Telmeno;

/// <summary>
/// One pool entry. lastRecycleTime is the creation time or the last sink time, and it drives
/// age-based trimming. status holds a RecycleItemStatus cast to int.
/// </summary>
public class RecycleItemSlot
{
    public GameObject item;
    public float lastRecycleTime;
	public int status;
	/// <summary>
	/// Replaced by the instance's own scale when the slot is created; GetItem restores it because
	/// RecycleItem shrinks the object to zero.
	/// </summary>
	public Vector3 origScale = Vector3.one;

    public RecycleItemSlot(GameObject go, float time)
    {
        item = go;
        lastRecycleTime = time;
    }
}

public static class RecyclePool
{
	/// <summary>
	/// Unrecord is what GetRecycleItemStatus reports for a key with no slot. Newborn marks a
	/// freshly instantiated item, Rise an item handed out again, and Sink an item parked in the
	/// pool.
	/// </summary>
	public enum RecycleItemStatus
	{
		Unrecord = 0,
		Newborn = 1,
		Rise = 2,
		Sink = 3,
	}
	public const string EVENT_SINK_INTO_RECYCLE_POOL = "SinkIntoRecyclePool";
	public const string EVENT_START_RISE = "StartRise";
	public const string EVENT_REGISTER_COMPLETE = "RegisterComplete";
	public const string EVENT_RISE_COMPLETE = "RiseComplete";
	
    private static bool m_useRecyclePool = true;
    /// <summary>
    /// Soft cap: only sunk slots are ever trimmed, so the count can stay above this while panels
    /// are in use.
    /// </summary>
    private static int m_PoolSize = 6;
    /// <summary>
    /// Age in seconds (180) after which a sunk slot is discarded at the next trim.
    /// </summary>
    private static float m_TrashTime = 3 * 60.0f;
    private static Dictionary<string, RecycleItemSlot> m_itemPool = new Dictionary<string, RecycleItemSlot>();
    public static bool useRecyclePool
    {
        get
        {
            return m_useRecyclePool;
        }
        set
        {
            // Turning pooling off destroys the sunk instances and forgets every slot; instances
            // still in use stay alive but are no longer tracked.
            m_useRecyclePool = value;
			if(!m_useRecyclePool)
			{
				clearRecyclePool();
			}
        }
    }

    public static int PoolSize
    {
        get
        {
            return m_PoolSize;
        }
        set
        {
            int lastPoolSize = m_PoolSize;
            m_PoolSize = value;
            // Only shrinking triggers a trim; raising the cap leaves the pool as it is.
            if (lastPoolSize > m_PoolSize)
            {
                clearOlderSlot();
            }
        }
    }

    public static float TrashTime
    {
        get
        {
            return m_TrashTime;
        }
        set
        {
            m_TrashTime = value;
            // Any change triggers a trim, but clearOlderSlot still returns early unless the pool
            // is over PoolSize.
            clearOlderSlot();
        }
    }

    public static void RecycleItem(GameObject go)
    {
        string key = GetItemKey(go.name);
		// The slot is found by go's stripped name; if no slot exists yet, one is created and a new
		// copy of go is instantiated.
		RecycleItemSlot slot = GetRecycleItemSlot(go);
        slot.lastRecycleTime = Time.time;
		slot.status = (int)RecycleItemStatus.Sink;
		m_itemPool[key] = slot;
		// Hides the panel by scale rather than deactivating it, so it stays active in the scene.
		go.transform.localScale = Vector3.zero;
		MonoBehaviour[] monoBehaviours = go.GetComponentsInChildren<MonoBehaviour>();
		// Events go once per distinct GameObject name: a child with two scripts is notified once,
		// and of two children both named "Btn" only the first one found is notified.
		Dictionary<string, MonoBehaviour> subDic = new Dictionary<string, MonoBehaviour>();
		foreach(MonoBehaviour subMono in monoBehaviours)
		{
			if(!subDic.ContainsKey(subMono.gameObject.name))
			{
				subDic.Add(subMono.gameObject.name, subMono);
			}
		}
		foreach(var subMonoPair in subDic)
		{
			SendEvent(subMonoPair.Value.gameObject, EVENT_SINK_INTO_RECYCLE_POOL);
		}
		subDic.Clear();

		EventListener[] eventListeners = go.GetComponentsInChildren<EventListener>();
		foreach(EventListener el in eventListeners)
		{
			el.Del();
		}
		// Only blockers on the root object are released, not those on its children.
		UIBlocker[] uib = go.GetComponents<UIBlocker>();
		foreach(UIBlocker ub in uib)
		{
			UISystem.Unblock(ub);
		}
		UISystem.UnregisterObject(go, key);
        // Trims after the slot has become Sink, so this panel can itself be destroyed right away
        // if the pool is over its cap.
        clearOlderSlot();
    }

    public static GameObject GetItem(GameObject go)
    {
        GameObject item = null;
		// The three checks below bypass the pool: fade-out panels, objects without a QuickPanel,
		// and names containing "utorial" (matching either "Tutorial" or "tutorial") always get a
		// fresh copy.
		if(go.GetComponent<EventToPanelFadeOut>() != null)
		{
			return (GameObject)GameObject.Instantiate(go, go.transform.position, Quaternion.identity);
		}
		if(go.GetComponent<QuickPanel>() == null)
		{
			return (GameObject)GameObject.Instantiate(go, go.transform.position, Quaternion.identity);
		}
        if (go.name.IndexOf("utorial") != -1)
        {
            return (GameObject)GameObject.Instantiate(go, go.transform.position, Quaternion.identity);
        }
        if (m_useRecyclePool)
        {
            RecycleItemSlot slot = GetRecycleItemSlot(go);
            item = slot.item;
			item.transform.localScale = slot.origScale;
        }
        else
        {
            return (GameObject)GameObject.Instantiate(go, go.transform.position, Quaternion.identity);
        }
		
		// Only a Sink slot gets here, because the slot now exists. First GetItem: Newborn, no
		// events. After RecycleItem: Sink, so the next GetItem sets Rise and sends StartRise. A
		// Newborn item stays Newborn until it is recycled.
		if(GetRecycleItemStatus(item.name) != RecycleItemStatus.Rise &&
		   GetRecycleItemStatus(item.name) != RecycleItemStatus.Newborn)
		{
			RecycleItemSlot slot = GetRecycleItemSlot(go);
			slot.status = (int)RecycleItemStatus.Rise;
			UILocker[] ul = item.GetComponentsInChildren<UILocker>();
			foreach(UILocker ull in ul)
			{
				GameObject.Destroy(ull);
			}
			
			MonoBehaviour[] monoBehaviours = item.GetComponentsInChildren<MonoBehaviour>();
			Dictionary<string, MonoBehaviour> subDic = new Dictionary<string, MonoBehaviour>();
			foreach(MonoBehaviour subMono in monoBehaviours)
			{
				if(!subDic.ContainsKey(subMono.gameObject.name))
				{
					subDic.Add(subMono.gameObject.name, subMono);
				}
			}
			foreach(var subMonoPair in subDic)
			{
				SendEvent(subMonoPair.Value.gameObject, EVENT_START_RISE);
			}
			subDic.Clear();
		}
		
        return item;
    }

    public static string GetItemKey(string key)
    {
        // Cuts at the first "(Clone)", so "ShopPanel(Clone)(Clone)" and "ShopPanel(Clone) 2" both
        // map to "ShopPanel".
        int cloneTextIndex = key.IndexOf("(Clone)");
        if (cloneTextIndex != -1)
        {
            key = key.Substring(0, cloneTextIndex);
        }
        return key;
    }

    public static bool IsRecycleItem(string key)
    {
        key = GetItemKey(key);
        // True for any status, including items currently in use.
        return m_itemPool.ContainsKey(key);
    }
	
	public static bool InRecyclePool(string key)
	{
		key = GetItemKey(key);
		if(m_itemPool.ContainsKey(key))
		{
			return GetRecycleItemStatus(key) == RecycleItemStatus.Sink;
		}
		return false;
	}
	
	public static RecycleItemStatus GetRecycleItemStatus(string key)
	{
		key = GetItemKey(key);
		if(m_itemPool.ContainsKey(key))
		{
			return (RecycleItemStatus)m_itemPool[key].status;
		}
		return RecycleItemStatus.Unrecord;
	}
	
	private static void SendEvent(GameObject go, string eventID)
	{
		EventManager.SendObjectEvent(go, eventID, null, false, go.name, null, Vector2.zero);
	}
	
	public static void EventListenerRegisterComplete(GameObject go)
	{
		// The true argument includes inactive children. Enabled flags are restored for every call,
		// but the rise events follow only while the status is Rise.
		EventListener[] eventListeners = go.GetComponentsInChildren<EventListener>(true);
		foreach(EventListener el in eventListeners)
		{
			el.RecoverEnabledFlag();
		}
		if(GetRecycleItemStatus(go.name) == RecycleItemStatus.Rise)
		{
			MonoBehaviour[] monoBehaviours = go.GetComponentsInChildren<MonoBehaviour>();
			Dictionary<string, MonoBehaviour> subDic = new Dictionary<string, MonoBehaviour>();
			foreach(MonoBehaviour subMono in monoBehaviours)
			{
				if(!subDic.ContainsKey(subMono.gameObject.name))
				{
					subDic.Add(subMono.gameObject.name, subMono);
				}
			}
			foreach(var subMonoPair in subDic)
			{
				SendEvent(subMonoPair.Value.gameObject, EVENT_REGISTER_COMPLETE);
				SendEvent(subMonoPair.Value.gameObject, EVENT_RISE_COMPLETE);
			}
			subDic.Clear();
			
			// Adds another SimulateStartToEvent on each risen registration and gives it all
			// StartToEvent components of the hierarchy.
			go.AddComponent<SimulateStartToEvent>();
			SimulateStartToEvent sste = go.GetComponent<SimulateStartToEvent>();
			sste.stes = go.GetComponentsInChildren<StartToEvent>();

            StageButtonExtra[] sbes = go.GetComponentsInChildren<StageButtonExtra>();
            foreach (StageButtonExtra sbe in sbes)
            {
                // Each stage button gets its own event ID, "UpdateStageButton" followed by that
                // button object's name.
                EventManager.Broadcast("UpdateStageButton" + sbe.gameObject.name,
                                   null,
                                   false,
                                   go.name,
                                   null,
                                   Vector2.zero);
            }
		}
	}
	
    /// <summary>
    /// Lazily creates the slot and its instance on first use for a name; later calls with any clone
    /// of that name return the same slot.
    /// </summary>
    private static RecycleItemSlot GetRecycleItemSlot(GameObject go)
    {
        string key = GetItemKey(go.name);
        if (!m_itemPool.ContainsKey(key))
        {
            RecycleItemSlot slot = new RecycleItemSlot(null, Time.time);
            m_itemPool.Add(key, slot);
            GameObject item = (GameObject)GameObject.Instantiate(go, go.transform.position, Quaternion.identity);
			
			slot.item = item;
            slot.origScale = item.transform.localScale;
			slot.status = (int)RecycleItemStatus.Newborn;
        }
        return m_itemPool[key];
    }
	
    private static int sinkTimeCompare(string a, string b)
    {
        // Orders keys by ascending lastRecycleTime, so List.Sort puts the longest-sunk slots
        // first; both keys must be in the pool.
        RecycleItemSlot ra = m_itemPool[a];
        RecycleItemSlot rb = m_itemPool[b];
        if (ra.lastRecycleTime < rb.lastRecycleTime)
        {
            return -1;
        }
        if (ra.lastRecycleTime > rb.lastRecycleTime)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Runs only when the pool holds more than PoolSize slots. It removes the oldest sunk slots until
    /// the count equals PoolSize, then removes every sunk slot already older than TrashTime, so it can
    /// remove more slots than the overflow.
    /// </summary>
    private static void clearOlderSlot()
    {
        // Example: 8 slots, PoolSize 6, TrashTime 180, and three sunk slots aged 200, 50 and 10
        // seconds. deleteCount is 2, so the slots aged 200 and 50 are removed. The expired list
        // holds only the 200-second slot, which is already gone.
        int deleteCount = m_itemPool.Count - m_PoolSize;
        if (deleteCount < 1)
        {
            return;
        }

        List<string> keys = new List<string>();
        List<string> sinkedKeys = new List<string>();
        foreach(var kvp in m_itemPool)
        {
            RecycleItemSlot slot = kvp.Value;
            float timeDiff = Time.time - slot.lastRecycleTime;
            // Only sunk slots are candidates; a panel in use keeps its slot.
            if (slot.status != (int)RecycleItemStatus.Sink)
            {
                continue;
            }
            sinkedKeys.Add(kvp.Key);
            if (timeDiff >= m_TrashTime)
            {
                keys.Add(kvp.Key);
            }
        }

        sinkedKeys.Sort(sinkTimeCompare);
        int num = sinkedKeys.Count;
        for (int i = 0; i < num; i++)
        {
            string key = sinkedKeys[i];
            // Only sunk items are destroyed.
            if (m_itemPool[key].status == (int)RecycleItemStatus.Sink)
            {
                UnityEngine.Object.Destroy(m_itemPool[key].item);
            }
            m_itemPool.Remove(key);
            --deleteCount;
            if (deleteCount < 1)
            {
                break;
            }
        }
        foreach (string key in keys)
        {
            // The overflow loop may already have removed this key.
            if (m_itemPool.ContainsKey(key))
            {
                if (m_itemPool[key].status == (int)RecycleItemStatus.Sink)
                {
                    UnityEngine.Object.Destroy(m_itemPool[key].item);
                }
                m_itemPool.Remove(key);
            }
        }
    }
	
	private static void clearRecyclePool()
	{
		if(m_itemPool == null)
		{
			return;
		}
		// Only sunk instances are destroyed; panels in use are left in the scene.
		foreach(var kvPair in m_itemPool)
		{
			if(kvPair.Value.status == (int)RecycleItemStatus.Sink)
        	{
            	UnityEngine.Object.Destroy(kvPair.Value.item);
        	}
		}
		m_itemPool.Clear();
	}

    private static void Init()
    {
        m_itemPool = new Dictionary<string, RecycleItemSlot>();
        m_PoolSize = 10;
        m_TrashTime = 3 * 60.0f;
    }
}
