/*
 * Picks a ground-hit effect by matching each entry's chapter text against the loaded scene name; a
 * duplicate component removes itself in Awake.
 */
using UnityEngine;

public class EffectChooser : MonoBehaviour {
	
	
	[System.Serializable]
	public class ChapterEffect
	{
		public string chapter;
		public GameObject effectObj;
		
	}
	
	public ChapterEffect[] m_hitGround;
	
	public static EffectChooser instance = null;
	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else
			Destroy (this);
	}
	
	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
			
		}
	}
	
	public GameObject GetHitGroundEffect()
	{
		
	    string levelname = Application.loadedLevelName;
		
		
		for(int i=0 ;i<m_hitGround.Length;i++)
		{
			
			// The first entry whose chapter appears in the name wins, so array order matters.
			if(levelname.Contains(m_hitGround[i].chapter))
				return m_hitGround[i].effectObj;
		}
		
		// With no match, the sixth entry is returned, so the array needs at least six entries.
		return m_hitGround[5].effectObj;
		
	}
	
}
