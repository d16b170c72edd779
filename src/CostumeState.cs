/// <summary>
/// One costume a character can wear: the prefab name under the character's avatar folder, and
/// whether the costume brings its own eyes.
/// </summary>
[System.Serializable]
public class CostumeState
{
	public string costumeName;
	public bool hasEyes;
}
