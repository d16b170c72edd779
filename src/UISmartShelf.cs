/*
 * Drives a slide-in pause menu. Pressing the pause button shows a background and slides each
 * listed object in from one unit to its left, staggered by index. Releasing the resume button
 * snaps the objects back and hides the background. Update animates only while the menu is open and
 * the slide is unfinished.
 */
using UnityEngine;

public class UISmartShelf : MonoBehaviour {
	
	public GameObject m_background;
	public GameObject m_UIPause;
	public GameObject m_UIResume;
	public GameObject[] m_ShelfObjList;
	public float m_appearSpeed = 10;
	public float m_appearDelay = 0.1f;
	public bool m_Shelfed = true;
	
	private Vector3[] m_OrigPos;
	private Vector3[] m_ShelfPos;
	private float m_stateTimer = 0;
	private bool m_allComplete = false;
	private bool m_enablePause = true;
	
	// Use this for initialization
	void Start () {
		int cnt = m_ShelfObjList.GetLength(0);
		m_OrigPos = new Vector3[cnt];
		m_ShelfPos = new Vector3[cnt];
		for ( int i = 0; i < cnt; ++i )
		{
			m_OrigPos[i] = m_ShelfObjList[i].transform.position;
			// Hidden positions sit one world unit to the left, so each slide covers exactly 1 unit
			// in x.
			m_ShelfPos[i] = m_OrigPos[i] - new Vector3(1,0,0);
		}
		if ( m_Shelfed )
		{
			Shelf( true );
		}
		if ( m_UIPause )
		{
			JalviRex.UIHelpButton.Register(m_UIPause,HitPause);
		}
		if ( m_UIResume )
		{
			JalviRex.UIHelpButton.Register(m_UIResume,ResumeGame);
		}
		
		m_enablePause = true;
	}
	
	void HitPause( bool bHit )
	{
		// Opens on press; after DisablePause it no longer opens.
		if ( bHit && m_Shelfed && m_enablePause )
		{
			Shelf( false );
			m_UIPause.guiTexture.enabled = false;
		}
	}
	
	void ResumeGame( bool hit )
	{
		// Closes on release and shows the pause button again, which was hidden on open.
		if ( !hit && !m_Shelfed )
		{
			Shelf( true );
			m_UIPause.guiTexture.enabled = true;
		}
	}
	
	void Shelf( bool bShelf )
	{
		m_Shelfed = bShelf;
		if ( m_Shelfed )
		{
			m_background.guiTexture.enabled = false;
			int cnt = m_ShelfObjList.GetLength(0);
			for ( int i = 0; i < cnt; ++i )
			{
				m_ShelfObjList[i].transform.position = m_ShelfPos[i];
			}
		}
		else
		{
			m_background.guiTexture.enabled = true;
			m_stateTimer = 0;
			m_allComplete = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if ( !m_Shelfed && !m_allComplete )
		{
			int cnt = m_ShelfObjList.GetLength(0);
			// Steps by the fixed timestep on each call, not by frame time. With speed 10 and a
			// step of 0.02, an item moves 0.2 units per call and arrives after 5 calls.
			float valStep = m_appearSpeed * Time.fixedDeltaTime;
			for ( int i = 0; i < cnt; ++i )
			{
				// Item i waits until i times m_appearDelay has passed, and breaking here also
				// holds back every later item. Only the last item's arrival marks the slide
				// complete.
				if ( m_stateTimer < i * m_appearDelay )
				{
					break;
				}
				m_ShelfObjList[i].transform.position += new Vector3( valStep, 0, 0);
				if ( m_ShelfObjList[i].transform.position.x >= m_OrigPos[i].x )
				{
					m_ShelfObjList[i].transform.position = m_OrigPos[i];
					if ( i == cnt-1 )
					{
						m_allComplete = true;
					}
				}
			}
			m_stateTimer += Time.fixedDeltaTime;
		}
	}
	
	public void DisablePause()
	{
		m_enablePause = false;
	}
	
	void OnApplicationPause( bool pause )
	{
		// Runs on both pause and resume because the argument is not read, leaving the menu fully
		// open with no animation.
		m_Shelfed = false;
		m_allComplete = true;
		m_background.guiTexture.enabled = true;
		int cnt = m_ShelfObjList.GetLength(0);
		for ( int i = 0; i < cnt; ++i )
		{
			m_ShelfObjList[i].transform.position = m_OrigPos[i];
		}
	}
}
