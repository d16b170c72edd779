/*
 * Plays a one-shot clip on this object's AudioSource for selected player states, adding an
 * AudioSource at Start if none exists; other states are silent.
 */
using UnityEngine;

public class DORTARENPlayerAudio : MonoBehaviour {
	
	public AudioClip m_HitSound;
	public AudioClip m_DashSound;
	public AudioClip m_DeadSound;
	public AudioClip m_JumpSound;
	public AudioClip m_LandSound;
		
	void Start () {
		if( audio == null )
		{
			gameObject.AddComponent(typeof(AudioSource));
		}
	}
	
	public void PlaySound( DORTARENPlayer.CharacterState state )
	{
		switch( state )
		{
		case DORTARENPlayer.CharacterState.FALL_DEAD:
			audio.PlayOneShot( m_DeadSound );
			break;
		case DORTARENPlayer.CharacterState.DASH:
		// Ground and air dashes share one clip.
		case DORTARENPlayer.CharacterState.DASH_AIR:
			audio.PlayOneShot( m_DashSound );
			break;
		case DORTARENPlayer.CharacterState.HIT:
			audio.PlayOneShot( m_HitSound );
			break;
		case DORTARENPlayer.CharacterState.JUMP_RISE:
			audio.PlayOneShot( m_JumpSound );
			break;
		case DORTARENPlayer.CharacterState.JUMP_LANDING:
			audio.PlayOneShot( m_LandSound );
			break;
		}
	}
}
