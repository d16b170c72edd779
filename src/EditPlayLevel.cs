/*
 * Loads a saved map from "tempMap" in the persistent data folder and builds it in the scene, with
 * each cell's floor and ground prefabs placed on a 15-unit grid. Ground ID 0 marks the player
 * start and moves m_mainPlayer there instead of spawning an object. If the file is missing, the
 * EditLevel scene is loaded instead.
 */
using System.IO;

using UnityEngine;

public class EditPlayLevel : MonoBehaviour 
{
	public string mapFileName = "myMap";
	public Transform m_mainPlayer;
	public Transform[] floorList;
	public Transform[] groundList;
	
	int mapWidth;
	int mapLength;
	
	/// <summary>
	/// Indexed [x, z] and filled in the file's cell order; each cell holds its IDs, rotations and
	/// spawned objects.
	/// </summary>
	MapGrid[,] mapInfo;
	
	/// <summary>
	/// Cell of the player start; a later ID-0 cell in the file replaces an earlier one.
	/// </summary>
	int playerPosX;
	int playerPosY;
	// Use this for initialization
	void Start () 
	{
		mapFileName = Path.Combine(Application.persistentDataPath, "tempMap");
		
		if(File.Exists(mapFileName))
		{
			StreamReader sr = new StreamReader(mapFileName);
			// Layout: width, then length, then four lines per cell (floor ID, floor rotation,
			// ground ID, ground rotation), with the inner loop running over length.
			mapWidth = int.Parse(sr.ReadLine());
			mapLength = int.Parse(sr.ReadLine());
			
			mapInfo = new MapGrid[mapWidth, mapLength];
			
			for(int i=0; i<mapWidth; i++)
			{
				for(int j=0; j<mapLength; j++)
				{
					mapInfo[i,j] = new MapGrid();
					mapInfo[i,j].floorID = int.Parse(sr.ReadLine());
					mapInfo[i,j].floorRotate = int.Parse(sr.ReadLine());
					
					// -1 marks an empty slot; any other value indexes floorList.
					if(mapInfo[i,j].floorID != -1)
					{
						// Cell (2, 3) is placed at world position (30, 0, 45).
						mapInfo[i,j].floorObject = (GameObject)Instantiate(floorList[mapInfo[i,j].floorID].gameObject, new Vector3(i*15, 0, j*15), Quaternion.identity);
						mapInfo[i,j].floorObject.transform.rotation = floorList[mapInfo[i,j].floorID].rotation;
						// Adds quarter turns about local Z on top of the prefab's own rotation, so
						// 3 gives 270 degrees.
						mapInfo[i,j].floorObject.transform.Rotate(0, 0, 90*mapInfo[i,j].floorRotate);
					}
					
					mapInfo[i,j].groundID = int.Parse(sr.ReadLine());
					mapInfo[i,j].groundRotate = int.Parse(sr.ReadLine());
					
					if(mapInfo[i,j].groundID != -1)
					{
						if(mapInfo[i,j].groundID == 0)
						{
							if(playerPosX != -1 && playerPosY != -1)
							{
								if(mapInfo[playerPosX, playerPosY].groundID == 0)
								{
									mapInfo[playerPosX, playerPosY].groundID = -1;
									Destroy(mapInfo[playerPosX, playerPosY].groundObject);
								}
							}
							playerPosX = i;
							playerPosY = j;
							
							m_mainPlayer.transform.position = new Vector3(playerPosX*15, 0, playerPosY*15);
							// The player cell gets no ground object.
							continue;
						}
						
						mapInfo[i,j].groundObject = (GameObject)Instantiate(groundList[mapInfo[i,j].groundID].gameObject, new Vector3(i*15, 0, j*15), Quaternion.identity);
						mapInfo[i,j].groundObject.transform.rotation = groundList[mapInfo[i,j].groundID].rotation;
						mapInfo[i,j].groundObject.transform.Rotate(0, 0, 90*mapInfo[i,j].groundRotate);
					}
				}
			}
			
			sr.Close();
		}
		else
		{
			
			Application.LoadLevel("EditLevel");
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
