using UnityEngine;

public class TitleMenuHeart : MonoBehaviour {

	public Transform PrefabHeart;
	public GameObject m_buyPanel;
	public GameObject m_menuPanel;

	// Use this for initialization
	void Start () {
	
    }

    void OnEnable()
    {
        // With no lives left, the menu is swapped for the purchase panel each time this object is
        // enabled; nothing here swaps it back.
        if(GlobalValue.playerLife <= 0)
        {
            NGUITools.SetActive(m_menuPanel, false);
            NGUITools.SetActive(m_buyPanel, true);
        }
    }

	
	// Update is called once per frame
	void Update () {
		
	}
}
