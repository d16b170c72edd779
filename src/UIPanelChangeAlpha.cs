/*
 * Every frame, forces each UIPanel on this object and its children to m_fAlpha. The panels are
 * gathered in Start; call RefreshPanelArray after children change to gather them again.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIPanelChangeAlpha : MonoBehaviour 
{
	public float m_fAlpha = 1.0f;
	private UIPanel[] m_aPanel;
	
	public void RefreshPanelArray()
	{
		Start();		
	}
	
	void AESetPanelAlpha(float value)
    {
        foreach(UIPanel child in m_aPanel)
		{
           child.alpha = value;
        }
    }
	
	void Start()
	{
		m_aPanel = GetComponentsInChildren<UIPanel>();
	}

	void Update () 
	{
		foreach(UIPanel panel in m_aPanel)
		{
			panel.alpha = m_fAlpha;
		}	
	}
}
