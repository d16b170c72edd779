/*
 * Holds inspector-assigned pairs of editor and in-game prefabs in four lists, plus three
 * background arrays, and publishes the first component to awaken through a static field.
 */
using UnityEngine;

public class EditorPrefabDefiner : MonoBehaviour 
{
	public GameObject[] backgroundSmall = null;
	public GameObject[] backgroundMedium = null;
	public GameObject[] backgroundLarge = null;
	
	[System.Serializable]
	public class EditorPrefab
	{
		public GameObject prefabInEditor;
		public GameObject prefabInGame;
		public bool isUnique = false;
		
		/// <summary>
		/// Starts at (-1, -1) until SetUniquePos stores a grid cell.
		/// </summary>
		private iVector2 uniquePosition = new iVector2(-1, -1);
		
		public iVector2 GetUniquePos()
		{
			return uniquePosition;
		}
		
		public void SetUniquePos(int gridX, int gridY)
		{
			uniquePosition.x = gridX;
			uniquePosition.y = gridY;
		}
	};
	
	public EditorPrefab[] groundList;
	public EditorPrefab[] elementList;
	public EditorPrefab[] pickupList;
	public EditorPrefab[] arrowList;
	
	public static EditorPrefabDefiner instance = null;
	void Awake()
	{
		// Later copies leave the field unchanged and stay alive.
		if (instance == null)
			instance = this;
	}
	
	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}
}
