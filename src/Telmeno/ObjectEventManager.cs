/*
 * Binds event listeners to individual GameObjects and dispatches messages to them.
 * AddEventListener adds this component to the target if it is missing, then stores the delegate
 * under an EventInfo keyed by event ID. The static Send finds these components on the target and
 * its children and passes the message to each one, which routes it by em.eventID.
 */
using UnityEngine;
using System.Collections;


/// <summary>
/// It is different with EventManager. ObjectEventManager can bind event to specific object.
/// </summary>
namespace Telmeno
{
	public class ObjectEventManager : MonoBehaviour
	{
		/// <summary>
		/// Holds one EventInfo per event ID, created on first use by GetOrCreateEventInfo.
		/// </summary>
		Hashtable eventTable = new Hashtable();
		
		//----Instance Function-------
		public void Send(EventMessage em)
		{
			if( em == null )
				return;

			// The Hashtable indexer returns null for an absent key, so unregistered events are
			// ignored.
			EventInfo ei = eventTable[ em.eventID ] as EventInfo;
            if (ei != null)
                ei.Send(em);
		
		}
		EventInfo GetOrCreateEventInfo(string eventID)
		{
			EventInfo ev = null;
			if( eventTable.ContainsKey( eventID ) )
			{
				ev = eventTable[eventID] as EventInfo;
			}
			else
			{
				ev = new EventInfo( eventID );
				eventTable[ eventID ] = ev;
			}
			
			return ev;
		}
		
		static ObjectEventManager GetOrCreateObjectEventManager(GameObject targetObj)
		{
			ObjectEventManager oem = targetObj.GetComponent<ObjectEventManager>();
			if( oem == null )
			{
				oem = targetObj.AddComponent<ObjectEventManager>();
			}
			
			return oem;
		}
		
		public static void AddEventListener( GameObject targetObj, string eventID, ParamEventDelegate ed )
		{
			ObjectEventManager oem = GetOrCreateObjectEventManager(targetObj);
			EventInfo ei = oem.GetOrCreateEventInfo(eventID);
			if( ei != null )
			{
				ei.AddDelegate( ed );
			}
		}
		public static void RemoveEventListener( GameObject targetObj, string eventID, ParamEventDelegate ed )
		{
			// Removing a listener never adds the component.
			ObjectEventManager oem = targetObj.GetComponent<ObjectEventManager>();
			if( oem != null )
			{
				EventInfo ei = oem.eventTable[eventID] as EventInfo;
				if( ei != null )
				{
					ei.RemoveDelegate( ed );
				}
			}
		}
		//--Static Function
		public static bool Send( GameObject targetObj, EventMessage em )
		{
			// Covers the object and its descendants, so a message sent to a parent also reaches
			// listeners on its children.
			ObjectEventManager[] oms = targetObj.GetComponentsInChildren<ObjectEventManager>();
			if( oms == null )
				return false;
			
			foreach(ObjectEventManager oem in oms)
			{
				oem.Send( em );
			}
			
			return true;
		}
	}
}
