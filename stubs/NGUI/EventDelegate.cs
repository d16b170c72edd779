// Stand-in for NGUI's EventDelegate: a callback kept in a list (a button's onClick, a toggle's
// onChange, a tween's onFinished).
using System.Collections.Generic;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback ();

	Callback mCallback;

	public EventDelegate (Callback call) { mCallback = call; }

	public bool Execute ()
	{
		if (mCallback == null) return false;
		mCallback();
		return true;
	}

	/// <summary>Runs every delegate in the list, in order.</summary>
	static public void Execute (List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate del in list.ToArray())
			if (del != null) del.Execute();
	}

	/// <summary>Adds the callback unless the list holds it already.</summary>
	static public EventDelegate Add (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		foreach (EventDelegate del in list)
			if (del != null && Equals(del.mCallback, callback)) return del;
		EventDelegate ed = new EventDelegate(callback);
		list.Add(ed);
		return ed;
	}

	static public bool Remove (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && Equals(list[i].mCallback, callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
