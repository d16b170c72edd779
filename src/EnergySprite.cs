using System;
using Telmeno;

/// <summary>
/// The energy held in the energy sprite, saved as ENERGY_IN_ENERGY_SPRITE.
/// </summary>
public static class EnergySprite
{
	/// <summary>
	/// Sends the stored amount to the sprite's label as "SetEnergySpriteText", the way
	/// MoneyMgr.UpdateMoney sends the coins to theirs.
	/// </summary>
	public static void UpdateEnergySpriteText()
	{
		int energy = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.ENERGY_IN_ENERGY_SPRITE));
		EventManager.Broadcast("SetEnergySpriteText", null, true, energy.ToString());
	}
}
