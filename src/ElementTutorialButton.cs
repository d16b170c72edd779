using UnityEngine;

/// <summary>
/// An icon in the element tutorial list. Clicking it sends "TutorialButtonPress" with the
/// element's name, which ElementTutorialManager turns into that element's panel event.
/// </summary>
public class ElementTutorialButton : MonoBehaviour
{
	private string m_elementName = string.Empty;

	public void SetElementName(string elementName)
	{
		m_elementName = elementName;
	}

	void OnClick()
	{
		Telmeno.EventManager.Broadcast("TutorialButtonPress", gameObject, true, m_elementName);
	}
}
