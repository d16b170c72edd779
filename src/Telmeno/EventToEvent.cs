/*
 * Relays an incoming event by broadcasting eventOnEvent from this object. The second listener does
 * this only when the event's string parameter matches ParamString.
 */
using UnityEngine;

namespace Telmeno
{
	public class EventToEvent : EventListener
	{
		public EventArray eventOnEvent;

		override protected bool OnEvent (string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
		{
			eventOnEvent.Broadcast (this.gameObject, this);
			return true;
		}
	}

	public class EventToEventWithParamString : EventListener
	{
		public EventArray eventOnEvent;
		public string ParamString = string.Empty;

		override protected bool OnEvent (string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
		{
			// This is exact string equality, so the empty default matches only an empty
			// paramString, not null.
			if (ParamString == paramString) {
				eventOnEvent.Broadcast (this.gameObject, this);
			}
			return true;
		}
	}
}
