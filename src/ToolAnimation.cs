/*
 * Plays the clips listed in animInfo one after another on an Animation found on this object or its
 * children, and setting animateNow restarts the sequence. While running, Update calls Animate
 * every frame. Each entry plays for totalAnimTime seconds, then the next entry starts with its own
 * wrap mode and crossfade, and the sequence ends after the last entry.
 */
using UnityEngine;

public class ToolAnimation : MonoBehaviour 
{
	public string animSetName;
	
	[AutoAttribute]
	public bool animateNow = true;
	
	private bool animated;
	private Animation currAnimComp;
	
	[System.Serializable]
	public class ToolAnimInfo
	{
		public string animName;
		public WrapMode wrapMode;
		public float xfadeTime;
		public float totalAnimTime;
		private float currAnimTime;
		public float GetAnimTime() { return currAnimTime; }
		public void SetAnimTime(float t) { currAnimTime = t; }
	}
	
	public ToolAnimInfo[] animInfo;
	
	// current anim index
	private int currIndex;
	private float currTime;
	
	void Start () 
	{
		if(currAnimComp == null)
			currAnimComp = animation;
		
		if(currAnimComp == null)
			currAnimComp = (Animation)GetComponentInChildren<Animation>();
	}
	
	void Update () 
	{
		if(animateNow)
		{
			animated = true;
			animateNow = false;
			currIndex = 0;
			currTime = 0;
			if(animInfo != null)
			{
				foreach(ToolAnimInfo info in animInfo)
				{
					if(info != null)
						info.SetAnimTime(0);
				}
			}
		}
		
		if(animated)
		{		
			Animate();
		}
	}
	
	void Finish()
	{
		currTime = 0;
		animated = false;
	}
	
	void Animate()
	{
		if(animInfo == null) return;
		
		if(!currAnimComp || currIndex >= animInfo.Length || animInfo[currIndex] == null)
		{
			// can't animate this
			Finish();
			return;
		}
		
		// Only the first frame of a run starts a clip here; after that, a clip starts when the
		// previous entry's time runs out.
		bool playAnim = (currIndex == 0 && currTime == 0);
		
		float deltaTime = Time.deltaTime;
		currTime += deltaTime;
		
		ToolAnimInfo currInfo = animInfo[currIndex];
		float remainingTime = currInfo.totalAnimTime - currInfo.GetAnimTime();
		if(!playAnim && remainingTime <= 0)
		{
			// move on to the next anim
			currIndex+=1;
			if(currIndex >= animInfo.Length)
			{
				Finish();
				return;
			}
			currInfo.SetAnimTime(0);
			currInfo = animInfo[currIndex];
			playAnim = true;
		}
		
		if(playAnim && currInfo != null)
		{
			AnimationClip anim = currAnimComp.GetClip(currInfo.animName);
			if(anim != null)
			{
				// A totalAnimTime of 0 is replaced with the clip length, and the entry keeps that
				// length on later runs.
				if(currInfo.totalAnimTime == 0) 
					currInfo.totalAnimTime = anim.length;
				currAnimComp.wrapMode = currInfo.wrapMode;
				if(currInfo.xfadeTime > 0)
					currAnimComp.CrossFade(currInfo.animName, currInfo.xfadeTime);
				else
					currAnimComp.Play(currInfo.animName);
			}
		}
		currInfo.SetAnimTime(currInfo.GetAnimTime() + deltaTime);
	}
}
