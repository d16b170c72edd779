/*
 * Acts as an arrow or jump tile. It listens for the PlayEffectPlace object event from Awake until
 * OnDestroy and then spawns a placement effect. A Player, or an Enemy carrying PuzzlePlayer,
 * entering it is sent GoDirection with the direction name, or ArrowJump, both carrying the arrow
 * ID. A trigger effect follows, and a one-use tile, which MessageSetOnce can switch on, plays a
 * sound and destroys itself. A PreMover collider instead gets MessageHitArrow and a broadcast
 * ArrowRemoved with this position.
 */
using UnityEngine;

public class PuzzleBox : MonoBehaviour
{
	public PieceType boxType;
	public bool m_destroyAfterTriggered;
	public GameObject m_effectTriggeredArrow;
	public GameObject m_effectTriggeredJump;
	public GameObject m_effectPlaceArrow;
	public GameObject m_effectPlaceJump;
	public GameObject m_effectTriggeredGreenArrow;
	
	private int m_arrowID;
	
	void Awake()
	{
		// Paired with the removal in OnDestroy, so the handler is never left registered on a
		// destroyed box.
		Telmeno.EventManager.AddObjectEventListener( this.gameObject, "PlayEffectPlace", EventPlayEffectPlace );
	}

	// Use this for initialization
	void Start ()
	{
		GameObject dortarenGameObject = GameObject.FindGameObjectWithTag("DORTARENGame");
		if( dortarenGameObject != null ) {
			PuzzleGameD puzzleGameD = dortarenGameObject.GetComponent<PuzzleGameD>();
			if( puzzleGameD != null ) {
				// The ID is only assigned when a DORTARENGame object with PuzzleGameD exists. Otherwise
				// it stays 0.
				m_arrowID = puzzleGameD.RegisterArrowID();
			}
		}
	}
	
	void OnDestroy()
	{
		Telmeno.EventManager.RemoveObjectEventListener( this.gameObject, "PlayEffectPlace", EventPlayEffectPlace );
	}
	
	void OnTriggerEnter(Collider other)
	{
		// An Enemy tag alone is not enough; the collider must also carry PuzzlePlayer.
		if ( other.CompareTag("Player") || ( other.CompareTag("Enemy") && other.GetComponent<PuzzlePlayer>() != null ) )
		{
			switch (boxType)
			{
				case PieceType.Up:
					// The direction travels as the string parameter and the arrow ID as the only
					// element of the extra array.
					Telmeno.EventManager.SendObjectEvent( other.gameObject, "GoDirection", this.gameObject, false, "Up", new object[] { m_arrowID } );
				break;
				
				case PieceType.Down:
					Telmeno.EventManager.SendObjectEvent( other.gameObject, "GoDirection", this.gameObject, false, "Down", new object[] { m_arrowID } );
				break;
				
				case PieceType.Left:
					Telmeno.EventManager.SendObjectEvent( other.gameObject, "GoDirection", this.gameObject, false, "Left", new object[] { m_arrowID } );
				break;
				
				case PieceType.Right:
					Telmeno.EventManager.SendObjectEvent( other.gameObject, "GoDirection", this.gameObject, false, "Right", new object[] { m_arrowID } );
				break;
				
				case PieceType.Jump:
					// Jump uses its own event, with an empty string in place of a direction.
					Telmeno.EventManager.SendObjectEvent( other.gameObject, "ArrowJump", this.gameObject, false, string.Empty, new object[] { m_arrowID } );
				break;
				
				default:
					// Logged only here; the effect switches below have no default and spawn
					// nothing for such a type.
					Debug.LogError("Undefined PieceType !");
				break;
			}
			
			if ( m_destroyAfterTriggered )
			{
				switch (boxType)
				{
					case PieceType.Up:
						// The four arrow types share one effect spawned with the box's rotation;
						// jump effects use the prefab's own rotation.
						Instantiate(m_effectTriggeredGreenArrow, transform.position, transform.rotation);
					break;
					
					case PieceType.Down:
						Instantiate(m_effectTriggeredGreenArrow, transform.position, transform.rotation);
					break;
					
					case PieceType.Left:
						Instantiate(m_effectTriggeredGreenArrow, transform.position, transform.rotation);
					break;
					
					case PieceType.Right:
						Instantiate(m_effectTriggeredGreenArrow, transform.position, transform.rotation);
					break;
					
					case PieceType.Jump:
						Instantiate(m_effectTriggeredJump, transform.position, m_effectTriggeredJump.transform.rotation);
					break;
				}
				
				Telmeno.EventManager.SendObjectEvent( this.gameObject, "AudioArrow_Used", gameObject, true );
			
				// Destroy completes after this frame, and OnDestroy then unregisters the placement
				// listener.
				Destroy(this.gameObject);
			}
			else
			{
				switch (boxType)
				{
					case PieceType.Up:
						Instantiate(m_effectTriggeredArrow, transform.position, transform.rotation);
					break;
					
					case PieceType.Down:
						Instantiate(m_effectTriggeredArrow, transform.position, transform.rotation);
					break;
					
					case PieceType.Left:
						Instantiate(m_effectTriggeredArrow, transform.position, transform.rotation);
					break;
					
					case PieceType.Right:
						Instantiate(m_effectTriggeredArrow, transform.position, transform.rotation);
					break;
					
					case PieceType.Jump:
						Instantiate(m_effectTriggeredJump, transform.position, m_effectTriggeredJump.transform.rotation);
					break;
				}
			}
		}
		else if (other.CompareTag("PreMover"))
		{
			other.SendMessage("MessageHitArrow");
			// Unlike the player case, the box is not destroyed here.
			Telmeno.EventManager.Broadcast("ArrowRemoved", this.gameObject, true, string.Empty, new object[] { transform.position } );
		}
	}
	
	bool EventPlayEffectPlace( string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		switch( boxType )	{
			case PieceType.Up:
				Instantiate(m_effectPlaceArrow, transform.position, transform.rotation);
				break;
				
			case PieceType.Down:
				Instantiate(m_effectPlaceArrow, transform.position, transform.rotation);
				break;
				
			case PieceType.Left:
				Instantiate(m_effectPlaceArrow, transform.position, transform.rotation);
				break;
				
			case PieceType.Right:
				Instantiate(m_effectPlaceArrow, transform.position, transform.rotation);
				break;
				
			case PieceType.Jump:
				Instantiate(m_effectPlaceJump, transform.position, m_effectPlaceJump.transform.rotation);
				break;
		}
		
		// Always reports the event as handled.
		return true ;
	}
	
	void MessageSetOnce()
	{
		// Affects only later triggers.
		m_destroyAfterTriggered = true;
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
