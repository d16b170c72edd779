/*
 * Deactivates this GameObject once AnimHandlerObject has an AnimHandler component.
 */
using UnityEngine;

public class GoalShadowOff : MonoBehaviour {

	public GameObject AnimHandlerObject;

	void Update () {

		if(AnimHandlerObject.GetComponent<AnimHandler>())
				gameObject.SetActive(false);
	
	}
}
