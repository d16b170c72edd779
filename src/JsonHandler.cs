using UnityEngine;
using System.Collections;

/// <summary>
/// Singleton that loads "name.json" through ResourceCenter and hands the parsed value to the
/// caller: a Dictionary&lt;string, object&gt; for an object, an ArrayList for an array, null when the
/// file could not be read.
/// </summary>
public class JsonHandler
{
	private JsonHandler()
	{
	}

	private static JsonHandler mInstance = null;

	public static JsonHandler instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new JsonHandler();
			}
			return mInstance;
		}
	}

	/// <summary>
	/// One callback is kept per name, as in CSVHandler; a second load of the same name before the
	/// first finishes replaces it.
	/// </summary>
	private static Hashtable loadingObjectFinishedTable = new Hashtable();

	public void loadFile(string name, LoadingDelegate.LoadingObjectFinishedDelegate finishDelegate, ZipLoader ziploader = null)
	{
		loadingObjectFinishedTable[name] = finishDelegate;

		string fileName = name + ".json";

		ResourceCenter.instance.LoadFile(fileName, new LoadingDelegate.LoadingStringFinishedDelegate(onLoadingStringFinished), ziploader);
	}

	private void onLoadingStringFinished(string fileName, string result)
	{
		string nameStr = fileName;
		if (nameStr.EndsWith(".json"))
		{
			nameStr = nameStr.Substring(0, nameStr.Length - 5);
		}

		if (loadingObjectFinishedTable.ContainsKey(nameStr))
		{
			object data = null;
			if (result != null && result != string.Empty)
			{
				data = fastJSON.JSON.Instance.Parse(result);
			}

			LoadingDelegate.LoadingObjectFinishedDelegate finishDelegate = (LoadingDelegate.LoadingObjectFinishedDelegate)loadingObjectFinishedTable[nameStr];
			finishDelegate(nameStr, data);
		}
	}
}
