/*
 * Tests the purchase flow by broadcasting StartPurchase after BootWithStore has reached the main
 * menu with the store ready, then checking the events logged into the shared heard list, the save
 * slot's purchase records, the paid-user flag, coin totals and the coin table's rows. Each test
 * must call BootWithStore first, since heard is null until then. The cases cover an unpaid answer,
 * a paid purchase, several gold packs in a row, a purchase asked while offline, a paid purchase
 * cut off before verifying and later restored, and a restored record the server keeps refusing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Prime31;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class PurchaseTests : GameTest
	{
		/// <summary>
		/// GoldItem is the item id sent with StartPurchase; GoldSku is the product id that events
		/// and purchase records carry for it, as in "PurchaseGoldSuccess:False:" + GoldSku.
		/// </summary>
		const string GoldItem = "gold_purchase_01";
		const string GoldSku = "com.garrelin.ap.googleplay.gold_purchase_01";

		/// <summary>
		/// Null until BootWithStore assigns it, so Heard throws if called earlier.
		/// </summary>
		List<string> heard;

		/// <summary>
		/// Boots the start's scene to the main menu, with the store connected and the session
		/// playing, and notes the purchase events from then on as "event:paramBool:paramString".
		/// </summary>
		void BootWithStore()
		{
			MenuScene.BootToMainMenu();
			// Fails the test if the store is not ready within 30 frames.
			Assert.True(EngineLoop.RunUntil(() => PurchaseManagerSwitch.IsReady(), 30));

			// Logging starts only after the boot, so events raised during boot are never in heard.
			heard = UIKit.Log(null, "SetTicketID", "GooglePlayPurchaseFailed", "PurchaseSuccess", "PurchaseGoldSuccess", "UI_Buy", "RequestDialogOK");
		}

		bool Heard(string prefix)
		{
			// Prefix match, so "SetTicketID:True:" matches whatever ticket id follows.
			return heard.Exists(h => h.StartsWith(prefix));
		}

		[Fact]
		public void GooglePurchaseComesBackUnpaid()
		{
			BootWithStore();

			EventManager.Broadcast("StartPurchase", null, true, GoldItem);
			// Buying is already true as Broadcast returns, so the purchase starts within the
			// broadcast itself.
			Assert.True(PurchaseManager.IsBuying());
			Assert.True(EngineLoop.RunUntil(() => !PurchaseManager.IsBuying(), 60));
			// A few more frames let events raised after buying ends reach heard.
			EngineLoop.Run(5);

			// The server gave a ticket, the store answered unpaid, and nothing was delivered.
			Assert.True(Heard("SetTicketID:True:"));
			Assert.True(Heard("GooglePlayPurchaseFailed"));
			Assert.False(Heard("PurchaseGoldSuccess"));
			Assert.False(Heard("UI_Buy"));
			Assert.Empty(SaveSlot.instance.GetPurchaseRecords());
			Assert.False(SaveSlot.instance.IsPaidUser());
		}

		[Fact]
		public void PaidGooglePurchaseIsConsumedVerifiedAndDelivered()
		{
			BootWithStore();
			// Marked paid before StartPurchase, so the store's answer for this SKU is paid.
			GoogleIAB.StandInMarkPaid(GoldSku);

			EventManager.Broadcast("StartPurchase", null, true, GoldItem);
			Assert.True(EngineLoop.RunUntil(() => !PurchaseManager.IsBuying(), 60));
			EngineLoop.Run(5);

			// Exact match: the event's string parameter is empty.
			Assert.Contains("PurchaseSuccess:True:", heard);
			Assert.Contains("PurchaseGoldSuccess:False:" + GoldSku, heard);
			Assert.True(Heard("UI_Buy"));
			// Assert.Single fails unless there is exactly one record; a Value that is not a
			// dictionary leaves record null.
			Dictionary<string, object> record = Assert.Single(SaveSlot.instance.GetPurchaseRecords()).Value as Dictionary<string, object>;
			Assert.Equal(GoldSku, record["productID"]);
			Assert.Equal("true", record["status"]);
			Assert.Equal(1, SaveSlot.instance.SaveSlotGetInt(SaveSlot.savetype.UNLOCK, "IsPaidUser"));
		}

		[Fact]
		public void PaidGoldPacksAddTheirCoinsToTheLogAndAnUnpaidOneAddsNone()
		{
			BootWithStore();
			string coins = MoneyMgr.Get();
			GoogleIAB.StandInMarkPaid(GoldSku);
			GoogleIAB.StandInMarkPaid("com.garrelin.ap.googleplay.gold_purchase_05");

			// gold_purchase_02 is left unpaid.
			foreach (string item in new[] { "gold_purchase_02", GoldItem, "gold_purchase_05" })
			{
				EventManager.Broadcast("StartPurchase", null, true, item);
				Assert.True(EngineLoop.RunUntil(() => !PurchaseManager.IsBuying(), 60));
			}

			// Gold_purchase_02 is unpaid and adds nothing; e.g. from 500 coins the total must read
			// "131500".
			Assert.Equal((int.Parse(coins) + 1000 + 130000).ToString(), MoneyMgr.Get());
			// Selects coin_change from the coin table where acc equals this account and type
			// equals "PURCHASE".
			ArrayList rows = DatabaseManager.db.SelectWhere(DatabaseManager.table_coin, new[] { "coin_change" }, new[] { "acc", "type" }, new[] { "=", "=" }, new[] { ServerSessionMgr.m_sAccount, "PURCHASE" });
			// Order-sensitive: the row for gold_purchase_01 must come before the one for
			// gold_purchase_05.
			Assert.Equal(new object[] { "1000", "130000" }, rows.Cast<Dictionary<string, object>>().Select(r => r["coin_change"]));
		}

		[Fact]
		public void PurchaseAskedWhileServerIsAwayResumesAfterRetry()
		{
			BootWithStore();
			ServerSessionMgr.SetNetworkErrorState();
			// One frame lets the forced state take effect before it is read.
			EngineLoop.Frame();
			Assert.Equal(ServerSessionMgr.ServerSessionState.NETWORK_ERROR, ServerSessionMgr.GetCurrState());

			EventManager.Broadcast("StartPurchase", null, true, GoldItem);
			// While offline the purchase does not start; a dialog is put up instead.
			Assert.False(PurchaseManager.IsBuying());
			Assert.True(DialogSystem.AnyDialogExist());
			EngineLoop.Run(5);
			Assert.False(Heard("SetTicketID"));

			// The retry dialog's yes logs in again and starts the purchase asked for.
			EventManager.Broadcast("DialogYesNo-Yes", null);
			// Not marked paid, so after the re-login the store answers unpaid; 300 frames cover
			// login plus purchase.
			Assert.True(EngineLoop.RunUntil(() => Heard("GooglePlayPurchaseFailed"), 300));
			Assert.Equal(ServerSessionMgr.ServerSessionState.PLAYING, ServerSessionMgr.GetCurrState());
			Assert.True(Heard("SetTicketID:True:"));
			Assert.False(PurchaseManager.IsBuying());
		}

		[Fact]
		public void PaidPurchaseCutOffBeforeVerifyingIsRestoredLater()
		{
			BootWithStore();
			GoogleIAB.StandInMarkPaid(GoldSku);

			EventManager.Broadcast("StartPurchase", null, true, GoldItem);
			// Waiting for the ticket first means the network drops after the store is asked but
			// before the purchase is verified.
			Assert.True(EngineLoop.RunUntil(() => Heard("SetTicketID"), 30));
			ServerSessionMgr.SetNetworkErrorState();

			// Nothing verifies the purchase, so it times out and its record waits unverified.
			Assert.True(EngineLoop.RunUntil(() => !PurchaseManager.IsBuying(), 4000));
			Assert.True(Heard("RequestDialogOK:True:" + ConversationTextManager.GetText("PurchaseFail")));
			Assert.False(Heard("PurchaseGoldSuccess"));
			Dictionary<string, object> record = Assert.Single(SaveSlot.instance.GetPurchaseRecords()).Value as Dictionary<string, object>;
			Assert.Equal("false", record["status"]);

			// Back online, the main menu's check offers the restore and the restore verifies it.
			ServerSessionMgr.SetErrorState();
			Assert.True(EngineLoop.RunUntil(() => ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.PLAYING, 300));
			EventManager.Broadcast("CheckUnfinishedPurchasing", null, true);
			// Closing the OK dialog accepts the restore that CheckUnfinishedPurchasing offered.
			EventManager.Broadcast("CloseDialogOK", null);
			Assert.True(EngineLoop.RunUntil(() => Heard("PurchaseGoldSuccess"), 60));
			Assert.Contains("PurchaseGoldSuccess:False:" + GoldSku, heard);
			Assert.Equal("true", record["status"]);
			Assert.False(PurchaseManager.IsBuying());
		}

		[Fact]
		public void RestoredPurchaseTheServerRejectsIsRetriedThenGivenUp()
		{
			BootWithStore();
			// A record built by hand with status "false" stands for an unverified purchase, saved
			// under its ticket id "other-7".
			Dictionary<string, object> record = new Dictionary<string, object>();
			record["productID"] = GoldSku;
			record["ticketID"] = "other-7";
			record["transactionID"] = "GPA.0000-0000-0000-00007";
			record["transactionReceipt"] = "{\"orderId\":\"GPA.0000-0000-0000-00007\"}";
			record["signature"] = string.Empty;
			record["quantity"] = 1;
			record["status"] = "false";
			SaveSlot.instance.SaveData(SaveSlot.savetype.PURCHASE_RECORDs, record, "other-7");

			EventManager.Broadcast("CheckUnfinishedPurchasing", null, true);
			EventManager.Broadcast("CloseDialogOK", null);
			Assert.True(PurchaseManager.IsBuying());
			Assert.True(EngineLoop.RunUntil(() => !PurchaseManager.IsBuying(), 60));

			// The first answer and three retries are refused; then the purchase is given up.
			Assert.Equal(4, heard.FindAll(h => h == "PurchaseSuccess:False:").Count);
			Assert.True(Heard("RequestDialogOK:True:" + ConversationTextManager.GetText("PurchaseFail")));
			Assert.False(Heard("PurchaseGoldSuccess"));
			Assert.Equal("false", record["status"]);
		}
	}
}
