/*
 * Keeps one shared list of server entries and adds an entry only when its serverID is not already
 * present.
 */
using UnityEngine;
using System.Collections.Generic;
public class ServerInfo {
	public string serverID;
	public string serverName;
	public string serverURL;
}
public class ServerInfoList
{
	private static List<ServerInfo> infos = new List<ServerInfo>();
	public static List<ServerInfo> GetServerInfoList()
	{
		// Returns the shared list itself, so callers can change it without going through AddTo.
		return infos;
	}
	public static  void AddTo(ServerInfo _newInfo)
	{
		// Linear scan by serverID. If the ID is a duplicate, the existing entry stays and the new
		// one is dropped.
		bool isSame = false;
		foreach(ServerInfo info in infos)
		{
			if(info.serverID==_newInfo.serverID)
			{
				isSame = true;
				break;
			}
		}
		if(!isSame)
		{
			infos.Add(_newInfo);
		}
	}
}
