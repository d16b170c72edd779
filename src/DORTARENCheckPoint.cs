/*
 * When a Player-tagged collider enters the trigger, this reports the checkpoint's position to it
 * and hides every listed mesh; leaving shows them again.
 */
using UnityEngine;

public class DORTARENCheckPoint : MonoBehaviour {
	
	public Transform[] childMesh;
	
	void Start () {
	
	}
	
	void OnTriggerEnter (Collider other) {
		if(other.CompareTag("Player")) {
			other.SendMessage("CheckPointReach", transform.position);
			for(int i = 0; i < childMesh.Length; i++) {
				childMesh[i].renderer.enabled = false;
			}
		}
	}
	
	void OnTriggerExit (Collider other) {
		if(other.CompareTag("Player")) {
			for(int i = 0; i < childMesh.Length; i++) {
				childMesh[i].renderer.enabled = true;
			}
		}
	}
}
