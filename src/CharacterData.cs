/*
 * Serializable pair of a prefab and a character name, storable in Unity component fields.
 */
using UnityEngine;

[System.Serializable]
public class CharacterData{

	public GameObject prefabObj;
	public string characterName;
}
