using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A whole costume: AvaSuitID is the character digit followed by the costume name, AvaSuitItem
/// the AvaIDs of its pieces. BuyType and BuyPrice pair up as for AvatarItem.
/// </summary>
public class AvatarSuit
{
	public string AvaSuitID;
	public string AvaSuitName;
	public ArrayList AvaSuitItem;
	public string IconIDHead;
	public string IconIDBody;
	public ArrayList BuyType;
	public ArrayList BuyPrice;
	public string UnlockStage;
	public int UnlockStarNum;
}

public class AvatarSuitManager
{
	public static AvatarSuitManager instance = null;

	/// <summary>
	/// Keyed by AvaSuitID.
	/// </summary>
	public Hashtable AvatarSuitList;

	public AvatarSuit GetAvatarSuit(string id)
	{
		if (id != null && AvatarSuitList.ContainsKey(id))
		{
			return (AvatarSuit)AvatarSuitList[id];
		}
		return null;
	}

	/// <summary>
	/// Every suit of the character (1 Gretel, 2 Hansel), ordered by AvaSuitID.
	/// </summary>
	public List<AvatarSuit> GetAvatarSuitList(int charId)
	{
		List<AvatarSuit> list = new List<AvatarSuit>();
		string charKey = charId.ToString();
		foreach (DictionaryEntry kv in AvatarSuitList)
		{
			AvatarSuit suit = kv.Value as AvatarSuit;
			if (suit != null && suit.AvaSuitID != null && suit.AvaSuitID.StartsWith(charKey))
			{
				list.Add(suit);
			}
		}
		list.Sort((a, b) => string.CompareOrdinal(a.AvaSuitID, b.AvaSuitID));
		return list;
	}
}
