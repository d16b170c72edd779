/*
 * Plays, pauses or stops this object's audio component when an event arrives.
 */
using UnityEngine;

namespace Telmeno
{
	//-----------------------------------
	// EventToAudio
	//-----------------------------------
	public class EventToAudio : EventListener
	{
		public enum PlayAction {
			Play,
			Pause,
			Stop
		}
		
		public PlayAction action = PlayAction.Play;
		public bool useParamBool = false;
		public AudioClip extraClip;
		public float delay = 0;
		public float volumeScale = 1.0f;
		
		//-----------------------------------
		void Start () {
		}
		
		void Update () {
		}
		
		protected override bool OnEvent(string eventID, Object origSource, 
			bool paramBool, string paramString, object[] paramEX)
		{
			if (audio == null)		return true;
			
			// With useParamBool, the event's bool chooses play (true) or pause/stop (false), and
			// action only decides Pause versus Stop; otherwise action alone decides.
			bool bPlay = useParamBool ? paramBool : (action == PlayAction.Play);
			
			if (bPlay)
			{
				// extraClip takes priority as a one-shot scaled by volumeScale, so delay is
				// ignored whenever extraClip is set.
				if (extraClip != null) {
					audio.PlayOneShot(extraClip, volumeScale);
				}
				else if (delay > 0.0f) {
					audio.PlayDelayed(delay);
				}
				else {
					audio.Play();
				}
			}
			else
			{
				if (action == PlayAction.Pause)	
					audio.Pause();
				else
					audio.Stop();
			}
			
			return true;
		}
		
	}
}
