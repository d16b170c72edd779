using UnityEngine;

/// <summary>
/// Restarts the TweenPosition slide on this object each time it is enabled, so the element animates
/// in on every reappearance.
/// </summary>
public class TweenReseter : MonoBehaviour
{    
	// Use this for initialization
	void Start () 
	{
        print("start");
	}
    void OnEnable()
    {
        print("OnEnabled");
        // Begins a 0.2 second TweenPosition on this object whenever it becomes enabled.
        UITweener.Begin<TweenPosition>(gameObject, 0.2f);
    }
	// Update is called once per frame
	void Update () 
	{
	
	}
}
