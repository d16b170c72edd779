/*
 * Runs a conveyor floor. Objects whose tag is in m_tagCanDeliver get MessageDeliver on entering
 * its trigger and MessageEndDeliver on leaving, and can read its speed through GetDeliverSpeed.
 * Its direction comes from its Y rotation, at Start and after each 180-degree MessageSwitchRotate.
 * Its texture scrolls every frame.
 */
using UnityEngine;

public class DeliverFloor : MonoBehaviour {

	private float m_stateTimer;
	private float m_deliverSpeed;
	public PuzzleDirection m_deliverDir = PuzzleDirection.Stop;
	public float m_offsetSpeed = 1.0f;
	public string[] m_tagCanDeliver;
	
	public bool m_show = false;
	
	void Start () 
	{
		m_stateTimer = 0;
		SyncDirection();
		
		GameObject dortarenGame = GameObject.FindGameObjectWithTag("DORTARENGame");
		// Requires a DORTARENGame-tagged object with PuzzleGameD. Speed is in grid units, so an
		// offset speed of 1 on a grid size of 2 gives 2 units per second.
		float gridSize = dortarenGame.GetComponent<PuzzleGameD>().m_gridSize;
		
		m_deliverSpeed = m_offsetSpeed * gridSize;
	}
	
	void SyncDirection()
	{
		// Truncated yaw picks a quadrant: 90 gives Left, 180 Up, 270 Right, and 0 or 350 Down.
		int fromObjectToSouth_Y = (int)this.transform.eulerAngles.y;
		if (fromObjectToSouth_Y < 0) {
			fromObjectToSouth_Y = 360 - (-fromObjectToSouth_Y % 360);
		} else if (fromObjectToSouth_Y > 360) {
			fromObjectToSouth_Y = fromObjectToSouth_Y % 360;
		}        
		if (45 <= fromObjectToSouth_Y && fromObjectToSouth_Y < 135) {
			m_deliverDir = PuzzleDirection.Left;
		} else if (135 <= fromObjectToSouth_Y && fromObjectToSouth_Y < 225) {
			m_deliverDir = PuzzleDirection.Up;
		} else if (225 <= fromObjectToSouth_Y && fromObjectToSouth_Y < 315) {
			m_deliverDir = PuzzleDirection.Right;
		} else {
			m_deliverDir = PuzzleDirection.Down;
		}
	}

	public float GetDeliverSpeed()
	{
		return m_deliverSpeed;
	}
	
	private bool CanDeliver( string targetTag )
	{
		for( int i=0; i<m_tagCanDeliver.Length; i++ )
		{
			if( targetTag == m_tagCanDeliver[i] )
			{
				return true;
			}
		}
		return false;
	}
	
	void OnTriggerEnter( Collider other )
	{
		if ( CanDeliver( other.tag ) )
		{
			other.SendMessage("MessageDeliver", gameObject);
		}
	}
	
	void OnTriggerExit( Collider other )
	{
		if ( CanDeliver( other.tag ) )
		{
			other.SendMessage("MessageEndDeliver", gameObject);
		}
	}
	
	void MessageSwitchRotate()
	{
		transform.Rotate(0,180,0);
		SyncDirection();
	}
	
	void Update()
	{
		m_stateTimer += Time.deltaTime;
			
		float offsetY = renderer.material.mainTextureOffset.y;
		offsetY -= m_offsetSpeed * Time.deltaTime;
		// Keeps the scroll offset within 0 to 1 as it decreases.
		if (offsetY < 0)
		{
			offsetY += 1;
		}
        renderer.material.mainTextureOffset = new Vector2(0, offsetY);
	}
}
