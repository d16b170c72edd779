using System.Collections.Generic;
using UnityEngine;
using Telmeno;

/// <summary>
/// Shows the dialogs asked for, one at a time in the order asked. A dialog is a panel prefab under
/// the dialog prefab path, spawned under UIManager's center anchor and registered with UISystem
/// under its panel name ("DialogOK" shows "DialogPanel-OK"). The panel's text goes to its first
/// label that has no fixed text mapping; the extra commands "CMD_BROADCAST_EVENT", id, text,
/// id, text... broadcast each id with its text once the panel is up (button names, title).
///
/// Answers: "DialogYesNo-Yes" and "CloseDialogOK" answer yes, "DialogYesNo-No" answers no. An
/// answer goes to the dialog whose panel holds the sender, else to the one shown. It broadcasts
/// that dialog's extraEventYes or extraEventNo, closes it and shows the next. "CloseDialogYesNo"
/// closes the panel shown without an answer; an answer sent in the same frame still reaches it.
/// A dialog also ends when its panel is gone by other means (its own close, a level load).
/// Once none is left, "FinishDialog" is broadcast in the next frame.
/// </summary>
public static class DialogSystem
{
	internal class Request
	{
		public int id;
		public string dialogName;
		public string text;
		public string extraEventYes;
		public string extraEventNo;
		public string[] extra;
		public GameObject panel;
		public bool shown;
		public bool closed;
		public bool answered;
	}

	/// <summary>
	/// Dialog names used by the code, with the panel each one shows. Any other name is its own
	/// panel name.
	/// </summary>
	static Dictionary<string, string> s_panelNames = new Dictionary<string, string>
	{
		{ "DialogOK", "DialogPanel-OK" },
		{ "DialogYesNo", "DialogPanel-YesNo 1" },
		{ "DialogConversation", "DialogConversationPanel" },
		{ "DialogConversationTutorial", "DialogConversationTutorialPanel" },
	};

	static int s_lastID = 0;
	static DialogSystemUpdater s_updater;

	static DialogSystem()
	{
		EventManager.AddEventListener(null, "DialogYesNo-Yes", OnDialogYes);
		EventManager.AddEventListener(null, "CloseDialogOK", OnDialogYes);
		EventManager.AddEventListener(null, "DialogYesNo-No", OnDialogNo);
		EventManager.AddEventListener(null, "CloseDialogYesNo", OnCloseDialog);
	}

	static List<Request> Requests
	{
		get { return s_updater != null ? s_updater.requests : null; }
	}

	/// <summary>
	/// Returns the id that RemoveDialog takes.
	/// </summary>
	public static int RequestDialog(string dialogName, string text, string extraEventYes = "", string extraEventNo = "", string[] extra = null)
	{
		if (s_updater == null)
		{
			GameObject go = new GameObject("DialogSystem");
			Object.DontDestroyOnLoad(go);
			s_updater = go.AddComponent<DialogSystemUpdater>();
		}

		Request req = new Request();
		req.id = ++s_lastID;
		req.dialogName = dialogName;
		req.text = text;
		req.extraEventYes = extraEventYes;
		req.extraEventNo = extraEventNo;
		req.extra = extra;
		s_updater.requests.Add(req);

		Debug.Log("Dialog " + req.id + " " + dialogName + ": " + text);
		if (s_updater.requests.Count == 1)
			Show(req);
		return req.id;
	}

	public static void RemoveDialog(int id)
	{
		List<Request> requests = Requests;
		if (requests == null)
			return;
		Request req = requests.Find(r => r.id == id);
		if (req != null)
			Remove(req);
	}

	public static void RemoveAllDialog()
	{
		List<Request> requests = Requests;
		if (requests == null || requests.Count == 0)
			return;
		foreach (Request req in requests)
			ClosePanel(req);
		requests.Clear();
		s_updater.finishPending = true;
	}

	public static bool AnyDialogExist()
	{
		List<Request> requests = Requests;
		return requests != null && requests.Count > 0;
	}

	static void Show(Request req)
	{
		string panelName;
		if (!s_panelNames.TryGetValue(req.dialogName, out panelName))
			panelName = req.dialogName;

		GameObject prefab = Resources.Load(UtilityConfig.instance.getPrefabsDialogPath() + panelName) as GameObject;
		req.panel = EventToUISpawner.SpawnUI(prefab, UIManager.instance.UIAnchor, panelName);
		req.shown = true;

		foreach (UILabel label in req.panel.GetComponentsInChildren<UILabel>(true))
		{
			if (label.GetComponent<ConversationTextMapping>() == null)
			{
				label.text = req.text;
				break;
			}
		}

		if (req.extra != null && req.extra.Length > 0 && req.extra[0] == "CMD_BROADCAST_EVENT")
		{
			for (int i = 1; i + 1 < req.extra.Length; i += 2)
				EventManager.Broadcast(req.extra[i], req.panel, true, req.extra[i + 1]);
		}
	}

	static void ClosePanel(Request req)
	{
		if (req.closed)
			return;
		req.closed = true;
		if (req.panel == null)
			return;

		UISystem.UnregisterObject(req.panel, RecyclePool.GetItemKey(req.panel.name));
		if (RecyclePool.IsRecycleItem(req.panel.name))
			RecyclePool.RecycleItem(req.panel);
		else
			Object.Destroy(req.panel);
	}

	/// <summary>
	/// Ends a dialog and shows the next one waiting.
	/// </summary>
	internal static void Remove(Request req)
	{
		List<Request> requests = Requests;
		if (!requests.Remove(req))
			return;
		ClosePanel(req);

		if (requests.Count > 0)
		{
			if (!requests[0].shown)
				Show(requests[0]);
		}
		else
		{
			s_updater.finishPending = true;
		}
	}

	/// <summary>
	/// The dialog whose panel holds source, or else the one shown.
	/// </summary>
	static Request Find(Object source)
	{
		List<Request> requests = Requests;
		if (requests == null || requests.Count == 0)
			return null;

		GameObject go = source != null ? EventElement.GetGameObject(source) : null;
		if (go != null)
		{
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				foreach (Request req in requests)
				{
					if (req.panel != null && req.panel.transform == t)
						return req;
				}
			}
		}
		return requests[0];
	}

	static bool Answer(bool yes, Object source)
	{
		Request req = Find(source);
		if (req == null || req.answered)
			return false;
		req.answered = true;

		string answer = yes ? req.extraEventYes : req.extraEventNo;
		if (!string.IsNullOrEmpty(answer))
			EventManager.Broadcast(answer, req.panel, true, string.Empty);
		// The answer's listener may have removed it already (RemoveAllDialog).
		Remove(req);
		return true;
	}

	static bool OnDialogYes(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		return Answer(true, origSource);
	}

	static bool OnDialogNo(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		return Answer(false, origSource);
	}

	static bool OnCloseDialog(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		Request req = Find(origSource);
		if (req == null)
			return false;
		ClosePanel(req);
		return true;
	}
}

/// <summary>
/// The frame driver of DialogSystem. The dialogs live here, so they go when it is destroyed.
/// </summary>
public class DialogSystemUpdater : MonoBehaviour
{
	internal List<DialogSystem.Request> requests = new List<DialogSystem.Request>();
	internal bool finishPending;

	void Update()
	{
		// A shown dialog whose panel was closed or destroyed ends here.
		while (requests.Count > 0 && requests[0].shown && (requests[0].closed || requests[0].panel == null))
			DialogSystem.Remove(requests[0]);

		if (finishPending)
		{
			finishPending = false;
			if (requests.Count == 0)
				EventManager.Broadcast("FinishDialog", gameObject, true);
		}
	}
}
