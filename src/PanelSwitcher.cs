/*
 * Switches UI panels in response to one chosen input. When the input event matching m_activeState
 * arrives, each panel in m_closePanel is deactivated and then each panel in m_openPanel is
 * activated.
 */
using UnityEngine;

public class PanelSwitcher : MonoBehaviour {
	public GameObject[] 		m_closePanel;
	public GameObject[] 		m_openPanel;
	
	public ActiveState m_activeState = ActiveState.OnClick;
	public enum ActiveState
	{
		OnHover,
		OnDown,
		OnUp,
		OnClick,
		OnDoubleClick,
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	/// <summary>
	/// Closing runs first, so a panel listed in both arrays ends up active.
	/// </summary>
	void SwitchPanel()
	{
		for( int i=0; i<m_closePanel.Length; ++i )
			NGUITools.SetActive(m_closePanel[i], false);
		
		for( int i=0; i<m_openPanel.Length; ++i )
			NGUITools.SetActive(m_openPanel[i], true);
	}
	
	void OnHover(bool isOver)
	{
		if (m_activeState == ActiveState.OnHover && isOver )
			SwitchPanel();
	}
	
	void OnClick()
	{
		if (m_activeState == ActiveState.OnClick)
			SwitchPanel();
	}
	
	void OnPress(bool isDown)
	{
		if (m_activeState == ActiveState.OnDown && isDown )
			SwitchPanel();
		else if (m_activeState == ActiveState.OnUp && !isDown )
			SwitchPanel();
				
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
