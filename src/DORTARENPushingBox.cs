using UnityEngine;

public class DORTARENPushingBox : MonoBehaviour {

	void Start () {
	
	}
	
	void OnCollisionEnter(Collision other){
		if(other.collider.CompareTag("Player")){
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Once the box has fallen below y = -50 it is destroyed.
		if(transform.position.y < -50f)
			Destroy(this.gameObject);
	}
}
