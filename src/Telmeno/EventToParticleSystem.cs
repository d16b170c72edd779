/*
 * Plays, pauses or stops this object's particle system on an event, optionally including its
 * children. With EnforceParticleSimulate, a play while Time.timeScale is 0 is stepped manually in
 * Update for ParticleSimulateDuration seconds and then stopped.
 */
using UnityEngine;

namespace Telmeno
{
	//-----------------------------------
	// EventToParticleSystem
	//-----------------------------------
	public class EventToParticleSystem : EventListener
	{
		public enum PlayAction {
			Play,
			Pause,
			Stop
		}
		
		public PlayAction action = PlayAction.Play;
		public bool useParamBool = false;
		
		public bool playWithChildren = true;
		
		public bool EnforceParticleSimulate = false;
		public float ParticleSimulateDuration = 1.0f;
		
		private float Timer = 0;
		private bool particleUpdate = false;
		
		
		//-----------------------------------
		void Start () 
		{

		}
		
		// Update is called once per frame
		void Update () 
		{	
			if (!EnforceParticleSimulate)
				return;
			
			
			if (particleUpdate)
			{
				particleSystem.Simulate(TimeManager.deltaTime, true, false);
				Timer -= TimeManager.deltaTime;
			}
			
			// Timer counts down by the same delta that is simulated. For example, a duration of 1
			// with a delta of 0.25 per frame stops after the fourth frame.
			if (particleUpdate && Timer <= 0)
			{
				particleSystem.Stop(playWithChildren);
				particleUpdate = false;
			}	
			
		}
		
		// Event Callback
		protected override bool OnEvent (string eventID, Object origSource, 
									bool paramBool, string paramString, object[] paramEX)
		{	
			if (particleSystem == null)		return true;
			
			// Same rule as EventToAudio: with useParamBool the event's bool picks play, otherwise
			// action decides between Pause and Stop.
			bool bPlay = useParamBool ? paramBool : (action == PlayAction.Play);
			
			if (bPlay)
			{
				if (EnforceParticleSimulate)
				{
					if (Time.timeScale == 0)
					{
						// Manual stepping is enabled only when time is paused; at a normal time
						// scale the system runs on its own and Update does nothing.
						particleUpdate = true;
						Timer = ParticleSimulateDuration;
						particleSystem.Play(playWithChildren);
					}
					else
						particleSystem.Play(playWithChildren);
				}
				else
					particleSystem.Play(playWithChildren);
				
			}
			else
			{
				if (action == PlayAction.Pause)	
				{
					particleSystem.Pause(playWithChildren);
				}
				else
				{
					particleSystem.Stop(playWithChildren);
				}
			}
			
			return true;
		}
		
	}
}
