/*
 * Measures how far the platform moved each frame and, while a Player-tagged collider touches it,
 * sends that offset to the Player-tagged object found in Start. Contact begins on collision enter
 * and ends on collision exit.
 */
using UnityEngine;

public class MovingPlatform : MonoBehaviour {
	
	private bool m_contactPlayer;
	private Vector3 m_prevPos;
	private Vector3 m_deltaPos;
	
	private GameObject playerObj;
	
	void Start () {
		m_prevPos = transform.position;
		playerObj = GameObject.FindGameObjectWithTag("Player");
	}
	
	void Update () {
		// The offset is only this frame's step because m_prevPos is refreshed straight after.
		m_deltaPos = transform.position - m_prevPos;
		m_prevPos = transform.position;
		
		if(m_contactPlayer)
		{
			playerObj.SendMessage("MoveByPlatform", m_deltaPos);
		}
	}
	
	void OnCollisionStay(Collision other){
		if (other.collider.CompareTag("Player")) {
		}
	}
	
	void OnCollisionEnter(Collision other){
		if (other.collider)
		{
			if (other.collider.CompareTag("Player"))
			{
				m_contactPlayer = true;
			}
		}
	}
	
	void OnCollisionExit(Collision other){
		if (other.collider)
		{
			if (other.collider.CompareTag("Player"))
			{
				m_contactPlayer = false;
				playerObj.SendMessage("MessageLeavePlatform");
			}
		}
	}
}
