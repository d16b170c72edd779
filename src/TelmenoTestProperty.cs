/*
 * Runs in edit mode as well as play mode, scaling the object uniformly by testFloat and tinting
 * its material with testColor on every Update.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class TelmenoTestProperty : MonoBehaviour {
    public int testInt;
    public float testFloat;
  
    public TelmenoTestEnum testEnum;
    
    public GameObject testObj;
    public Color testColor;
    // Use this for initialization
    void Start () {
      
    }
     
    void Update () {
       // A testFloat of 2 gives scale (2, 2, 2), and 0 collapses the object.
       transform.localScale = Vector3.one * testFloat;
        // Objects without a renderer keep only the scaling.
        if (renderer)
        {
            renderer.material.color = testColor;
        }
    }
}
