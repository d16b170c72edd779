using UnityEngine;

namespace Telmeno
{
	/// <summary>
	/// Sends eventOnNGUI when NGUI reports a click on this object, with this object as source. A
	/// disabled component or a locked object (UILocker) sends nothing.
	/// </summary>
	public class NGUIToEvent : MonoBehaviour
	{
		public EventArray eventOnNGUI;

		void OnClick()
		{
			if (enabled && !UILocker.IsLock(gameObject))
				eventOnNGUI.Broadcast(gameObject, this);
		}
	}
}
