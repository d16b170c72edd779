// Stand-in for NGUI's EventDelegate: a callback kept in a list (a button's onClick, a toggle's
// onChange, a tween's onFinished).
using System.Collections.Generic;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback ();

	Callback mCallback;
	public bool oneShot = false;

	public EventDelegate (Callback call) { mCallback = call; }

	public bool Execute ()
	{
		if (mCallback == null) return false;
		mCallback();
		return true;
	}

	/// <summary>Runs every delegate in the list; one-shot ones are removed once run.</summary>
	static public void Execute (List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				del.Execute();
				if (i >= list.Count) break;
				if (list[i] != del) continue;
				if (del.oneShot) { list.RemoveAt(i); continue; }
			}
			++i;
		}
	}

	static public EventDelegate Add (List<EventDelegate> list, Callback callback)
	{
		return Add(list, callback, false);
	}

	/// <summary>Adds the callback unless the list holds it already.</summary>
	static public EventDelegate Add (List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		foreach (EventDelegate del in list)
			if (del != null && Equals(del.mCallback, callback)) return del;
		EventDelegate ed = new EventDelegate(callback);
		ed.oneShot = oneShot;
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
