/*
 * Exposes a single value: the integer result at payload index 0.
 */
using UnityEngine;
using fastJSON;

public class DUploadEditLevel:DMessageBase
{
	public DUploadEditLevel():base(920713)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
}
