/*
 * Acts as an enemy's attack hitbox on a child object. When a Player enters, it tells the parent
 * CatchPlayer with the player's position and tells the player BeCaught.
 */
using UnityEngine;

public class EnemyAtkCollider : MonoBehaviour {
	
	private GameObject m_parentObj;
	
	// Use this for initialization
	void Start () {
		// The hitbox must have a parent when Start runs.
		m_parentObj = this.transform.parent.gameObject;
	}
	
	void OnTriggerEnter( Collider other )
	{
		if( other.CompareTag("Player") )
		{
			Telmeno.EventManager.SendObjectEvent( m_parentObj, "CatchPlayer", this.gameObject, true, string.Empty, new object[]{other.transform.position} );
			Telmeno.EventManager.SendObjectEvent( other.gameObject, "BeCaught", this.gameObject, true, string.Empty, null );
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
