/*
 * Wraps a decoded level reply. m_Data fetches the dictionary at payload index 1 on every access,
 * and each getter below reads one key from it without a Contains check, so every key that is read
 * must be present.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

public class DLevel:DMessageBase
{
	public DLevel():base(920702)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
	public IDictionary m_Data
	{
		get { return GetDictionary(1, data);}
	}
	public int GroundWidth
	{
		get {
			// The value's text must be a whole number: "12" gives 12, while "12.5" makes int.Parse
			// throw a FormatException.
			return int.Parse(m_Data["GroundWidth"].ToString());
		}
	}
	public int GroundHeight
	{
		get {
			return int.Parse(m_Data["GroundHeight"].ToString());
		}
	}
	public ArrayList Backgrounds
	{
		// The cast needs the stored value to be an ArrayList; a key that maps to null passes
		// through the cast as null.
		get { return (ArrayList)m_Data["Backgrounds"];}
	}
	public string Player
	{
		get { return m_Data["Player"].ToString();}
	}
	public string BGM
	{
		get { return m_Data["BGM"].ToString();}
	}
	public string MainCamera
	{
		get { return m_Data["MainCamera"].ToString();}
	}
	public ArrayList Dir
	{
		get { return(ArrayList) m_Data["Dir"];}
	}
	public string GameClass
	{
		get { return m_Data["GameClass"].ToString();}
	}
	public ArrayList TileIndex
	{
		get { return(ArrayList) m_Data["TileIndex"];}
	}
	public ArrayList SpecialData
	{
		get { return(ArrayList) m_Data["SpecialData"];}
	}
	public ArrayList SlotStatus
	{
		get { return(ArrayList) m_Data["SlotStatus"];}
	}
	public ArrayList ArrowAmount
	{
		get { return(ArrayList) m_Data["ArrowAmount"];}
	}
	public ArrayList Others
	{
		get { return(ArrayList) m_Data["Others"];}
	}
}
