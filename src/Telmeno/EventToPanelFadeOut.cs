/*
 * On an event, disables all colliders under this object. Update then fades the UIPanel alpha to 0
 * over m_fadeOutTaketime before destroying the object and broadcasting m_callbackEventID.
 */
using UnityEngine;

namespace Telmeno
{
public class EventToPanelFadeOut : EventListener {
	public string m_callbackEventID = string.Empty;
	public float m_fadeOutTaketime = 0.25f;
	public bool m_useTimeScale;
	private bool m_eventReceived;
	private float m_fadeOutTimer;
	private UIPanel m_compPanel;

	override protected bool OnEvent (string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		m_eventReceived = true;
		m_fadeOutTimer = 0;
		m_compPanel = GetComponent<UIPanel>();
		Collider[] col = gameObject.GetComponentsInChildren<Collider>();
		foreach (Collider collision in col)
		{
			collision.enabled = false;
		}
		return true;
	}
	private void Update(){
		if( m_eventReceived ){
			// With no UIPanel, the object is destroyed at once and no callback is sent.
			if( m_compPanel == null ){
				Destroy(gameObject);
			}else if (m_fadeOutTimer < m_fadeOutTaketime) {
				if (this.m_useTimeScale) {
					m_fadeOutTimer += Time.deltaTime;
				} else {
					m_fadeOutTimer += TimeManager.deltaTime;
				}
				// With a 0.25 take time and a 0.1 step, percent is 0.4 and alpha is 0.6.
				float percent = m_fadeOutTimer / m_fadeOutTaketime;
				m_compPanel.alpha = 1 - percent;
			}else{
				Destroy(gameObject);
				if( m_callbackEventID != null ){
					EventManager.Broadcast(m_callbackEventID,gameObject,true,string.Empty,null,Vector2.zero);
				}
			}
		}
	}
}
}
