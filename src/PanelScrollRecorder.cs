/*
 * Remembers, per panel group, which panel was last destroyed and how far it had scrolled, using
 * static dictionaries that live as long as the app does. On Start, a StageButton child named by
 * the saved map position takes priority: the view scrolls to it and the stored offset is ignored.
 * Otherwise the stored offset is reapplied only if this panel's ID was the last one recorded for
 * its group.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelScrollRecorder : MonoBehaviour {
	
	static private Dictionary<string, string> m_prevPanelName;		
	static private Dictionary<string, Vector3> m_prevPanelPos;
	
	private UIScrollView m_scroll;
	/// <summary>
	/// Starting local position; saved offsets are measured from it.
	/// </summary>
	private Vector3 m_origPos;

	public string m_panelGroup = "Default";
	public string m_panelID = "IdentityName";
	
	// Use this for initialization
	void Start () {
		if(m_prevPanelName == null){
			m_prevPanelName = new Dictionary<string, string>();
		}
		if(m_prevPanelPos == null){
			m_prevPanelPos = new Dictionary<string, Vector3>();
		}
		if(m_panelGroup == string.Empty){
			m_panelGroup = "Default";
		}
		
		m_origPos = transform.localPosition;
		m_scroll = (UIScrollView)gameObject.GetComponent(typeof(UIScrollView));
		
		if(gameObject != null){
			string name = SaveSlot.instance.GetData(SaveSlot.savetype.MAP_POSITION, null, 0).ToString();
			StageButton[] buttons = (StageButton[])gameObject.GetComponentsInChildren(typeof(StageButton));
			foreach(StageButton k in buttons){
				if(k.name == name){
					// Vertical distance from the panel's start to the button. The move happens
					// only when this is below the start y, and it is capped at -(bounds.max.y +
					// bounds.min.y + start y).
					float abs_pos = m_origPos.y - k.transform.localPosition.y;
					if(abs_pos < m_origPos.y){
						if(abs_pos > -(m_scroll.bounds.max.y + m_scroll.bounds.min.y + m_origPos.y)){
							m_scroll.MoveRelative(new Vector3(0.0f, abs_pos, 0.0f));
						} else {
							m_scroll.MoveRelative(new Vector3(0.0f, -(m_scroll.bounds.max.y + m_scroll.bounds.min.y + m_origPos.y), 0.0f));
						}
					}
					// Returning here skips the group restore below, even when the button needed no
					// move.
					return;
				}
			}
		}
		
		if(m_prevPanelName.ContainsKey(m_panelGroup) && m_prevPanelName[m_panelGroup] == m_panelID){
			m_scroll.MoveRelative(m_prevPanelPos[m_panelGroup]);
		}
	}
	
	/// <summary>
	/// Stores or overwrites this group's entry, so only the most recently destroyed panel in a
	/// group is remembered.
	/// </summary>
	void OnDestroy() {
		if(m_prevPanelName.ContainsKey(m_panelGroup)){
			m_prevPanelName[m_panelGroup] = m_panelID;
			m_prevPanelPos[m_panelGroup] = transform.localPosition - m_origPos;
		} else {
			m_prevPanelName.Add(m_panelGroup, m_panelID);
			m_prevPanelPos.Add(m_panelGroup, transform.localPosition - m_origPos);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
