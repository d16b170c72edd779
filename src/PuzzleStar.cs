/*
 * A collectible star that animates away when picked up. The first OnPickup event sends
 * AudioGetStar, spawns the pick effect at m_effectPosition and starts Pickup. Pickup lifts the
 * star along m_pickedCurve, scaled by m_pickedHeight, over m_pickedTaketime, then destroys it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PuzzleStar : MonoBehaviour {
	public GameObject m_effectPicked;
	public float m_pickedTaketime = 0.5f;
	public float m_pickedHeight = 10.0f;
	
	public Transform m_effectPosition;
	public AnimationCurve m_pickedCurve;
	
	private bool m_isPicked = false;
	
	private void Awake() {
		Telmeno.EventManager.AddObjectEventListener(gameObject, "OnPickup", EventOnPickup);
	}
	
	private void OnDestroy() {
		Telmeno.EventManager.RemoveObjectEventListener(gameObject, "OnPickup", EventOnPickup);
	}
	
	private bool EventOnPickup(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX) {
		// Latches on the first pickup; any later OnPickup returns false without effects.
		if (!m_isPicked) {
			m_isPicked = true;
		} else {
			return false;
		}
		
		Telmeno.EventManager.SendObjectEvent(gameObject, "AudioGetStar", gameObject, true, string.Empty, null, Vector2.zero);
		
		if (m_effectPicked != null) {
			Instantiate(m_effectPicked, m_effectPosition.position, m_effectPicked.transform.rotation);
		}
		
		StartCoroutine(Pickup());
		
		return true;
	}
	
	private IEnumerator Pickup(bool bDelete = true) {
		Vector3 origScale = transform.localScale;
		Vector3 origPos = transform.localPosition;
		
		float startTime = Time.time;
		float dt = Time.time - startTime;
		
		float time = 0.0f;
		
		// The curve is sampled before time advances, so the factor stays between 0 and 1. With
		// m_pickedTaketime 0.5 at 60 frames per second, the loop runs about 30 frames; a take time
		// of zero or less samples 1 for a single frame.
		do {
			dt = Time.time - startTime;
			
			float lerpFactor = (m_pickedTaketime > 0.0f) ? time / m_pickedTaketime : 1.0f;
			
			Vector3 newPos = origPos;
			newPos.y += m_pickedCurve.Evaluate(lerpFactor) * m_pickedHeight;
			transform.localPosition = newPos;
			
			dt += Time.deltaTime;
			time += Time.deltaTime;
			yield return null;
		} while (time <= m_pickedTaketime);
		
		// EventOnPickup starts Pickup with the default true, so the star is destroyed. The other
		// branch restores the starting position and scale.
		if (bDelete) {
			Destroy(gameObject);
		} else {
			transform.localPosition = origPos;
			transform.localScale = origScale;
		}
	}
}
