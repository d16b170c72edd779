/*
 * Implements a collectible. It can be pulled toward a magnet target each frame. On the first
 * Player contact it sends the player OnPickup with its type, hides its particle light, plays audio
 * and removes its shadow. It then either rises along m_yPos and destroys itself, or asks the
 * player to AddAttach it. Keys also shrink to half size and queue their get and idle clips. Nuts
 * spawn the picked effect and broadcast PlayerGetStar.
 */
using UnityEngine;
using System.Collections;
using Telmeno;

public class DORTARENPickup : MonoBehaviour 
{
	public enum PickupType{
		KEY,
		NUT,
		SCREW,
	}
	
	public GameObject m_shadowObject;
	public PickupType m_pickupType = PickupType.NUT;
	public float m_height = 15;
	public float m_totalTime = 0.5f;
	float m_magnetSpeed = 80;
	GameObject m_magnetTarget = null;
	GameObject m_AttachTarget = null;
	public bool m_Attach = false;
	
	public AnimationCurve m_yPos = null;
	public GameObject m_effectPicked;
	public Transform m_effectPosition;
	
	Transform childParticle;
	// Use this for initialization
	void Start () 
	{
		childParticle = transform.FindChild("ParticleLight");
	}
	
	void MessageMagnet( GameObject targetObj )
	{
		// Keeps only the first magnet target it is given.
		if( m_magnetTarget == null )
		{
			m_magnetTarget = targetObj;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if( m_magnetTarget != null )
		{
			Vector3 diff = m_magnetTarget.transform.position-transform.position;
			// Moves straight at the target at a constant m_magnetSpeed units per second, in world
			// space.
			Vector3 delDist = diff.normalized * m_magnetSpeed * Time.deltaTime;
			transform.Translate( delDist, Space.World );
		}			
	}
	
	void OnTriggerEnter( Collider other )
	{
		// m_AttachTarget is set on the first pickup, so any later trigger contact is ignored.
		if( m_AttachTarget != null ) return;

		if( other.CompareTag("Player") )
		{
			m_AttachTarget = other.gameObject;
			m_AttachTarget.SendMessage("OnPickup", m_pickupType, SendMessageOptions.DontRequireReceiver);
			if( childParticle != null )
			{
				childParticle.renderer.enabled = false;
			}
			EventManager.SendObjectEvent( gameObject, "AudioGetStar", gameObject );	
			if( m_shadowObject != null )
			{
				Destroy( m_shadowObject ); 
			}
			
			if( !m_Attach )
			{
				StartCoroutine( Pickup() );
			}
			else
			{
				m_AttachTarget.SendMessage("AddAttach", gameObject);
			}
			
			if( m_pickupType == PickupType.KEY )
			{
				transform.localScale = transform.localScale * 0.5f;
				animation.PlayQueued("key_get", QueueMode.PlayNow);
				animation.PlayQueued("key_idle");
			}
			else if( m_pickupType == PickupType.NUT )
			{
				if( m_effectPicked != null )
				{    
					// m_effectPosition has to be assigned whenever m_effectPicked is set.
					Instantiate( m_effectPicked, m_effectPosition.position, m_effectPicked.transform.rotation );
				}
				EventManager.Broadcast( "PlayerGetStar", gameObject );
			}
		}
	}
	
	/// <summary>
	/// Lets the inspector replay the rise without deleting the object; position and scale are
	/// restored afterwards.
	/// </summary>
	[ContextMenu("DoPick")]
	void DoPick( )
	{
		StartCoroutine( Pickup(false) );
	}
	
	IEnumerator Pickup( bool bDelete=true )
	{
		Vector3 origScale = transform.localScale;
		Vector3 origPos = transform.localPosition;
		
		float startTime = Time.time;
		float dt = Time.time - startTime;
		float time = 0;
		do
		{ 
			dt = Time.time - startTime;
			// Runs 0 to about 1 over m_totalTime. With 0.5 s and 0.25 s elapsed, y rises by the
			// curve value at 0.5 times m_height. A zero total time uses 1.
			float lerpFactor = (m_totalTime>0)? (time/m_totalTime) : 1;
			Vector3 newPos = origPos;
			newPos.y += m_yPos.Evaluate( lerpFactor ) * m_height;
			transform.localPosition = newPos;
			
			dt += Time.deltaTime;
			time += Time.deltaTime;
			yield return null;
		}while( time <= m_totalTime );
		
		if( bDelete )
		{
			Destroy( gameObject );
		}
		else
		{
			transform.localPosition = origPos;
			transform.localScale = origScale;
		}
	}
}
