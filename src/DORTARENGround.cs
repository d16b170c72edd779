/*
 * Drives a breakable floor tile through a state machine ticked in FixedUpdate. The tile waits in
 * IDLE until a Player or Enemy collides with it while isEnabled is set. TRIGGERED then plays the
 * child animation, the break effect and the audio event. After triggeredTime the tile moves to
 * SHRINK, and after shrinkTime to HOLE. Entering HOLE disables the collider and asks the
 * DORTARENGame-tagged object to DestroyGrid at the tile's x,z. It then destroys either m_upperMesh
 * or the whole object.
 */
using UnityEngine;
using System.Collections;
using Telmeno;

public class DORTARENGround : MonoBehaviour 
{
	public float triggeredTime = 1.5f;
	public float shrinkTime = 0.5f;
	/// <summary>
	/// Stays at -1 here, so entering HOLE always runs the destroy branch, and the next tick moves
	/// HOLE on to RECOVER, where the tile stays.
	/// </summary>
	private float holeTime = -1;
	public float recoverTime = 3;
	
	private enum GroundState
	{
		NONE,
		IDLE,
		TRIGGERED,
		SHRINK,
		HOLE,
		RECOVER,
	}
	
	public bool isEnabled = true;
	public GameObject m_upperMesh;
	public GameObject m_effectBreak;
	
	GroundState currState;
    GroundState prevState;
    float stateTimer;

	// Use this for initialization
	void Start () 
	{
		SetState( GroundState.IDLE );
	}
	
	void FixedUpdate()
	{
		UpdateState();
	}
	
	IEnumerator triggered()
	{
		float startTime = Time.time;
		
		while( true )
		{
			if( Time.time - startTime > 4f )
			{
				collider.enabled = true;
				break;
			}
			else if( Time.time - startTime > 2f )
			{
				collider.enabled = false;
			}
			
			yield return null;
		}
	}
	
	void OnCollisionEnter( Collision col )
	{
		if( !isEnabled )
		{
			return;
		}
		
		// Only IDLE reacts to collisions, so further contacts during the break sequence do not
		// restart it.
		if( currState == GroundState.IDLE )
		{	
			// The Player test reads the collider's tag, while the Enemy test reads the tag of the
			// GameObject that owns the collision.
			if( col.collider.CompareTag("Player") || col.gameObject.CompareTag("Enemy") )
			{
				SetState( GroundState.TRIGGERED );
			}
		}
	}
	
	void LeaveState( GroundState _nextState )
    {
        switch ( prevState )
        {
        case GroundState.NONE:
        {
            break;
        }
        case GroundState.IDLE:
        {
            break;
        }
        case GroundState.TRIGGERED:
        {
            break;
        }
        case GroundState.SHRINK:
        {
            break;
        }
        case GroundState.HOLE:
        {
            break;
        }
        case GroundState.RECOVER:
        {
            break;
        }
        default :
            break;
        }
    }
	
	void EnterState( GroundState _nextState )
    {
        switch ( _nextState )
        {
        case GroundState.IDLE:
        {
			collider.enabled = true;
			if( animation != null )
			{
                animation.Play("Idle");
				// Resets every clip's playback speed to normal.
				foreach( AnimationState state in animation )
				{
					state.speed = 1;
				}
			}
            break;
        }
        case GroundState.TRIGGERED:
        {
			// Searches this object and its children for the animation to play.
			Animation anim = GetComponentInChildren<Animation>();
			if( anim != null )
			{
            	anim.Play();
			}
			if( m_effectBreak != null && m_effectBreak.particleSystem != null )
			{
				m_effectBreak.particleSystem.Play(true);
			}
			EventManager.SendObjectEvent( gameObject, "AudioTriggered", gameObject );
			
        	break;
        }
		case GroundState.SHRINK:
        {
        	break;
        }
        case GroundState.HOLE:
        {
			collider.enabled = false;
			if( holeTime < 0 )
			{
				GameObject dortarenGame = GameObject.FindGameObjectWithTag("DORTARENGame");
				if( dortarenGame != null )
				{
					dortarenGame.SendMessage("DestroyGrid", new Vector2(transform.position.x, transform.position.z));
				}
				
				if( m_upperMesh != null )
				{
					Destroy( m_upperMesh );
					collider.enabled = false;
				}
				else
				{
					Destroy( gameObject );
				}
			}

            break;
        }
		case GroundState.RECOVER:
        {
			break;
			
        }
        default :
            break;
        }
	}
	
	bool CanEnterState( GroundState _nextState )
	{
		// Only NONE is refused, so the current state can be re-entered and run EnterState again.
		if( _nextState == GroundState.NONE )
			return false;
		
		return true;
	}
	
	void SetState( GroundState _nextState )
    {
        if ( CanEnterState( _nextState ) )
        {
            LeaveState( _nextState );
            stateTimer = 0.0f;
            // EnterState runs before currState is updated, so during EnterState currState still
            // holds the state being left.
            EnterState( _nextState );
            prevState = currState;
            currState = _nextState;
        }
    }

    void UpdateState()
    {
        switch ( currState )
        {
			case GroundState.IDLE:
			{
				break;
			}
			case GroundState.TRIGGERED:
			{
				// With the defaults 1.5 and 0.5, the tile reaches HOLE about 2 seconds after
				// contact, counted in fixed steps.
				if( stateTimer >= triggeredTime )
				{
					SetState( GroundState.SHRINK );
				}
				break;
			}
			case GroundState.SHRINK:
			{
				if( stateTimer >= shrinkTime )
				{
					SetState( GroundState.HOLE );
				}

				break;
			}
			case GroundState.HOLE:
			{
				if( stateTimer >= holeTime )
				{
					SetState( GroundState.RECOVER );
				}
				break;
			}
			case GroundState.RECOVER:
			{
				break;
			}
			default :
			{
                break;
			}
        }            
        // The reset in SetState is followed by this increment, so a new state already has one step
        // on its timer at the next check.
        stateTimer += Time.deltaTime;
    }	
}
