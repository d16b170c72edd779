using UnityEngine;

public class HUDAcc : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Reads the device's live tilt and rewrites the text every frame.
		float x =  Input.acceleration.x;
		float y = Input.acceleration.y;
		float z = Input.acceleration.z;
		guiText.text = "Acc("+ x.ToString() +", "+ y.ToString() +", "+ z.ToString()+") ";
	}
}
