using UnityEngine;
using System;

namespace Telmeno
{
    /// <summary>
    /// Carries one event's arguments. The fields match the listener parameters, as seen in
    /// HatSystem.EventChangeAvatarHat.
    /// </summary>
    public class EventMessage
    {
        public string eventID;	                // event id
        public UnityEngine.Object origSource;      // event sender
        public bool paramBool;                     // param bool
        public string paramString;                 // param string
        public System.Object[] paramEX;            // extend param

        public GameObject targetObj;            // I want to show a tips on the target game object
    }
}
