using UnityEngine;

/// <summary>
/// Builds a request carrying one string, m_sPurchaseRecords, in slot "0".
/// </summary>
public class UIAPSync:UMessageBase
{
	public UIAPSync():base(910403)
	{
	}
	
	public string m_sPurchaseRecords 
	{
		get {return (string)this["0"];}
		set {this["0"] = value;}	
	}
}
