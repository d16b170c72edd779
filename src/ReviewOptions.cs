/*
 * Keeps its GameObject alive across scene loads from Start onward.
 */
using UnityEngine;

public class ReviewOptions : MonoBehaviour {
	
	void Start () {
		DontDestroyOnLoad(this.gameObject);
	}
	
	void ReviewOptionPicked(string pickedOption) {
		
	}
}
