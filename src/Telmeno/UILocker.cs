using System.Collections.Generic;
using UnityEngine;

namespace Telmeno
{
	/// <summary>
	/// Input lock of one UI object. Each locker (a panel moving in, a button's auto lock, a blocker)
	/// holds its own key, and the object stays locked while any key is held. A locked object's
	/// collider is off, so no touch reaches it; it gets back the state it had when the first key
	/// was taken, once the last key is released or this component is destroyed.
	/// </summary>
	public class UILocker : MonoBehaviour
	{
		HashSet<string> m_keys = new HashSet<string>();
		bool m_colliderEnabled;

		public static bool IsLock(GameObject go)
		{
			UILocker locker = go.GetComponent<UILocker>();
			return locker != null && locker.m_keys.Count > 0;
		}

		/// <summary>
		/// Takes or releases lockerName on go and on every child, inactive ones too. Releasing never
		/// adds a component.
		/// </summary>
		public static void LockRecursive(GameObject go, string lockerName, bool isLock)
		{
			Transform[] all = go.GetComponentsInChildren<Transform>(true);
			foreach (Transform t in all)
			{
				UILocker locker = t.GetComponent<UILocker>();
				if (isLock)
				{
					if (locker == null)
						locker = t.gameObject.AddComponent<UILocker>();
					locker.Lock(lockerName);
				}
				else if (locker != null)
				{
					locker.Unlock(lockerName);
				}
			}
		}

		void Lock(string lockerName)
		{
			if (m_keys.Count == 0)
			{
				Collider col = collider;
				if (col != null)
				{
					m_colliderEnabled = col.enabled;
					col.enabled = false;
				}
			}
			m_keys.Add(lockerName);
		}

		void Unlock(string lockerName)
		{
			if (m_keys.Remove(lockerName) && m_keys.Count == 0)
				RestoreCollider();
		}

		void RestoreCollider()
		{
			Collider col = collider;
			if (col != null)
				col.enabled = m_colliderEnabled;
		}

		void OnDestroy()
		{
			if (m_keys.Count > 0)
			{
				m_keys.Clear();
				RestoreCollider();
			}
		}
	}
}
