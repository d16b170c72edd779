/*
 * Attaches a props identifier string to a game object. Its lifecycle methods do nothing.
 */
using UnityEngine;

public class PropsTag : MonoBehaviour 
{
	public string propsID;

	void Start ()
	{
	}

	void Update ()
	{
	}
}
