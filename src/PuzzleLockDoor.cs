/*
 * Opens a locked door with keys held by PuzzlePlayer, either on contact or through OpenDoor.
 * Partial key payments lower the requirement. Contact opening shrinks the door mesh in FixedUpdate
 * until it is destroyed; OpenDoor shrinks the whole object in a coroutine and then destroys it.
 */
using UnityEngine;
using System.Collections;

public class PuzzleLockDoor : MonoBehaviour {
	
	public float m_scaleSpeed = 2.5f;
	public int m_KeyNeeded = 1;
	public GameObject m_doorMesh;
	
	private bool m_Locked = true;
	
	private Vector3 scaleVector;
	
	void Start()
	{
		// Shrinks the mesh linearly to zero in 1/m_scaleSpeed seconds: 2.5 gives 0.4 s.
		float x = m_doorMesh.transform.localScale.x * m_scaleSpeed;
		float y = m_doorMesh.transform.localScale.y * m_scaleSpeed;
		float z = m_doorMesh.transform.localScale.z * m_scaleSpeed;
		
		scaleVector = new Vector3( x, y, z );
	}
	
	void FixedUpdate()
	{
		if( m_Locked == false && m_doorMesh != null )
		{
			m_doorMesh.transform.localScale -= scaleVector * Time.deltaTime;
			
			if(m_doorMesh.transform.localScale.x <= 0)
			{
				Destroy( m_doorMesh );
			}
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		if (m_Locked && other.CompareTag("Player"))
		{
			// Assumes every Player-tagged collider carries PuzzlePlayer.
			PuzzlePlayer player = (PuzzlePlayer)other.GetComponent(typeof(PuzzlePlayer));
			
			int keycount = player.GetKeyCount();
			
			if( keycount >= m_KeyNeeded )
			{
				// open this door
				m_Locked = false;
				m_doorMesh.collider.enabled = false;
				
				if( audio ) {
					audio.Play();
				}
				player.RemoveKey(m_KeyNeeded);
			}
			else if( keycount > 0 )
			{
				// lower the required key
				m_KeyNeeded -= keycount;
				player.RemoveKey(keycount);
			}
		}
	}
	
	void OpenDoor( OpenDoorEvent ode )
	{
		if (!m_Locked)
			return ;
	
		if (ode.keyCount > 0)
		{
			m_Locked = false;
			collider.enabled = false;
		    --ode.keyCount;
				
			if( audio ) {
				audio.Play();
			}
			
			StartCoroutine("ScaleDown");
		}
	}
	
	IEnumerator ScaleDown()	{
		while (true)
		{	
			transform.localScale = Vector3.Lerp( transform.localScale, Vector3.zero, Time.deltaTime * 6);
			
			yield return null;
			
			// Each frame closes a fixed share of the remaining scale, so it needs this threshold
			// to finish before destroying the object.
			if( transform.localScale.sqrMagnitude < 0.001f ) {
				break;
			}
		}
		Destroy(gameObject);
	}
}
