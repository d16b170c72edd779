/*
 * Makes this object a bonus that can be collected once when it receives the "OnPickup" event. The
 * first pickup plays a sound event, spawns an optional effect, broadcasts the bonus group and
 * starts a coroutine. That coroutine lifts the object along a curve and then destroys it. Any
 * later pickup returns false and does nothing.
 */
using UnityEngine;
using System.Collections;

public class BonusItem : MonoBehaviour
{
    public int m_bonusGroup;

    bool m_isPicked;

    // Use this for initialization
    void Awake()
    {

        // This registration pairs with the removal in OnDestroy, so the handler does not stay
        // registered after the object is gone.
        Telmeno.EventManager.AddObjectEventListener(this.gameObject, "OnPickup", EventOnPickup);

    }

    void OnDestroy()
    {
        Telmeno.EventManager.RemoveEventListener(this.gameObject, "OnPickup", EventOnPickup);
    }

    bool EventOnPickup(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        // The flag makes pickup happen only once, even if several pickup events arrive before the
        // destroy takes effect.
        if (!m_isPicked)
        {
            m_isPicked = true;
        }
        else
        {
            return false;
        }
        Telmeno.EventManager.SendObjectEvent(this.gameObject, "AudioGetStar", this.gameObject, true, string.Empty, null, Vector2.zero);
        if (m_effectPicked != null)
        {
	        Instantiate(m_effectPicked, m_effectPosition.position, m_effectPicked.transform.rotation) ;
	    }

        // The group number travels as the string parameter, so receivers must parse it back.
        Telmeno.EventManager.Broadcast("PlayerGetBonus", this.gameObject, true, m_bonusGroup.ToString(), null, Vector2.zero);


        StartCoroutine(Pickup(true));
        return true;
    }

    public GameObject m_effectPicked;
    public Transform m_effectPosition;
    public AnimationCurve m_pickedCurve;
    public float m_pickedTaketime = 0.5f;
    public float m_pickedHeight = 10;
    

    IEnumerator Pickup(bool bDelete = true)
    {
        Vector3 origScale = transform.localScale;
        Vector3 origPos = transform.localPosition ;
        
        float startTime = Time.time;
        float dt = Time.time - startTime;
        float time = 0.0f;
        do
        {
			dt = Time.time - startTime;
		  
            // The factor is elapsed time over duration: with a 0.5 duration, after 0.25s the
            // factor is 0.5 and the offset is curve(0.5) times the height. A duration of zero or
            // less uses factor 1, and the loop runs one frame.
            float lerpFactor = 0 < m_pickedTaketime ? time / m_pickedTaketime : 1.0f ;
			Vector3 newPos = origPos;
			newPos.y += m_pickedCurve.Evaluate(lerpFactor) * m_pickedHeight;
			transform.localPosition = newPos;

            dt += Time.deltaTime ;
            time += Time.deltaTime;
            yield return null;
        }
        while (time <= m_pickedTaketime);

        if (bDelete)
            GameObject.Destroy(this.gameObject);
        else
        {
            transform.localPosition = origPos;
            transform.localScale = origScale;
        }
		
    }
    

}
