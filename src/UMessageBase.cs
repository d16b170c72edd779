using UnityEngine;
using System.Collections;

/// <summary>
/// Base of every request sent to the game server. The string-keyed indexer maps "0", "1", ... to
/// the request's parameter slots; reading a slot never set gives null.
/// </summary>
public class UMessageBase : RPCRequest
{
	public UMessageBase(int mode) : base(mode)
	{
	}

	public object this[string key]
	{
		get
		{
			int index = int.Parse(key);
			if (index < m_params.Count)
			{
				return m_params[index];
			}
			return null;
		}
		set
		{
			int index = int.Parse(key);
			while (m_params.Count <= index)
			{
				m_params.Add(null);
			}
			m_params[index] = value;
		}
	}

	/// <summary>
	/// Hands the request to HttpHandler; timeoutCB, when given, runs if no reply comes in time.
	/// </summary>
	public void Send(HttpHandler.VoidDelegate timeoutCB)
	{
		HttpHandler.instance.Send(this, timeoutCB);
	}
}
