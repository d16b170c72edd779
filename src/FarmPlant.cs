/*
 * On MessagePickup, plays a one-time 0.4-second pickup effect. The object rises 10 units while its
 * scale moves from one toward (0.5, 1.5, 1), and it is then destroyed.
 */
using UnityEngine;

public class FarmPlant : MonoBehaviour {
    float m_scaleTaketime;
    float m_scaleTimer;
    Vector3 m_origPos;
    Vector3 m_pickupPos;
    Vector3 m_maxScale;
    bool m_isPickup;
	
	void Start () {
	}
	
	void MessagePickup() {
        // Further pickup messages are ignored once the effect has started, so the start point is
        // not reset partway through.
        if (!m_isPickup)
        {
            m_origPos = transform.position;
            m_maxScale = new Vector3(0.5f, 1.5f, 1f);
            m_pickupPos = transform.position;
            m_pickupPos.y = m_origPos.y + 10f;
            m_scaleTaketime = 0.4f;
            m_scaleTimer = 0f;
            m_isPickup = true;
        }
    }
	
	void Update () {
        if (m_isPickup)
        {
            m_scaleTimer += Time.deltaTime;
            float lerp = m_scaleTimer / m_scaleTaketime;
            transform.localScale = Vector3.Lerp(Vector3.one, m_maxScale, lerp);
            transform.position = Vector3.Lerp(m_origPos, m_pickupPos, lerp);

            // lerp can pass 1 on the last frame, but Vector3.Lerp clamps it, so the object never
            // overshoots before it is destroyed.
            if (m_scaleTimer > m_scaleTaketime)
            {
                Destroy(this.gameObject);
            }
        }
    }
}
