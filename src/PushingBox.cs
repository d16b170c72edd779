/*
 * Drives a grid-locked pushable box. At rest it is kinematic and snapped to a grid cell; player
 * contact releases it along the dominant axis only, and leaving contact relocks and recenters it.
 * Deliver floors move it through messages, using the latest floor entered. Each grounded frame a
 * raycast checks for ground; when ground is missing, the box drops its rigidbody, swaps colliders,
 * recenters, then accelerates down to -gridSize. A small Idle/Pushing/Falling state machine sends
 * the audio events, and a child mesh rolls according to the offset from its start position.
 */
using UnityEngine;

public class PushingBox : MonoBehaviour
{
	public GameObject m_upperCollider;
	public GameObject m_groundCollider;
	public GameObject m_childMesh;
	
	private bool m_lockGrid = true;
	private bool m_isGrounded = true;
	private bool m_isCentered = false;
	private float m_gridSize;
	public float m_groundRayLength = 1.0f;
	public float m_gridFixSpeed = 19.2f;
	public float m_dropAcc = 9.8f;
	
	private float m_dropSpeed;
	
	// car simulation
	private Vector3 m_origPosition;
	
	private GameObject m_pusingSource;
	
	// deliver floors
	private System.Collections.Generic.List<GameObject> m_deliverList = new System.Collections.Generic.List<GameObject>();
	private GameObject m_currDeliverObj;
	private DeliverFloor m_deliverComp;
	private PuzzleDirection m_deliverDir;
	
	// sound effects
	public string m_pushingEvent;
	public string m_fallEvent;
	private enum PushingState { Idle, Pushing, Falling };
	private PushingState m_currState;
	
	void SetState(PushingState nextState)
	{
		// Falling is terminal: once entered, every later request is ignored, so the fall event
		// fires once and no pushing event follows.
		if( nextState != m_currState && m_currState != PushingState.Falling ) {
			// LeaveState switches on m_currState, which still holds the old state here; assigning
			// m_currState first would end the wrong state.
			LeaveState(nextState);
			EnterState(nextState);
			m_currState = nextState;
		}
	}
	
	void EnterState(PushingState nextState)
	{
		switch( nextState ) {
		case PushingState.Falling:
			Telmeno.EventManager.Broadcast( m_fallEvent, this.gameObject );
			break ;
		case PushingState.Idle:
			break ;
		case PushingState.Pushing:
			Telmeno.EventManager.SendObjectEvent( this.gameObject, m_pushingEvent, this );
			break ;
		}
	}
	
	void LeaveState(PushingState nextState)
	{
		switch( m_currState ) {
		case PushingState.Falling:
			break ;
		case PushingState.Idle:
			break ;
		case PushingState.Pushing:
			// Sends the same event again with false, closing what EnterState opened for Pushing.
			Telmeno.EventManager.SendObjectEvent( this.gameObject, m_pushingEvent, this, false );
			break ;
		}
	}
	
	void Start ()
	{
		GameObject dortarenGame = GameObject.FindGameObjectWithTag("DORTARENGame");
		// Requires an object tagged DORTARENGame carrying PuzzleGameD; without it this line
		// throws.
		m_gridSize = dortarenGame.GetComponent<PuzzleGameD>().m_gridSize;
		
		// car simulation
		if (m_childMesh != null)
		{
			// The roll offset in Update is measured from this position.
			m_origPosition = transform.position;
		}
		
		if (m_groundCollider != null)
		{
			// The ground collider stays off until the box falls, when it replaces the main
			// collider.
			m_groundCollider.collider.enabled = false;
		}
	}
	
	void OnCollisionEnter(Collision other)
	{
		// Only a grounded box reacts; a falling one has no rigidbody left.
		if( m_isGrounded && other.gameObject.CompareTag("Player") )
		{
			m_lockGrid = false;
			m_isCentered = false;
			rigidbody.isKinematic = false;
			
			other.gameObject.SendMessage("MessageEnterPush");
			m_pusingSource = other.gameObject;
			
			// check direction to lock other
			Vector3 dir = transform.position - other.gameObject.transform.position;
			dir.y = 0.0f;
			
			// Freezes the minor axis. Example: box 2 units east and 0.5 north of the player gives
			// |x| > |z|, so Z is frozen and it slides only along X.
			if (Mathf.Abs(dir.x) > Mathf.Abs(dir.z))
			{
				rigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY
					| RigidbodyConstraints.FreezePositionZ;
			}
			else
			{
				rigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY
					| RigidbodyConstraints.FreezePositionX;
			}
		}
	}
	
	void OnCollisionExit(Collision other)
	{
		if( other.gameObject.CompareTag("Player") )
		{
			other.gameObject.SendMessage("MessageExitPush");
			
			if (m_isGrounded)
			{
				// m_isCentered was cleared on contact, so relocking makes Update snap the box back
				// onto the grid.
				m_lockGrid = true;
				rigidbody.isKinematic = true;
			}
			
			m_pusingSource = null;
		}
	}
	
	void MessageDeliver(GameObject devObj)
	{
		m_deliverList.Add(devObj);
		m_currDeliverObj = devObj;
		m_deliverComp = devObj.GetComponent<DeliverFloor>();
	}
	
	void MessageEndDeliver(GameObject devObj)
	{
		m_deliverList.Remove(devObj);
		
		if (m_deliverList.Count > 0)
		{
			// The most recently added floor still in the list drives the box; removing an absent
			// floor leaves the list unchanged.
			m_currDeliverObj = m_deliverList[m_deliverList.Count-1];
			m_deliverComp = m_currDeliverObj.GetComponent<DeliverFloor>();
		}
		else
		{
			m_currDeliverObj = null;
			m_deliverComp = null;
		}
	}
	
	bool GroundTest()
	{
		RaycastHit hitInfo;
		
		// adjust this value to center the ray ray
		Vector3 rayOrigin = transform.position + new Vector3(0, 2f, 0);
		Vector3 rayDir = transform.TransformDirection(Vector3.down);
			
		// Hits only the Ground layer, within m_groundRayLength of a point 2 units above the pivot
		// along the box's down direction.
		if (Physics.Raycast(rayOrigin, rayDir, out hitInfo, m_groundRayLength, 1 << LayerMask.NameToLayer("Ground")))
		{
			return true; // on the ground
		}
		else
		{
			return false; // floating
		}
	}
	
	bool CenterGrid()
	{
		Vector3 newPosition = transform.position;
		bool doCenterX = false;
		bool doCenterZ = false;
		
		// Rounds to the nearest cell. The int cast truncates toward zero, so negatives need the
		// -1. Example, gridSize 2, z -1.4: (-1.4+1)/2 = -0.2 gives 0, then -1 makes dstZ -2.
		int factorZ = (int)( (transform.position.z + m_gridSize/2) / m_gridSize ); 
		
		if (transform.position.z < -(m_gridSize/2))
			factorZ -= 1;
		
		float dstZ = factorZ * m_gridSize; 
		
		// Step per frame. Example: 19.2 × 0.02 = 0.384; z 1.7 toward 2 lies within one step, so it
		// snaps to 2 instead of overshooting.
		float deltaTime = m_gridFixSpeed * Time.deltaTime;
		
		if (transform.position.z < dstZ-deltaTime)
		{
			newPosition.z += deltaTime;
		}
		else if (transform.position.z > dstZ+deltaTime)
		{
			newPosition.z -= deltaTime;
		}
		else
		{
			newPosition.z = dstZ;
			doCenterZ = true;
		}
		
		int factorX = (int)( (transform.position.x + m_gridSize/2) / m_gridSize );
		
		if (transform.position.x < -(m_gridSize/2))
			factorX -= 1;
		
		float dstX = factorX * m_gridSize;
		
		if (transform.position.x < dstX-deltaTime)
		{
			newPosition.x += deltaTime;
		}
		else if (transform.position.x > dstX+deltaTime)
		{
			newPosition.x -= deltaTime;
		}
		else
		{
			newPosition.x = dstX;
			doCenterX = true;
		}
		
		transform.position = newPosition;
		
		// Centered only when both axes snapped in this same call.
		if (doCenterX && doCenterZ)
		{
			return true;
		}
		
		return false;
	}
	
	void UpdateDeliver()
	{
		Vector3 moveDir;
		
		switch (m_deliverComp.m_deliverDir)
		{
			case PuzzleDirection.Up:
				moveDir = new Vector3(0, 0, 1);
				break;
			case PuzzleDirection.Down:
				moveDir = new Vector3(0, 0, -1);
				break;
			case PuzzleDirection.Left:
				moveDir = new Vector3(-1, 0, 0);
				break;
			case PuzzleDirection.Right:
				moveDir = new Vector3(1, 0, 0);
				break;
			default:
				moveDir = new Vector3(0, 0, 0);
				break;
		}
		
		// Up and Down move along world Z, Left and Right along X; any other direction leaves the
		// box still.
		transform.position += moveDir * m_deliverComp.GetDeliverSpeed() * Time.deltaTime;
	}
	
	void Update ()
	{
		bool doCenter = false;
		
		if (m_isGrounded)
		{
			if (m_lockGrid && !m_isCentered)
			{
				// Runs every frame until it returns true, then stops until m_isCentered is cleared
				// again.
				m_isCentered = CenterGrid();
			}
			
			if (m_currDeliverObj != null)
			{
				UpdateDeliver();
			}
			
			if (!GroundTest())
			{
				m_isGrounded = false;
				m_isCentered = false;
				
				// Removing the rigidbody hands motion to the manual fall below; the pushing player
				// is released.
				Destroy(m_upperCollider);
				Destroy(rigidbody);
				
				if (m_groundCollider != null)
				{
					m_groundCollider.collider.enabled = true;
					collider.enabled = false;
				}
				
				if (m_pusingSource != null)
				{
					m_pusingSource.SendMessage("MessageExitPush");
				}
				
				Telmeno.EventManager.SendObjectEvent( this.gameObject, "AudioBoxFall", gameObject, true );
				
				SetState(PushingState.Falling);
			}
		}
		else
		{
			if (!m_isCentered)
			{
				// Recenters over the cell first; the speed stays zero so the fall starts from
				// rest.
				m_isCentered = CenterGrid();
				m_dropSpeed = 0.0f;
			}
			else if (transform.position.y > -m_gridSize)
			{
				// Speed is added per frame and subtracted as a distance without another deltaTime.
				// Example: 9.8 at 0.02 s drops 0.196, then 0.392. The clamp makes the impact sound
				// play once, since y then no longer exceeds -gridSize.
				m_dropSpeed += m_dropAcc * Time.deltaTime;
				
				Vector3 pos = transform.position;
				pos.y -= m_dropSpeed;
				
				if (pos.y <= -m_gridSize) {
					
					pos.y = -m_gridSize;
					
					// play land impact sound
					Telmeno.EventManager.SendObjectEvent( this.gameObject, "AudioHitGround", gameObject, true );
				}
				
				transform.position = pos;
			}
		}
		
		// car simulation
		if (!m_isCentered && m_childMesh != null)
		{
			float dstX = transform.position.x - m_origPosition.x;
			float dstZ = transform.position.z - m_origPosition.z;
			
			// Any offset over 0.01 (summed absolute X and Z) counts as pushing.
			if (Mathf.Abs(dstX) + Mathf.Abs(dstZ) > 0.01f) {
				SetState( PushingState.Pushing );
				doCenter = true;
			}
			
			// One grid cell of travel gives a half turn. Example: gridSize 2, moved +1 in X gives
			// -90 degrees about Z.
			Quaternion rot = Quaternion.Euler(new Vector3(dstZ*180/m_gridSize, 0, -dstX*180/m_gridSize));
			
			m_childMesh.transform.rotation = rot;
		}
		// A Falling box is not grounded and Falling cannot be left, so this reaches only Idle or
		// Pushing boxes.
		if( doCenter == false && m_isGrounded == true ) {
			SetState( PushingState.Idle );
		}
	}
}
