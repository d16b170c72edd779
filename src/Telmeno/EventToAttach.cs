using UnityEngine;

namespace Telmeno
{
	/// <summary>
	/// Reparents child under parent when the event arrives; does nothing unless both references are
	/// set.
	/// </summary>
	public class EventToAttach : EventListener
	{
		public GameObject parent;
		public GameObject child;
		// Use this for initialization
		void Start ()
		{
		
		}
		
		// Update is called once per frame
		void Update ()
		{
		
		}
		
		override protected bool OnEvent (string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
		{
			if (child != null && parent != null) {
				// Setting transform.parent keeps the child's world position, not its local one.
				child.transform.parent = parent.transform;
			}
			return true;
		}
	}
}
