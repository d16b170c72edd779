/*
 * Routes string-identified events between Unity objects. EventManager keeps a static Hashtable
 * from event ID to EventInfo, whose multicast delegate Broadcast invokes, while SendObjectEvent
 * hands a message to ObjectEventManager for a single GameObject; when either component of a delay
 * is positive, both instead queue the message with EventTimer. AddEventListener registers a
 * handler globally and, given a GameObject, also on that object. EventListener is a component that
 * registers itself on Awake and unregisters on OnDestroy, and EventElement and EventArray describe
 * events set up in the inspector and sent on demand.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace Telmeno
{
	/// <summary>
	/// With an empty eventTarget the event is broadcast by ID; otherwise it goes only to the
	/// GameObject of each target.
	/// </summary>
	[Serializable]
	public class EventElement
	{
		public string eventID;
		public UnityEngine.Object[] eventTarget;
		public bool paramBool = true;
		public string paramString;
		public UnityEngine.Object paramObj;
		public Vector2 delayTime;
		public bool useTimeScale = true;

		public void Send(UnityEngine.GameObject origSource, object sourceParam)
		{
			object[] paramEX = null;   			
			// paramEX is built whenever either value is set and is always [sourceParam, paramObj],
			// so receivers find the inspector object at index 1 even if sourceParam is null.
			if( !(sourceParam == null && paramObj == null) )
			{
				paramEX = new object[2] { sourceParam, paramObj };
			}
			if( eventTarget.Length <=0 )
			{
				EventManager.Broadcast(eventID, origSource, paramBool, paramString, paramEX, delayTime, this.useTimeScale);
			}
			else
			{
				foreach(UnityEngine.Object o in eventTarget)
				{
					if (o != null)
					{
						UnityEngine.GameObject obj = GetGameObject(o);
						if (obj != null)
						{
							EventManager.SendObjectEvent(obj, eventID, origSource, paramBool, paramString, paramEX, delayTime, this.useTimeScale);
						}
					}else
					{
						Debug.LogWarning("EventArray: null object in eventTarget. " + origSource + " eventID = " + eventID);
					}
				}
			}
		}

		/// <summary>
		/// A Component maps to its GameObject and a GameObject to itself; any other Object type
		/// yields null, which Send skips without a warning.
		/// </summary>
		public static UnityEngine.GameObject GetGameObject(UnityEngine.Object obj)
		{
			UnityEngine.GameObject target = null;
			if(obj.GetType().IsSubclassOf(typeof(UnityEngine.Component)))
			{
				UnityEngine.Component comp = obj as UnityEngine.Component;
				if(comp != null)
				{
					target = comp.gameObject;
				}
			}
			else if(obj.GetType() == (typeof(UnityEngine.GameObject)) || obj.GetType().IsSubclassOf(typeof(UnityEngine.GameObject)))
			{
				UnityEngine.GameObject go = obj as UnityEngine.GameObject;
				if(go != null)
				{
					target = go;
				}
			}
			return target;
		}
	}
	
	[System.Serializable]
	public class EventArray
	{
		[Auto]
		public EventElement[] eventArray;
		
		public void Broadcast(UnityEngine.GameObject sourceObj = null, object sourceParam = null)
		{
			// Elements are sent in array order, each with its own delay.
			foreach(EventElement element in this.eventArray)
			{
				element.Send(sourceObj, sourceParam);
			}
		}
	}
	
	public class EventListener : MonoBehaviour
	{
		[Auto]
		public string m_eventID;
		/// <summary>
		/// When true, the listener hears only events sent to its own GameObject, not broadcasts.
		/// </summary>
		[Auto]
		public bool m_onlyObjectEvent = false;

		/// <summary>
		/// True while nothing is registered; Register returns early when it is false, so repeated
		/// calls never add the handler twice.
		/// </summary>
		private bool m_isClean = true;
		public bool GetIsClean()
		{
			return m_isClean;
		}

		/// <summary>
		/// Captured once, on the first Register call; RecoverEnabledFlag restores the component's
		/// enabled state to that value.
		/// </summary>
		private bool origEnabled;
		private bool setOrigEnabled = true;
		public void RecoverEnabledFlag()
		{
			this.enabled = origEnabled;
		}

		void Awake() 
		{
			Register();
		}
		
		void OnDestroy() 
		{				
			Del();
		}
		
		public void ForceRegister()
		{
			Register();
		}
		
		//---------------------------------------
		protected void Register() 
		{
			if( !m_isClean )
				return;

			if(this.setOrigEnabled == true)
			{
				this.origEnabled = this.enabled;
				this.setOrigEnabled = false;
			}
			// An empty or null ID registers nothing and leaves the listener clean.
			if (m_eventID != null && m_eventID != string.Empty) 
			{
				if(m_onlyObjectEvent)
					EventManager.AddObjectEventListener(gameObject, m_eventID, OnEvent);
				else
					EventManager.AddEventListener(gameObject, m_eventID, OnEvent);
				m_isClean = false;
			}
		}

		/// <summary>
		/// Drops any current registration, then registers again from the current m_eventID and
		/// m_onlyObjectEvent.
		/// </summary>
		public void OverrideRegister()
		{
			if(!m_isClean)
				Unregister();

			Register();
		}
		
		private void Unregister() 
		{ 		
			if (m_eventID != null && m_eventID != string.Empty) 
			{
				// RemoveEventListener clears both the global and the per-object entry, so this
				// covers either registration mode.
				EventManager.RemoveEventListener(gameObject, m_eventID, OnEvent);
			}
			m_isClean = true;
		}
		
		//----------------------------------------
		public void Del()
		{		
				// OnDelete runs while the listener is still registered.
				OnDelete();
				Unregister();
		}
		
		protected virtual void OnDelete() 
		{
		}
		
		/// <summary>
		/// Subclasses override this to read the event's parameters; the returned value becomes the
		/// result of Broadcast when this is the last handler called.
		/// </summary>
		protected virtual bool OnEvent(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
		{
			OnEvent();
			return true;
		}
		
		//for compatible & easy use
		protected virtual void OnEvent()
		{
		}
		
		//----------------------------------------
		[ContextMenu("Go")]
		public void Go()
		{
			// Calls the handler directly, as if the event had arrived, without going through
			// EventManager, so no other listener is notified.
			OnEvent(m_eventID, this, true, string.Empty, null);
		}
		
		[ContextMenu("Untrigger")]
		public void Untrigger()
		{
			OnEvent(m_eventID, this, false, string.Empty, null);
		}
		
		public void MethodGeneric<T>(T val)
        {
			print(val);
        }
		
		void AutomaticCast(object param)
		{
			if(param == null)
				return;
			
			System.Reflection.MethodInfo method = typeof(EventListener).GetMethod("MethodGeneric");
			
            System.Reflection.MethodInfo generic = method.MakeGenericMethod(param.GetType());
            generic.Invoke(this, new object[] {param});
		}
	}
	
	/// <summary>
	/// Holds the combined handler for one event ID.
	/// </summary>
	public class EventInfo
	{
		ParamEventDelegate m_OnEvent = null;
		List<UnityEngine.Object> m_objList = new List<UnityEngine.Object>();
		string m_eventID
		{
			get;
			set;
		}
		
		public EventInfo(string eventID)
		{
			m_eventID = eventID;
		}
		
		public void AddObject(UnityEngine.Object obj)
		{
			m_objList.Add(obj);
		}
		
		public void AddDelegate(ParamEventDelegate ed)
		{
			m_OnEvent += ed;
		}
		
		public void RemoveDelegate(ParamEventDelegate ed)
		{
			m_OnEvent -= ed;
		}
		
		public bool Send(object parameter)
		{
			// Only an EventMessage is dispatched; anything else returns false.
			if (m_OnEvent != null && parameter.GetType() == typeof(EventMessage))
			{
				EventMessage eventMessage = (EventMessage)parameter;
				if(EventManager.s_bShowDebug)
				{
                    Debug.Log(eventMessage.eventID, eventMessage.origSource);
				}
				// For a multicast delegate the return value is that of the last handler invoked;
				// with no handlers Send returns false.
				return m_OnEvent(eventMessage.eventID, eventMessage.origSource,
                    eventMessage.paramBool, eventMessage.paramString, eventMessage.paramEX);
			}
			return false;
		}
	}
	
	static public class EventManager
	{
		public static bool s_bShowDebug = false;
		static Hashtable events;
		
		static EventManager()
		{
			events = new Hashtable();
			
			// Registers DebugFunc under "Debug" with no GameObject, so Broadcast("Debug", ...)
			// from anywhere logs its arguments.
			AddEventListener (null, "Debug", DebugFunc);
		}
		
		private static bool DebugFunc(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
		{
			// For example, eventID "Debug", no source, paramBool true, paramString "hi" and
			// paramEX {5} give "[Debug],,True,[hi],5".
			string msg = string.Format ("[{0}],{1},{2},[{3}]", eventID, origSource, paramBool, paramString);
			if( paramEX != null )
			{
				foreach( object o in paramEX )
				{
					msg = string.Format("{0},{1}", msg, o);
				}
			}
			
			Debug.Log(msg);
			
			return true;
		}
		
		private static EventInfo GetOrCreateEventInfo(string eventID)
		{
            // A null or empty ID gets no EventInfo; otherwise one is created on first use and
            // reused afterwards.
            if(string.IsNullOrEmpty(eventID) == true)
            {
                return null;
            }

			if (!events.ContainsKey(eventID)) 
			{
				EventInfo eventInfo = new EventInfo(eventID);
				events[eventID] = eventInfo;
			}
			return (EventInfo)events[eventID];
		}
		
		/// <summary>
		/// Short form: sent at once, paramEX null.
		/// </summary>
		public static bool Broadcast(string eventID, 
            UnityEngine.Object origSource = null, bool paramBool = true, string paramString = "")
		{
			return Broadcast(eventID, origSource, paramBool, paramString, null, Vector2.zero);
		}
		
		/// <summary>
		/// Sent at once. A single value that is not an object[] arrives as paramEX[0].
		/// </summary>
		public static bool Broadcast(string eventID, 
            UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
		{
			return Broadcast(eventID, origSource, paramBool, paramString, paramEX, Vector2.zero);
		}
		
		/// <summary>
		/// Sends at once with no source, paramBool true and no paramEX.
		/// </summary>
		public static bool Broadcast(string eventID, string paramString)
		{
			return Broadcast(eventID, null, true, paramString, null, Vector2.zero);
		}
		
		public static bool Broadcast(string eventID, 
            UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX, Vector2 delayTime)
		{
			return Broadcast(eventID, origSource, paramBool, paramString, paramEX, delayTime, true);
		}
		
		public static bool Broadcast(string eventID, 
            UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX, Vector2 delayTime, bool useTimeScale)
		{
			// The message is built first so EventTimer can be handed the same fields for later
			// delivery.
			EventMessage message = new EventMessage(); 
			message.eventID = eventID;
			message.origSource = origSource;
			message.paramBool = paramBool;
			message.paramString = paramString;
			message.paramEX = paramEX;

			// handle event with delay function.
			if (delayTime[0] > 0 || delayTime[1] > 0)
			{
				EventTimer.AddTimer(message, delayTime, useTimeScale);
			}
			else if (eventID != null && events.ContainsKey(eventID))
			{
				EventInfo eventInfo = events[eventID] as EventInfo;
				if(eventInfo != null)
				{
					return eventInfo.Send(message);
				}
			}else if(eventID == null)
			{
				UnityEngine.Debug.LogWarning(origSource + " send null event");
			}
			// False is returned for an ID nobody listens to, a null ID, and also when the event
			// was queued with EventTimer.
			return false;
		}
		
		/// <summary>
		/// Short form: sent at once, paramEX null.
		/// </summary>
		public static bool SendObjectEvent(UnityEngine.GameObject targetObj, string eventID, 
            UnityEngine.Object origSource = null, bool paramBool = true, string paramString = "")
		{
			return SendObjectEvent(targetObj, eventID, origSource, paramBool, paramString, null, Vector2.zero);
		}
		
		/// <summary>
		/// Sent at once. A single value that is not an object[] arrives as paramEX[0].
		/// </summary>
		public static bool SendObjectEvent(UnityEngine.GameObject targetObj, string eventID, 
            UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
		{
			return SendObjectEvent(targetObj, eventID, origSource, paramBool, paramString, paramEX, Vector2.zero);
		}
		
		public static bool SendObjectEvent(UnityEngine.GameObject targetObj, string eventID, 
            UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX, Vector2 delayTime)
		{
			// Only this overload rejects a null target; the eight-argument form does not check.
			if( targetObj == null )  return false;

			return SendObjectEvent( targetObj, eventID, origSource, paramBool, paramString, paramEX, delayTime, true );
		}
		
		public static bool SendObjectEvent(UnityEngine.GameObject targetObj, string eventID, 
            UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX, Vector2 delayTime, bool useTimeScale)
		{
			EventMessage message = new EventMessage();
			message.eventID = eventID;
			message.targetObj = targetObj;
			message.origSource = origSource;
			message.paramBool = paramBool;
			message.paramString = paramString;
			message.paramEX = paramEX;

			if (delayTime[0] > 0 || delayTime[1] > 0) 
			{
				EventTimer.AddTimer (message, delayTime, useTimeScale);
			} else 
			{
				ObjectEventManager.Send(targetObj, message);
			}
			// True means only that the message was handed on or queued, not that a listener
			// handled it.
			return true;
		}
		
		public static void AddEventListener(UnityEngine.GameObject handleObj, string eventID, ParamEventDelegate ed)
		{
            // A null ID is ignored. An empty ID gets no global entry but is still registered on
            // handleObj.
            if(eventID == null)
            {
                return;
            }

			EventInfo eventInfo = GetOrCreateEventInfo(eventID);
			if (eventInfo != null) 
			{
				eventInfo.AddDelegate(ed);
			}
			
			// Registering on the object as well lets SendObjectEvent to handleObj reach this
			// handler. Adding the same delegate twice makes it run twice per event.
			AddObjectEventListener(handleObj, eventID, ed);
		}
		
		public static void AddObjectEventListener(UnityEngine.GameObject handleObj, string eventID, ParamEventDelegate ed)
		{
			if( handleObj != null )
				ObjectEventManager.AddEventListener(handleObj, eventID, ed);
		}
		
		public static void RemoveEventListener(UnityEngine.GameObject handleObj, string eventID, ParamEventDelegate ed)
		{
			// An ID with no entry reads as null from the Hashtable, so removing an unknown event
			// only touches the per-object list.
			EventInfo eventInfo = (EventInfo)events[eventID];
			if (eventInfo != null)
				eventInfo.RemoveDelegate(ed);
			
			if( handleObj != null )
				ObjectEventManager.RemoveEventListener(handleObj, eventID, ed);
		}
		
		/// <summary>
		/// Removes only the per-object registration; a handler added with AddEventListener keeps
		/// hearing broadcasts.
		/// </summary>
		public static void RemoveObjectEventListener(UnityEngine.GameObject handleObj, string eventID, ParamEventDelegate ed)
		{
			if( handleObj != null )
				ObjectEventManager.RemoveEventListener(handleObj, eventID, ed);
		}
	}
}
