/*
 * Instantiates a list of prefabs once per registerID, using a static ID set shared by all
 * instances; IDs enter it after spawning or through Block, and later Spawn calls for them return
 * early.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutoSpawner : MonoBehaviour {

	public string registerID;
	public GameObject[] spawnList;

	static HashSet<string> elementSet = new HashSet<string>();
	public static void Block(string _registerID)
	{
		if(elementSet.Contains(_registerID) == false) elementSet.Add(_registerID);
	}
	public static void Spawn(GameObject go)
	{
		var autoSpawner = go.GetComponent<AutoSpawner>();
		if(autoSpawner != null) autoSpawner.Spawn();
	}

	public void Spawn()
	{
		if(elementSet.Contains(registerID)) return;
		if(spawnList == null) return;

		foreach(GameObject go in spawnList){
			if(go == null) continue;
			Object.Instantiate(go, go.transform.localPosition, go.transform.localRotation);
			// The ID is recorded only if at least one non-null prefab was instantiated.
			elementSet.Add(registerID);
		}
	}

	// Use this for initialization
	void Start () {
		Spawn();
	}
}
