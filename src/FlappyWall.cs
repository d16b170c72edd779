using UnityEngine;

public class FlappyWall : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}

	/// <summary>
	/// Needs a trigger collider on the wall, and the flyer tagged Player.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag("Player"))
		{
			Telmeno.EventManager.Broadcast("PlayerHitWall", gameObject, true);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
