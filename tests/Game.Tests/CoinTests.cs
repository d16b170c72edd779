/*
 * Checks that MoneyMgr logs each coin change as a row in the SQLite coin table, and that the
 * periodic sync marks those rows synced. CoinRows selects an account's rows, optionally filtered
 * by flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class CoinTests : GameTest
	{
		private static ArrayList CoinRows(string account, string flag = null)
		{
			string[] items = { "coin_change", "type", "item", "total_coin", "flag", "create_time" };
			if (flag == null)
				return DatabaseManager.db.SelectWhere(DatabaseManager.table_coin, items, new[] { "acc" }, new[] { "=" }, new[] { account });
			// The flag filter adds a second equality condition alongside the account.
			return DatabaseManager.db.SelectWhere(DatabaseManager.table_coin, items, new[] { "acc", "flag" }, new[] { "=", "=" }, new[] { account, flag });
		}

		[Fact]
		public void CoinChangesAreLoggedInSQLiteAndTheServerMarksThemSynced()
		{
			MenuScene.BootToMainMenu();
			string account = ServerSessionMgr.m_sAccount;

			MoneyMgr.Add("1500");
			Assert.True(MoneyMgr.Sub("200"));
			// More than the balance: nothing is taken and nothing is logged.
			Assert.False(MoneyMgr.Sub("5000"));
			Assert.Equal("1300", MoneyMgr.Get());

			ArrayList rows = CoinRows(account);
			// There are two rows, not three, because the refused 5000 logged nothing.
			Assert.Equal(2, rows.Count);
			Dictionary<string, object> added = (Dictionary<string, object>)rows[0];
			Dictionary<string, object> taken = (Dictionary<string, object>)rows[1];
			// total_coin is the balance after each change: 1500, then 1500 − 200 = 1300, and both
			// rows start with flag 0.
			Assert.Equal(new object[] { "1500", "SYSTEM", "MainMenu", "1500", 0L }, new[] { added["coin_change"], added["type"], added["item"], added["total_coin"], added["flag"] });
			Assert.Equal(new object[] { "-200", "SYSTEM", "MainMenu", "1300", 0L }, new[] { taken["coin_change"], taken["type"], taken["item"], taken["total_coin"], taken["flag"] });
			Assert.NotNull(added["create_time"]);

			// The boot scene's count-down manager sends the unsynced rows every half minute; the
			// server's reply marks them synced.
			Assert.True(EngineLoop.RunUntil(() => CoinRows(account, DatabaseManager.flag_synced).Count == 2, 31 * 30));
			// Once both rows read as synced, none is left unsynced.
			Assert.Empty(CoinRows(account, DatabaseManager.flag_unsynced));
		}
	}
}
