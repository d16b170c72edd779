using System;
using Telmeno;

/// <summary>
/// The player's energy, kept in the save slot as HEART_COUNT. HeartManager counts the same energy
/// as its lives and gives it back over time, so every change is copied to its count. Each change
/// is shown through "SetLifeNumber", the event the life counter listens to.
/// </summary>
public static class EnergyManager
{
	/// <summary>
	/// Filling stops at HeartManager's life limit. Adding may go above it.
	/// </summary>
	private const int m_energyLimit = 5;

	/// <summary>
	/// A save that never held energy starts full, as HeartManager's first start and
	/// GlobalValue.playerLife do.
	/// </summary>
	public static int GetCurrEnergy()
	{
		return Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.HEART_COUNT, null, m_energyLimit));
	}

	public static void SetCurrEnergy(int energy)
	{
		SaveSlot.instance.SaveData(SaveSlot.savetype.HEART_COUNT, energy);
		HeartManager.m_playerLife = energy;
		EventManager.Broadcast("SetLifeNumber", null, true, energy.ToString());
	}

	/// <summary>
	/// Only checks; the caller spends with SubCurrEnergy.
	/// </summary>
	public static bool TrySubCurrEnergy(int energy)
	{
		return GetCurrEnergy() >= energy;
	}

	public static void SubCurrEnergy(int energy)
	{
		SetCurrEnergy(GetCurrEnergy() - energy);
	}

	public static void AddCurrEnergy(int energy)
	{
		SetCurrEnergy(GetCurrEnergy() + energy);
	}

	public static void FillCurrEnergy()
	{
		if (GetCurrEnergy() < m_energyLimit)
			SetCurrEnergy(m_energyLimit);
	}
}
