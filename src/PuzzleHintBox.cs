/*
 * Flashes its renderer between transparent and m_maxAlpha while the ActivateHintBox broadcast has
 * switched it on; switching off hides it at once.
 */
using UnityEngine;

public class PuzzleHintBox : MonoBehaviour
{
	public float m_flashSpeed = 2.0f;
	public float m_maxAlpha = 0.5f;
	
	private float m_stateTimer;
	private bool m_showHint;
	
	void Awake()
	{
		// register go event listener to event manager.
		Telmeno.EventManager.AddEventListener( this.gameObject, "ActivateHintBox", EventActivateHintBox );
	}
	
	void OnDestroy()
	{
		Telmeno.EventManager.RemoveEventListener( this.gameObject, "ActivateHintBox", EventActivateHintBox );
	}

	void Start ()
	{
		if (renderer != null)
		{
			Color col = renderer.material.color;
			col.a = 0.0f;
			renderer.material.color = col;
		}
	}
	
	bool EventActivateHintBox( string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		// paramBool turns the flash on or off; off also restarts the flash cycle from zero.
		m_showHint = paramBool;
		if (!m_showHint)
		{
			Color col = renderer.material.color;
			col.a = 0.0f;
			renderer.material.color = col;
			
			m_showHint = false;
			m_stateTimer = 0.0f;
		}
		return true ;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (m_showHint)
		{
			// |sin| repeats every PI, so the wrap keeps the timer small. Example: speed 2 gives a
			// flash every PI/2 ≈ 1.57 s, peaking at alpha 0.5.
			m_stateTimer += Time.deltaTime * m_flashSpeed;
			
			if (m_stateTimer > Mathf.PI)
			{
				m_stateTimer -= Mathf.PI;
			}
			
			float alpha = Mathf.Abs( Mathf.Sin(m_stateTimer) ) * m_maxAlpha;
			Color col = renderer.material.color;
			col.a = alpha;
			renderer.material.color = col;
		}
	}
}
