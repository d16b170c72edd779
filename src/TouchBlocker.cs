/*
 * Each frame, re-enables this object's collider. When touch 0 begins, it casts a ray from the
 * UICamera-tagged camera and marks the touch locked if the ray hits the collider within 500 units.
 */
using UnityEngine;

public class TouchBlocker : MonoBehaviour
{
    private Camera m_cameraComp;
	
	private void Start()
    {
        m_cameraComp = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
    }

    private void Update()
    {
        if ( !collider.enabled )
        {
            collider.enabled = true;
        }

        DORTARENTouch touch;
        if (DORTARENControl.touches.TryGetValue(0, out touch) && touch.phase == TouchPhase.Began )
        {
			Ray ray = m_cameraComp.ScreenPointToRay(touch.position);
            RaycastHit hit;
            if ( collider.Raycast( ray, out hit, 500 ) )
            {
                print("TouchHitBlocker");

                touch.locked = true;
            }
        }
    }
}
