/*
 * Plain data record linking a plant ID to a time value and an unlock level.
 */
using UnityEngine;

public class PlantUnlockInfo 
{ 
	public int PlantID;  
	public int PlantTime;  
	public int UnlockLevel;
} 
