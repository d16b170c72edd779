/*
 * On an event, removes each listed GameObject and component, and this object too when destroySelf
 * is set. Objects whose name RecyclePool recognises are handed back to the pool instead of being
 * destroyed, and null entries are skipped.
 */
using UnityEngine;

namespace Telmeno
{
	public class EventToDestroy : EventListener
	{
		public bool destroySelf = false;
		
		public GameObject[]	destroyTargetList;
		public Component[]	destroyCompList;
		
		protected override bool OnEvent(string eventID, Object origSource, 
			bool paramBool, string paramString, object[] paramEX)
		{
			foreach (GameObject obj in destroyTargetList)
			{
				if (obj != null)
					if (!RecyclePool.IsRecycleItem(obj.name))
						Destroy(obj);
					else
						RecyclePool.RecycleItem(obj);
			}
			
			foreach (Component comp in destroyCompList)
			{
				if (comp != null)
					Destroy(comp);
			}
			if (destroySelf)
			{
				if (!RecyclePool.IsRecycleItem(gameObject.name))
					Destroy(gameObject);
				else
					RecyclePool.RecycleItem(gameObject);
			}
			return true;
		}
	}
}
