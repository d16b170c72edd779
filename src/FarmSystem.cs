/*
 * Runs a 4 by 3 farm grid where the player drags plants from a panel onto unlocked cells, plants
 * ripen in real time measured from stored planting timestamps, and touching a ripe plant picks it
 * for energy. Start builds the grid, marking locked cells with plantId -2. It then either fills
 * every unlocked cell with the tutorial plant or restores the semicolon-separated string written
 * by SaveFarmMap, and registers its event listeners. Each frame, Update runs UpdateControl for
 * touch input and then UpdateFarmPlant for ripening and auto-growth, and every change to the grid
 * is saved. OnDestroy and OnApplicationPause schedule a notification for when the slowest planted
 * cell will be ready.
 */
using UnityEngine;
using System.Collections.Generic;
using Telmeno;

public class FarmSystem : MonoBehaviour {
	/// <summary>
	/// Per-cell state. It is a struct, so changes must be written through m_mapPlant[x, y]; the
	/// foreach loops only read copies.
	/// </summary>
	struct FarmGrid {
		/// <summary>
		/// -2 is a locked cell, -1 is empty, 0 is an auto-grown plant, and a positive value is a
		/// player-planted index into m_plantData.
		/// </summary>
		public int plantId;
		public GameObject plantObj;
		public GameObject groundObj;
		/// <summary>
		/// Growth is measured as (now - plantTime) in seconds multiplied by
		/// GlobalValue.growSpeedMultiply, and then compared with the plant's plantTaketime.
		/// </summary>
		public System.DateTime plantTime;
		public bool ablePick;
	}

	/// <summary>
	/// Grid dimensions; mapGrow, the loops and the bounds check in UpdateControl all depend on
	/// these two values.
	/// </summary>
	const int m_mapWidth = 4;
	const int m_mapLength = 3;
	
	public float m_groundHeight = 4.0f;
	public float m_gridSize = 15.0f;
	public Vector3 m_unripeScale = new Vector3(0.5f, 0.5f, 0.5f);
	public Color m_unripeColor = Color.gray;
	public GameObject m_groundPrefab;
	public PlantData[] m_plantData;

	public GameObject m_effectPickup;
	public GameObject m_effectGrowUp;

	public GameObject m_plantTimerObj;
	public float m_timerObjLimitX = 3.5f;

	/// <summary>
	/// Each whole multiple of this many scaled seconds since m_lastPlantTime spawns one auto-grown
	/// plant; a value of 0 or less turns auto-growth off.
	/// </summary>
	public int m_autoGrowTime = 300;		//in seconds

	/// <summary>
	/// -1 means no drag is in progress; otherwise this is the m_plantData index of the plant being
	/// dragged.
	/// </summary>
	int m_currDragPlantId = -1;
	GameObject m_currDragObj = null;

	FarmGrid[,] m_mapPlant = null;
	/// <summary>
	/// Unlock order per cell: a cell is usable when the farm unlock ID is at least its value, so
	/// unlock ID 4 opens cells (0,0), (1,0), (0,1) and (1,1).
	/// </summary>
	int[,] mapGrow;

	/// <summary>
	/// Centres the grid on the origin: with gridSize 15, cell centres lie at x = -22.5, -7.5, 7.5,
	/// 22.5 and z = -15, 0, 15.
	/// </summary>
	Vector3 m_posOffset = Vector3.zero;

	/// <summary>
	/// Reference time for auto-growth; it is reset whenever auto-grown plants are spawned, and it
	/// is saved in the header of the save string.
	/// </summary>
	System.DateTime m_lastPlantTime;

	/// <summary>
	/// Gates all touch handling; the tutorial turns it off and tutorial events turn it back on.
	/// </summary>
	bool m_enableControl = true;

	string m_textHour = string.Empty;
	string m_textMinute = string.Empty;
	string m_textSecond = string.Empty;

	// Use this for initialization
	void Start () {
		m_posOffset.x = -1.5f * m_gridSize;
		m_posOffset.z = -1.0f * m_gridSize;

		TimeManager.SetTimeScale("Game", 1f);

		// Rows are indexed by x (0 to 3) and columns by y (0 to 2), matching m_mapPlant.
		mapGrow = new int[m_mapWidth, m_mapLength]{
			{1, 3, 7},
			{2, 4, 8},
			{5, 6, 9},
			{10, 11, 12}
		};

		int farmUnlockID = FarmUnlockInfoManager.instance.GetFarmUnlockID();

		// The grid is built only while it is still null, so ground objects are never spawned
		// twice.
		if (m_mapPlant == null) {
			m_mapPlant = new FarmGrid[m_mapWidth, m_mapLength];

			for(int x=0; x<m_mapWidth; ++x){
				for(int y=0; y<m_mapLength; ++y){
					m_mapPlant[x, y] = new FarmGrid();

					if(farmUnlockID >= mapGrow[x, y]){
						m_mapPlant[x, y].plantId = -1;
						m_mapPlant[x, y].plantObj = null;
						
						Vector3 groundPos = new Vector3(m_posOffset.x + x*m_gridSize, m_groundHeight, m_posOffset.z + y*m_gridSize);
						m_mapPlant[x, y].groundObj = Instantiate(m_groundPrefab, groundPos, m_groundPrefab.transform.rotation) as GameObject;
					}
					else{
						m_mapPlant[x, y].plantId = -2;
						m_mapPlant[x, y].plantObj = null;
						m_mapPlant[x, y].groundObj = null;
					}
				}
			}
		}

		// Tutorial: every unlocked cell gets plant 1, already ripe and pickable. The map is saved,
		// and control stays off until a tutorial event re-enables it.
		if(MainMenuSystem.m_isEnergyTutorial){
			for(int x=0; x<m_mapWidth; ++x){
				for(int y=0; y<m_mapLength; ++y){
					if(m_mapPlant[x, y].plantId != -2){
						int plantID = 1;	//tutorial plant
						
						m_mapPlant[x, y].plantId = plantID;
						
						Vector3 plantPos = new Vector3(m_posOffset.x + x*m_gridSize, m_groundHeight, m_posOffset.z + y*m_gridSize);
						GameObject newPlantObj = m_plantData[plantID].prefabObj;
						m_mapPlant[x, y].plantObj = Instantiate(newPlantObj, plantPos, newPlantObj.transform.rotation) as GameObject;
						EventManager.SendObjectEvent(m_mapPlant[x, y].plantObj, "PlayIdleAnim", this.gameObject, true, string.Empty);
						
						m_mapPlant[x, y].ablePick = true;
					}
				}
			}

			m_lastPlantTime = System.DateTime.Now;
			SaveFarmMap();
			m_enableControl = false;
		}
		else{
			// The saved string reads width;length;lastPlantTime; followed by plantId;plantTime;
			// for each cell in x-major order. Reading of the cells therefore starts at field 3,
			// and each cell uses two fields.
			if(SaveSlot.instance.HasKey(SaveSlot.savetype.FARM_MAP.ToString())){
				string[] mapData = ((string)SaveSlot.instance.GetData(SaveSlot.savetype.FARM_MAP)).Split(';');
				int mapWidthSaved = int.Parse(mapData[0]);
				int mapLengthSaved = int.Parse(mapData[1]);
				int readIndex = 3;

				int totalPlant = 0;

				for(int x=0; x<mapWidthSaved; ++x){
					for(int y=0; y<mapLengthSaved; ++y){
						int plantID = int.Parse(mapData[readIndex]);
						
						if(plantID > -1){
							// A saved plant is restored only onto a cell that is currently empty,
							// so a cell that is now locked (-2) ignores its saved plant.
							if(m_mapPlant[x, y].plantId == -1){
								m_mapPlant[x, y].plantId = plantID;
								
								Vector3 plantPos = new Vector3(m_posOffset.x + x*m_gridSize, m_groundHeight, m_posOffset.z + y*m_gridSize);
								GameObject newPlantObj = m_plantData[plantID].prefabObj;
								m_mapPlant[x, y].plantObj = Instantiate(newPlantObj, plantPos, newPlantObj.transform.rotation) as GameObject;
								m_mapPlant[x, y].plantTime = System.DateTime.Parse(mapData[readIndex+1]);
								
								// Every restored plant starts unripe; the UpdateFarmPlant(true)
								// call below ripens those whose time has passed, without playing
								// sounds or spawning effects.
								m_mapPlant[x, y].plantObj.transform.localScale = m_unripeScale;
								m_mapPlant[x, y].ablePick = false;

								totalPlant += 1;
							}
						}
						
						readIndex += 2;
					}
				}
				
				m_lastPlantTime = System.DateTime.Parse(mapData[2]);
				
				UpdateFarmPlant(true);
			}
			else{
				// With no save yet, the auto-grow clock starts now and an initial save is written.
				m_lastPlantTime = System.DateTime.Now;
				SaveFarmMap();
			}
		}

		m_textHour = ConversationTextMapping.GetText("TimeHour");
		m_textMinute = ConversationTextMapping.GetText("TimeMinute");
		m_textSecond = ConversationTextMapping.GetText("TimeSecond");

		// Hides the plant timer and sends the notification event with false at startup.
		EventManager.Broadcast("ActivatePlantTimer", this.gameObject, false, "");
		EventManager.Broadcast("EnergyFarmLocalNofification", null, false, "");

		// These listeners are removed again in OnDestroy.
		EventManager.AddEventListener(this.gameObject, "OnPlantDrag", EventOnPlantDrag);
		EventManager.AddEventListener(this.gameObject, "EnergyBookPanelStart", EventEnergyBookPanelStart);
		EventManager.AddEventListener(this.gameObject, "DestroyEnergyTutorial04", EventDestroyEnergyTutorial04);
		EventManager.AddEventListener(this.gameObject, "DestroyEnergyTutorial05", EventDestroyEnergyTutorial05);
		EventManager.AddEventListener(this.gameObject, "EnergyTutorialEnd", EventEnergyTutorialEnd);
		EventManager.AddEventListener(this.gameObject, "EnergyBookLocker", EventEnergyBookLocker);
	}

	void OnDestroy(){
		for(int x=0; x<m_mapWidth; ++x){
			for(int y=0; y<m_mapLength; ++y){
				if(m_mapPlant[x, y].groundObj != null){
					Destroy(m_mapPlant[x, y].groundObj);
				}

				if(m_mapPlant[x, y].plantObj != null){
					Destroy(m_mapPlant[x, y].plantObj);
				}
			}
		}

		if(m_currDragObj != null){
			Destroy(m_currDragObj);
		}

		EventManager.RemoveEventListener(this.gameObject, "OnPlantDrag", EventOnPlantDrag);
		EventManager.RemoveEventListener(this.gameObject, "EnergyBookPanelStart", EventEnergyBookPanelStart);
		EventManager.RemoveEventListener(this.gameObject, "DestroyEnergyTutorial04", EventDestroyEnergyTutorial04);
		EventManager.RemoveEventListener(this.gameObject, "DestroyEnergyTutorial05", EventDestroyEnergyTutorial05);
		EventManager.RemoveEventListener(this.gameObject, "EnergyTutorialEnd", EventEnergyTutorialEnd);
		EventManager.RemoveEventListener(this.gameObject, "EnergyBookLocker", EventEnergyBookLocker);

		// Takes the longest remaining time among player-planted cells (id > 0), the same way
		// GetFarmEnergyFullSecond does. For example, plants with 120 and 300 seconds left give
		// 300, while ripe plants give zero or a negative value and add nothing.
		int farmEnergyFullSec = 0;

		foreach(FarmGrid grid in m_mapPlant){
			if(grid.plantId > 0){
				int timePassed = (int)(new System.TimeSpan((System.DateTime.Now - grid.plantTime).Ticks).TotalSeconds * GlobalValue.growSpeedMultiply);
				int timeLeft = m_plantData[grid.plantId].plantTaketime - timePassed;

				if(farmEnergyFullSec < timeLeft){
					farmEnergyFullSec = timeLeft;
				}
			}
		}

		if(farmEnergyFullSec > 0){
			System.DateTime triggerTime = System.DateTime.Now.AddSeconds(farmEnergyFullSec);
			EventManager.Broadcast("EnergyFarmLocalNofification", null, true, "", new object[]{triggerTime});
		}
	}

	/// <summary>
	/// paramString carries the plant index. The event is ignored while a drag is already running or
	/// when the index is out of range; otherwise a full-scale preview object is spawned, and
	/// UpdateControl moves it with the touch.
	/// </summary>
	bool EventOnPlantDrag(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX){
		if(m_currDragPlantId == -1){
			int plantID = int.Parse(paramString);

			if(plantID >= 0 && plantID < m_plantData.Length){
				m_currDragPlantId = plantID;
				m_currDragObj = Instantiate(m_plantData[plantID].prefabObj) as GameObject;
				m_currDragObj.transform.localScale = Vector3.one;

				EventManager.SendObjectEvent(this.gameObject, "AudioUI_EnergyPick", this.gameObject, true, string.Empty);
			}
		}

		return true;
	}

	/// <summary>
	/// Plant unlock IDs are one-based, so m_plantData index i is checked as ID i+1 and disabled
	/// through the "DisablePlant" event with that ID.
	/// </summary>
	bool EventEnergyBookPanelStart(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX){
		for(int i=0; i<m_plantData.Length; ++i){
			if(PlantUnlockInfoManager.instance.IsPlantUnlocked(i+1) == false){
				EventManager.Broadcast("DisablePlant"+(i+1), this.gameObject, true, string.Empty);
			}
		}

		return true;
	}

	bool EventDestroyEnergyTutorial04(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX){
		m_enableControl = true;
		
		return true;
	}

	/// <summary>
	/// Sends LockEnergyBookPlant with false and LockEnergyBookBack with true.
	/// </summary>
	bool EventDestroyEnergyTutorial05(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX){
		EventManager.Broadcast("LockEnergyBookPlant", this.gameObject, false, "");
		EventManager.Broadcast("LockEnergyBookBack", this.gameObject, true, "");
		return true;
	}

	bool EventEnergyTutorialEnd(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX){
		m_enableControl = true;
		return true;
	}

	bool EventEnergyBookLocker(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX){
		// A true paramBool disables touch control, and false enables it.
		m_enableControl = !paramBool;
		return true;
	}

	/// <summary>
	/// Writes the header and then each cell in the same x-major order that Start reads back,
	/// including cells that are locked or empty.
	/// </summary>
	void SaveFarmMap(){
		string data = m_mapWidth+";"+m_mapLength+";"+m_lastPlantTime.ToString()+";";

		for(int x=0; x<m_mapWidth; ++x){
			for(int y=0; y<m_mapLength; ++y){
				data += m_mapPlant[x, y].plantId.ToString()+";";
				data += m_mapPlant[x, y].plantTime.ToString()+";";
			}
		}

		SaveSlot.instance.SaveData(SaveSlot.savetype.FARM_MAP, data);
	}

	/// <summary>
	/// When firstEnter is true, the growth sound and the grow-up effect instance are skipped, as on
	/// loading a save; the PlayGrowUpEffect event is still sent.
	/// </summary>
	void UpdateFarmPlant(bool firstEnter = false){
		bool shouldSaveData = false;

		for(int x=0; x<m_mapWidth; ++x){
			for(int y=0; y<m_mapLength; ++y){
				// Only occupied cells that are not yet ripe are checked; locked (-2) and empty
				// (-1) cells are skipped.
				if(m_mapPlant[x, y].plantId >= 0 && m_mapPlant[x, y].ablePick == false){
					int timePassed = (int)(new System.TimeSpan((System.DateTime.Now - m_mapPlant[x, y].plantTime).Ticks).TotalSeconds * GlobalValue.growSpeedMultiply);

					// Ripening restores full scale from m_unripeScale and marks the cell pickable.
					if(timePassed >= m_plantData[m_mapPlant[x, y].plantId].plantTaketime){
						m_mapPlant[x, y].ablePick = true;
						m_mapPlant[x, y].plantObj.transform.localScale = Vector3.one;
						EventManager.SendObjectEvent(m_mapPlant[x, y].plantObj, "PlayIdleAnim", this.gameObject, true, string.Empty);
						EventManager.SendObjectEvent(m_mapPlant[x, y].plantObj, "PlayGrowUpEffect", this.gameObject, true, string.Empty);

						if(firstEnter == false){
							EventManager.SendObjectEvent(this.gameObject, "AudioUI_EnergyGrowth", this.gameObject, true, string.Empty);
							Instantiate(m_effectGrowUp, m_mapPlant[x, y].plantObj.transform.position, m_effectGrowUp.transform.rotation);
						}

						shouldSaveData = true;
					}
					else if(timePassed < 0){
						Destroy(m_mapPlant[x, y].plantObj);
						m_mapPlant[x, y].plantObj = null;
						m_mapPlant[x, y].plantId = -1;
						m_mapPlant[x, y].ablePick = false;
					}
				}
			}
		}

		// Example: with m_autoGrowTime 300, a multiplier of 1 and 700 seconds since
		// m_lastPlantTime, growCount is 2. Because the clock is then reset to now, the remaining
		// 100 seconds are dropped.
		if(MainMenuSystem.m_isEnergyTutorial == false && m_autoGrowTime > 0){
			System.TimeSpan passTs = new System.TimeSpan((System.DateTime.Now - m_lastPlantTime).Ticks);
			int passSec = (int)(passTs.TotalSeconds * GlobalValue.growSpeedMultiply);
			int growCount = passSec / m_autoGrowTime;
			
			if(growCount > 0){
				List<iVector2> available = new List<iVector2>();

				m_lastPlantTime = System.DateTime.Now;
				
				for(int x=0; x<m_mapWidth; ++x){
					for(int y=0; y<m_mapLength; ++y){
						if(m_mapPlant[x, y].plantId == -1){
							available.Add(new iVector2(x, y));
						}
					}
				}
				
				// Each spawn removes its cell from the available list, so no cell is filled twice;
				// once the list is empty, any remaining count is discarded.
				for(; growCount>0; --growCount){
					if(available.Count > 0){
						int randIndex = Random.Range(0, available.Count);
						int x = available[randIndex].x;
						int y = available[randIndex].y;
						
						m_mapPlant[x, y].plantId = 0;		//0 is auto grow
						
						Vector3 plantPos = new Vector3(m_posOffset.x + x*m_gridSize, m_groundHeight, m_posOffset.z + y*m_gridSize);
						GameObject newPlantObj = m_plantData[0].prefabObj;
						m_mapPlant[x, y].plantObj = Instantiate(newPlantObj, plantPos, newPlantObj.transform.rotation) as GameObject;
						
						// Auto-grown plants can be picked at once and never pass through the
						// ripening step.
						m_mapPlant[x, y].ablePick = true;
						m_mapPlant[x, y].plantTime = System.DateTime.Now;
						
						EventManager.SendObjectEvent(m_mapPlant[x, y].plantObj, "PlayIdleAnim", this.gameObject, true, string.Empty);

						if(firstEnter == false){
							EventManager.SendObjectEvent(this.gameObject, "AudioUI_EnergyGrowth", this.gameObject, true, string.Empty);
						}
						
						available.RemoveAt(randIndex);
					}
					else{
						break;
					}
				}

				shouldSaveData = true;
			}
		}

		if(shouldSaveData){
			SaveFarmMap();
		}
	}

	/// <summary>
	/// Only touch 0 is handled. hitFound stays false when control is off or no touch exists, and in
	/// that case any drag is cancelled at the end.
	/// </summary>
	void UpdateControl(){
		bool hitFound = false;

		if(m_enableControl){
			if(DORTARENControl.touches.ContainsKey(0)){
				hitFound = true;

				DORTARENTouch touch = DORTARENControl.touches[0];

				// A horizontal plane at ground height turns the screen touch into a world point,
				// even where no collider exists.
				Plane dragPlane = new Plane(new Vector3(0.0f, 1.0f, 0.0f), new Vector3(0.0f, m_groundHeight, 0.0f));
				GameObject cameraObj = GameObject.FindGameObjectWithTag("MainCamera");
				Ray dragRay = cameraObj.camera.ScreenPointToRay(new Vector3(touch.position.x, touch.position.y, 0.0f));
				float dragSendLength = 0.0f;
				Vector3 touchWorldPos = Vector3.zero;
				int gridX = -1;
				int gridY = -1;
				
				if(dragPlane.Raycast(dragRay, out dragSendLength)){
					touchWorldPos = dragRay.GetPoint(dragSendLength);
					
					// Each cell is a square centred on its position, so the accepted area extends
					// half a cell beyond the outermost centres.
					if(touchWorldPos.x > (m_posOffset.x - m_gridSize/2.0f) && touchWorldPos.x < (m_posOffset.x + m_mapWidth*m_gridSize - m_gridSize/2.0f) 
						&& touchWorldPos.z > (m_posOffset.z - m_gridSize/2.0f) && touchWorldPos.z < (m_posOffset.z + m_mapLength*m_gridSize - m_gridSize/2.0f)){
						// Example: gridSize 15 and offset x -22.5 give, for a touch at x = 10,
						// (22.5 + 10 + 7.5) / 15 = 2.67, which truncates to column 2 (x from 0 to
						// 15).
						gridX = (int)((-m_posOffset.x + touchWorldPos.x + m_gridSize/2.0f) / m_gridSize);
						gridY = (int)((-m_posOffset.z + touchWorldPos.z + m_gridSize/2.0f) / m_gridSize);
					}
				}

				if(m_currDragPlantId == -1){
					if(touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary){
						// plantId > -1 means the cell holds a plant, which excludes both locked
						// and empty cells.
						if(gridX != -1 && gridY != -1 && m_mapPlant[gridX, gridY].plantId > -1){
							if(m_mapPlant[gridX, gridY].ablePick){
								EnergyManager.AddCurrEnergy(m_plantData[m_mapPlant[gridX, gridY].plantId].energyAmount);
								APAnalytics.LogGetEnergyWisp(m_plantData[m_mapPlant[gridX, gridY].plantId].energyAmount.ToString());


								Vector3 energyAddWorldPos = m_mapPlant[gridX, gridY].plantObj.transform.position;
								// The plant's world position goes through viewport space to reach
								// the UI camera's world space, so the energy animation starts over
								// the plant.
								Camera mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
								Camera uiCamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
								Vector3 energyAddViewportPos = mainCamera.WorldToViewportPoint(energyAddWorldPos);
								energyAddViewportPos.z = 0.0f;
								Vector3 energyAddUIWorldPos = uiCamera.ViewportToWorldPoint(energyAddViewportPos);

								int energyAmount = (int)(m_plantData[m_mapPlant[gridX, gridY].plantId].energyAmount);
								EventManager.Broadcast("SetEnergyAddAnim", this.gameObject, true, energyAmount.ToString(), new object[]{energyAddUIWorldPos});
								EventManager.Broadcast("AudioUI_EnergyFill", this.gameObject, true, string.Empty);
								EventManager.Broadcast("AudioUI_EnergyFly", this.gameObject, true, string.Empty);

								if(m_effectPickup != null){
									Instantiate(m_effectPickup, m_mapPlant[gridX, gridY].plantObj.transform.position, m_effectPickup.transform.rotation);
								}

								// The cell is emptied and saved before the timer is hidden;
								// picking does not depend on the touch phase, so a held touch
								// picks every ripe plant it moves over.
								m_mapPlant[gridX, gridY].plantId = -1;
								Destroy(m_mapPlant[gridX, gridY].plantObj);
								m_mapPlant[gridX, gridY].plantObj = null;
								m_mapPlant[gridX, gridY].ablePick = false;
								
								SaveFarmMap();

								EventManager.Broadcast("ActivatePlantTimer", this.gameObject, false, "");

								if(MainMenuSystem.m_isEnergyTutorial){
									bool allPlantPicked = true;
									// The break only leaves the inner loop; the outer condition
									// stops scanning once a plant has been found.
									for(int x=0; x<m_mapWidth&&allPlantPicked; ++x){
										for(int y=0; y<m_mapLength; ++y){
											if(m_mapPlant[x, y].plantId > -1){
												allPlantPicked = false;
												break;
											}
										}
									}

									if(allPlantPicked){
										EventManager.Broadcast("StartEnergyTutorial4", this.gameObject, true, string.Empty);
									}
								}
							}
							else{
								//timer
								Vector3 timerPos = m_mapPlant[gridX, gridY].plantObj.transform.position;
								
								if(timerPos.x < -m_timerObjLimitX){
									timerPos.x = -m_timerObjLimitX;
								}
								else if(timerPos.x > m_timerObjLimitX){
									timerPos.x = m_timerObjLimitX;
								}

								m_plantTimerObj.transform.position = timerPos;
								
								int timePassed = (int)(new System.TimeSpan((System.DateTime.Now - m_mapPlant[gridX, gridY].plantTime).Ticks).TotalSeconds * GlobalValue.growSpeedMultiply);
								int timeLeft = m_plantData[m_mapPlant[gridX, gridY].plantId].plantTaketime - timePassed;

								// Falls back to short unit labels when localisation returned empty
								// text.
								if(m_textHour == string.Empty){
									m_textHour = "hr";
								}
								
								if(m_textMinute == string.Empty){
									m_textMinute = "min";
								}
								
								if(m_textSecond == string.Empty){
									m_textSecond = "sec";
								}

								string labelText = string.Empty;
								
								// Example: 3725 seconds shows "1hr 02min", 125 shows "2min 05sec"
								// and 45 shows "45sec" when the fallback labels are used.
								if(timeLeft >= 3600){
									int labelHour = timeLeft / 3600;
									int labelMinute = (timeLeft % 3600) / 60;
									labelText = string.Format("{0:0}{2} {1:00}{3}", labelHour, labelMinute, m_textHour, m_textMinute);
								}
								else if(timeLeft >= 60){
									int labelMinute = timeLeft / 60;
									int labelSecond = timeLeft % 60;
									labelText = string.Format("{0:0}{2} {1:00}{3}", labelMinute, labelSecond, m_textMinute, m_textSecond);
								}
								else{
									labelText = string.Format("{0:0}{1}", timeLeft, m_textSecond);
								}
								
								EventManager.Broadcast("ActivatePlantTimer", this.gameObject, true, "");
								EventManager.Broadcast("SetPlantTimerLabel", this.gameObject, true, labelText);
							}
						}
						else{
							EventManager.Broadcast("ActivatePlantTimer", this.gameObject, false, "");
						}
					}
					else if(touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended){
						EventManager.Broadcast("ActivatePlantTimer", this.gameObject, false, "");
					}
				}
				else{
					// While dragging, the preview sits on any Ground-layer hit within 100 units;
					// otherwise it sits on the plane point, which stays at zero if the plane was
					// missed.
					RaycastHit groundHit;
					if(Physics.Raycast(dragRay, out groundHit, 100.0f, 1 << LayerMask.NameToLayer("Ground"))){
						m_currDragObj.transform.position = groundHit.point;
					}
					else{
						m_currDragObj.transform.position = touchWorldPos;
					}

					// Dropping onto an empty cell clones the preview at the cell centre. Outside
					// the tutorial the drag keeps going, so passing over more empty cells plants
					// them too.
					if(gridX != -1 && gridY != -1 && m_mapPlant[gridX, gridY].plantId == -1){
						Vector3 plantPos = new Vector3(m_posOffset.x + gridX*m_gridSize, m_groundHeight, m_posOffset.z + gridY*m_gridSize);
						m_mapPlant[gridX, gridY].plantObj = Instantiate(m_currDragObj, plantPos, m_currDragObj.transform.rotation) as GameObject;
						m_mapPlant[gridX, gridY].plantObj.transform.localScale = m_unripeScale;
						m_mapPlant[gridX, gridY].plantId = m_currDragPlantId;
						m_mapPlant[gridX, gridY].plantTime = System.DateTime.Now;
						m_mapPlant[gridX, gridY].ablePick = false;
						
						SaveFarmMap();

						APAnalytics.LogPlantEnergyWisp(m_plantData[m_mapPlant[gridX, gridY].plantId].energyAmount.ToString());

						EventManager.SendObjectEvent(this.gameObject, "AudioUI_EnergyPlace", this.gameObject, true, string.Empty);


						//tutorial seq
						if(MainMenuSystem.m_isEnergyTutorial){
							EventManager.Broadcast("StartEnergyTutorial5", this.gameObject, true, string.Empty);


							//lock energy book plant
							EventManager.Broadcast("LockEnergyBookPlant", this.gameObject, true, string.Empty);
							
							//lock back btn for next step
							EventManager.Broadcast("LockEnergyBookBack", this.gameObject, true, string.Empty);

							m_enableControl = false;

							Destroy(m_currDragObj);
							m_currDragObj = null;
							m_currDragPlantId = -1;
						}
					}

					if(touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended){
						Destroy(m_currDragObj);
						m_currDragObj = null;
						m_currDragPlantId = -1;
					}
				}
			}
		}

		if(hitFound == false){
			if(m_currDragPlantId != -1){
				m_currDragPlantId = -1;
				Destroy(m_currDragObj);
				m_currDragObj = null;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		UpdateControl();
		UpdateFarmPlant();
	}

	/// <summary>
	/// On pause, a notification is scheduled for when the slowest planted cell is ready; on resume,
	/// the event is sent with false and no time.
	/// </summary>
	void OnApplicationPause(bool pauseStatus){
		if(pauseStatus){
			int farmEnergyFullSec = GetFarmEnergyFullSecond();
			
			if(farmEnergyFullSec > 0){
				System.DateTime triggerTime = System.DateTime.Now.AddSeconds(farmEnergyFullSec);
				EventManager.Broadcast("EnergyFarmLocalNofification", null, pauseStatus, string.Empty, new object[]{triggerTime});
			}
		}
		else{
			EventManager.Broadcast("EnergyFarmLocalNofification", null, pauseStatus, string.Empty);
		}
	}

	/// <summary>
	/// Returns the largest remaining growth time among player-planted cells (id &gt; 0), or 0 when
	/// none is still growing; auto-grown plants are excluded because they are ripe from the start.
	/// </summary>
	int GetFarmEnergyFullSecond(){
		int farmEnergyFullSec = 0;
		
		foreach(FarmGrid grid in m_mapPlant){
			if(grid.plantId > 0){
				int timePassed = (int)(new System.TimeSpan((System.DateTime.Now - grid.plantTime).Ticks).TotalSeconds * GlobalValue.growSpeedMultiply);
				int timeLeft = m_plantData[grid.plantId].plantTaketime - timePassed;
				
				if(farmEnergyFullSec < timeLeft){
					farmEnergyFullSec = timeLeft;
				}
			}
		}

		return farmEnergyFullSec;
	}
}
