/*
 * A Unity touch editor for a two-layer tile map. Start builds a grid of MapGrid cells, each
 * holding a floor item and a ground item with an ID and a quarter-turn count, either read from the
 * text file "tempMap" under Application.persistentDataPath or created fresh. Start also lays out
 * the floor and ground prefabs as a palette. Each frame Update reads finger 0 and does one of
 * three things: it scrolls the palette, picks a palette item on a short tap, or applies the
 * current pen, eraser, move or rotate tool to the map cell under the finger. Registered UI
 * callbacks switch the edited layer, choose a tool, save the grid in the same line format, or save
 * and load the "EditPlay" scene. touchLocker is shared between frames so that a drag begun in the
 * palette never paints the map.
 */
using UnityEngine;
using System.IO;

public class EditLevel : MonoBehaviour
{
	/// <summary>
	/// Tool applied by touches outside the palette; the tool setters choose it, and a palette tap
	/// sets it back to PEN.
	/// </summary>
	private enum ToolSelect
	{
		PEN = 0,
		ERASER = 1,
		MOVE = 2,
		ROTATE = 3
	};

	/// <summary>
	/// Owner of the current drag: ITEMBOX once a touch begins inside the palette viewport, EDITMAP
	/// once the pen or eraser acts on the map; it returns to NONE when the touch ends.
	/// </summary>
	private enum TouchLock
	{
		NONE	= 0,
		ITEMBOX = 1,
		EDITMAP = 2
	};

	/// <summary>
	/// Grid size in cells; Start replaces these with the file's first two lines when the file
	/// exists. Each cell is 15 world units, so the default 100 spans 1500 units.
	/// </summary>
	public int mapWidth = 100;
	public int mapLength = 100;
	public Transform cameraFollowTarget;
	public Transform drawAreaHint;
	public GameObject floorCamera;
	public Transform floorStartPoint;
	public Transform floorSelectHint;
	public GameObject groundCamera;
	public Transform groundStartPoint;
	public Transform groundSelectHint;
	public GameObject m_UISwitchLayer;
	public GameObject m_ButtonPen;
	public GameObject m_ButtonEraser;
	public GameObject m_ButtonMove;
	public GameObject m_ButtonRotate;
	public GameObject m_ButtonSave;
	public GameObject m_ButtonPlay;
	/// <summary>
	/// Prefabs indexed by the IDs stored in each cell, where -1 means empty. Only one cell at a
	/// time may hold ground ID 0, tracked in playerPosX/playerPosY.
	/// </summary>
	public Transform[] floorList;
	public Transform[] groundList;
	public bool editFloor = true;
	/// <summary>
	/// Index into floorList or groundList, depending on editFloor; it is reset to 0 on a layer
	/// switch and set by a palette tap.
	/// </summary>
	public int selectObject = 0;
	/// <summary>
	/// Start overwrites this with the persistent-data path, and both loading and EventSaveMap use
	/// that path.
	/// </summary>
	public string mapFileName = "myMap";

	private MapGrid[,] mapInfo;
	private GameObject camObj = null;
	private DORTARENCamera camScript = null;
	/// <summary>
	/// World size of the grid (x = mapWidth*15, y = mapLength*15, with y used as world z), used to
	/// clamp the move tool's camera target.
	/// </summary>
	private Vector2 mapTrueSize;
	/// <summary>
	/// Drag origin for the move tool, recorded on Began so each Moved frame offsets from the start
	/// rather than accumulating per frame.
	/// </summary>
	private Vector2 moveStartScreen;
	private Vector3 moveStartTarget;
	private TouchLock touchLocker = TouchLock.NONE;
	/// <summary>
	/// Palette drag origin: viewport x and palette camera position when the touch began.
	/// </summary>
	private Vector2 prevItemTouchPos;
	private Vector3 prevCameraPos;

	private ToolSelect m_toolSelect;		//Current Tool Selected
	private Color m_origColorPen;			//- Check btn color           --
	private Color m_origColorEraser;		//  comparing                 |
	private Color m_origColorMove;			//  to-be-turned-grey         | -- For switching texture colors
	private Color m_origColorRotate;		//- color store               --

	/// <summary>
	/// Last cell rotated during a drag, so a held finger turns each cell once on entering it
	/// instead of every frame.
	/// </summary>
	private int prevRotateX = -1;
	private int prevRotateY = -1;
	/// <summary>
	/// Cell currently holding ground ID 0, or -1 when none has been placed.
	/// </summary>
	private int playerPosX = -1;
	private int playerPosY = -1;

	// Use this for initialization
	void Start ()
	{
		//ASSUME PAUSED
		Time.timeScale = 1.0f;

		//Get Camera Component
		camObj = GameObject.FindGameObjectWithTag ("MainCamera");
		// camScript.distance is used as the depth for every screen-to-world conversion on the map.
		camScript = (DORTARENCamera)camObj.GetComponent (typeof(DORTARENCamera));

		//Get file path
		mapFileName = Path.Combine(Application.persistentDataPath, "tempMap");

		// File format, one integer per line: width, length, then for each i and within it each j
		// four lines: floorID, floorRotate, groundID, groundRotate. A 2x2 map is 2 + 16 = 18
		// lines. int.Parse throws on a malformed line.
		if (File.Exists (mapFileName)) {
			//read map data from file
			StreamReader inp = new StreamReader (mapFileName);

			mapWidth = int.Parse (inp.ReadLine ());
			mapLength = int.Parse (inp.ReadLine ());

			print ("MapWidth&Length: " + mapWidth + ", " + mapLength);

			mapInfo = new MapGrid[mapWidth, mapLength];
			for (int i = 0; i < mapWidth; ++i) {
				for (int j = 0; j < mapLength; ++j) {
					mapInfo [i, j] = new MapGrid ();
					mapInfo [i, j].floorID = int.Parse (inp.ReadLine ());
					mapInfo [i, j].floorRotate = int.Parse (inp.ReadLine ());
					if (mapInfo [i, j].floorID != -1) {
						// Cells sit at (i*15, 0, j*15). The prefab's own rotation is copied and
						// then turned 90° per stored quarter turn about local z, so floorRotate 3
						// gives 270°.
						mapInfo [i, j].floorObject = (GameObject)Instantiate (floorList [mapInfo [i, j].floorID].gameObject, new Vector3 (i * 15, 0, j * 15), Quaternion.identity);
						mapInfo [i, j].floorObject.transform.rotation = floorList [mapInfo [i, j].floorID].rotation;
						mapInfo [i, j].floorObject.transform.Rotate (0.0f, 0.0f, 90.0f * mapInfo [i, j].floorRotate);
					}
					mapInfo [i, j].groundID = int.Parse (inp.ReadLine ());
					mapInfo [i, j].groundRotate = int.Parse (inp.ReadLine ());
					if (mapInfo [i, j].groundID != -1) {
						mapInfo [i, j].groundObject = (GameObject)Instantiate (groundList [mapInfo [i, j].groundID].gameObject, new Vector3 (i * 15, 0, j * 15), Quaternion.identity);
						mapInfo [i, j].groundObject.transform.rotation = groundList [mapInfo [i, j].groundID].rotation;
						mapInfo [i, j].groundObject.transform.Rotate (0.0f, 0.0f, 90.0f * mapInfo [i, j].groundRotate);
						// If the file holds several ground-0 cells, each earlier one is cleared
						// and destroyed as the next is read, so only the last survives. Its
						// in-memory groundID becomes -1, which the next save writes out.
						if (mapInfo [i, j].groundID == 0) {
							if (playerPosX != -1 && playerPosY != -1) {
								if (mapInfo[playerPosX, playerPosY].groundID == 0) {
									mapInfo[playerPosX, playerPosY].groundID = -1;
									Destroy (mapInfo[playerPosX, playerPosY].groundObject);
								}
							}
							playerPosX = i;
							playerPosY = j;
						}
					}
				}
			}

			inp.Close ();
		} else {
			//no map file to read, create manually
			mapInfo = new MapGrid[mapWidth, mapLength];
			for (int i = 0; i < mapWidth; ++i) {
				for (int j = 0; j < mapLength; ++j) {
					mapInfo [i, j] = new MapGrid ();
				}
			}
		}

		//Place unique floor/ground items on the outside
		if (floorStartPoint) {
			// Palette items are spaced 25 units along the start point's local x, so item n sits at
			// local x n*25; the tap handler in Update inverts this spacing.
			for (int i = 0; i < floorList.Length; ++i) {
				GameObject temp = (GameObject)Instantiate (floorList [i].gameObject, floorStartPoint.transform.TransformPoint (new Vector3 (i * 25, 0, 0)), Quaternion.identity);
				temp.transform.rotation = floorList [i].transform.rotation;
			}
		}
		if (groundStartPoint) {
			for (int i = 0; i < groundList.Length; ++i) {
				GameObject temp = (GameObject)Instantiate (groundList [i].gameObject, groundStartPoint.transform.TransformPoint (new Vector3 (i * 25, 0, 0)), Quaternion.identity);
				temp.transform.rotation = groundList [i].transform.rotation;
			}
		}

		//Store Map Size
		mapTrueSize.x = (float)mapWidth * 15;
		mapTrueSize.y = (float)mapLength * 15;

		//Change draw area hint to appropriate size
		drawAreaHint.transform.localScale = new Vector3 (mapWidth * 1.5f, 1, mapLength * 1.5f);
		drawAreaHint.transform.position = new Vector3 (mapTrueSize.x / 2.0f - 7.5f, -15, mapTrueSize.y / 2.0f - 7.5f);

		//Register UI Functions
		if (m_UISwitchLayer) {
			// The layer, save and play callbacks act when called with false; the tool callbacks
			// act when called with true.
			JalviRex.UIHelpButton.Register (m_UISwitchLayer, new JalviRex.UIHelpButton.onButtonHit (EventSwitchLayer));
		}
		
		if (m_ButtonPen) {
			JalviRex.UIHelpButton.Register (m_ButtonPen, new JalviRex.UIHelpButton.onButtonHit (EventSetToolPen));
			m_origColorPen = m_ButtonPen.guiTexture.color;
			// m_toolSelect starts at PEN (0), so the pen button starts greyed as the active tool.
			m_ButtonPen.guiTexture.color = Color.grey * 0.5f;
		}
		
		if (m_ButtonEraser) {
			JalviRex.UIHelpButton.Register (m_ButtonEraser, new JalviRex.UIHelpButton.onButtonHit (EventSetToolEraser));
			m_origColorEraser = m_ButtonEraser.guiTexture.color;
		}
		
		if (m_ButtonMove) {
			JalviRex.UIHelpButton.Register (m_ButtonMove, new JalviRex.UIHelpButton.onButtonHit (EventSetToolMove));
			m_origColorMove = m_ButtonMove.guiTexture.color;
		}
		
		if (m_ButtonRotate) {
			JalviRex.UIHelpButton.Register (m_ButtonRotate, new JalviRex.UIHelpButton.onButtonHit (EventSetToolRotate));
			m_origColorRotate = m_ButtonRotate.guiTexture.color;
		}
		
		if (m_ButtonSave) {
			JalviRex.UIHelpButton.Register (m_ButtonSave, new JalviRex.UIHelpButton.onButtonHit (EventSaveMap));
		}
		
		if (m_ButtonPlay) {
			JalviRex.UIHelpButton.Register (m_ButtonPlay, new JalviRex.UIHelpButton.onButtonHit (EventPlayLevel));
		}
	}
	
	/// <summary>
	/// Swaps which palette camera renders and resets the selection to item 0. It moves the select
	/// hint of the layer being left back to x 0.
	/// </summary>
	void EventSwitchLayer (bool hit)
	{
		if (!hit) {
			if (editFloor) {
				floorCamera.camera.enabled = false;
				groundCamera.camera.enabled = true;
				editFloor = false;
				selectObject = 0;
				Vector3 temp = floorSelectHint.transform.localPosition;
				temp.x = 0;
				floorSelectHint.transform.localPosition = temp;
			} else {
				floorCamera.camera.enabled = true;
				groundCamera.camera.enabled = false;
				editFloor = true;
				selectObject = 0;
				Vector3 temp = groundSelectHint.transform.localPosition;
				temp.x = 0;
				groundSelectHint.transform.localPosition = temp;
			}
		}
	}

	/// <summary>
	/// Each tool setter restores the original colours of the other three buttons and greys its own.
	/// All four button fields are dereferenced without checks, so all four must be assigned.
	/// </summary>
	void EventSetToolPen (bool hit)
	{
		if (hit) {
			m_toolSelect = ToolSelect.PEN;
			//Switch tool color coding
			m_ButtonEraser.guiTexture.color = m_origColorEraser;
			m_ButtonMove.guiTexture.color = m_origColorMove;
			m_ButtonRotate.guiTexture.color = m_origColorRotate;
			m_ButtonPen.guiTexture.color = Color.grey * 0.5f;
		}
	}

	void EventSetToolEraser (bool hit)
	{
		if (hit) {
			m_toolSelect = ToolSelect.ERASER;
			//Switch tool color coding
			m_ButtonPen.guiTexture.color = m_origColorPen;
			m_ButtonMove.guiTexture.color = m_origColorMove;
			m_ButtonRotate.guiTexture.color = m_origColorRotate;
			m_ButtonEraser.guiTexture.color = Color.grey * 0.5f;
		}
	}

	void EventSetToolMove (bool hit)
	{
		if (hit) {
			m_toolSelect = ToolSelect.MOVE;
			//Switch tool color coding
			m_ButtonPen.guiTexture.color = m_origColorPen;
			m_ButtonEraser.guiTexture.color = m_origColorEraser;
			m_ButtonRotate.guiTexture.color = m_origColorRotate;
			m_ButtonMove.guiTexture.color = Color.grey * 0.5f;
		}
	}

	void EventSetToolRotate (bool hit)
	{
		if (hit) {
			m_toolSelect = ToolSelect.ROTATE;
			//Switch tool color coding
			m_ButtonPen.guiTexture.color = m_origColorPen;
			m_ButtonEraser.guiTexture.color = m_origColorEraser;
			m_ButtonMove.guiTexture.color = m_origColorMove;
			m_ButtonRotate.guiTexture.color = Color.grey * 0.5f;
		}
	}

	/// <summary>
	/// Writes the format that Start reads. Opening with new StreamWriter on an existing path
	/// replaces the file's contents.
	/// </summary>
	void EventSaveMap (bool hit)
	{
		if (!hit) {
			StreamWriter output;
			if (!File.Exists (mapFileName)) {
				print ("File not exist, created");
				output = File.CreateText (mapFileName);
			} else {	
				output = new StreamWriter (mapFileName);
			}

			output.WriteLine (mapWidth);
			output.WriteLine (mapLength);
			for (int i = 0; i < mapWidth; ++i) {
				for (int j = 0; j < mapLength; ++j) {
					output.WriteLine (mapInfo [i, j].floorID);
					output.WriteLine (mapInfo [i, j].floorRotate);
					output.WriteLine (mapInfo [i, j].groundID);
					output.WriteLine (mapInfo [i, j].groundRotate);
				}
			}
			output.Close ();
		}
	}

	void EventPlayLevel (bool hit)
	{
		if (!hit) {
			// Saves first so the file at mapFileName holds the current grid before the scene
			// changes.
			EventSaveMap (false);
			Application.LoadLevel ("EditPlay");
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		//Get First touch from multi-touch value stored in DORTARENControl, if touch is not locked by anything then use as input, BUT because it is a dictionary, all values might not actually exist if no finger is on screen (Need safe check for reads)
		DORTARENTouch finger;
		// Only finger ID 0 is handled; a finger marked locked is ignored entirely.
		if (DORTARENControl.touches.TryGetValue (0, out finger) && !finger.locked) {
			//TouchPhases exist for Began or Moved
			if (finger.phase == TouchPhase.Began || finger.phase == TouchPhase.Moved) {
				//Check if finger is within itembox
				bool hit = false; //Determine did it hit the itembox (skips normal tool handling)
				if (editFloor) {
					Vector3 screenPoint = floorCamera.camera.ScreenToViewportPoint (finger.position);
					// Viewport coordinates strictly between 0 and 1 mean the touch lies inside the
					// palette camera's rectangle, which marks it as a palette hit and skips the
					// map tools.
					if (screenPoint.x > 0 && screenPoint.x < 1 && screenPoint.y > 0 && screenPoint.y < 1) {
						hit = true;
						if (finger.phase == TouchPhase.Began) {	//Began to drag popup box
							if (touchLocker == TouchLock.NONE) {
								touchLocker = TouchLock.ITEMBOX;
								prevItemTouchPos.x = screenPoint.x;
								prevCameraPos = floorCamera.transform.position;
							}
						} else if (touchLocker == TouchLock.ITEMBOX) {
							//Dragging popup box
							float x = (screenPoint.x - prevItemTouchPos.x) * 250;
							Vector3 cameraPos = prevCameraPos;
							cameraPos.x -= x;
							if (cameraPos.x < 150) {
								cameraPos.x = 150;
							}
							float end = 150f;
							if (floorList.Length > 9) {
								end += (floorList.Length - 9) * 25;
							}
							if (cameraPos.x > end) {
								cameraPos.x = end;
							}
							floorCamera.transform.position = cameraPos;
						}
					}
				} else {
					Vector3 screenPoint = groundCamera.camera.ScreenToViewportPoint (finger.position);
					if (screenPoint.x > 0 && screenPoint.x < 1 && screenPoint.y > 0 && screenPoint.y < 1) {
						hit = true;
						if (finger.phase == TouchPhase.Began) {
							if (touchLocker == TouchLock.NONE) {
								touchLocker = TouchLock.ITEMBOX;
								prevItemTouchPos.x = screenPoint.x;
								prevCameraPos = groundCamera.transform.position;
							}
						} else if (touchLocker == TouchLock.ITEMBOX) {
							float x = (screenPoint.x - prevItemTouchPos.x) * 250;
							Vector3 cameraPos = prevCameraPos;
							cameraPos.x -= x;
							if (cameraPos.x < 150) {
								cameraPos.x = 150;
							}
							float end = 150f;
							if (groundList.Length > 9) {
								end += (groundList.Length - 9) * 25;
							}
							if (cameraPos.x > end) {
								cameraPos.x = end;
							}
							groundCamera.transform.position = cameraPos;
						}
					}
				}

				//Did NOT click on an item
				if (!hit) {
					//Act depending on TOOL TYPE.
					switch (m_toolSelect)
					{
					case ToolSelect.PEN:
					case ToolSelect.ERASER:
						if (!hit && camObj && camScript) {
							// A touch locked to ITEMBOX cannot paint, even after it slides off the
							// palette.
							if (touchLocker == TouchLock.NONE || touchLocker == TouchLock.EDITMAP) {
								touchLocker = TouchLock.EDITMAP;
								Vector3 location = camObj.camera.ScreenToWorldPoint (new Vector3 (finger.position.x, finger.position.y, camScript.distance));
								// Adds half a cell before integer division so the cell centre maps
								// to itself. World x 22 becomes 29.5, then 29 / 15 = cell 1.
								int loc_x = ((int)(location.x + 7.5f)) / 15;
								int loc_y = ((int)(location.z + 7.5f)) / 15;
			
								if (loc_x >= 0 && loc_y >= 0 && loc_x < mapWidth && loc_y < mapLength) {
									if (editFloor) {
										if (m_toolSelect == ToolSelect.ERASER) {
											if (mapInfo [loc_x, loc_y].floorID != -1) {
												Destroy (mapInfo [loc_x, loc_y].floorObject);
												mapInfo [loc_x, loc_y].floorID = -1;
											}
										} else {
											// A different item is removed before placing. The same
											// item is left alone, so dragging over it neither
											// re-creates it nor resets its rotation.
											if (mapInfo [loc_x, loc_y].floorID != -1 && mapInfo [loc_x, loc_y].floorID != selectObject) {
												Destroy (mapInfo [loc_x, loc_y].floorObject);
												mapInfo [loc_x, loc_y].floorID = -1;
											}
					
											if (mapInfo [loc_x, loc_y].floorID == -1 && selectObject >= 0 && selectObject < floorList.Length) {
												mapInfo [loc_x, loc_y].floorID = selectObject;
												mapInfo [loc_x, loc_y].floorObject = (GameObject)Instantiate (floorList [selectObject].gameObject, new Vector3 (loc_x * 15, 0, loc_y * 15), Quaternion.identity);
												mapInfo [loc_x, loc_y].floorObject.transform.rotation = floorList [selectObject].rotation;
												mapInfo [loc_x, loc_y].floorRotate = 0;
											}
										}
									} else {
										if (m_toolSelect == ToolSelect.ERASER) {
											if (mapInfo [loc_x, loc_y].groundID != -1) {
												Destroy (mapInfo [loc_x, loc_y].groundObject);
												mapInfo [loc_x, loc_y].groundID = -1;
											}
										} else {
											if (mapInfo [loc_x, loc_y].groundID != -1 && mapInfo [loc_x, loc_y].groundID != selectObject) {
												Destroy (mapInfo [loc_x, loc_y].groundObject);
												mapInfo [loc_x, loc_y].groundID = -1;
											}
					
											if (mapInfo [loc_x, loc_y].groundID == -1 && selectObject >= 0 && selectObject < groundList.Length) {
												mapInfo [loc_x, loc_y].groundID = selectObject;
												mapInfo [loc_x, loc_y].groundObject = (GameObject)Instantiate (groundList [selectObject].gameObject, new Vector3 (loc_x * 15, 0, loc_y * 15), Quaternion.identity);
												mapInfo [loc_x, loc_y].groundObject.transform.rotation = groundList [selectObject].rotation;
												mapInfo [loc_x, loc_y].groundRotate = 0;
												// Placing ground 0 removes the previous ground-0
												// cell, keeping it unique.
												if (mapInfo [loc_x, loc_y].groundID == 0) {
													if (playerPosX != -1 && playerPosY != -1) {
														if (mapInfo[playerPosX, playerPosY].groundID == 0) {
															mapInfo[playerPosX, playerPosY].groundID = -1;
															Destroy (mapInfo[playerPosX, playerPosY].groundObject);
														}
													}
													playerPosX = loc_x;
													playerPosY = loc_y;
												}
											}
										}
									}
								}
							}
						}
						break;
					case ToolSelect.MOVE:
						// Move runs only while no lock is held, so it never starts from a palette
						// or paint drag.
						if (touchLocker == TouchLock.NONE && camObj && camScript) {
							if (finger.phase == TouchPhase.Began) {
								moveStartScreen = finger.position;
								moveStartTarget = cameraFollowTarget.transform.position;
							} else if (finger.phase == TouchPhase.Moved) {
								// Both points are projected at the same depth, and the target
								// moves opposite to the finger's world offset so the map under the
								// finger stays put. The target is then clamped to 0..mapTrueSize
								// on x and z.
								Vector3 prevScreen = camObj.camera.ScreenToWorldPoint (new Vector3 (moveStartScreen.x, moveStartScreen.y, camScript.distance));
								Vector3 currScreen = camObj.camera.ScreenToWorldPoint (new Vector3 (finger.position.x, finger.position.y, camScript.distance));
								Vector3 difference = currScreen - prevScreen;
								Vector3 target = moveStartTarget - difference;
								if (target.x < 0) {
									target.x = 0;
								}
								if (target.z < 0) {
									target.z = 0;
								}
								if (target.x > mapTrueSize.x) {
									target.x = mapTrueSize.x;
								}
								if (target.z > mapTrueSize.y) {
									target.z = mapTrueSize.y;
								}
								cameraFollowTarget.transform.position = target;
							}
						}
						break;
					case ToolSelect.ROTATE:
						if (camObj && camScript) {
							if (finger.phase == TouchPhase.Began || finger.phase == TouchPhase.Moved) {
								Vector3 location = camObj.camera.ScreenToWorldPoint (new Vector3 (finger.position.x, finger.position.y, camScript.distance));
								int loc_x = ((int)(location.x + 7.5f)) / 15;
								int loc_y = ((int)(location.z + 7.5f)) / 15;
			
								if (loc_x >= 0 && loc_y >= 0 && loc_x < mapWidth && loc_y < mapLength) {
									// Began rotates the touched cell; Moved rotates only on
									// entering a different cell. The count wraps with % 4, so a
									// fourth turn returns to 0.
									if (finger.phase == TouchPhase.Began) {
										prevRotateX = loc_x;
										prevRotateY = loc_y;
										if (editFloor) {
											if (mapInfo [loc_x, loc_y].floorID != -1) {
												mapInfo [loc_x, loc_y].floorObject.transform.Rotate (0.0f, 0.0f, 90.0f);
												mapInfo [loc_x, loc_y].floorRotate = (mapInfo [loc_x, loc_y].floorRotate + 1) % 4;
											}
										} else {
											if (mapInfo [loc_x, loc_y].groundID != -1) {
												mapInfo [loc_x, loc_y].groundObject.transform.Rotate (0.0f, 0.0f, 90.0f);
												mapInfo [loc_x, loc_y].groundRotate = (mapInfo [loc_x, loc_y].groundRotate + 1) % 4;
											}
										}
									} else if (loc_x != prevRotateX || loc_y != prevRotateY) {
										prevRotateX = loc_x;
										prevRotateY = loc_y;
										if (editFloor) {
											if (mapInfo [loc_x, loc_y].floorID != -1) {
												mapInfo [loc_x, loc_y].floorObject.transform.Rotate (0.0f, 0.0f, 90.0f);
												mapInfo [loc_x, loc_y].floorRotate = (mapInfo [loc_x, loc_y].floorRotate + 1) % 4;
											}
										} else {
											if (mapInfo [loc_x, loc_y].groundID != -1) {
												mapInfo [loc_x, loc_y].groundObject.transform.Rotate (0.0f, 0.0f, 90.0f);
												mapInfo [loc_x, loc_y].groundRotate = (mapInfo [loc_x, loc_y].groundRotate + 1) % 4;
											}
										}
									}
								}
							}
						}
						break;
					}
				}
			} else if (finger.phase == TouchPhase.Ended) {	//Phase is just ended
				// Ending the touch clears the lock, whether it was a tap or a drag.
				touchLocker = TouchLock.NONE; //allow other touch to take over
				//If after touching screen for lesser than 0.2sec, means is tapping.
				if ((Time.time - finger.beginTime) < 0.2f) {
					if (editFloor) {
						Vector3 screenPoint = floorCamera.camera.ScreenToViewportPoint (finger.position);
						if (screenPoint.x > 0 && screenPoint.x < 1 && screenPoint.y > 0 && screenPoint.y < 1) {
							Vector3 location = floorCamera.camera.ScreenToWorldPoint (new Vector3 (finger.position.x, finger.position.y, 0f));
							// Inverts the 25-unit palette spacing: an offset of 37 from the start
							// point gives (37 + 12.5) / 25 = item 1. The hint moves to item*25 and
							// the tool switches to pen.
							int loc_x = ((int)(location.x - floorStartPoint.transform.position.x + 12.5f)) / 25;
							if (loc_x >= 0 && loc_x < floorList.Length) {
								selectObject = loc_x;
								Vector3 set = floorSelectHint.transform.localPosition;
								set.x = selectObject * 25;
								floorSelectHint.transform.localPosition = set;

								//Set tool to PEN
								EventSetToolPen(true);
							}
						}
					} else {
						Vector3 screenPoint = groundCamera.camera.ScreenToViewportPoint (finger.position);
						if (screenPoint.x > 0 && screenPoint.x < 1 && screenPoint.y > 0 && screenPoint.y < 1) {
							Vector3 location = groundCamera.camera.ScreenToWorldPoint (new Vector3 (finger.position.x, finger.position.y, 0f));
							int loc_x = ((int)(location.x - groundStartPoint.transform.position.x + 12.5f)) / 25;
							if (loc_x >= 0 && loc_x < groundList.Length) {
								selectObject = loc_x;
								Vector3 set = groundSelectHint.transform.localPosition;
								set.x = selectObject * 25;
								groundSelectHint.transform.localPosition = set;

								//Set tool to PEN
								EventSetToolPen(true);
							}
						}
					}
				}
			}
		}
	}
}
