/*
 * Declares a signed Direction enum and four delegate signatures, three taking an untyped sender
 * and parameter, one taking an event ID plus typed arguments.
 */
using System;

namespace Telmeno
{
	// Enumeration Type
	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	};

	// Delegations
	public delegate void EventStateDelegate(object self, object param);

	public delegate bool EventStateCheckDelegate(object self, object param);

	public delegate void EventStateUpdateDelegate(object self);

	public delegate bool ParamEventDelegate(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX);
}
