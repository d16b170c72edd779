/*
 * Routes decoded responses by their numeric mode. Listeners and a message class are registered per
 * mode, and Dispatch builds an instance of that class around the raw data, then passes it to the
 * combined listener delegate. Modes are stored as their decimal strings, so a long registered as 5
 * and an int dispatched as 5 meet on the key "5".
 */
using UnityEngine;
using System.Collections;
using System;
public class MessageDispatcher
{
	public delegate void OnMessageDispatch( DMessageBase message);
	private Hashtable m_Handler;
	private Hashtable m_ClassTable;
	
	private static MessageDispatcher m_instance = null;
	
	private MessageDispatcher (){
		m_Handler = new Hashtable();
		m_ClassTable = new Hashtable();
	}
	
	public static MessageDispatcher instance
	{ 
		get{
			if(m_instance == null)
				m_instance = new MessageDispatcher();
			return m_instance;
		}
	}

	public static void AddEventListener( long mode , OnMessageDispatch callback )
	{
		if(m_instance == null)
			m_instance = new MessageDispatcher();
		string key = mode.ToString();
		if( m_instance.m_Handler.ContainsKey( key ) )
		{
			OnMessageDispatch eventCallback = m_instance.m_Handler[key] as OnMessageDispatch; 
			// Removing before adding keeps a single copy of the callback when the same one is
			// registered twice for a mode.
			eventCallback -= callback;
			eventCallback += callback;
			m_instance.m_Handler[key] = eventCallback;
		}
		else
		{
			OnMessageDispatch eventCallback = callback;
			m_instance.m_Handler[key] = eventCallback;
		}
		
	}
	
	public static void RemoveEventListener( int mode , OnMessageDispatch callback )
	{
		string key = mode.ToString();
		if( m_instance.m_Handler.ContainsKey( key ) )
		{
			OnMessageDispatch eventCallback = m_instance.m_Handler[key] as OnMessageDispatch; 
			eventCallback -= callback;
			m_instance.m_Handler[key] = eventCallback;
			HttpHandler.instance.RemoveTimeoutCB(mode);
		}
	}
	
	public static void RegisterClass( long mode , Type classType )
	{
		if(m_instance == null)
			m_instance = new MessageDispatcher();
		m_instance.m_ClassTable[mode.ToString()] = classType;
	}
	
	public void Dispatch( int mode , ArrayList data )
	{
		string key = mode.ToString();
		// Dispatch needs both a listener and a class for the mode. With no listener the data is
		// dropped silently; with a listener but no class, only a warning is logged.
		if( m_Handler.ContainsKey( key ) )
		{
			if(m_ClassTable.ContainsKey(key))
			{
				OnMessageDispatch eventCallback = m_Handler[key] as OnMessageDispatch; 
				Type  classType = (Type)m_ClassTable[key];
				
				DMessageBase mess = Activator.CreateInstance(classType) as DMessageBase;
				
				Debug.Log("Dispatch to " + mess + " (mode: " + mode + ")");
				
				mess.data = data;
				
				if(eventCallback != null)
					eventCallback(mess);
			}
			else
			{
				Debug.LogWarning("Unhandled Message ! Mode:"+mode);
			}
		}
	}
}
