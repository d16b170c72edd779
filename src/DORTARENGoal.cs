/*
 * Runs a level's goal. When a Player-tagged collider enters, it stores that object as the goal
 * character and sends it this listener's event ID. It then disables every collider under the
 * goal's root and swaps the shine effect for the triggered effect. Next it broadcasts that the
 * player reached the goal, starts the victory performance and result screen, and reports the next
 * level. Enemies that touch the goal are sent MessageBackward instead. OnEvent later takes a
 * character name in paramString and forwards the matching animation data to the stored character
 * and to animTarget.
 */
using UnityEngine;
using System.Collections;
using Telmeno;

public class DORTARENGoal : EventListener 
{
	[System.Serializable]
	public class GoalAnimInfo
	{
		public string charName;
		public AnimationClip charAnim;
		public string animEvent;
	}
	
	/// <summary>
	/// OnEvent acts on every entry whose charName matches, so duplicate names send their events
	/// more than once.
	/// </summary>
	public GoalAnimInfo[] goalAnimArray;
	public GameObject performer;
	public GameObject animTarget;
	
	private GameObject goalCharObj;
		
	public AnimationCurve animCurve;
	public float blendTime = 0.2f;
	/// <summary>
	/// Time left in the slide toward the local origin; VictoryPerform resets it from blendTime each
	/// time it starts.
	/// </summary>
	private float blendTimer = 0.2f;
	
	public GameObject m_effectShine;
	public GameObject m_effectTriggered;	
	
	protected override bool OnEvent( 
		string eventID, 
		Object origSource, 
		bool paramBool=false, 
		string paramString="", 
		object[] paramEX=null )
	{
		//Give correct animation to matching char
		string matchCharName = paramString;
		foreach( GoalAnimInfo info in goalAnimArray )
		{
			if( info.charName == matchCharName )
			{
				// goalCharObj is only set once a Player enters the trigger; before that, only
				// animTarget receives the entry's event.
				if( goalCharObj != null )      
				{                     
				    EventManager.SendObjectEvent( goalCharObj, "SetAnim", this, true, matchCharName, new object[]{info.charAnim}, Vector2.zero );
					goalCharObj.SendMessage("MessageGoal");
                }      
				EventManager.SendObjectEvent( animTarget, info.animEvent, this, true, matchCharName );
			}
		}
		return true;
	}
	
	void OnTriggerEnter( Collider col )
	{
		if( col.tag == "Player" )
		{
			goalCharObj = col.gameObject;
			EventManager.SendObjectEvent( goalCharObj, m_eventID, this ); 

			// Disabling all colliders under the root makes the goal fire once and ignore later
			// Player or Enemy contacts.
			Collider[] comp = gameObject.transform.root.GetComponentsInChildren<Collider>();
			if( comp != null )
			{
				foreach( Collider collider in comp )
				{
					collider.enabled = false;
				}
			}
			if( m_effectShine != null && m_effectShine.particleSystem != null )
			{
				m_effectShine.particleSystem.Stop(true);
			}
			if( m_effectTriggered != null && m_effectTriggered.particleSystem != null )
			{
				m_effectTriggered.particleSystem.Play(true);
			}
			EventManager.Broadcast( "OnPlayerReachGoal", gameObject );
			EventManager.SendObjectEvent( gameObject, "AudioPlayerWin", gameObject );
			
			OnVictory();
		}
		else if( col.CompareTag("Enemy") )
		{
			col.SendMessage("MessageBackward");
		}
	}
	
	void OnVictory()
	{
		// Without a performer or curve only the coroutine is skipped; the result broadcast and
		// level update still run.
		if( performer != null && animCurve != null )
		{
			StartCoroutine(VictoryPerform( ));
		}
		EventManager.Broadcast( "GameShowResult", this, true, null );
		
	    ServerSessionMgr.LevelUpdate(PuzzleGameD.s_PuzzleGame.m_nextLevel);
	}
	 
	IEnumerator VictoryPerform( )
	{  
		blendTimer = blendTime;
		float startTime = Time.time;
		Vector3 origLocalScale = performer.transform.localScale;
		
		bool bLoop = true;
		// bLoop is never cleared, so this runs every frame until the object is destroyed or its
		// coroutines are stopped.
		while( bLoop )
		{
			TurnToward( performer.transform, -Vector3.forward, 360, 1 );
			float currTime = Time.time;
			// The curve is sampled in seconds since the start, so at 0.5 s the scale is
			// origLocalScale times the curve value at 0.5.
			float v = animCurve.Evaluate( currTime-startTime );
			performer.transform.localScale = origLocalScale * v;
			
			if( blendTime > 0 && blendTimer > 0 )
			{
				Vector3 targetPos = new Vector3(0,0,0);
				Vector3 diff = targetPos - performer.transform.localPosition;
				float dist = diff.magnitude;
				// Speed is the remaining distance over the remaining blend time, so the performer
				// arrives about as the timer ends. For example, 2 units left with 0.1 s remaining
				// moves at 20 units per second.
				float delDist = Time.deltaTime * (dist/blendTimer);
				performer.transform.localPosition += diff.normalized*delDist;
				
				blendTimer -= Time.deltaTime;
			}
			else
			{
				// Once the blend is over, the local position is pinned to zero every frame.
				performer.transform.localPosition = Vector3.zero;
			}
		
			yield return null;
		}
	}
	
	/// <summary>
	/// Rotates objTrans about its own Y axis toward dir flattened onto the horizontal plane, by at
	/// most angleSpeed times angleFactor degrees per second. The turn side comes from the sign of
	/// dir against the flattened right vector.
	/// </summary>
	void TurnToward( Transform objTrans, Vector3 dir, float angleSpeed, float angleFactor )
	{
		Vector3 inputFacingDir = dir;
		inputFacingDir.y = 0;
		inputFacingDir.Normalize();
		Vector3 objFacingDir = objTrans.localToWorldMatrix.GetColumn(2);
		objFacingDir.y = 0;
		objFacingDir.Normalize();
		Vector3 objRightdir = objTrans.localToWorldMatrix.GetColumn(0);
		objRightdir.y = 0;
		objRightdir.Normalize();
		float rightFactor = 1;
		if( Vector3.Dot( inputFacingDir, objRightdir ) < 0 )
		{
			rightFactor = -1;
		}

		float angleDiff = Vector3.Angle( objFacingDir, inputFacingDir );
		float delAngle = angleFactor * angleSpeed * Time.deltaTime;
		// Snaps the last small gap exactly. At 360 degrees per second and 60 fps each step is 6
		// degrees, so a 4-degree gap turns by 4.
		if( angleDiff < delAngle )
		{
			objTrans.Rotate(new Vector3(0,rightFactor*angleDiff,0));
		}
		else
		{
			objTrans.Rotate(new Vector3(0,rightFactor*delAngle,0));
		}
	}
}
