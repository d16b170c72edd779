using UnityEngine;

/// <summary>
/// An emotion a character can show, by name, and the prefab that shows it.
/// </summary>
[System.Serializable]
public class EmotionItem
{
    public string name;
    public GameObject prefabObj;
}
