/*
 * Each instance adds its inspector-set curve under its name to a static table shared by all
 * instances on Awake. Unknown names get a linear 0-to-1 curve.
 */
using UnityEngine;
using System.Collections;

public class QuickCurve : MonoBehaviour
{
    public string				curveName;
	public AnimationCurve		curve;
	
	private	static Hashtable	curveMap	= new Hashtable();
	private	static AnimationCurve	defaultCurve= new AnimationCurve
	(
		new Keyframe(0.0F,0.0F),
		new Keyframe(1.0F,1.0F)
	);
	
	private void Awake()
	{
		Init();
	}
	
	[ContextMenu("ForceInit")]
	private void Init()
	{
		AddCurve(curveName, curve);
	}
	
	// the curves for public usage
	public static AnimationCurve GetCurve(string name)
	{
		if (curveMap.ContainsKey(name))
			return curveMap[name] as AnimationCurve;
		else
			return defaultCurve;
	}
	
	// add curve by script for public usage
	public static void AddCurve(string curveName, AnimationCurve curve)
	{
		// Null or empty names and null curves are skipped; a repeated name overwrites the earlier
		// curve, so the last registration wins.
		if (curve == null || curveName == null || curveName == string.Empty)
			return;
		
		if (!curveMap.ContainsKey(curveName))
		{
			curveMap.Add(curveName, curve);
		}
		else
		{
			curveMap[curveName] = curve;
		}
	}
}
