/*
 * Pressure switch that reveals the objects in m_objList one by one while a player stands on it and
 * hides them in reverse order once released. The trigger callbacks only set m_bTriggered, the
 * color and the Press or Release clip. Update moves stateTimer up or down and compares it against
 * per-index thresholds.
 */
using UnityEngine;

public class SwitchGround : MonoBehaviour {
	public Transform		childMesh;
	public bool				m_offWhenLeave = true;
	public UnityEngine.GameObject[] m_objList;
	public float			m_createDelay = 0.2f;
	public Color			m_idleColor = Color.green;
	public Color			m_triggeredColor = Color.red;

	float					stateTimer;
	int						m_numPlayerSteps = 0;
	int						m_iCreated = 0;
	bool					m_bTriggered = false;

	// Use this for initialization
	void Start () {
		childMesh.renderer.material.color = m_idleColor;
		for(int i=0; i<m_objList.Length; ++i)
		{
			foreach(Transform child in m_objList[i].transform)
			{
				child.gameObject.SetActive(false);
			}
			
			m_objList[i].SetActive(false);
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(m_bTriggered)
		{
			if(m_iCreated < m_objList.Length)
			{
				// Object k appears once the timer passes k * m_createDelay, so with 0.2 indices 0,
				// 1 and 2 show after 0, 0.2 and 0.4 seconds.
				if(stateTimer > m_iCreated * m_createDelay)
				{
					m_objList[m_iCreated].SetActive(true);					
					foreach(Transform child in m_objList[m_iCreated].transform)
					{
						child.gameObject.SetActive(true);
					}
					m_iCreated++;
				}
				stateTimer += Time.deltaTime;
			}
		}
		else
		{
			if(m_iCreated > 0)
			{
				// This mirrors the reveal: the newest shown object hides when the timer falls
				// below that object's own threshold.
				if(stateTimer < (m_iCreated-1) * m_createDelay)
				{
					m_iCreated--;
					m_objList[m_iCreated].SetActive(false);
					foreach(Transform child in m_objList[m_iCreated].transform)
					{
						child.gameObject.SetActive(false);
					}
				}
				stateTimer -= Time.deltaTime;
			}
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag("Player"))
		{
			// m_numPlayerSteps counts overlapping Player colliders, so only the first entry
			// presses the switch.
			if(m_numPlayerSteps == 0 && !m_bTriggered)
			{
				animation.Play("Press");
				childMesh.renderer.material.color =m_triggeredColor;
				m_bTriggered			= true;
				if(m_offWhenLeave)
					other.SendMessage("StopMoving");
			}
			m_numPlayerSteps++;
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if(other.CompareTag("Player"))
		{
			m_numPlayerSteps--;
			// With m_offWhenLeave false this branch never runs, so the switch stays triggered.
			if(m_offWhenLeave && m_numPlayerSteps<=0)
			{
				animation.Play("Release");
				childMesh.renderer.material.color = m_idleColor;
				m_bTriggered= false;
			}
		
		}

	}
}
