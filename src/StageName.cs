using UnityEngine;

/// <summary>
/// Shows the loaded scene's name in the attached GUIText.
/// </summary>
public class StageName : MonoBehaviour {

	// Use this for initialization
	void Start () {
		guiText.text = Application.loadedLevelName;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
