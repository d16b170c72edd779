/*
 * Picks a ratio from a table of exp thresholds, using the exp value saved for a level; the first
 * instance to wake becomes the shared one.
 */
using UnityEngine;

public class ExpRatioMgr : MonoBehaviour {

	[Auto]
	public ExpRatio[] ExpRatioArray;
	
	[System.Serializable]
	public class ExpRatio
	{
		public int exp;
		public float ratio;
	}
	
	static ExpRatioMgr m_instance=null;

	void Awake () {
		
		if(m_instance==null)
		{			
			m_instance =this;
		}
	}
	
	public static ExpRatioMgr instance
	{
		get
		{
			return m_instance;
		}
	}
		
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	public float GetRatio(string levelname)
	{
		int  str = System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.EXP,levelname,0));
		float ratio =0;
		
		
		// Scanning backwards, the last hit is the lowest-index entry whose exp exceeds the saved
		// value; with thresholds 100 and 200 and saved 150, the 200 entry wins. If nothing
		// matches, the result is 0.
		for(int i=ExpRatioArray.Length-1;i>=0;--i)
		{
			if(ExpRatioArray[i].exp>str)
				ratio = ExpRatioArray[i].ratio;
			
		}
		
		return ratio;
	}
	

	
	
	
}
