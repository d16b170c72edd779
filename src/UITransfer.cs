/*
 * Plays the named hide clip on this object's Animation component and, when it stops, tells
 * UIManager to hide or unload the given UI. Both methods run as coroutines and differ only in the
 * final call.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Animation))]
public class UITransfer : MonoBehaviour 
{
	//Hide Animation Parameter
	public string m_animationHideUI;
	
	public void StartTransferHideUI(UIType type)
	{
		Debug.Log("StartTransferHideUI=" + m_animationHideUI);
		StartCoroutine(TransferHide(type));
	}
    public void StartTransferUnloadUI(UIType type)
    {
        Debug.Log("StartTransferUnloadUI=" + m_animationHideUI);
        StartCoroutine(TransferUnload(type));
    }
    IEnumerator TransferHide(UIType type)
	{
        // Each child UIPanelChangeAlpha refreshes its panel array before the clip starts.
        UIPanelChangeAlpha[] aPanel = GetComponentsInChildren<UIPanelChangeAlpha>();
        foreach (UIPanelChangeAlpha panel in aPanel)
        {
            panel.RefreshPanelArray();
        }

		animation.Play(m_animationHideUI);
		// Yields one frame per loop until the clip stops. If the clip is not playing at all, the
		// loop is skipped and the UI is hidden at once.
		while (animation.IsPlaying(m_animationHideUI))
		{
			yield return null;
		}
		UIManager.instance.hideUI(type);
	}
    IEnumerator TransferUnload(UIType type)
    {
        UIPanelChangeAlpha[] aPanel = GetComponentsInChildren<UIPanelChangeAlpha>();
        foreach (UIPanelChangeAlpha panel in aPanel)
        {
            panel.RefreshPanelArray();
        }
        animation.Play(m_animationHideUI);
        while (animation.IsPlaying(m_animationHideUI))
        {
            yield return null;
        }
        // Unloads the UI's object instead of hiding it, after the same refresh and wait as
        // TransferHide.
        UIManager.instance.unloadUIGObj(type);
    }
}
