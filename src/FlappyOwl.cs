/*
 * Moves the player up and down. The first touch broadcasts "FalppyStart" and starts motion. Each
 * touch sets the upward speed to m_flappedSpeed and holds off gravity for m_fallDelay seconds.
 * After "PlayerHitWall", touches are ignored but the fall goes on. Pitch follows vertical speed.
 */
using UnityEngine;

public class FlappyOwl : MonoBehaviour {

	public float m_fallGravity = 30f;
	public float m_flappedSpeed = 10f;
	public float m_fallDelay = 0.4f;

	public Vector2 m_rotateLerp;
	public Vector2 m_speedLerp;

	float m_delayTimer;
	Vector2 m_speedMove;
	bool m_bStarted;
	bool m_gameEnd;

	void Awake()
	{
		Telmeno.EventManager.AddEventListener(gameObject, "PlayerHitWall", EventPlayerHitWall);
	}

	void OnDestroy()
	{
		Telmeno.EventManager.RemoveEventListener(gameObject, "PlayerHitWall", EventPlayerHitWall);
	}

	// Use this for initialization
	void Start () {
		m_gameEnd = false;
	}

	void UpdateControl()
	{
		DORTARENTouch _touch;
		if(DORTARENControl.touches.TryGetValue(0, out _touch) && _touch.phase == TouchPhase.Began)
		{
			m_speedMove.y = m_flappedSpeed;
			// Restarts the hold. With 10 and 0.4, the player rises 4 units at a steady speed
			// before gravity slows it.
			m_delayTimer = 0;
			if(!m_bStarted)
			{
				m_bStarted = true;
				Telmeno.EventManager.Broadcast("FalppyStart", gameObject, true);
			}
		}
	}

	// Hit Wall event
	bool EventPlayerHitWall(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		m_gameEnd = true;
		return true;
	}

	// Update is called once per frame
	void Update () {
		if(!m_gameEnd)
		{
			UpdateControl();
		}
	
		// Before the first touch the player stays fixed in place.
		if(m_bStarted)
		{
			if(m_delayTimer < m_fallDelay)
			{ m_delayTimer += Time.deltaTime; }
			else
			{
				m_speedMove.y -= m_fallGravity * Time.deltaTime;
			}
			Vector3 _pos = transform.position;
			_pos.y += m_speedMove.y * Time.deltaTime;
			transform.position = _pos;
			
			// InverseLerp clamps to 0..1. With a range of (-10, 10), a speed of 0 gives 0.5, the
			// halfway pitch. Speeds past either end keep the end pitch.
			float _lerpT = Mathf.InverseLerp(m_speedLerp.x, m_speedLerp.y, m_speedMove.y);
			Vector3 _rotEuler = transform.localRotation.eulerAngles;
			_rotEuler.x = Mathf.Lerp(m_rotateLerp.x, m_rotateLerp.y, _lerpT);
			transform.localRotation = Quaternion.Euler(_rotEuler);
		}
	}
}
