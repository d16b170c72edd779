/*
 * Breaks an object when it receives a damage event: it plays its audio, disables its collider and
 * destroys its shadow object. If animation clips exist, it plays "Destroyed", waits
 * m_disappearDelay seconds in Update, then fades each m_breakList renderer to transparent over
 * m_disappearTime and destroys the object. Otherwise it adds a Rigidbody, flings the object, and
 * WaitDestroy removes it one second later.
 */
using UnityEngine;
using System.Collections;

public class Destructible : MonoBehaviour
{
    public GameObject[] m_breakList;
    public GameObject m_shadowObject;
    public float m_disappearDelay = 1.5f;
    public float m_disappearTime = 1.0f;

	/// <summary>
	/// Start and end fade colors for each piece, indexed like m_breakList.
	/// </summary>
	private Color[] m_origColor;
    private Color[] m_disappearColor;
    private float stateTimer;
    private enum MyState { Idle, Destroyed,Disappearing};
    private MyState currState =  MyState.Idle;

    void Start()
    {
        currState = MyState.Idle;
        // Every m_breakList entry needs a renderer. The end color copies the start color with
        // alpha set to 0, so the lerp changes only transparency.
        int count = m_breakList.GetLength(0);
        m_origColor = new Color[count];
        m_disappearColor = new Color[count];
        for (int i = 0; i < count; i++)
        {
            m_origColor[i] = m_breakList[i].renderer.material.color;
            m_disappearColor[i] = m_breakList[i].renderer.material.color;
            m_disappearColor[i].a = 0;
        }
    }
    
    void OnDamageEvent(DamageEvent de)
    {
        if (audio)
        {
            audio.Play();
        }
        if (animation && animation.GetClipCount() > 0)
        {
            animation.Play("Destroyed");
            currState = MyState.Destroyed;
            stateTimer = 0;
        }
        else
        {
            StartCoroutine("WaitDestroy");
            gameObject.AddComponent(typeof(Rigidbody));
            if (rigidbody)
            {
                Vector3 originalMovement = rigidbody.velocity;
                // Keeps the current velocity, adds 30 along the hit direction, then sets the
                // upward speed to 30. From rest with dir (2,0,0), this gives (30,30,0).
                Vector3 movement = originalMovement + de.dir.normalized * 30;
                movement.y = 30;
                rigidbody.velocity = movement;
                rigidbody.angularVelocity = new Vector3(1, 2, 3);
            }
        }
        collider.enabled = false;
        if (m_shadowObject)
        {
            Destroy(m_shadowObject);
        }

    }

    void Update ()
    {
        if (currState == MyState.Destroyed)
        {
            if (stateTimer > m_disappearDelay)
            {
                currState = MyState.Disappearing;
                stateTimer = 0;
            }
            stateTimer += Time.deltaTime;
        }
        else if (currState == MyState.Disappearing)
        {
            int count = m_breakList.GetLength(0);
            for (int i = 0; i < count;i++ )
            {
                // Fraction of the fade that has passed. With m_disappearTime 1 and 0.5 s elapsed,
                // each piece is halfway to transparent. Past 1, the object is destroyed instead.
                float weight = stateTimer / m_disappearTime;
                if (weight > 1)
                {
                    Destroy(gameObject);
                }
                else
                {
                    m_breakList[i].renderer.material.color = Color.Lerp(m_origColor[i],m_disappearColor[i], weight);
                }
            }
            stateTimer += Time.deltaTime;
        }
    }

    IEnumerator WaitDestroy()
    {
        yield return new WaitForSeconds(1);
        Destroy(gameObject);
    }
    
    IEnumerator FadeOutDestroy()
    {
        Component[] renderers = GetComponentsInChildren(typeof(Renderer));
        
        float startTime = Time.time;
        float dt = 0;
        do {
            dt = Time.time - startTime;
            foreach (Renderer r in renderers) {
                Color newColor = r.material.color;
                // Mathf.Lerp clamps its factor, so alpha reaches 0 after 0.2 s, while the loop
                // runs until a full second has passed.
                newColor.a = Mathf.Lerp(1, 0, dt*5);
                r.material.color = newColor;
            }
            yield return null;
        } while (dt < 1);

        Destroy(gameObject);
    }
    
}
