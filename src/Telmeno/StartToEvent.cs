using UnityEngine;

namespace Telmeno
{
	/// <summary>
	/// Sends eventOnStart on Start, with this object as source. A pooled panel that rises again
	/// gets no Start, so SimulateStartToEvent calls Send for it.
	/// </summary>
	public class StartToEvent : MonoBehaviour
	{
		public EventArray eventOnStart;

		void Start()
		{
			Send();
		}

		public void Send()
		{
			eventOnStart.Broadcast(gameObject, this);
		}
	}
}
