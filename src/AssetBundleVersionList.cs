using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The main asset of the "AssetBundleVersionList" bundle: every bundle with the version to fetch.
/// </summary>
public class AssetBundleVersionList : ScriptableObject
{
	public List<ABInfo> listData = new List<ABInfo>();
}
