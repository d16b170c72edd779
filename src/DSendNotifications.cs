/*
 * Reads the integer result at payload index 0 and names four result values, including
 * RETURN_LOG_ERR at 9.
 */
using UnityEngine;
using fastJSON;

public class DSendNotifications:DMessageBase
{
	public const int RETURN_LOGIN_SUCCESS = 0;
	public const int RETURN_LOGIN_FAIL	= 1003;
	public const int RETURN_ACC_NOTFOUND =1001;
	public const int RETURN_LOG_ERR	  =9;
	
	public DSendNotifications():base(920501)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
}
