/*
 * Rebuilds a level in test mode from a character string saved in PlayerPrefs, and only when an
 * EditorPrefabDefiner instance exists. Start spawns the game system and camera, sets up
 * PuzzleGameF from a header, then spawns a ground layer and an element layer of prefabs cell by
 * cell.
 */
using UnityEngine;

public class EditorPlay : MonoBehaviour 
{
    public GameObject m_prefabGameSystem;
    public GameObject m_prefabMainCamera;

	void Awake () 
    {
	
	}
	
    void Start()
    {
        if (EditorPrefabDefiner.instance != null)
        {
            GameObject.Instantiate(m_prefabGameSystem);
            GameObject.Instantiate(m_prefabMainCamera);

            // Each character holds one value: width, length, five arrow counts, then width×length
            // ground cells followed by width×length element cells.
            string sceneData = PlayerPrefs.GetString("TempEditorSaveFile");

            if (sceneData.Length < 2)
                return;

            int sizeW = sceneData[0];
            int sizeL = sceneData[1];

            for (int i = 0; i < 5; ++i)
            {
                // Counts are stored plus one, so a stored 1 gives zero arrows of that kind.
                PuzzleGameF.Instance.m_arrowAmount[i] = (sceneData[2 + i] - 1);
            }

            PuzzleGameF.Instance.m_testMode = true;
            PuzzleGameF.Instance.m_mapWidth = sizeW;
            PuzzleGameF.Instance.m_mapLength = sizeL;

            float gridSize = PuzzleGameF.Instance.m_gridSize;

            // Cell data starts after the two size characters and five arrow counts; index keeps
            // running into the second loop, which reads the element layer.
            int index = 7;
            for (int i = 0; i < sizeW; i++)
            {
                for (int j = 0; j < sizeL; j++)
                {
                    byte cellData = (byte)sceneData[index];

                    ++index;

                    // Bits 3 and up hold the prefab ID plus one, so 0 there means an empty cell;
                    // bits 1–2 give quarter turns. Example: 26 gives ID 2 and 13 % 4 = 1, a 90°
                    // turn.
                    int groundID = (cellData >> 3) - 1;

                    if (groundID != -1)
                    {
                        Vector3 position = new Vector3(i * gridSize, 0.0f, j * gridSize);
                        int rotation = (cellData >> 1) % 4;
                        Quaternion rot = Quaternion.Euler(0.0f, rotation * 90.0f, 0.0f);
                        GameObject.Instantiate(EditorPrefabDefiner.instance.groundList[groundID].prefabInGame, position, rot);
                    }
                }
            }

            for (int i = 0; i < sizeW; i++)
            {
                for (int j = 0; j < sizeL; j++)
                {
                    byte cellData = (byte)sceneData[index];

                    ++index;

                    int elementID = (cellData >> 3) - 1;

                    if (elementID != -1)
                    {
                        Vector3 position = new Vector3(i * gridSize, 0.0f, j * gridSize);
                        int rotation = (cellData >> 1) % 4;
                        Quaternion rot = Quaternion.Euler(0.0f, rotation * 90.0f, 0.0f);
                        GameObject.Instantiate(EditorPrefabDefiner.instance.elementList[elementID].prefabInGame, position, rot);
                    }
                }
            }
        }
    }

	void Update () 
    {
	
	}
}
