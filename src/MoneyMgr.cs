/*
 * Keeps the player's money as a decimal digit string in the save slot and changes it by column
 * arithmetic on three-digit groups, so the amount is never parsed as one whole number. Add and Sub
 * both read the balance through GetMoneyFromSlot, split both operands into comma groups via
 * FormatMoneyInt, and combine the groups from the right with a carry or borrow. They then save the
 * result, optionally broadcast it for the money label through UpdateMoney, and log one coin row to
 * the database with the balance after the change.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;

public class MoneyMgr
{

    public static string GetMoneyFromSlot()
    {
        // A stored value of any other type, or an empty string, comes back as "0"; Add and Sub
        // rely on this because they save a zero total as an empty string.
        System.Object data = SaveSlot.instance.GetData(SaveSlot.savetype.MONEY);
        string money = "0";
        if(data.GetType() == typeof(string))
        {
            money = (string)data;
        }
        if(money == string.Empty || money == null)
        {
            money = "0";
        }
        return money;
    }

    private static string FormatMoneyInt(string str)
    {
        // Inserts a comma before every three digits counted from the right; strings of three or
        // fewer characters come back unchanged.
        if (str == null || str.Length <= 3)
            return str;
        int length = str.Length;
        int index = 0;
        StringBuilder stringBuilder = new StringBuilder(length + length / 3);
        // The leftover length % 3 digits form a short leading group: for "1234567" (length 7) it
        // appends "1", then the loop adds ",234" and ",567".
        switch (length % 3)
        {
            case 1:
                stringBuilder.Append(str, index, 1);
                ++index;
                break;
            case 2:
                stringBuilder.Append(str, index, 2);
                index += 2;
                break;
        }
        for (; index < length; index += 3)
        {
            // When the length is a multiple of three there is no comma before the first group,
            // e.g. "123456" gives "123,456".
            if (index != 0)
                stringBuilder.Append(',');
            stringBuilder.Append(str, index, 3);
        }
        return stringBuilder.ToString();
    }

    public static void UpdateMoney()
    {
        // Sends the saved balance as the raw digit string, without comma groups.
        Telmeno.EventManager.Broadcast("SetMoneyLabel", (UnityEngine.Object)null, true, GetMoneyFromSlot(), (object[])null, Vector2.zero);
    }

    public static void Add(string addMoney, MoneyType type = MoneyType.SYSTEM, bool bUpdate = true)
    {
        string money = GetMoneyFromSlot();
        string addmoney = addMoney;
        string money_ = FormatMoneyInt(money);
        string addmoney_ = FormatMoneyInt(addmoney);

        // Splitting the formatted strings on commas yields groups of at most three digits, most
        // significant first, each small enough for Convert.ToInt32.
        string[] moneys = money_.Split(",".ToCharArray());
        string[] addmoneys = addmoney_.Split(",".ToCharArray());
        int length = Mathf.Max(moneys.Length, addmoneys.Length);
        int sum = 0;
        ArrayList sumList = new ArrayList();

        // A negative amount is rejected before anything is saved or logged: the minus sign sits
        // alone or at the head of the first group, e.g. "-123" formats as "-,123" and "-5" stays
        // "-5", so that group reads as -1 or below.
        if (addmoneys.Length > 0)
        {
            string last3 = addmoneys[0];
            int intAdd = last3 == "-" ? -1 : Convert.ToInt32(last3);
            if (intAdd < 0)
            {
                return;
            }
        }

        //計算筆數
        for (int i = 0; i < length; i++)
        {
            // Group i is counted from the right end of each array, and a side with fewer groups
            // contributes "0". Example: "1999" + "1" gives groups [1,999] and [1]; i=0 sums
            // 999+1=1000, stores "000" with carry 1, and i=1 sums 1+0+1 into "002".
            string m = "0";
            string a = "0";
            int mm = 0;
            mm = moneys.Length - 1;
            if (i <= mm)
            {
                m = moneys[mm - i];
            }
            int aa = 0;
            aa = addmoneys.Length - 1;
            if (i <= aa)
            {
                a = addmoneys[aa - i];
            }

            int moneyIndex = Convert.ToInt32(m);
            int addMoneyIndex = Convert.ToInt32(a);
            int subLength = moneyIndex + addMoneyIndex + sum;
            if (subLength >= 1000)
            {
                sum = 1;
                subLength %= 1000;
            }
            else
            {
                sum = 0;
            }
            // Padding to three digits keeps the zeros inside the number, so the groups can be
            // joined directly.
            string newSum = string.Format("{0:000}", subLength);
            sumList.Insert(0, newSum);
        }

        //末筆
        if (sum == 1)
        {
            // A carry out of the top group becomes a new leading group, e.g. "999" + "1" becomes
            // ["1","000"].
            sumList.Insert(0, sum.ToString());
        }
        //去除末筆0
        string coin = string.Empty;
        // Only the first group loses its padding, so "002","000" becomes "2000"; when that group
        // is zero, as for "0" + "0", coin stays empty and an empty string is saved.
        for (int j = 0; j < sumList.Count; j++)
        {
            if (j == 0)
            {
                int tagCoin = Convert.ToInt32((string)sumList[j]);
                if (tagCoin != 0)
                {
                    coin = tagCoin.ToString();
                }
            }
            else
            {
                coin += (string)sumList[j];
            }
        }

        SaveSlot.instance.SaveData(SaveSlot.savetype.MONEY, coin);
        if (bUpdate)
        {
            UpdateMoney();
        }

        int stageID = 0;
        switch (type)
        {
            case MoneyType.CHALLENGE:
                stageID = PuzzleGameF.m_currRank;
                break;
        }

        // Get() runs after SaveData, so the row records the balance after this change; stageID is
        // nonzero only for CHALLENGE, where it comes from PuzzleGameF.m_currRank.
        DatabaseManager.db.InsertInto(DatabaseManager.table_coin,
            DatabaseManager.ChangeToString(SaveSlot.instance.GetCurrSlot()),//slotid
            DatabaseManager.ChangeToString(addMoney),//主角貨幣增減
            DatabaseManager.ChangeToString(type),//類型
            DatabaseManager.ChangeToString(Application.loadedLevelName),//場景名稱，挑戰為挑戰，場景名稱為"挑戰"
            DatabaseManager.ChangeToString(stageID),//挑戰：ST0顯示數值
            DatabaseManager.ChangeToString(Get()),//存下當前剩餘總數
            0);//是否上傳的FLAG

    }

    public static string Get()
    {
        string money = GetMoneyFromSlot();
        return money;
    }

    /// <summary>
    /// Returns false, without saving or logging, when the amount is negative or larger than the
    /// balance; otherwise it subtracts group by group with a borrow and returns true.
    /// </summary>
    public static bool Sub(string subMoney, MoneyType type = MoneyType.SYSTEM, bool bUpdate = true)
    {
        string money = GetMoneyFromSlot();
        string submoney = subMoney;
        string money_ = FormatMoneyInt(money);
        string submoney_ = FormatMoneyInt(submoney);

        string[] moneys = money_.Split(",".ToCharArray());
        string[] submoneys = submoney_.Split(",".ToCharArray());
        int length = Mathf.Max(moneys.Length, submoneys.Length);
        ArrayList opsList = new ArrayList();


        if (submoneys.Length > 0)
        {
            string last3 = submoneys[0];
            int intAdd = last3 == "-" ? -1 : Convert.ToInt32(last3);
            if (intAdd < 0)
            {
                return false;
            }
        }

        int sum = 0;

        //計算筆數
        for (int i = 0; i < length; i++)
        {
            int hundred = 0;
            string m = "0";
            string s = "0";
            int mm = 0;
            mm = moneys.Length - 1;
            // hundred marks that money still has a higher group to borrow 1000 from.
            if (i + 1 <= mm)
            {
                hundred = 1;
            }
            if (i <= mm)
            {
                m = moneys[mm - i];
            }

            int ss = 0;
            ss = submoneys.Length - 1;
            if (i <= ss)
            {
                s = submoneys[ss - i];
            }

            int moneyIndex = Convert.ToInt32(m);
            int submoneyIndex = Convert.ToInt32(s);

            int subLength = 0;

            // Example: "1000" - "1" gives groups [1,000] and [1]; at i=0, 0 cannot cover 1, so it
            // borrows to get 999, and at i=1 the top group pays the borrow, leaving 0. A shortfall
            // with nothing left to borrow from means the amount exceeds the balance.
            if (moneyIndex >= submoneyIndex + sum)
            {
                subLength = moneyIndex - submoneyIndex - sum;
                sum = 0;
            }
            else if (hundred == 1)
            {
                subLength = 1000 + moneyIndex - submoneyIndex - sum;
                sum = 1;
            }
            else
            {
                return false;
            }
            string newOps = string.Format("{0:000}", subLength);
            opsList.Insert(0, newOps);
        }

        string coin = string.Empty;
        bool isZero = true;
        //去除#0
        for (int j = 0; j < opsList.Count; j++)
        {
            // Unlike Add, every leading zero group is skipped, so ["000","999"] becomes "999"; a
            // zero result leaves coin empty.
            if (isZero)
            {
                int tagMoney = Convert.ToInt32((string)opsList[j]);
                if (tagMoney != 0)
                {
                    isZero = false;
                    coin = tagMoney.ToString();
                }
            }
            else
            {
                coin += (string)opsList[j];
            }
        }

        SaveSlot.instance.SaveData(SaveSlot.savetype.MONEY, coin);
        if (bUpdate)
        {
            UpdateMoney();
        }
        // The location column of the log depends on type: chapter name, current stage name,
        // purchased item ID, or the loaded level for any other type.
        string stageName = string.Empty;
        int stageID = 0;
        switch (type)
        {
            case MoneyType.CHAPTER:
                stageName = MainMenuSystem.CurrChapterName();
                break;
            case MoneyType.STAGE:
                stageName = APUIGame.s_UIGame.currStageName;
                break;
            case MoneyType.AVATAR:
                stageName = AvatarStoreSystem.GetPurchasedItemID();
                break;
            case MoneyType.SKIPTOKEN:
                stageName = APUIGame.s_UIGame.currStageName;
                break;
            default:
                stageName = Application.loadedLevelName;
                break;
        }

        if(type == MoneyType.CHALLENGE)
        {
            stageID = PuzzleGameF.m_currRank;
        }

        // The amount is logged with a leading minus sign, so withdrawals and deposits share one
        // column.
        DatabaseManager.db.InsertInto(DatabaseManager.table_coin,
            DatabaseManager.ChangeToString(SaveSlot.instance.GetCurrSlot()),//slotid
            DatabaseManager.ChangeToString("-" + subMoney),//主角貨幣增減
            DatabaseManager.ChangeToString(type),//類型
            DatabaseManager.ChangeToString(stageName),//場景名稱，挑戰為挑戰，場景名稱為"挑戰"
            DatabaseManager.ChangeToString(stageID),//挑戰：ST0顯示數值
            DatabaseManager.ChangeToString(Get()),//存下當前剩餘總數
            0);//是否上傳的FLAG


        return true;
    }

}
