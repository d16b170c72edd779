/*
 * Runs an in-scene grid editor for puzzle levels with two layers of cells, ground and element,
 * filled from touch input with prefabs picked from the EditorPrefabDefiner lists. Update polls
 * touch and keys only while in the Edit state, and UI buttons reach the same actions through
 * Telmeno events registered in Awake and removed in OnDestroy. Each cell's prefab index,
 * quarter-turn direction and spawned object live in a GridEditor, so saving reads those fields and
 * loading rebuilds the objects from them. Layouts are packed into a compact string kept in
 * PlayerPrefs or sent to the server, or written out as CSV text. LoadMapFromFile reads the grid
 * sizes that Start allocates, so a load needs Start to have run first.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class PuzzleEditor : MonoBehaviour
{
	/// <summary>
	/// Edit lets UpdateControl poll input each frame, and Play stops it; None is only the starting
	/// value before Start calls SetState.
	/// </summary>
	private enum MyState
	{
		None,
		Edit,
		Play
	}
	
	/// <summary>
	/// The A key cycles these in declaration order, Paint to Erase to Rotate and back to Paint.
	/// </summary>
	private enum EditTool
	{
		Paint,
		Erase,
		Rotate,
	}
	
	/// <summary>
	/// Item is declared but never chosen by any shown code path; every non-Ground layer goes to the
	/// element grid.
	/// </summary>
	private enum EditLayer
	{
		Ground,
		Element,
		Item,
	}
	
	/// <summary>
	/// State of one cell: gridId -1 means empty, direction counts quarter turns from 0 to 3, and
	/// obj is the spawned instance destroyed when the cell is repainted, erased or reloaded.
	/// </summary>
	public class GridEditor
	{
		public int 		gridId = -1;
		public GameObject	obj;
		public int			direction;
	}
	
	public static PuzzleEditor Instance = null;
	
	public string m_debugState;
	public GameObject m_gameSystemPrefab;
	/// <summary>
	/// World units per cell; cell (x, z) is centred at (x*m_gridSize, 0, z*m_gridSize).
	/// </summary>
	public float m_gridSize = 15f;
	public Transform m_previewItemTrans;
	private GameObject m_previewItemObj;
	/// <summary>
	/// Inspector size used by Start to allocate both grids; a load may lower it, but it can never
	/// exceed the allocated array size.
	/// </summary>
	public int					m_mapWidth = 5;
	public int					m_mapLength = 5;
	/// <summary>
	/// Five piece counters, shown in the UI through the events SetPieceText0 to SetPieceText4 and
	/// saved with the map.
	/// </summary>
	private int[]				m_arrowCount = new int[5];
	private GameObject			m_mainCamera;
	private MyState				m_currState;
	private EditTool			m_currUseTool;
	private EditLayer			m_currEditLayer;
	private GridEditor[,]		m_mapGround;
	private GridEditor[,]		m_mapElement;
	private GameObject			m_currGameSystem;
	/// <summary>
	/// Index into groundList or elementList for the current layer; it can leave the list's range
	/// through the Q and W keys, and then no preview shows and Paint acts as an erase.
	/// </summary>
	private int					m_currSelectItem;
	
	private void Awake()
	{
		// Only the first instance becomes the static Instance; a later one destroys its own
		// component, but this method still goes on to register its listeners.
		if(Instance == null)
		{
			Instance = this;
		}
		else
		{
			GameObject.Destroy(this);
		}
		
		Telmeno.EventManager.AddEventListener(this.gameObject, "EditorItemPaint", OnSelectItemPaint);
		Telmeno.EventManager.AddEventListener(this.gameObject, "EditorItemErase", OnSelectItemErase);
		Telmeno.EventManager.AddEventListener(this.gameObject, "EditorItemRotate", OnSelectItemRotate);
		Telmeno.EventManager.AddEventListener(this.gameObject, "EditorStartPlay", OnEditorStartPlay);
		Telmeno.EventManager.AddEventListener(this.gameObject, "EditorItemLayer", OnSelectItemLayer);
		Telmeno.EventManager.AddEventListener(this.gameObject, "EditorObjectPrev", OnEditorObjectPrev);
		Telmeno.EventManager.AddEventListener(this.gameObject, "EditorObjectNext", OnEditorObjectNext);
		Telmeno.EventManager.AddEventListener(this.gameObject, "EditorItemSave", OnEditorItemSave);
		Telmeno.EventManager.AddEventListener(this.gameObject, "EditorItemLoad", OnEditorItemLoad);
		Telmeno.EventManager.AddEventListener(this.gameObject, "LoadLevelComplete", OnLoadLevelComplete);
		Telmeno.EventManager.AddEventListener(this.gameObject, "ArrowCountAdd", OnArrowCountAdd);
	}
	
	private void OnDestroy()
	{
		if(Instance != null)
		{
			Instance = null;
		}
		
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "EditorItemPaint", OnSelectItemPaint);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "EditorItemErase", OnSelectItemErase);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "EditorItemRotate", OnSelectItemRotate);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "EditorStartPlay", OnEditorStartPlay);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "EditorItemLayer", OnSelectItemLayer);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "EditorObjectPrev", OnEditorObjectPrev);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "EditorObjectNext", OnEditorObjectNext);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "EditorItemSave", OnEditorItemSave);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "EditorItemLoad", OnEditorItemLoad);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "LoadLevelComplete", OnLoadLevelComplete);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "ArrowCountAdd", OnArrowCountAdd);
	}
		
	// Use this for initialization
	void Start ()
	{
		// Both grids are indexed [x along width, z along length] everywhere else, so the
		// width/length order here sets the valid range of tarX and tarY.
		m_mapGround = new GridEditor[m_mapWidth, m_mapLength];
		m_mapElement = new GridEditor[m_mapWidth, m_mapLength];
		for(int y = 0; y < m_mapWidth; y++)
		{
			for(int x = 0; x < m_mapLength; x++)
			{
				m_mapGround[y, x] = new GridEditor();
				m_mapGround[y, x].gridId = -1;
				m_mapGround[y, x].obj = null;
				
				m_mapElement[y, x] = new GridEditor();
				m_mapElement[y, x].gridId = -1;
				m_mapElement[y, x].obj = null;
			}
		}
		
		// Resets all five counters and pushes "0" to each counter label so the UI matches the
		// empty map.
		for(int i = 0; i < 5; ++i)
		{
			m_arrowCount[i] = 0;
			Telmeno.EventManager.Broadcast("SetPieceText" + i.ToString(), this.gameObject, true, "0");
		}
		
		m_mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
		
		// Spawns the preview for item 0 of the Ground layer, the default values of the selection
		// fields.
		UpdateObjectText();
		
		// Moving from None to Edit runs no exit step, sets timeScale to 1 and tells the UI to show
		// the editor.
		SetState(MyState.Edit);
	}
	
	private void UpdateObjectText()
	{
		// Every call first destroys the previous preview, so exactly one preview exists at most.
		if(m_previewItemObj != null)
		{
			GameObject.Destroy(m_previewItemObj);
		}
		if(m_currEditLayer == EditLayer.Ground)
		{
			// An out-of-range index skips the spawn, which leaves no preview at all.
			if(m_currSelectItem >= 0 && m_currSelectItem < EditorPrefabDefiner.instance.groundList.Length)
			{
				Vector3 chPos = m_previewItemTrans.position;
				// The preview sits one cell below the preview anchor; ground previews are also
				// pushed 6 units along z, and element previews are turned 180 degrees to face the
				// camera.
				chPos.y -= m_gridSize;
				chPos.z += 6.0f;
				m_previewItemObj = (GameObject)Instantiate(EditorPrefabDefiner.instance.groundList[m_currSelectItem].prefabInEditor, chPos, Quaternion.identity);
			}
		}
		else if(m_currEditLayer == EditLayer.Element)
		{
			if(m_currSelectItem >= 0 && m_currSelectItem < EditorPrefabDefiner.instance.elementList.Length)
			{
				Vector3 chPos = m_previewItemTrans.position;
				chPos.y -= m_gridSize;
				m_previewItemObj = (GameObject)Instantiate(EditorPrefabDefiner.instance.elementList[m_currSelectItem].prefabInEditor, chPos,  Quaternion.Euler(0f, 180f, 0f));
			}
		}
	}
	
	private void UpdateControl()
	{
		// No edits happen while the debug menu is open, and the key shortcuts are skipped too.
		if(DebugMenu.isShow)
		{
			return;
		}
		
		DORTARENTouch chTouch;
		if(DORTARENControl.touches.TryGetValue(0, out chTouch)) // get the touch
       	{
			if(!chTouch.locked)
			{
				// Began and Moved both edit, so dragging paints or erases a line of cells; Paint
				// skips a cell whose gridId already matches, so holding still does not respawn the
				// object every frame.
				if( chTouch.phase == TouchPhase.Began || chTouch.phase == TouchPhase.Moved)
				{
					// Horizontal plane at y = 0, the height where cell objects are spawned; the
					// touch ray is intersected with it to get a map position.
					Plane chPlane = new Plane(new Vector3(0.0f, 1.0f, 0.0f), new Vector3(0.0f, 0.0f, 0.0f));
					Ray chRay = m_mainCamera.camera.ScreenPointToRay(new Vector3(chTouch.position.x, chTouch.position.y, 0.0f));
					float chDist;
					if(chPlane.Raycast(chRay, out chDist))
					{
						Vector3 chPos = chRay.GetPoint(chDist);
						// Each cell covers half a cell on each side of its centre, so the map
						// spans -gridSize/2 to (count - 0.5)*gridSize on each axis.
						if(chPos.x > -m_gridSize/2 && chPos.x < m_mapWidth*m_gridSize-m_gridSize/2 &&
							chPos.z > -m_gridSize/2 && chPos.z < m_mapLength*m_gridSize-m_gridSize/2)
						{
							// Adding half a cell before dividing rounds to the nearest centre;
							// with m_gridSize 15, x = 20 gives (20+7.5)/15 = 1.83, truncated to
							// column 1.
							int tarX = (int)((chPos.x+m_gridSize/2)/m_gridSize);
							int tarY = (int)((chPos.z+m_gridSize/2)/m_gridSize);
							
							if(m_currEditLayer == EditLayer.Ground)
							{
								switch(m_currUseTool)
								{
									case EditTool.Paint:
										if(m_mapGround[tarX, tarY].gridId != m_currSelectItem)
										{
											if(m_mapGround[tarX, tarY].obj != null)
											{
												GameObject.Destroy(m_mapGround[tarX, tarY].obj);
											}
											
											// Painting with an invalid selection only clears the
											// cell's id after destroying its object, so it works
											// like Erase.
											if(m_currSelectItem >= 0 && m_currSelectItem < EditorPrefabDefiner.instance.groundList.Length)
											{
												m_mapGround[tarX, tarY].gridId = m_currSelectItem;
												m_mapGround[tarX, tarY].direction = 0;
												
												Vector3 chEditPos = new Vector3(tarX*m_gridSize, 0.0f, tarY*m_gridSize);
												m_mapGround[tarX, tarY].obj = (GameObject)Instantiate(EditorPrefabDefiner.instance.groundList[m_currSelectItem].prefabInEditor, chEditPos, Quaternion.identity);
												
												// A unique item may exist only once per layer: its
												// last recorded cell is cleared if it is elsewhere
												// and still holds this item, and then the new cell
												// is recorded.
												if(EditorPrefabDefiner.instance.groundList[m_currSelectItem].isUnique)
												{
													//清除之前设置
													iVector2 chRecPos = EditorPrefabDefiner.instance.groundList[m_currSelectItem].GetUniquePos();
													if(chRecPos.x != -1 && chRecPos.y != -1 && (chRecPos.x != tarX || chRecPos.y != tarY))
													{
														if(m_mapGround[chRecPos.x, chRecPos.y].gridId == m_currSelectItem)
														{
															m_mapGround[chRecPos.x, chRecPos.y].gridId = -1;
															GameObject.Destroy(m_mapGround[chRecPos.x, chRecPos.y].obj);
														}
													}
													
													EditorPrefabDefiner.instance.groundList[m_currSelectItem].SetUniquePos(tarX, tarY);
												}
											}
											else
											{
												m_mapGround[tarX, tarY].gridId = -1;
											}
										}
										break;
									case EditTool.Erase:
										if(m_mapGround[tarX, tarY].obj != null)
										{
											GameObject.Destroy(m_mapGround[tarX, tarY].obj);
										}
										m_mapGround[tarX, tarY].gridId = -1;
										break;
									case EditTool.Rotate:
										// Rotation reacts only to a new touch, so a held finger
										// turns a cell one quarter and not once per frame;
										// direction wraps from 3 back to 0.
										if(chTouch.phase == TouchPhase.Began)
										{
											if(m_mapGround[tarX, tarY].obj != null)
											{
												m_mapGround[tarX, tarY].obj.transform.Rotate(new Vector3(0.0f, 90.0f, 0.0f));
												m_mapGround[tarX, tarY].direction = (m_mapGround[tarX, tarY].direction+1) % 4;
											}
										}
										break;
								}
							}
							else
							{
								switch(m_currUseTool)
								{
									case EditTool.Paint:
										if(m_mapElement[tarX, tarY].gridId != m_currSelectItem)
										{
											if(m_mapElement[tarX, tarY].obj != null)
											{
												GameObject.Destroy(m_mapElement[tarX, tarY].obj);
											}
											
											// Same paint rules as the ground branch, applied to
											// the element grid and elementList.
											if(m_currSelectItem >= 0 && m_currSelectItem < EditorPrefabDefiner.instance.elementList.Length)
											{
												m_mapElement[tarX, tarY].gridId = m_currSelectItem;
												m_mapElement[tarX, tarY].direction = 0;
												
												Vector3 chEditPos = new Vector3(tarX*m_gridSize, 0.0f, tarY*m_gridSize);
												m_mapElement[tarX, tarY].obj = (GameObject)Instantiate(EditorPrefabDefiner.instance.elementList[m_currSelectItem].prefabInEditor, chEditPos, Quaternion.identity);
												
												if(EditorPrefabDefiner.instance.elementList[m_currSelectItem].isUnique)
												{
													//清除之前设置
													iVector2 chRecPos = EditorPrefabDefiner.instance.elementList[m_currSelectItem].GetUniquePos();
													if(chRecPos.x != -1 && chRecPos.y != -1 && (chRecPos.x != tarX || chRecPos.y != tarY))
													{
														if(m_mapElement[chRecPos.x, chRecPos.y].gridId == m_currSelectItem)
														{
															m_mapElement[chRecPos.x, chRecPos.y].gridId = -1;
															GameObject.Destroy(m_mapElement[chRecPos.x, chRecPos.y].obj);
														}
													}
													
													EditorPrefabDefiner.instance.elementList[m_currSelectItem].SetUniquePos(tarX, tarY);
												}
											}
											else
											{
												m_mapElement[tarX, tarY].gridId = -1;
											}
										}
										break;
									case EditTool.Erase:
										if(m_mapElement[tarX, tarY].obj != null)
										{
											GameObject.Destroy(m_mapElement[tarX, tarY].obj);
										}
										m_mapElement[tarX, tarY].gridId = -1;
										break;
									case EditTool.Rotate:
										if(chTouch.phase == TouchPhase.Began)
										{
											if(m_mapElement[tarX, tarY].obj != null)
											{
												m_mapElement[tarX, tarY].obj.transform.Rotate(0.0f, 90.0f, 0.0f);
												m_mapElement[tarX, tarY].direction = (m_mapElement[tarX, tarY].direction+1) % 4;
											}
										}
									break;
								}
							}
						}
					}
				}
			}
		}
		
		// Keyboard shortcuts are checked in order, and only one acts per frame; Q and W step the
		// selection without wrapping, unlike the Prev and Next events.
		if( Input.GetKeyDown(KeyCode.Q) == true)
		{
			m_currSelectItem--;
			UpdateObjectText();
		}
		else if(Input.GetKeyDown(KeyCode.W) == true)
		{
			m_currSelectItem++;
			UpdateObjectText();
		}
		else if(Input.GetKeyDown(KeyCode.A) == true)
		{
			switch(m_currUseTool)
			{
				case EditTool.Paint:
					m_currUseTool = EditTool.Erase;
					Telmeno.EventManager.Broadcast("ChangeTextTool" , this.gameObject, true, "Tool:Erase");
					break;
				case EditTool.Erase:
					m_currUseTool = EditTool.Rotate;
					Telmeno.EventManager.Broadcast("ChangeTextTool" , this.gameObject, true, "Tool:Rotate");
					break;
				case EditTool.Rotate:
					m_currUseTool = EditTool.Paint;
					Telmeno.EventManager.Broadcast("ChangeTextTool" , this.gameObject, true, "Tool:Paint");
					break;
			}
		}
		else if(Input.GetKeyDown(KeyCode.S) == true)
		{
			// Unlike the EditorItemLayer event, the S key keeps the current selection index when
			// it switches layers.
			switch(m_currEditLayer)
			{
				case EditLayer.Ground:
					m_currEditLayer = EditLayer.Element;
					break;
				case EditLayer.Element:
					m_currEditLayer = EditLayer.Ground;
					break;
			}
			UpdateObjectText();
		}
		else if(Input.GetKeyDown(KeyCode.P) == true)
		{
			SetState(MyState.Play);
		}
	}
	
	/// <summary>
	/// The fileName argument is not read; the packed string always goes to the PlayerPrefs key
	/// TempEditorSaveFile, which LoadMapFromFile reads when given an empty string.
	/// </summary>
	private void SaveMapToFile(string fileName)
	{
		string saveData = string.Empty;
		// Layout: width char, length char, five counter chars, then width*length ground cells and
		// the same for element cells, each loop running x outer and z inner.
		saveData += (char)m_mapWidth;
		saveData += (char)m_mapLength;
		for(int i = 0; i < 5; ++i)
		{
			// Counters are stored plus one so a count of 0 is written as char 1; LoadMapFromFile
			// subtracts the 1 again.
			saveData += (char)(m_arrowCount[i] + 1);
		}
		for(int chX = 0; chX < m_mapWidth; chX++)
		{
			for(int chZ = 0; chZ < m_mapLength; chZ++)
			{
				// Bits 3 and up hold gridId+1 and bits 1 to 2 hold direction; gridId 2 with
				// direction 3 gives (3<<3)+(3<<1) = 24+6 = 30. The byte cast keeps the low 8 bits,
				// so only ids 0 to 30 round-trip.
				byte newByte = (byte)(((m_mapGround[chX, chZ].gridId+1) << 3) + (m_mapGround[chX, chZ].direction << 1));
				if(newByte == 0)
				{
					// An empty cell packs to 0 and is written as 1 instead, which still decodes as
					// id -1.
					newByte = 1;
				}
				saveData += (char)newByte;
			}
		}
		
		for(int chX = 0; chX < m_mapWidth; chX++)
		{
			for(int chZ = 0; chZ < m_mapLength; chZ++)
			{
				byte newByte = (byte)(((m_mapElement[chX, chZ].gridId+1) << 3) + (m_mapElement[chX, chZ].direction << 1));
				if(newByte == 0)
				{
					newByte = 1;
				}
				saveData += (char)newByte;
			}
		}
		
		PlayerPrefs.SetString("TempEditorSaveFile", saveData);
	}
	
	private void LoadMapFromFile(string loadData)
	{
		// An empty argument means load the PlayerPrefs copy written by SaveMapToFile.
		if(loadData == string.Empty)
		{
			loadData = PlayerPrefs.GetString("TempEditorSaveFile");
		}
		
		if(loadData.Length < 2)
		{
			return;
		}
		
		int loadWidth = loadData[0];
		int loadLength = loadData[1];
		// Rejects data whose size exceeds the allocated grids or whose length is too short for its
		// cells; a 5 by 5 map needs 2 + 5 + 2*25 = 57 chars.
		if(loadWidth > m_mapGround.GetLength(0) || loadLength > m_mapGround.GetLength(1) ||
			loadWidth > m_mapElement.GetLength(0) || loadLength > m_mapElement.GetLength(1) ||
			loadData.Length < 2 + 5 + 2 * loadWidth * loadLength)
		{
			return;
		}
		
		// Only the loaded rectangle is cleared and refilled below; when the new size is smaller,
		// cells outside it keep their old content.
		m_mapWidth = loadWidth;
		m_mapLength = loadLength;
		for(int i = 0; i < 5; ++i)
		{
			m_arrowCount[i] = loadData[2 + i] - 1;
			Telmeno.EventManager.Broadcast("SetPieceText" + i.ToString(), this.gameObject, true, m_arrowCount[i].ToString());
		}
		
		int index = 2 + 5;
		for(int chX = 0; chX < m_mapWidth; chX++)
		{
			for(int chZ = 0; chZ < m_mapLength; chZ++)
			{
				// Existing content is destroyed before the cell is decoded, so reloading never
				// stacks objects.
				if(m_mapGround[chX, chZ].gridId != -1)
				{
					m_mapGround[chX, chZ].gridId = -1;
					GameObject.Destroy(m_mapGround[chX, chZ].obj);
					m_mapGround[chX, chZ].direction = 0;
				}

				byte saveByte = (byte)loadData[index];
				index++;
				// Decoding reverses the packing: byte 30 gives id (30>>3)-1 = 2 and direction
				// (30>>1)%4 = 3; bytes 1 and 0 both give id -1 and leave the cell empty.
				int save = (saveByte >> 3) - 1;
				// Ids beyond the current prefab list are skipped, leaving the cell empty instead
				// of throwing.
				if(save != -1 && save < EditorPrefabDefiner.instance.groundList.Length)
				{
					Vector3 chEditPos = new Vector3(chX*m_gridSize, 0.0f, chZ*m_gridSize);
					int chDirection = (saveByte >> 1) % 4;
					// The saved direction becomes the spawn rotation directly, matching what
					// repeated Rotate taps would have produced.
					Quaternion chRot = Quaternion.Euler(0.0f, chDirection*90.0f, 0.0f);
					m_mapGround[chX, chZ].obj = (GameObject)Instantiate(EditorPrefabDefiner.instance.groundList[save].prefabInEditor, chEditPos, chRot);
					m_mapGround[chX, chZ].gridId = save;
					m_mapGround[chX, chZ].direction = chDirection;
				}
			}
		}
		
		for(int chX = 0; chX < m_mapWidth; chX++)
		{
			for(int chZ = 0; chZ < m_mapLength; chZ++)
			{
				if(m_mapElement[chX, chZ].gridId != -1)
				{
					m_mapElement[chX, chZ].gridId = -1;
					GameObject.Destroy(m_mapElement[chX, chZ].obj);
					m_mapElement[chX, chZ].direction = 0;
				}

				byte saveByte = (byte)loadData[index];
				index++;
				int save = (saveByte >> 3) - 1;
				if(save != -1 && save < EditorPrefabDefiner.instance.elementList.Length)
				{
					Vector3 chEditPos = new Vector3(chX*m_gridSize, 0.0f, chZ*m_gridSize);
					int chDirection = (saveByte >> 1) % 4;
					Quaternion chRot = Quaternion.Euler(0.0f, chDirection*90.0f, 0.0f);
					m_mapElement[chX, chZ].obj = (GameObject)Instantiate(EditorPrefabDefiner.instance.elementList[save].prefabInEditor, chEditPos, chRot);
					m_mapElement[chX, chZ].gridId = save;
					m_mapElement[chX, chZ].direction = chDirection;
				}
			}
		}
	}
	
	/// <summary>
	/// Writes a readable text line to the local CSV path: width, length, then gridId,direction
	/// pairs for every ground cell and then every element cell, ending with EOF. The piece counters
	/// are not written here.
	/// </summary>
	private bool SaveFileToCSV(string fileName, bool bAppend = false) 
	{
		StreamWriter sw;
		try
		{
			FileInfo t = new FileInfo(UtilityConfig.instance.csvDataPathLocal + fileName);
			// When bAppend is true the line is added to an existing file; otherwise the file is
			// overwritten.
			sw = new StreamWriter(UtilityConfig.instance.csvDataPathLocal + fileName, bAppend, System.Text.Encoding.UTF8);
            
			string str = "";
			str += m_mapWidth.ToString() + ",";
			str += m_mapLength.ToString() + ",";
			for(int chX = 0; chX < m_mapWidth; chX++)
			{
				for(int chZ = 0; chZ < m_mapLength; chZ++)
				{
					str += m_mapGround[chX, chZ].gridId.ToString() + ",";
					str += m_mapGround[chX, chZ].direction.ToString() + ",";
				}
			}
			
			for(int chX = 0; chX < m_mapWidth; chX++)
			{
				for(int chZ = 0; chZ < m_mapLength; chZ++)
				{
					str += m_mapElement[chX, chZ].gridId.ToString() + ",";
					str += m_mapElement[chX, chZ].direction.ToString() + ",";
				}
			}
			
			str += "EOF";
			
			sw.WriteLine(str);
			sw.Close();
		}
		catch(Exception e)
		{
			Debug.Log("PC Cannot wirte CSV file: " + e.Message + " to " + UtilityConfig.instance.csvDataPathLocal + fileName);
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Builds the same packed string as SaveMapToFile and hands it to the upload; it returns true
	/// whatever the upload reports.
	/// </summary>
	public bool SaveMapToServer()
	{
		string saveData = string.Empty;
		saveData += (char)m_mapWidth;
		saveData += (char)m_mapLength;
		// Arrow counts as SaveMapToFile writes them, so LoadMapFromFile reads them back.
		for(int i = 0; i < 5; ++i)
		{
			saveData += (char)(m_arrowCount[i] + 1);
		}
		for(int chX = 0; chX < m_mapWidth; chX++)
		{
			for(int chZ = 0; chZ < m_mapLength; chZ++)
			{
				byte newByte = (byte)(((m_mapGround[chX, chZ].gridId+1) << 3) + (m_mapGround[chX, chZ].direction << 1));
				if(newByte == 0)
				{
					newByte = 1;
				}
				saveData += (char)newByte;
			}
		}
		
		for(int chX = 0; chX < m_mapWidth; chX++)
		{
			for(int chZ = 0; chZ < m_mapLength; chZ++)
			{
				byte newByte = (byte)(((m_mapElement[chX, chZ].gridId+1) << 3) + (m_mapElement[chX, chZ].direction << 1));
				if(newByte == 0)
				{
					newByte = 1;
				}
				saveData += (char)newByte;
			}
		}
		
		UploadEditLevelToServer(saveData);
		
		return true;
	}
	
	private bool UploadEditLevelToServer(string sLevelData)
	{
        // An empty string is not uploaded and yields false.
        if(sLevelData != string.Empty)
        {
			ServerSessionMgr.UploadEditLevelData(sLevelData);
            return true;
        } 
        return false;
	}
	
	/// <summary>
	/// The Paint, Erase and Rotate button handlers set the tool directly and send the same label
	/// text as the A key shortcut.
	/// </summary>
	private bool OnSelectItemPaint(string eventID, UnityEngine.Object origSource, bool paramBool,string paramString, object[] paramEX)
	{
		m_currUseTool = EditTool.Paint;
		Telmeno.EventManager.Broadcast("ChangeTextTool" , this.gameObject, true, "Tool:Paint");
		return true;
	}
	
	private bool OnSelectItemErase(string eventID, UnityEngine.Object origSource, bool paramBool,string paramString, object[] paramEX)
	{
		m_currUseTool = EditTool.Erase;
		Telmeno.EventManager.Broadcast("ChangeTextTool" , this.gameObject, true, "Tool:Erase");
		return true;
	}
	
	private bool OnSelectItemRotate(string eventID, UnityEngine.Object origSource, bool paramBool,string paramString, object[] paramEX)
	{
		m_currUseTool = EditTool.Rotate;
		Telmeno.EventManager.Broadcast("ChangeTextTool" , this.gameObject, true, "Tool:Rotate");
		return true;
	}
	
	private bool OnSelectItemLayer(string eventID, UnityEngine.Object origSource, bool paramBool,string paramString, object[] paramEX)
	{
		switch(m_currEditLayer)
		{
				case EditLayer.Ground:
					m_currEditLayer = EditLayer.Element;
					break;
				case EditLayer.Element:
					m_currEditLayer = EditLayer.Ground;
					break;
		}
		
		// Switching layers through this event resets the selection to the first item of the new
		// list.
		m_currSelectItem = 0;
		UpdateObjectText();
		
		return true;
	}

	private bool OnEditorItemSave(string eventID, UnityEngine.Object origSource, bool paramBool,string paramString, object[] paramEX)
	{
		SaveMapToFile(string.Empty);

		return true;
	}
	
	private bool OnEditorItemLoad(string eventID, UnityEngine.Object origSource, bool paramBool,string paramString, object[] paramEX)
	{
		LoadMapFromFile(string.Empty);
		
		return true;
	}
	
	/// <summary>
	/// paramString carries the packed level string; if it is empty, the PlayerPrefs copy is loaded
	/// instead.
	/// </summary>
	private bool OnLoadLevelComplete(string eventID, UnityEngine.Object origSource, bool paramBool,string paramString, object[] paramEX)
	{
		LoadMapFromFile(paramString);
		
		return true;
	}
	
	private bool OnArrowCountAdd(string eventID, UnityEngine.Object origSource, bool paramBool,string paramString, object[] paramEX)
	{
		// paramString is the counter index 0 to 4, and paramBool chooses between adding one and
		// subtracting one; the same string picks the label event, so label and counter stay
		// paired.
		int index = System.Convert.ToInt32(paramString);
		m_arrowCount[index] += paramBool ? 1 : -1;
		Telmeno.EventManager.Broadcast("SetPieceText" + paramString, this.gameObject, true, m_arrowCount[index].ToString());
		return true;
	}
	
	private bool OnEditorObjectPrev(string eventID, UnityEngine.Object origSource, bool paramBool,string paramString, object[] paramEX)
	{
		// Steps back and wraps to the last item of the current layer's list; with 4 items, going
		// back from 0 gives 3.
		m_currSelectItem--;
		if(m_currEditLayer == EditLayer.Ground)
		{
			if(m_currSelectItem < 0)
			{
				m_currSelectItem = EditorPrefabDefiner.instance.groundList.Length-1;
			}
		}
		else if(m_currEditLayer == EditLayer.Element)
		{
			if(m_currSelectItem < 0)
			{
				m_currSelectItem = EditorPrefabDefiner.instance.elementList.Length-1;
			}
		}
		UpdateObjectText();
		
		return true;
	}
	
	private bool OnEditorObjectNext(string eventID, UnityEngine.Object origSource, bool paramBool,string paramString, object[] paramEX)
	{
		// Steps forward and wraps to 0 past the end of the current layer's list.
		m_currSelectItem++;
		if(m_currEditLayer == EditLayer.Ground)
		{
			if(m_currSelectItem >= EditorPrefabDefiner.instance.groundList.Length)
			{
				m_currSelectItem = 0;
			}
		}
		else if(m_currEditLayer == EditLayer.Element)
		{
			if(m_currSelectItem >= EditorPrefabDefiner.instance.elementList.Length)
			{
				m_currSelectItem = 0;
			}
		}
		
		UpdateObjectText();
		
		return true;
	}
	
	private bool OnEditorStartPlay(string eventID, UnityEngine.Object origSource, bool paramBool,string paramString, object[] paramEX)
	{
		// Stores the layout in PlayerPrefs before setting the flag and loading the EditPlay scene,
		// so the current edit is kept as the temporary save.
		SaveMapToFile("tempFlie");

		GlobalValue.editStageFlag = true;
		Application.LoadLevel("EditPlay");

		return true;
	}
	
	private void SetState(MyState nextState)
	{
		MyState oldState = m_currState;
		// Exit step for the old state: leaving Play destroys the game system object held in
		// m_currGameSystem.
		switch(oldState)
		{
			case MyState.Play:
				GameObject.Destroy(m_currGameSystem);
				m_currGameSystem = null;
				break;
		}
		
		switch(nextState)
		{
			case MyState.Edit:
				Time.timeScale = 1.0f;
				Telmeno.EventManager.Broadcast("UIGame.StageEditor" , this.gameObject, true);
				break;
			case MyState.Play:
				// Play marks the puzzle game singleton as being in test mode before it broadcasts
				// EditorStartPlay.
				PuzzleGameF.Instance.m_testMode = true;
				Telmeno.EventManager.Broadcast("EditorStartPlay" , this.gameObject, true);
				break;
		}
		
		m_currState = nextState;
		// Mirrors the state into a public string so it can be read in the inspector.
		m_debugState = m_currState.ToString();
	}
	
	private void UpdateState()
	{
		// Only Edit handles input; Play does nothing here each frame.
		switch(m_currState)
		{
			case MyState.Edit:
				UpdateControl();
				break;
			case MyState.Play:
				break;
		}
	}
	
	// Update is called once per frame
	
	void Update ()
	{
		UpdateState();
	}
}
