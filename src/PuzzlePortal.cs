/*
 * Pairs portals that share m_portalGroup and gives each pair one coloured material. The first
 * portal of a pair to run Start tints _RColor when its shader has that property, then finds a
 * same-group partner. It marks the partner initialized through CompleteInit, so the partner's
 * Start does nothing, and assigns the partner this portal's material.
 */
using UnityEngine;

public class PuzzlePortal : MonoBehaviour {
	public int m_portalGroup;
	public Renderer m_meshTarget;
	
	private Renderer m_meshTarget2nd;
	public Color m_portalColor;
	
	private iVector2 m_portalGoal;
	
	private PuzzlePortal[] portals;
	
	private bool m_bInit = false;
	
	// Use this for initialization
	void Start () {
		if (!m_bInit) {
			if (m_meshTarget.material.HasProperty("_RColor")) {
				m_meshTarget.material.SetColor("_RColor", m_portalColor);
			}
			
			portals = FindObjectsOfType(typeof(PuzzlePortal)) as PuzzlePortal[];
			
			for (int i = 0; i < portals.Length; i++) {
				if (portals[i].m_portalGroup == m_portalGroup && portals[i] != this.GetComponent<PuzzlePortal>()) {
					m_meshTarget2nd = portals[i].m_meshTarget;
					portals[i].CompleteInit();
					// Swapping in an empty array ends the loop, so only the first matching portal
					// is paired.
					portals = new PuzzlePortal[0];
					
					m_meshTarget2nd.material = m_meshTarget.material;
				}
			}
			
			m_bInit = true;
		}
	}
	
	public void CompleteInit() {
		m_bInit = true;
	}
	
	// Update is called once per frame
	void Update () {
	}
}
