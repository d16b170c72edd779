/*
 * Blocks an AutoSpawner ID during Awake, defaulting to this object's name, so matching spawners
 * skip spawning.
 */
using UnityEngine;

public class AutoSpawnerBlocker : MonoBehaviour {

	public string registerID;

	// Use this for initialization
	void Awake () {
		if(registerID == null || registerID == string.Empty) registerID = gameObject.name;
		AutoSpawner.Block(registerID);
	}
}
