using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Reply to UAllFriendLevelRequest, id 910302. Field 1 lists the friends who play, each with
/// "fb_id" and "stage_level", the level the friend has reached.
/// </summary>
public class DAllFriendLevelResponse:DMessageBase
{
	public DAllFriendLevelResponse():base(920302)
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
