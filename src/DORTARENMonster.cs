/*
 * Sends each Player-tagged collider entering this trigger a DamageEvent with this position and the
 * direction toward the player.
 */
using UnityEngine;

public class DORTARENMonster : MonoBehaviour {
	void Start () {
	
	}
	
	void FixedUpdate () {
	}
	
	void OnTriggerEnter(Collider other){
		if(other.CompareTag("Player")){
			DamageEvent dEvent = new DamageEvent();
			dEvent.pos = this.transform.position;
			dEvent.dir = other.transform.position - this.transform.position;
			other.gameObject.SendMessage("OnDamageEvent",dEvent);
		}
	}
}
