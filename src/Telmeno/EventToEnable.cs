/*
 * Enables or disables each listed component on every event, using the event's paramBool when
 * useParamBool is set and setActive otherwise.
 */
using UnityEngine;

namespace Telmeno
{
	public class EventToEnable : EventListener
	{
		public bool setActive = true;
		public Component[] targetComp;
		public bool useParamBool;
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
			// Only MonoBehaviour, Renderer and Collider components are switched. Any other
			// component type fails all three casts and is left untouched, as are null or destroyed
			// entries, which Unity's object truth test treats as false.
			foreach (Component comp in targetComp) {
				MonoBehaviour tempMono = comp as MonoBehaviour;
				Renderer tempRender = comp as Renderer;
				Collider tempCollider = comp as Collider;
				if (tempMono) {
					if (useParamBool) {
						tempMono.enabled = paramBool;
					} else {
						tempMono.enabled = setActive;
					}
				}
				
				if (tempRender) {
					if (useParamBool) {
						tempRender.enabled = paramBool;
					} else {
						tempRender.enabled = setActive;
					}
				}
				
				if (tempCollider) {
					if (useParamBool) {
						tempCollider.enabled = paramBool;
					} else {
						tempCollider.enabled = setActive;
					}
				}
			}
			return true;
		}
	}
}
