/*
 * Only the integer result at payload index 0 is read from this reply.
 */
using UnityEngine;
using fastJSON;

public class DUploadLevel:DMessageBase
{
	public DUploadLevel():base(920704)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
}
