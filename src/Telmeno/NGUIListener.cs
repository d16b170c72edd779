using UnityEngine;

namespace Telmeno
{
	/// <summary>
	/// Hands the NGUI click and press messages of its GameObject on to delegates, like NGUI's
	/// UIEventListener, but a click or a press on a locked object (UILocker) is not passed on. A
	/// release always is, so a held press can end.
	/// </summary>
	public class NGUIListener : MonoBehaviour
	{
		public delegate void VoidDelegate(GameObject go);
		public delegate void BoolDelegate(GameObject go, bool state);

		public VoidDelegate onClick;
		public BoolDelegate onPress;

		void OnClick()
		{
			if (onClick != null && !UILocker.IsLock(gameObject))
				onClick(gameObject);
		}

		void OnPress(bool isPressed)
		{
			if (onPress != null && (!isPressed || !UILocker.IsLock(gameObject)))
				onPress(gameObject, isPressed);
		}

		/// <summary>
		/// The object's listener, added on first use.
		/// </summary>
		static public NGUIListener Get(GameObject go)
		{
			NGUIListener listener = go.GetComponent<NGUIListener>();
			if (listener == null)
				listener = go.AddComponent<NGUIListener>();
			return listener;
		}
	}
}
