using UnityEngine;

/// <summary>
/// Hammer pickup. When a listener accepts the pick, it stops spinning, hides its shadow and moves
/// to m_pickupPosition and m_pickupRotation in its parent's local space.
/// </summary>
public class ItemHammer : MonoBehaviour
{
	public GameObject m_effectOnPick;
	public GameObject m_rotationChild;
	public Projector m_shadowChild;
	
	public Vector3 m_pickupPosition;
	public Vector3 m_pickupRotation;
	
	// Use this for initialization
	void Start ()
	{
	}
	
	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Player")
		{
			// stop when no listener accepted the pick event
			if( Telmeno.EventManager.Broadcast( "OnPickHammer", gameObject ) == false ) {
				return ;
			}
			
			// play pick effect
			Instantiate( m_effectOnPick, transform.position, m_effectOnPick.transform.rotation );
			
			// play audio
			Telmeno.EventManager.SendObjectEvent( gameObject, "AudioTrap_GetHammer", gameObject );
			
			// disable the pickup
			collider.enabled = false;
	
			m_rotationChild.GetComponent<Rotation360>().enabled = false;
			m_shadowChild.enabled = false;
			
			// Zero the spin child's offsets so the mesh rests exactly at the pickup pose.
			m_rotationChild.transform.localPosition = Vector3.zero;
			m_rotationChild.transform.localRotation = Quaternion.identity;
			
			transform.localPosition = m_pickupPosition;
			transform.localRotation = Quaternion.Euler(m_pickupRotation);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
