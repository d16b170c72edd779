using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Telmeno;

/// <summary>
/// Keeps the local save slot in step with the account the server gives: moves data saved offline
/// into the account's slot, and merges the records downloaded at login into the slot. The one
/// instance lives on its own object that survives scene loads; it is made on first use.
/// </summary>
public class AccMgr : MonoBehaviour
{
	private static AccMgr m_instance = null;

	public static AccMgr instance
	{
		get
		{
			if (m_instance == null)
			{
				GameObject go = new GameObject("AccMgr");
				DontDestroyOnLoad(go);
				m_instance = go.AddComponent<AccMgr>();
			}
			return m_instance;
		}
	}

	void Awake()
	{
		if (m_instance == null)
		{
			m_instance = this;
		}
	}

	/// <summary>
	/// Copies the offline slot to the account's slot and makes that slot current.
	/// </summary>
	public void SyncOfflineSaveDataToNewSlot(string account)
	{
		SaveSlot.instance.CopySlot(SaveSlot.OffLineSlot, account);
		SaveSlot.instance.SetCurrSlot(account);
	}

	/// <summary>
	/// With true, merges ServerSessionMgr.AllLevelData and ChapterUnlockData into the current slot:
	/// each level keeps the higher of the local and the server's score, stars, EXP and cup, and an
	/// unlock key the slot lacks takes the server's value. Then "SyncDataFinish" is broadcast.
	/// </summary>
	public void SetSyncData(bool sync)
	{
		if (!sync)
			return;

		foreach (KeyValuePair<string, object> level in ServerSessionMgr.AllLevelData)
		{
			IDictionary record = level.Value as IDictionary;
			if (record == null)
				continue;
			KeepHigher(SaveSlot.savetype.HIGH_SCORE, level.Key, record, "score");
			KeepHigher(SaveSlot.savetype.STARFOUND, level.Key, record, "star");
			KeepHigher(SaveSlot.savetype.EXP, level.Key, record, "exp");
			KeepHigher(SaveSlot.savetype.CHALLENGE_GRADE, level.Key, record, "cup");
		}

		Dictionary<string, object> unlock = SaveSlot.instance.GetDataDirctionary(SaveSlot.savetype.UNLOCK);
		foreach (KeyValuePair<string, object> chapter in ServerSessionMgr.ChapterUnlockData)
		{
			if (chapter.Value != null && (unlock == null || !unlock.ContainsKey(chapter.Key)))
			{
				SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, Convert.ToInt32(chapter.Value), chapter.Key);
			}
		}

		EventManager.Broadcast("SyncDataFinish");
	}

	private void KeepHigher(SaveSlot.savetype type, string level, IDictionary record, string field)
	{
		if (!record.Contains(field) || record[field] == null)
			return;
		int server = Convert.ToInt32(record[field]);
		int local = Convert.ToInt32(SaveSlot.instance.GetData(type, level, 0));
		if (server > local)
		{
			SaveSlot.instance.SaveData(type, server, level);
		}
	}
}
