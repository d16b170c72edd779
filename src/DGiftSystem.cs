using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Reply to UGiftSystem, id 910102. Field 1 lists the gifts waiting for the player, each a
/// dictionary whose "json" entry is a SaveSlot JSON command.
/// </summary>
public class DGiftSystem:DMessageBase
{
	public DGiftSystem():base(920102)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
	public ArrayList m_Data
	{
		get { return GetArrayList(1, data);}
	}
}
