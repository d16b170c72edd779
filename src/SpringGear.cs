/*
 * Tints a spring pad and its goal marker, and when a Player-tagged collider enters the trigger,
 * plays the triggered clip and sends the goal's world position to that collider as MessageSpring.
 */
using UnityEngine;

public class SpringGear : MonoBehaviour {
	public AnimationClip 	m_triggeredAnamation;
	public GameObject 	m_goalObject;
	public GameObject	m_meshObj;
	public Color		m_color;
	Animation			m_animHandle;

	// Use this for initialization
	void Start () {
		m_animHandle = GetComponentInChildren<Animation>();
		
		m_meshObj.renderer.material.color = m_color;
		if (m_goalObject.renderer != null)
		{
			m_goalObject.renderer.material.color = m_color;		
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag("Player"))
		{
			// Without a goal object nothing is sent to the player; only an error is logged.
			if(m_goalObject != null)
			{
				if(m_animHandle != null)
				{
					m_animHandle.Stop();
					m_animHandle.CrossFade(m_triggeredAnamation.name, 0.1f);
				}

				other.SendMessage("MessageSpring", m_goalObject.transform.position);
			}else
			{
				Debug.LogError("SpringGear doesn't have a goal object !");
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
}
