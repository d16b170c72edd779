using UnityEngine;

/// <summary>
/// Test mode for the main menu: while this component lives, the 3D environment, its additional
/// objects and the shadow manager are switched off so the chapter select runs over a flat
/// background. Removing it switches back on what it switched off.
/// </summary>
public class MainMenuFakeBG : MonoBehaviour
{
    public GameObject m_StateChapterSelect = null;
    public GameObject m_Environment = null;
    public GameObject m_Additional = null;
    public GameObject m_FSManager = null;

    public Shader FakeBGShader = null;

    private GameObject[] m_hiddenObjects = null;

    // The links are set right after AddComponent, so they are in place here.
    void Start()
    {
        m_hiddenObjects = new GameObject[] { m_Environment, m_Additional, m_FSManager };
        foreach (GameObject go in m_hiddenObjects)
        {
            if (go != null)
                go.SetActive(false);
        }
    }

    void OnDestroy()
    {
        if (m_hiddenObjects == null)
            return;
        foreach (GameObject go in m_hiddenObjects)
        {
            if (go != null)
                go.SetActive(true);
        }
    }
}
