// Stand-in for the hidden object through which a native plug-in (the Facebook SDK, Prime31's billing)
// calls back into the game: each callback posted runs on a later frame, never inside the call that
// posted it. Each plug-in has its own object, made on first use and kept across scene loads.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class PluginCallbacks : MonoBehaviour
{
	private readonly Queue<Action> pending = new Queue<Action>();

	/// <summary>
	/// Queues the callback on host, or on a new object of this name if host is gone; returns the host.
	/// </summary>
	internal static PluginCallbacks Post(PluginCallbacks host, string name, Action callback)
	{
		if (host == null)
		{
			GameObject go = new GameObject(name);
			DontDestroyOnLoad(go);
			host = go.AddComponent<PluginCallbacks>();
		}
		host.pending.Enqueue(callback);
		return host;
	}

	internal void Clear()
	{
		pending.Clear();
	}

	void Update()
	{
		// Callbacks posted while these run wait for the next frame.
		for (int count = pending.Count; count > 0 && pending.Count > 0; count--)
		{
			pending.Dequeue()();
		}
	}
}
