using UnityEngine;

/// <summary>
/// Wall that bounces hitters back and pulses its scale. At most once, it drops its top object one
/// grid beyond the far side.
/// </summary>
public class PuzzleWall : MonoBehaviour {
	public Transform m_scaleMesh;
	public float m_bounceTime = 0.2f;
	public Vector3 m_bounceScale = new Vector3( 1.4f, 1.4f, 1.4f );
	public GameObject m_topObject;
	public float m_dropTime = 0.4f;
	public AnimationCurve m_dropCurve;
	public AnimationCurve m_fallCurve;
	public string[] m_obstacleLayer;
	
	private float m_bounceStateTimer;
	
	private float m_dropStateTimer;
	private bool m_objectDropped;
	private bool m_objectFall;
	private Vector3 m_dropOrigPos;
	private Vector3 m_dropGoalPos;
	
	void Start()
	{
		if ( m_scaleMesh == null ) {
			m_scaleMesh = this.transform;
		}
		if( m_topObject != null ) {
			// The top object stays non-solid while on the wall and becomes solid when the drop
			// ends.
			m_topObject.collider.enabled = false;
		}
	}
	
	void OnTriggerEnter (Collider other) {
		if( other.CompareTag( "Player" ) || other.CompareTag("Enemy") ) {
			other.SendMessage("MessageBackward");
			
			// start the bounce animation.
			m_bounceStateTimer = m_bounceTime;
			
			// if the wall has top, drop it.
			if( m_topObject != null && m_objectDropped == false ) {
				// determine drop direction.
				Vector3 dir = this.transform.position - other.transform.position;
				dir.y = 0.0f;
				// Snapped to one axis. X is tested first, so a diagonal hit goes left or right.
				dir.Normalize();
				if( dir.x < -0.5f ) {			// left
					dir = Vector3.left;
				} else if( dir.x > 0.5f ) {		// right
					dir = Vector3.right;
				} else if( dir.z > 0.5f ) {		// forward
					dir = Vector3.forward;
				} else if( dir.z < -0.5f ) {	// backward
					dir = Vector3.back;
				}
				
				// determine drop speed and goal.
				GameObject dortarenGame = GameObject.FindGameObjectWithTag("DORTARENGame");
				float gridSize = dortarenGame.GetComponent<PuzzleGameD>().m_gridSize;
				
				// determine whether drop direction has target wall. if yes, don't drop to preserve pushing pattern.
				bool foundWall = false;
				RaycastHit hitInfo;
				Vector3 rayOrigin = this.transform.position + new Vector3( 0.0f, gridSize/2.0f, 0.0f ); // adjust this value to center the ray ray
				for( int i = 0; i < m_obstacleLayer.Length; ++i ) {
					// An obstacle within one grid cancels the drop. m_objectDropped stays false,
					// so a later hit tries again.
					if( Physics.Raycast( rayOrigin, dir, out hitInfo, gridSize, 1 << LayerMask.NameToLayer(m_obstacleLayer[i]) ) ) {
						foundWall = true;
						break;
					}
				}
				if( foundWall == false ) {
					m_dropOrigPos = m_topObject.transform.position;
					m_dropGoalPos = this.transform.position + dir * gridSize;
					
					// if drop direction is empty, drop it down.
					RaycastHit hit;
					Vector3 checkCenter = m_dropGoalPos + Vector3.up * gridSize/2.0f;
					// No ground under the goal: the top uses the fall curve and is destroyed at
					// the end.
					if( Physics.Raycast( checkCenter, Vector3.down, out hit, gridSize, 1 << LayerMask.NameToLayer("Ground") ) == false ) {
						m_objectFall = true;
					}
				
					// start dropping.
					m_dropStateTimer = 0.0f;
					m_objectDropped = true;
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		// state timer and scale
		if( m_bounceStateTimer > 0.0f && m_bounceTime > 0.0f )
		{
			m_bounceStateTimer -= Time.deltaTime;
			
			if( m_bounceStateTimer <= 0 ) // reset
			{
				m_scaleMesh.localScale = Vector3.one;
			}
			else // scaling
			{
				// Scale eases from m_bounceScale back to one as the timer runs out.
				Vector3 newScale = Vector3.Lerp( Vector3.one, m_bounceScale, m_bounceStateTimer / m_bounceTime );
				m_scaleMesh.localScale = newScale;
			}
		}
		
		// if it should drop the stuff, handle it.
		if( m_objectDropped && m_topObject != null ) {
			m_dropStateTimer += Time.deltaTime;
			
			float hor, vert, ver;
			float cap = m_dropStateTimer/m_dropTime;
			hor = Mathf.Lerp( m_dropOrigPos.x, m_dropGoalPos.x, cap );
			ver = Mathf.Lerp( m_dropOrigPos.z, m_dropGoalPos.z, cap );
			if( m_objectFall ) {
				// The curves scale the starting height, so a curve value of 1 keeps the original
				// y. The last frame can pass cap 1; Lerp clamps but the curve is still evaluated.
				vert = m_dropOrigPos.y * m_fallCurve.Evaluate( cap );
			} else {
				vert = m_dropOrigPos.y * m_dropCurve.Evaluate( cap );
			}
			m_topObject.transform.position = new Vector3( hor, vert, ver );
			
			// stop update
			if( m_dropStateTimer >= m_dropTime ) {
				m_topObject.collider.enabled = true;
				if( m_objectFall ) {
					Destroy( m_topObject );
				}
				// Cleared so the drop stops. m_objectDropped stays true, so this wall never drops
				// again.
				m_topObject = null;
			}
		}
	}
}
