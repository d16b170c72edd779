using UnityEngine;
using Telmeno;

/// <summary>
/// Spawns its UI prefab under parent (this object when unset) when its event arrives, such as a
/// "Load...Panel" event, and reports whether something was spawned. The panel goes into UISystem
/// under UIID, or the prefab name when UIID is empty; an EventToDestroy on the panel, or its
/// QuickPanel, takes it away again.
/// </summary>
public class EventToUISpawner : EventListener
{
	public GameObject prefab;
	public GameObject parent;
	public string UIID = string.Empty;
	/// <summary>
	/// UIs locked while the spawned one lives; null spawns no UIBlocker.
	/// </summary>
	public string[] blockUIs;

	protected override bool OnEvent(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		GameObject go = SpawnUI(prefab, parent != null ? parent : gameObject, UIID, blockUIs);
		return go != null;
	}

	/// <summary>
	/// Takes the prefab's instance from RecyclePool (a pooled panel rises again, anything else is
	/// instantiated) and puts it under parent. With refTransform its local position, rotation and
	/// scale are copied; without, it sits at the parent's origin at scale one. Its listeners are
	/// registered again and RecyclePool is told so. blockUIs sets up a UIBlocker with UIID.
	/// registerUI false keeps list rows out of UISystem.
	/// </summary>
	public static GameObject SpawnUI(GameObject prefab, GameObject parent, string UIID, string[] blockUIs = null, Transform refTransform = null, bool registerUI = true)
	{
		if (prefab == null)
		{
			Debug.LogWarning("EventToUISpawner: nothing to spawn under " + parent);
			return null;
		}

		GameObject go = RecyclePool.GetItem(prefab);
		Transform t = go.transform;
		if (parent != null)
			t.parent = parent.transform;
		if (refTransform != null)
		{
			t.localPosition = refTransform.localPosition;
			t.localRotation = refTransform.localRotation;
			t.localScale = refTransform.localScale;
		}
		else
		{
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
		}

		// A risen panel had its listeners removed when it sank; a new one registered in Awake.
		foreach (EventListener el in go.GetComponentsInChildren<EventListener>(true))
			el.ForceRegister();
		RecyclePool.EventListenerRegisterComplete(go);

		string name = string.IsNullOrEmpty(UIID) ? RecyclePool.GetItemKey(go.name) : UIID;
		if (blockUIs != null)
		{
			UIBlocker blocker = go.GetComponent<UIBlocker>();
			if (blocker == null)
				blocker = go.AddComponent<UIBlocker>();
			blocker.Setup(name, blockUIs);
		}
		// A risen panel's blockers were released when it sank, and Start does not run again.
		foreach (UIBlocker ub in go.GetComponents<UIBlocker>())
			UISystem.Block(ub);

		if (registerUI)
			UISystem.RegisterObject(go, name);
		return go;
	}
}
