/*
 * A pickup that, once MessageMagnet gives it a target, moves toward that target every frame. When
 * a Player-tagged collider touches it, it plays its audio, broadcasts "GetScore" with m_scoreValue
 * as text, stops following the target and runs Pikuped, which pulses its scale and height before
 * destroying it.
 */
using UnityEngine;
using System.Collections;

public class ChallengePickup : MonoBehaviour {

	public GameObject m_spawnerObject;
	public int 		  m_scoreValue	= 3;
	
	GameObject	m_magnetTarget;
	float		m_magnetSpeed	= 80;
	
	void Start()
	{
	}
	
	/// <summary>
	/// Only the first target is kept; later calls are ignored while a target is set.
	/// </summary>
	void MessageMagnet(GameObject targetObj)
	{
		if(m_magnetTarget == null)
			m_magnetTarget = targetObj;
	}
	
	void OnTriggerEnter (Collider other) 
	{
		if (other.CompareTag ("Player"))
		{
			if(audio)
				audio.Play();
			
			Telmeno.EventManager.Broadcast("GetScore",this.gameObject,true, m_scoreValue.ToString(), null);
			
			m_magnetTarget = null;
			StartCoroutine ("Pikuped");
		}	
	}
	
	void Update () 
	{
		if(m_magnetTarget != null)
		{	
			Vector3 velocity = m_magnetTarget.transform.position - transform.position;
			
			Vector3 distChangeVec = velocity.normalized * m_magnetSpeed * Time.deltaTime;
			Vector3 newPos = transform.position + distChangeVec;
			transform.position = newPos;
		}
	}
	
	public IEnumerator Pikuped () {
		Vector3 origScale 	= transform.localScale;
		Vector3 origPos	    = transform.position;
		float startTime = Time.time;
		float dt 	 	= Time.time - startTime;
		do {
			dt = Time.time - startTime;
			// PingPong(4 * dt, 1) rises from 0 to 1 by dt = 0.25 and falls back to 0 at 0.5, so
			// the scale grows to double and returns by the time the loop ends.
			transform.localScale = origScale * (1 + Mathf.PingPong(4 * dt,1));
			Vector3 newPos = origPos;
			newPos.y += Mathf.PingPong(5 * dt,1);
			transform.position = newPos;
			yield return null;
			
		} while (dt < 0.5f);
		
		Destroy(this.gameObject);
		yield break;
	}

}
