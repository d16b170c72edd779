/*
 * On Awake, spawns the character prefab picked by a saved PlayerPrefs index at this object's
 * position and rotation, then destroys the placeholder model.
 */
using UnityEngine;

public class PlayerSpawner : MonoBehaviour {

    private const string m_characterKey = "CurrentSelectCharacter";

    public GameObject m_tempModel;
    public GameObject[] m_playerPrefabList;

	// Use this for initialization
	void Awake ()
    {
        int character = PlayerPrefs.GetInt(m_characterKey, 0);
        // An out-of-range saved index falls back to 0; with three prefabs, a saved 5 spawns prefab
        // 0.
        if(character < 0 || character >= m_playerPrefabList.Length) {
            character = 0;
        }

        Instantiate(m_playerPrefabList[character], this.transform.position, this.transform.rotation);
        Destroy(m_tempModel);
	}
}
