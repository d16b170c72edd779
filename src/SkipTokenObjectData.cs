/*
 * A serializable record that pairs an owner name with a token GameObject.
 */
using UnityEngine;

[System.Serializable]
public class SkipTokenObjectData  {
	
	public string	ownerName;
	public GameObject tokenObj;
	
}
