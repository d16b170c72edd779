using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Reply to UAnnouncement, id 910103. Field 1 lists the announcements, each with "id", "type",
/// "title" and "content".
/// </summary>
public class DAnnouncement:DMessageBase
{
	public DAnnouncement():base(920103)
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
