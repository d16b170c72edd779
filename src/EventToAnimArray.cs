/*
 * Plays the AnimationList clip whose name matches the event's string parameter by cross-fading it
 * on the first Animation component found in children, and broadcasts that entry's start events.
 * Update then polls the clip and broadcasts its finish events once it stops playing.
 */
using UnityEngine;
using Telmeno;
public class EventToAnimArray : EventListener
{
	[System.Serializable]
	public class AnimListElement
	{
		public AnimationClip PlayAnimation;
		public EventArray OnAnimStart;
		public EventArray OnAnimFinish;
	}
	
	/// <summary>
	/// currAnim and bStartPlay together mark the clip whose finish broadcast is still pending.
	/// </summary>
	private AnimListElement currAnim = null;
	bool bStartPlay = false;
	
	public AnimListElement[] AnimationList = null;
	
	void Start () 
	{
	}

	void Update () 
	{
		if (bStartPlay)
		{
			Animation anim = (Animation)GetComponentInChildren(typeof(Animation));	
			
			if (anim)
			{
				if (!anim.IsPlaying(currAnim.PlayAnimation.name))
				{
					currAnim.OnAnimFinish.Broadcast(gameObject, this);
					bStartPlay = false;
				}
			}
		}
	}
	
	protected override bool OnEvent (string eventID, Object origSource, 
									bool paramBool, string paramString, object[] paramEX)
	{
		string sCurrAnim = string.Empty;	
		// A new event that interrupts a clip still flagged as playing fires that clip's finish
		// events first, for every entry sharing its name.
		bool bFinish = bStartPlay;
		
		if (currAnim != null)
		{
			sCurrAnim = currAnim.PlayAnimation.name;
		}
		else
		{
			bFinish = false;
		}
		
		for (int i = 0; i < AnimationList.Length; ++i)
		{
			if (bFinish && AnimationList[i].PlayAnimation.name == sCurrAnim)
			{
				AnimationList[i].OnAnimFinish.Broadcast(gameObject, this);
			}
			
			if (AnimationList[i].PlayAnimation.name == paramString)
			{
				Animation anim = (Animation)GetComponentInChildren(typeof(Animation));	
				if (anim)
				{
					anim.CrossFade(AnimationList[i].PlayAnimation.name, 0.1f);
					
					currAnim = AnimationList[i];
					AnimationList[i].OnAnimStart.Broadcast(gameObject, this);
					bStartPlay = true;
				}
				
			}
		}
		
		
		return true;
	}
}
