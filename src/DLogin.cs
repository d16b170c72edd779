/*
 * Reads a login reply: the result code at payload index 0, with named constants for its values,
 * and account fields from the dictionary at index 1. Each of those fields returns a default when
 * its key is absent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

public class DLogin:DMessageBase
{
	public const int RETURN_LOGIN_SUCCESS = 0;
	public const int RETURN_LOGIN_FAIL	= 1003;
	public const int RETURN_DATA_NOTFIND = 997 ;
	public const int RETURN_ACC_NOTFOUND =1001;
	public const int CREATE_ACCOUNT_ERR	 =1009;
	public DLogin():base(920201)
	{
	}
	public int m_iloginResult{
		get { return GetInt(0, data);}
	}
	public IDictionary m_Data
	{
		get { return GetDictionary(1, data);}
	}
	public string GetAcc()
	{		
		if(m_Data.Contains("ui_id"))
		{
			return m_Data["ui_id"].ToString();
		}
		return string.Empty;
	}
	public string GetFbId()
	{		
		if(m_Data.Contains("fb_id"))
		{
			return m_Data["fb_id"].ToString();
		}
		return "-1";
	}
	public string GetHaveAcc()
	{		
		if(m_Data.Contains("have_acc"))
		{
			return m_Data["have_acc"].ToString();
		}
		// The default is lowercase "false", while a stored bool's ToString gives "True" or
		// "False".
		return "false";
	}	
}
