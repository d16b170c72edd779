/*
 * Plays and stops sounds for a player object by finding an audio event, either by animation clip
 * name or by character state. Start builds two hashtables from the inspector arrays, so both
 * PlaySound overloads do nothing until Start has run. A found event plays or stops its clip
 * through MasterAudio, then broadcasts its enter or leave event array on the player's game object.
 */
using UnityEngine;
using System.Collections;


public class PuzzlePlayerAudio : MonoBehaviour {

	// the original sound is 2D, we need to convert to 3D at runtime
	public bool m_use3D;

	[System.Serializable]
	public class PlayerAudioEventMapInfo
	{
		public string animClip;
		public PlayerAudioEvent audio;
	}
	public PlayerAudioEventMapInfo[] animToAudioArray;
	[HideInInspector] public Hashtable animToAudio;

	[System.Serializable]
	public class PlayerAudioEvent
	{
		public string clip;
		public Telmeno.EventArray enterEvent;

		public bool stopWhenLeave;	// stop music or martial art sound when run out of enter state
		public Telmeno.EventArray leaveEvent;

		public void Send( PuzzlePlayerAudio playerAudio, bool bEnter = true )
		{
			if( bEnter )
			{
				PlayClip( playerAudio );
				// The broadcast runs even when clip is empty, because the empty check only guards
				// the sound call.
				enterEvent.Broadcast( playerAudio.gameObject, this );
			}
			else
			{
				StopClip( playerAudio );
				leaveEvent.Broadcast( playerAudio.gameObject, this );
			}
		}

		void PlayClip( PuzzlePlayerAudio playerAudio )
		{
			if( clip == null || clip == string.Empty )
				return;

			if( playerAudio.m_use3D )
			{
				// The sound is placed at the player's position at the moment of the call and does
				// not follow later movement.
				MasterAudio.PlaySound3D( clip, playerAudio.transform.position );
			}
			else
			{
				MasterAudio.PlaySound( clip );
			}
		}
		void StopClip( PuzzlePlayerAudio playerAudio )
		{
			if( clip == null || clip == string.Empty )
				return;
			
			// Leaving a state stops every playing instance of this clip, not just the one this
			// event started.
			if( stopWhenLeave )
			{
				MasterAudio.StopAllOfSound( clip );
			}
		}
	}

	[System.Serializable]
	public class PlayerAudioEventMapInfo2
	{
		public PuzzlePlayer.CharacterState state;
		public PlayerAudioEvent audio;
	}
	public PlayerAudioEventMapInfo2[] stateToAudioArray;
	[HideInInspector] public Hashtable stateToAudio;

	void Start()
	{
		if( animToAudioArray != null )
		{
			animToAudio = new Hashtable();
			foreach( PlayerAudioEventMapInfo info in animToAudioArray )
			{
				// Only the first entry for a clip name is kept; later duplicates log a warning and
				// are skipped.
				if( animToAudio.ContainsKey( info.animClip ) )
				{
					Debug.LogWarning( "Duplicate anim clip name", this );
					continue;
				}
				
				animToAudio.Add( info.animClip, info.audio );
			}
		}


		if( stateToAudioArray != null )
		{
			stateToAudio = new Hashtable();
			foreach( PlayerAudioEventMapInfo2 info in stateToAudioArray )
			{
				if( stateToAudio.ContainsKey( info.state ) )
				{
					Debug.LogWarning( "Duplicate state name", this );
					continue;
				}

				stateToAudio.Add( info.state, info.audio );
			}
		}
	}
	public void PlaySound( string animClipName, bool bEnter = true )
	{
		if( animToAudio == null )
			return;

		// Unknown names are ignored silently.
		if( animToAudio.ContainsKey( animClipName ) )
		{
			PlayerAudioEvent evt = animToAudio[ animClipName ] as PlayerAudioEvent;
			evt.Send( this, bEnter );
		}
	}
	public void PlaySound( PuzzlePlayer.CharacterState state, bool bEnter = true )
	{
		if( stateToAudio == null )
			return;

		if( stateToAudio.ContainsKey( state ) )
		{
			PlayerAudioEvent evt = stateToAudio[ state ] as PlayerAudioEvent;
			evt.Send( this, bEnter );
		}
	}
}
