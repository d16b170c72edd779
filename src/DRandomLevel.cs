/*
 * Wraps a random-level reply whose payload index 1 holds a flat dictionary. Each getter reads one
 * key straight from it with no Contains check, so every key that is asked for must be present. The
 * numeric getters run int.Parse on the value's text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Reads a random level's singular keys, such as Background and Hole.
/// </summary>
public class DRandomLevel:DMessageBase
{
	public DRandomLevel():base(920701)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
	public IDictionary m_Data
	{
		// Fetched anew through GetDictionary on every property access.
		get { return GetDictionary(1, data);}
	}
	public int m_iGroundWidth
	{
		get { return int.Parse(m_Data["GroundWidth"].ToString());}
	}
	public int m_iGroundHeight
	{
		get { return int.Parse(m_Data["GroundHeight"].ToString());}
	}
	public string m_sBackground
	{
		get { return m_Data["Background"].ToString();}
	}
	public string m_sHole
	{
		get { return m_Data["Hole"].ToString();}
	}
	/// <summary>
	/// The text must be a whole number: "5" gives 5, while "5.0" makes int.Parse throw a
	/// FormatException.
	/// </summary>
	public int m_iMaxNumHoles
	{
		get { return int.Parse( m_Data["MaxNumHoles"].ToString() );}
	}
	public string m_sPlayer
	{
		get { return m_Data["Player"].ToString();}
	}
	public string m_sGoal
	{
		get { return m_Data["Goal"].ToString();}
	}
	public string m_sBGM
	{
		get { return m_Data["BGM"].ToString();}
	}
	/// <summary>
	/// Returns the raw text under "Stars"; the parsed count is kept separately under "numStars".
	/// </summary>
	public string m_sStars
	{
		get { return m_Data["Stars"].ToString();}
	}
	public int m_inumStars
	{
		get { return int.Parse( m_Data["numStars"].ToString() );}
	}
	public string m_sMainCamera
	{
		get { return m_Data["MainCamera"].ToString();}
	}
	public string m_sFragile
	{
		get { return m_Data["Fragile"].ToString();}
	}
	public int m_iMaxNumFragiles
	{
		get { return int.Parse( m_Data["MaxNumFragiles"].ToString() );}
	}
	public string m_sArrowOnces
	{
		get { return m_Data["ArrowOnces"].ToString();}
	}
	public int m_iMaxNumArrowOnces
	{
		get { return int.Parse( m_Data["MaxNumArrowOnces"].ToString() );}
	}
	public string m_sTile
	{
		get { return m_Data["Tile"].ToString();}
	}
	public string m_sGameClass
	{
		get { return m_Data["GameClass"].ToString();}
	}
}
