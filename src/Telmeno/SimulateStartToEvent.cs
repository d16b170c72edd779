using UnityEngine;

namespace Telmeno
{
	/// <summary>
	/// Added by RecyclePool to a panel that rose from the pool: on its own Start it sends the events
	/// of the enabled StartToEvents in stes, as their Start would on a new panel, then removes
	/// itself.
	/// </summary>
	public class SimulateStartToEvent : MonoBehaviour
	{
		public StartToEvent[] stes;

		void Start()
		{
			if (stes != null)
			{
				foreach (StartToEvent ste in stes)
				{
					if (ste != null && ste.enabled)
						ste.Send();
				}
			}
			Destroy(this);
		}
	}
}
