using UnityEngine;
using System.Collections.Generic;
using BrimeviaLib;

/// <summary>
/// Queue of async requests for URLLoader. The lock is taken while a request is in flight and
/// released when its reply has been read, which lets the next one start.
/// </summary>
public class HttpRequestManager
{
	private static HttpRequestManager m_instance = null;
	private static Queue<URLRequest> m_requests = new Queue<URLRequest>();
	private static object m_queueLock = new object();

	private bool m_bLocked = false;

	public static HttpRequestManager instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new HttpRequestManager();
			}
			return m_instance;
		}
	}

	public static int Size()
	{
		lock (m_queueLock)
		{
			return m_requests.Count;
		}
	}

	public static void AddRequest(URLRequest request)
	{
		lock (m_queueLock)
		{
			m_requests.Enqueue(request);
		}
	}

	/// <summary>
	/// Null when nothing is queued.
	/// </summary>
	public static URLRequest FetchRequest()
	{
		lock (m_queueLock)
		{
			if (m_requests.Count == 0)
			{
				return null;
			}
			return m_requests.Dequeue();
		}
	}

	public bool IsLocked()
	{
		return m_bLocked;
	}

	public void Lock()
	{
		m_bLocked = true;
	}

	public void UnLock()
	{
		m_bLocked = false;
	}
}
