using UnityEngine;


public class MapButtonPosList : MonoBehaviour
{
	public Transform[] PosList;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	public Transform GetTransform(int index)
	{
		if (index >=0 && index < this.PosList.Length) 
		{
				return this.PosList [index];
		}
			
		// Any out-of-range index, negative included, falls back to the last position; an empty
		// PosList throws here.
		return this.PosList[this.PosList.Length - 1];
	}

	/// <summary>
	/// Returns 0 inside the range, otherwise how far past the last index i lies, e.g. 7 with 5
	/// entries gives 3; negative i gives a negative result.
	/// </summary>
	public int IsInRange(int i)
	{
		if (i >= 0 && i < this.PosList.Length) 
		{
			return 0;
		}
		return i - (this.PosList.Length - 1);
	}
}
