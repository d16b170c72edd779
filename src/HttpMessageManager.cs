using UnityEngine;
using System.Collections.Generic;
using BrimeviaLib;

/// <summary>
/// Replies of async and WWW loads wait here until HttpHandler's Update hands them to RPCService on
/// the main thread. AddMessage may be called from thread-pool threads.
/// </summary>
public class HttpMessageManager
{
	private static Queue<URLResponse> m_messages = new Queue<URLResponse>();
	private static object m_lock = new object();

	public static void AddMessage(URLResponse response)
	{
		lock (m_lock)
		{
			m_messages.Enqueue(response);
		}
	}

	/// <summary>
	/// Delivers every reply that has arrived, oldest first.
	/// </summary>
	public static void Update(RPCService service)
	{
		while (true)
		{
			URLResponse response = null;
			lock (m_lock)
			{
				if (m_messages.Count == 0)
				{
					return;
				}
				response = m_messages.Dequeue();
			}
			service.UpdateAsyncMessage(response);
		}
	}
}
