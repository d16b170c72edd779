using UnityEngine;

/// <summary>
/// Builds a request carrying one string, m_sLevelData, in slot "0".
/// </summary>
public class UUploadEditLevel:UMessageBase
{
	public UUploadEditLevel():base(910713)
	{
	}

	public string m_sLevelData
	{
		get {return (string)this["0"];}
		set {this["0"] = value;}	
	}
}
