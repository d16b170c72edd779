/*
 * Runs the scrolling level. Start lays three ground and three background tiles side by side.
 * Update moves them left at m_moveSpeed and jumps any tile that leaves the left edge back to the
 * right. The shared event manager drives two flags. "FalppyStart" spawns four walls and lets them
 * scroll. "PlayerHitWall" freezes all scrolling, and after that a new touch reloads the scene.
 * Listeners are added in Awake and removed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlappyGame : MonoBehaviour {

	public GameObject m_prefabGround;
	public float m_distanceGround;
	public GameObject m_prefabBackground;
	public float m_distanceBackground;
	public GameObject m_prefabWall;
	/// <summary>
	/// x and y are the lower and upper bounds passed to Random.Range for each wall's height.
	/// </summary>
	public Vector2 m_wallRangeY;
	/// <summary>
	/// Gap between walls. With 25, the first walls spawn at x = 50, 75, 100 and 125.
	/// </summary>
	public float m_distanceWall = 25f;
	public float m_moveSpeed;

	List<GameObject> m_objectGround;
	List<GameObject> m_objectBackground;
	List<GameObject> m_objectWall;
	bool m_gameStart;
	bool m_gameEnd;

	void Awake()
	{
		Telmeno.EventManager.AddEventListener(gameObject, "PlayerHitWall", EventPlayerHitWall);
		Telmeno.EventManager.AddEventListener(gameObject, "FalppyStart", EventFalppyStart);
	}

	void OnDestroy()
	{
		Telmeno.EventManager.RemoveEventListener(gameObject, "PlayerHitWall", EventPlayerHitWall);
		Telmeno.EventManager.RemoveEventListener(gameObject, "FalppyStart", EventFalppyStart);
	}

	// Use this for initialization
	void Start () {
		m_objectGround = new List<GameObject>();
		m_objectBackground = new List<GameObject>();
		m_objectWall = new List<GameObject>();

		// Tiles sit at 0, d and 2d, so three tile widths form the loop that the wrap in Update
		// keeps unbroken.
		for(int i=0; i<3; i++)
		{
			GameObject _ground = (GameObject)Instantiate(m_prefabGround, new Vector3(i*m_distanceGround, 0, 0), m_prefabGround.transform.rotation);
			m_objectGround.Add(_ground);
			GameObject _back = (GameObject)Instantiate(m_prefabBackground, new Vector3(i*m_distanceBackground, 0, 0), m_prefabBackground.transform.rotation);
			m_objectBackground.Add(_back);
		}

		m_gameStart = false;
		m_gameEnd = false;
	}

	// HitWall Event
	bool EventPlayerHitWall(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		// Only sets the flag. The next Update stops all movement and starts listening for the
		// restart touch.
		m_gameEnd = true;
		return true;
	}

	// FlappyGame Event
	bool EventFalppyStart(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		m_gameStart = true;

		for(int i=0; i<4; i++)
		{
			float _rangeY = Random.Range(m_wallRangeY.x, m_wallRangeY.y);
			// Walls start two gaps ahead, so the player has some open space before the first one.
			GameObject _wall = (GameObject)Instantiate(m_prefabWall, new Vector3(m_distanceWall*(i+2), _rangeY, 0), m_prefabWall.transform.rotation);
			m_objectWall.Add(_wall);
		}
		return true;
	}
	
	// Update is called once per frame
	void Update () {
		if(!m_gameEnd)
		{
			for(int i=0; i<m_objectGround.Count; i++)
			{
				Vector3 pos = m_objectGround[i].transform.position;
				pos.x -= m_moveSpeed * Time.deltaTime;
				// Wrapping by three tile widths: with width 10, a tile passing -10 moves to 20.
				if(pos.x<-m_distanceGround)
				{ pos.x+=m_distanceGround*3; }
				m_objectGround[i].transform.position = pos;
			}
			for(int i=0; i<m_objectBackground.Count; i++)
			{
				Vector3 pos = m_objectBackground[i].transform.position;
				pos.x -= m_moveSpeed*Time.deltaTime;
				if(pos.x<-m_distanceBackground)
				{ pos.x+=m_distanceBackground*3; }
				m_objectBackground[i].transform.position = pos;
			}
			// Walls stay still until the start event, while ground and background scroll from the
			// first frame.
			if(m_gameStart)
			{
				for(int i=0; i<m_objectWall.Count; i++)
				{
					Vector3 pos = m_objectWall[i].transform.position;
					pos.x -= m_moveSpeed * Time.deltaTime;
					// Four walls spaced one gap apart wrap by four gaps. With 25, a wall passing
					// -50 moves to 50. Its height is not rolled again, so heights repeat each
					// cycle.
					if(pos.x<-2f*m_distanceWall)
					{ pos.x += 4 * m_distanceWall; }
					m_objectWall[i].transform.position = pos;
				}
			}

		}
		else
		{
			// restart game
			if(DORTARENControl.touches.ContainsKey(0) && DORTARENControl.touches[0].phase == TouchPhase.Began)
			{ Application.LoadLevel(Application.loadedLevel); }
		}
	}
}
