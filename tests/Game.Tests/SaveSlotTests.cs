/*
 * Tests the save slot by choosing a named slot of the single SaveSlot instance, writing through
 * SaveData or server-style JSON commands, and reading values back, some only after Restart reloads
 * prefs and calls Init. Each data type is stored as JSON under a prefs key made of the slot name
 * and the type name. The cases cover values surviving a restart, offline data moving to an
 * account's slot at login, the Save, Add, If/Then/Else and Del commands, and the mail-request
 * limits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using SaveType = SaveSlot.savetype;

namespace Game.Tests
{
	public class SaveSlotTests : GameTest
	{
		/// <summary>The one save slot, switched to this slot of the test's own prefs.</summary>
		static SaveSlot Slot(string name)
		{
			// This switches the one shared instance, so every call returns the same object, now on
			// the named slot.
			SaveSlot.instance.SetCurrSlot(name);
			return SaveSlot.instance;
		}

		/// <summary>The next start of the game: prefs read again from their file, and the slot opened.</summary>
		SaveSlot Restart()
		{
			RestartGame();
			// Init must follow RestartGame for the reloaded prefs to open the saved current slot.
			SaveSlot.instance.Init();
			return SaveSlot.instance;
		}

		[Fact]
		public void SavedDataReadsBackThroughItsJsonAfterARestart()
		{
			SaveSlot slot = Slot("10001");
			slot.SaveData(SaveType.HEART_COUNT, 4);
			slot.SaveData(SaveType.MONEY, "1500");
			slot.SaveData(SaveType.HIGH_SCORE, 1200, "Stage01-01");
			slot.SaveData(SaveType.CLEAR_TIME, 31.5f, "Stage01-01");
			slot.SaveData(SaveType.TOTAL_HIGH_SCORE, 500);
			// TOTAL_HIGH_SCORE adds rather than replaces: 500 plus 120 reads back as 620.
			slot.SaveData(SaveType.TOTAL_HIGH_SCORE, 120);
			slot.SaveData(SaveType.UNLOCK_CHAPTER_FBIDs, new ArrayList { "2001", "2002" }, "Chapter_2");
			Dictionary<string, object> purchase = new Dictionary<string, object>();
			purchase["productID"] = "gold";
			purchase["status"] = "true";
			slot.SaveData(SaveType.PURCHASE_RECORDs, purchase, "10001-1");
			// Keyed data is a JSON object per type, stored under slot name plus type name.
			Assert.Equal("{\"Stage01-01\":1200}", PlayerPrefs.GetString("10001HIGH_SCORE"));

			SaveSlot reopened = Restart();

			Assert.Equal("10001", reopened.GetCurrSlot());
			Assert.Equal(4, reopened.GetData(SaveType.HEART_COUNT));
			Assert.Equal("1500", reopened.GetData(SaveType.MONEY));
			Assert.Equal(1200, Convert.ToInt32(reopened.GetData(SaveType.HIGH_SCORE, "Stage01-01")));
			// A key never saved reads as 0.
			Assert.Equal(0, reopened.GetData(SaveType.HIGH_SCORE, "Stage01-02"));
			Assert.Equal(31.5, Convert.ToDouble(reopened.GetData(SaveType.CLEAR_TIME, "Stage01-01")));
			Assert.Equal(620, reopened.GetData(SaveType.TOTAL_HIGH_SCORE));
			Assert.True(reopened.IsUnlockKeyAlreadyHave("Chapter_2", "2002"));
			Assert.Equal(2, reopened.GetNumUnlockChapterRecords("Chapter_2"));
			Assert.Equal("gold", reopened.GetAPurchaseRecord("10001-1")["productID"]);
			// Nothing here saves IsPaidUser directly, so the test expects the purchase record with
			// status "true" to make the user paid.
			Assert.True(reopened.IsPaidUser());
			Assert.Equal(1, Convert.ToInt32(reopened.GetData(SaveType.UNLOCK, "IsPaidUser")));
		}

		[Fact]
		public void OfflineDataMovesToTheAccountsSlotAtLogin()
		{
			SaveSlot slot = Slot(SaveSlot.OffLineSlot);
			slot.SaveData(SaveType.HEART_COUNT, 3);
			slot.SaveData(SaveType.HIGH_SCORE, 800, "Stage01-01");
			slot.SaveData(SaveType.ENTERED_STORY, 1, "Stage01-01");
			slot.SaveData(SaveType.SKIPTOKEN_COUNT, 2);

			AccMgr.instance.SyncOfflineSaveDataToNewSlot("10001");
			// The sync also makes the account's slot current.
			Assert.Equal("10001", slot.GetCurrSlot());

			SaveSlot reopened = Restart();
			Assert.Equal("10001", reopened.GetCurrSlot());
			Assert.Equal(3, reopened.GetData(SaveType.HEART_COUNT));
			Assert.Equal(800, Convert.ToInt32(reopened.GetData(SaveType.HIGH_SCORE, "Stage01-01")));
			Assert.Equal(1, Convert.ToInt32(reopened.GetData(SaveType.ENTERED_STORY, "Stage01-01")));
			Assert.Equal(2, reopened.GetData(SaveType.SKIPTOKEN_COUNT));
		}

		[Fact]
		public void ServerCommandsSaveAddTestAndDelete()
		{
			SaveSlot slot = Slot("10001");
			slot.SaveData(SaveType.HEART_COUNT, 4);

			// Values are given as strings; Save sets 900, Add raises 4 hearts to 5.
			slot.RunJsonCmd(@"{""Save"":{""Type"":""HIGH_SCORE"",""Key"":""Stage01-01"",""Value_int"":""900""},""Add"":{""Type"":""HEART_COUNT"",""Value_int"":""1""}}");
			Assert.Equal(900, slot.SaveSlotGetInt(SaveType.HIGH_SCORE, "Stage01-01"));
			Assert.Equal(5, slot.SaveSlotGetInt(SaveType.HEART_COUNT, null));

			// Five hearts are not fewer than five: the Else branch runs, not the Then.
			slot.RunJsonCmd(@"{""If"":{""Type"":""HEART_COUNT"",""Operator"":""<"",""Value_int"":""5"",""Then"":{""Add"":{""Type"":""HEART_COUNT"",""Value_int"":""1""}},""Else"":{""Save"":{""Type"":""MONEY"",""Value_string"":""100""}}}}");
			Assert.Equal(5, slot.SaveSlotGetInt(SaveType.HEART_COUNT, null));
			Assert.Equal("100", slot.GetData(SaveType.MONEY));

			// The test expects the Del to take effect even though the same command holds a Save of
			// an unknown type.
			slot.RunJsonCmd(@"{""Del"":{""Type"":""HIGH_SCORE"",""Key"":""Stage01-01""},""Save"":{""Type"":""NO_SUCH_TYPE"",""Value_int"":""7""}}");
			Assert.Equal(0, slot.SaveSlotGetInt(SaveType.HIGH_SCORE, "Stage01-01"));
			Assert.Equal("{}", PlayerPrefs.GetString("10001HIGH_SCORE"));
		}

		[Fact]
		public void MailCommandsKeepToTheLimitsAndANewGiftReplacesTheOldest()
		{
			SaveSlot slot = Slot("10001");
			// One gift and one friend request at most.
			FBMgr.instance.m_FbReqLimit = 1;
			FBMgr.instance.m_GiftReqLimit = 1;
			slot.RunJsonCmd(Mail("101", "2", "2014-01-01 10:00:00"));
			slot.RunJsonCmd(Mail("102", "2", "2014-01-02 10:00:00"));
			slot.RunJsonCmd(Mail("201", "1", "2014-01-03 10:00:00"));
			slot.RunJsonCmd(Mail("202", "1", "2014-01-04 10:00:00"));

			// As the assertions expect, lettertype 2 counts as a gift, so 102 replaces the older
			// 101; lettertype 1 counts as a request, so 202 is dropped and 201 stays.
			Assert.Equal(new[] { "102", "201" }, new List<string>(slot.GetFBreqs().Keys).ToArray());
			Assert.Equal(1, slot.GetGiftReqCount());
			Assert.Equal(1, slot.GetFBReqCount());

			// A request already kept is saved over even at the limit.
			slot.RunJsonCmd(Mail("201", "1", "2014-01-05 10:00:00"));
			Assert.Equal("2014-01-05 10:00:00", ((Dictionary<string, object>)slot.GetFBreqs()["201"])["created_time"]);
		}

		static string Mail(string key, string letterType, string created)
		{
			// The data field is itself a JSON string holding lettertype, so its quotes are escaped
			// inside the outer JSON.
			return @"{""Save"":{""Type"":""FB_REQ"",""Key"":""" + key + @""",""Value_object"":{""data"":""{\""lettertype\"":\""" + letterType + @"\""}"",""created_time"":""" + created + @"""}}}";
		}
	}
}
