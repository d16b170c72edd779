/*
 * Runs a switch that, once triggered, activates the m_objList entries one by one, m_createDelay
 * apart. A Player entering its trigger sets it off, or, when m_touchSwitch is set, a touch
 * beginning near its screen position. With m_ableTurnOff each touch toggles it. Switching on hides
 * m_offList and staggers m_objList in; switching off does the reverse. m_iCreated counts how many
 * entries of the active list are shown, and stateTimer measures the time since the last toggle.
 */
using UnityEngine;

public class DORTARENSwitch : MonoBehaviour {
	
	public GameObject[] m_objList;
	public float m_createDelay = 0.2f;
	private float stateTimer;
	
	public bool m_touchSwitch = false; //Click triggered if true, or touch triggered
	float m_touchRadius = 50; 
	
	private bool m_bTriggered = false;
	private int m_iCreated = 0;
	
	public bool m_ableTurnOff = false;	
	public GameObject[] m_offList;
	
	// Use this for initialization
	void Start () {
		// Each listed object and its direct children start inactive, so they only appear when
		// staggered in.
		foreach( GameObject obj in m_objList )
		{
			foreach( Transform trans in obj.transform )
			{
				trans.gameObject.SetActive(false);
			}
			obj.SetActive(false);
		}
		stateTimer = 0;
		m_bTriggered = false;
		m_iCreated = 0;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if( m_touchSwitch )
		{
			// A switch that cannot turn off stops checking touches once it has been triggered.
			if( !m_bTriggered || m_ableTurnOff )
			{
				GameObject camObj = GameObject.FindGameObjectWithTag("MainCamera");
				// The switch is projected to screen space, so m_touchRadius is in pixels.
				Vector3 targetingPoint = camObj.camera.WorldToScreenPoint( transform.position );
				Vector2 toucingPoint = new Vector2(targetingPoint.x, targetingPoint.y);
				foreach( DORTARENTouch touch in DORTARENControl.touches.Values )
				{
					if( touch.phase == TouchPhase.Began )
					{
						Vector2 diffVec = touch.position - toucingPoint;
						if( diffVec.magnitude < m_touchRadius )
						{
							if( !m_ableTurnOff )
							{
								m_bTriggered = true;
								if( animation )
								{
									foreach( AnimationState state in animation )
									{
										state.speed = 3f;
									}
								}
								animation.Play("Pulled");
							}
							else
							{
								if( !m_bTriggered )
								{
									m_bTriggered = true;
									animation.Play("SwitchOn");
									stateTimer = 0;
									
									for( int i=0; i<m_offList.Length; i++ )
									{
										foreach( Transform trans in m_offList[i].transform )
										{
											trans.gameObject.SetActive(false);
										}
										m_offList[i].SetActive(false);
										m_iCreated = 0;
									}
								}
								else
								{
									m_bTriggered = false;
									animation.Play("SwitchOff");
									stateTimer = 0;
									
									for( int i=0; i<m_objList.Length; i++ )
									{
										foreach( Transform trans in m_objList[i].transform )
										{
											trans.gameObject.SetActive(false);
										}
										m_objList[i].SetActive(false);
										m_iCreated = 0;
									}
								}
							}
							// The touch is consumed so that no other switch reacts to it. The
							// break is needed because the collection was just changed during the
							// loop.
							DORTARENControl.touches.Remove( touch.fingerId );
							break;
						}	
					}
				}
			}
		}
		
		if( m_bTriggered && m_iCreated < m_objList.Length )
		{
			// With a 0.2 delay, entry 0 appears after any time, entry 1 after 0.2 s and entry 2
			// after 0.4 s, at most one per frame.
			if( stateTimer > m_iCreated*m_createDelay )
			{		
				m_objList[m_iCreated].SetActive(true);
				foreach( Transform trans in m_objList[m_iCreated].transform )
				{
					trans.gameObject.SetActive(true);
				}
				m_iCreated++;
			}
			stateTimer += Time.deltaTime;
		}
		else if( !m_bTriggered && m_iCreated < m_offList.Length )
		{
			if( stateTimer > m_iCreated*m_createDelay )
			{		
				m_offList[m_iCreated].SetActive(true);
				foreach( Transform trans in m_offList[m_iCreated].transform )
				{
					trans.gameObject.SetActive(true);
				}
				m_iCreated++;
			}
			stateTimer += Time.deltaTime;
		}
	}
	
	void OnTriggerEnter( Collider other )
	{
		if( !m_touchSwitch )
		{
			// Without touch mode, only the first Player contact triggers the switch.
			if( !m_bTriggered && other.CompareTag("Player") )
			{
				m_bTriggered = true;
				if( animation )
				{
					foreach( AnimationState state in animation )
					{
						state.speed = 3f;
					}
					animation.Play("Pulled");
				}
			}
		}
	}
}
