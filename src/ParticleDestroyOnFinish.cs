using UnityEngine;

public class ParticleDestroyOnFinish : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// This destroys the whole object once the first particle system's duration has passed.
		// Without one, the object stays.
		ParticleSystem partSys = gameObject.GetComponentInChildren<ParticleSystem>();
		if(partSys != null)
		{
			Destroy(gameObject, partSys.duration);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
