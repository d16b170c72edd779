using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One hat or clothes piece. AvaID is the character digit, the two-digit suit number and the part
/// digit, e.g. "1012" is Gretel's suit 01 clothes. AvaSuit is the id of the suit the piece
/// belongs to: the character digit followed by the costume name. BuyType and BuyPrice pair up
/// ("C" coins with its price, 0 free).
/// </summary>
public class AvatarItem
{
	public string AvaID;
	public string AvaName;
	public string AvaSuit;
	public int AvaPart;
	public ArrayList BuyType;
	public ArrayList BuyPrice;
	public string UnlockStage;
	public int UnlockStarNum;
	public string IconID;
}

public class AvatarItemManager
{
	public static AvatarItemManager instance = null;

	/// <summary>
	/// Keyed by AvaID.
	/// </summary>
	public Hashtable AvatarItemList;

	public AvatarItem GetAvatarItem(string id)
	{
		if (id != null && AvatarItemList.ContainsKey(id))
		{
			return (AvatarItem)AvatarItemList[id];
		}
		return null;
	}

	/// <summary>
	/// Every piece of the character (1 Gretel, 2 Hansel), ordered by AvaID.
	/// </summary>
	public List<AvatarItem> GetAvatarItemList(int charId)
	{
		List<AvatarItem> list = new List<AvatarItem>();
		string charKey = charId.ToString();
		foreach (DictionaryEntry kv in AvatarItemList)
		{
			AvatarItem item = kv.Value as AvatarItem;
			if (item != null && item.AvaID != null && item.AvaID.StartsWith(charKey))
			{
				list.Add(item);
			}
		}
		list.Sort(CompareByID);
		return list;
	}

	/// <summary>
	/// The character's pieces for one part (1 hat, 2 clothes), ordered by AvaID.
	/// </summary>
	public List<AvatarItem> GetAvatarItemList(int charId, int part)
	{
		List<AvatarItem> list = GetAvatarItemList(charId);
		list.RemoveAll(item => item.AvaPart != part);
		return list;
	}

	public List<AvatarItem> GetAvatarItemBySuitID(string suitID)
	{
		List<AvatarItem> list = new List<AvatarItem>();
		foreach (DictionaryEntry kv in AvatarItemList)
		{
			AvatarItem item = kv.Value as AvatarItem;
			if (item != null && item.AvaSuit == suitID)
			{
				list.Add(item);
			}
		}
		list.Sort(CompareByID);
		return list;
	}

	/// <summary>
	/// Null for an unknown piece.
	/// </summary>
	public string GetAvatarSuitIDByItemID(string itemID)
	{
		AvatarItem item = GetAvatarItem(itemID);
		if (item != null)
		{
			return item.AvaSuit;
		}
		return null;
	}

	private static int CompareByID(AvatarItem a, AvatarItem b)
	{
		return string.CompareOrdinal(a.AvaID, b.AvaID);
	}
}
