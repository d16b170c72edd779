using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Singleton through which the game gets its files and resources. In ASSET_BUNDLE mode resources
/// come from bundles downloaded from the file server; in ASSET_DATABASE mode, the one this build
/// runs in, they come from the game's own Resources folder and text files from the local
/// StreamingAssets folders (csvData/, jsonData/, xmlData/).
/// </summary>
public class ResourceCenter
{
	public enum eLOADINGMODE
	{
		ASSET_BUNDLE,
		ASSET_DATABASE
	}

	private const string BUNDLE_ROOT = "ResourcesAB/";

	private static ResourceCenter mInstance = null;

	public static ResourceCenter instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new ResourceCenter();
			}
			return mInstance;
		}
	}

	private ResourceCenter()
	{
	}

	public eLOADINGMODE LoadingMode = eLOADINGMODE.ASSET_DATABASE;

	/// <summary>
	/// Bundle file name to the version listed in FileVersionList.xml.
	/// </summary>
	public Dictionary<string, int> FileVersionTable = new Dictionary<string, int>();

	/// <summary>
	/// When set, InitStage turns on the parser log for the CSV table named debugCsvFineName.
	/// </summary>
	public bool debugCsvFile = false;
	public string debugCsvFineName = string.Empty;

	private bool bInit = false;

	/// <summary>
	/// Text files still being fetched from a server; isReady waits for them.
	/// </summary>
	private int loadingCount = 0;

	/// <summary>
	/// Package name to its resources, each as { path, extension }, in the order added.
	/// </summary>
	private Dictionary<string, List<string[]>> packageTable = new Dictionary<string, List<string[]>>();

	/// <summary>
	/// Downloaded bundles by file name.
	/// </summary>
	private Dictionary<string, AssetBundle> bundleTable = new Dictionary<string, AssetBundle>();

	private Loader loader = null;

	/// <summary>
	/// Runs the downloads, which need a coroutine.
	/// </summary>
	public class Loader : MonoBehaviour
	{
	}

	/// <summary>
	/// Can run more than once; bundles and versions already known are kept.
	/// </summary>
	public void init()
	{
		bInit = true;
	}

	/// <summary>
	/// True once init has run and no text file is still being fetched, so a list asked for from
	/// the server has arrived.
	/// </summary>
	public bool isReady()
	{
		return bInit && loadingCount == 0;
	}

	/// <summary>
	/// Where the bundle file is on the file server, for example
	/// "http://host/AssetBundles/pc/ResourcesAB/Audio/X.assetbundle". The version is not part of
	/// the address; the cache keeps it beside the address.
	/// </summary>
	public string getCDNURL(string filename, int version)
	{
		return UtilityConfig.instance.getAssetBundlePath() + filename + UtilityConfig.instance.ASSETBUNDLE_FILE_TYPE;
	}

	/// <summary>
	/// Downloads one bundle into the cache at its listed version and keeps it for getResource;
	/// callback gets the bundle's main asset, or null when the download failed. Outside
	/// ASSET_BUNDLE mode there is nothing to fetch and callback runs at once with null.
	/// </summary>
	public void PreloadAssetBundle(string file, LoadingDelegate.LoadingFinishedDelegate callback)
	{
		if (LoadingMode != eLOADINGMODE.ASSET_BUNDLE)
		{
			if (callback != null)
			{
				callback(null, file);
			}
			return;
		}

		int version = 0;
		FileVersionTable.TryGetValue(file, out version);
		getLoader().StartCoroutine(downloadBundle(file, version, callback));
	}

	private IEnumerator downloadBundle(string file, int version, LoadingDelegate.LoadingFinishedDelegate callback)
	{
		WWW www = WWW.LoadFromCacheOrDownload(getCDNURL(file, version), version);
		yield return www;

		Object mainAsset = null;
		if (string.IsNullOrEmpty(www.error) && www.assetBundle != null)
		{
			bundleTable[file] = www.assetBundle;
			mainAsset = www.assetBundle.mainAsset;
		}
		else
		{
			Debug.LogError("ResourceCenter: download of " + file + " failed: " + www.error);
		}

		if (callback != null)
		{
			callback(mainAsset, file);
		}
	}

	private Loader getLoader()
	{
		if (loader == null)
		{
			GameObject go = new GameObject("ResourceCenter");
			Object.DontDestroyOnLoad(go);
			loader = go.AddComponent<Loader>();
		}
		return loader;
	}

	/// <summary>
	/// path is relative to the resource root, with or without its extension. In ASSET_BUNDLE mode
	/// it is the main asset of the bundle "ResourcesAB/path"; otherwise Resources.Load(path).
	/// </summary>
	public Object getResource(string path, string ext)
	{
		string resPath = stripExtension(path);

		if (LoadingMode == eLOADINGMODE.ASSET_BUNDLE)
		{
			AssetBundle bundle = null;
			if (bundleTable.TryGetValue(BUNDLE_ROOT + resPath, out bundle) && bundle != null)
			{
				return bundle.mainAsset;
			}
		}

		return Resources.Load(resPath);
	}

	public void addToPackage(string res, string package, string ext)
	{
		List<string[]> list = null;
		if (!packageTable.TryGetValue(package, out list))
		{
			list = new List<string[]>();
			packageTable.Add(package, list);
		}
		list.Add(new string[] { res, ext });
	}

	/// <summary>
	/// Loads every resource added to the package, reporting progress after each, then empties the
	/// package and calls finished with the package name. args go to both callbacks unchanged.
	/// </summary>
	public void LoadPackage(string package, LoadingDelegate.LoadingFinishedDelegate finished, LoadingDelegate.LoadingProgressDelegate progress, params object[] args)
	{
		List<string[]> list = null;
		if (packageTable.TryGetValue(package, out list))
		{
			packageTable.Remove(package);
			for (int i = 0; i < list.Count; i++)
			{
				Object res = getResource(list[i][0], list[i][1]);
				if (res == null)
				{
					Debug.LogWarning("ResourceCenter: " + list[i][0] + " of package " + package + " not found");
				}
				if (progress != null)
				{
					progress((float)(i + 1) / list.Count, list[i][0], args);
				}
			}
		}

		if (finished != null)
		{
			finished(null, package, args);
		}
	}

	/// <summary>
	/// Reads a text file and passes it to callback under the same fileName, with null when it
	/// cannot be read. The zip, when given, is tried first. An address with "://" is fetched with
	/// WWW; a rooted path is read as it is; a bare name is looked up in the local folder for its
	/// extension and then in Resources.
	/// </summary>
	public void LoadFile(string fileName, LoadingDelegate.LoadingStringFinishedDelegate callback, ZipLoader ziploader)
	{
		if (ziploader != null)
		{
			string zipText = ziploader.LoadText(fileName);
			if (zipText != null)
			{
				callback(fileName, zipText);
				return;
			}
		}

		if (fileName.Contains("://"))
		{
			loadingCount++;
			getLoader().StartCoroutine(downloadText(fileName, callback));
			return;
		}

		string text = null;
		string path = Path.IsPathRooted(fileName) ? fileName : getLocalDataPath(fileName) + fileName;
		if (File.Exists(path))
		{
			text = File.ReadAllText(path, System.Text.Encoding.UTF8);
		}
		else
		{
			TextAsset asset = Resources.Load(stripExtension(fileName), typeof(TextAsset)) as TextAsset;
			if (asset != null)
			{
				text = asset.text;
			}
		}

		if (text == null)
		{
			Debug.LogError("ResourceCenter: cannot read " + fileName);
		}
		callback(fileName, text);
	}

	private IEnumerator downloadText(string url, LoadingDelegate.LoadingStringFinishedDelegate callback)
	{
		WWW www = new WWW(url);
		yield return www;
		loadingCount--;

		string text = null;
		if (string.IsNullOrEmpty(www.error))
		{
			text = www.text;
		}
		else
		{
			Debug.LogError("ResourceCenter: cannot fetch " + url + ": " + www.error);
		}
		callback(url, text);
	}

	/// <summary>
	/// Reads a text asset out of the downloaded bundles (or, outside ASSET_BUNDLE mode, out of
	/// Resources). fileName is like "csvData/DataStructList.txt".
	/// </summary>
	public void LoadFileFromAssetBundle(string fileName, LoadingDelegate.LoadingStringFinishedDelegate callback, ZipLoader ziploader)
	{
		string text = null;
		if (ziploader != null)
		{
			text = ziploader.LoadText(fileName);
		}

		if (text == null)
		{
			TextAsset asset = null;
			AssetBundle bundle = null;
			if (LoadingMode == eLOADINGMODE.ASSET_BUNDLE && bundleTable.TryGetValue(BUNDLE_ROOT + stripExtension(fileName), out bundle) && bundle != null)
			{
				asset = bundle.mainAsset as TextAsset;
			}
			else
			{
				asset = Resources.Load(stripExtension(fileName), typeof(TextAsset)) as TextAsset;
			}
			if (asset != null)
			{
				text = asset.text;
			}
			else
			{
				Debug.LogError("ResourceCenter: " + fileName + " is in no loaded bundle");
			}
		}
		callback(fileName, text);
	}

	private string getLocalDataPath(string fileName)
	{
		string ext = Path.GetExtension(fileName).ToLowerInvariant();
		if (ext == ".csv")
		{
			return UtilityConfig.instance.csvDataPathLocal;
		}
		else if (ext == ".json")
		{
			return UtilityConfig.instance.jsonDataPathLocal;
		}
		else if (ext == ".xml")
		{
			return UtilityConfig.instance.xmlDataPathLocal;
		}
		return Application.streamingAssetsPath + "/";
	}

	private static string stripExtension(string path)
	{
		string ext = Path.GetExtension(path);
		if (string.IsNullOrEmpty(ext))
		{
			return path;
		}
		return path.Substring(0, path.Length - ext.Length);
	}
}
