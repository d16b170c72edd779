using UnityEngine;

/// <summary>
/// Holds fields only, with no behaviour, to see how the inspector draws them.
/// </summary>
public class TelmenoTestProperty2 : MonoBehaviour {
    [Compact]
    public Vector2 range;
    public TelmenoTestClass testClass;
    public TelmenoTestClass[] testClassArray;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
