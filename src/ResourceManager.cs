/*
 * Downloads asset bundles from a base path with WWW coroutines and keeps each bundle's main asset
 * in a table keyed by its pathName. Awake publishes the component as a static instance, and Start
 * runs Init, which prepares the path and the table. DownloadAssetBundleList fetches the version
 * list and stores it. That must finish before DownloadAllAssetBundle, which walks the list. Every
 * download reports to the caller's progress, completion or error callback, and Get later reads
 * assets from the table.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ResourceManager : MonoBehaviour 
{
    public delegate void DownloadCompleteDelegate(ABInfo info, UnityEngine.Object mainAsset);
    public delegate void DownloadProgressDelegate(ABInfo info, float progress);
    public delegate void DownloadErrorDelegate(ABInfo info, string error);

    #region Attribute

	/// <summary>
	/// Assigned in Awake; with several components, the last one to wake wins.
	/// </summary>
	public static ResourceManager instance = null;

	public string m_sAssetBundlePath;
	public bool m_bForceDownloadAssetBundle = false;

    private Dictionary<string, UnityEngine.Object> m_dicAsset;

    private DownloadCompleteDelegate m_cbABListComplete; // 目前仅在下载待升级的AssetBundle信息列表成功时，临时使用
    private AssetBundleVersionList m_abvl = null; // 资源管理类，保持一份升级到的信息列表，是AssetBundle Version信息的主数据表
                                                  // 以missionId来读取不同的资源时，都通过该信息表来检索，确保所读取的资源已更新到最新版本
    #endregion

    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start () 
    {
        Init();
	}
    
    public void Init()
    {
        // Adds one "/" per call, so Init is expected to run once, from Start.
        m_sAssetBundlePath = m_sAssetBundlePath + "/";
        Debug.Log("ResourceManager: m_sAssetBundlePath=" + m_sAssetBundlePath);

        // Replaces the table, dropping any assets downloaded before.
        m_dicAsset = new Dictionary<string, UnityEngine.Object>();

        Resources.UnloadUnusedAssets();
    }

    // 下载AssetBundle的版本列表信息 - 供后续下载AssetBundle使用
    public void DownloadAssetBundleList(DownloadProgressDelegate cbProgress, DownloadCompleteDelegate cbComplete, DownloadErrorDelegate cbError)
    {                
        // The list is downloaded with forceDownload true, so it never comes from the cache and
        // version 0 is never used.
        ABInfo info = new ABInfo("AssetBundleVersionList", 0);

        // Only one list callback is held; a second request before the first finishes replaces it
        // for both completions.
        m_cbABListComplete = cbComplete; // 临时保存getVersionCtrl的回调函数
        StartCoroutine(StartDownloadAB(info, true, cbProgress, this.OnDownloadAssetBundleListComplete, cbError));
    }
    // 
    // 加载下载好的AssetBundle版本信息列表
    private void OnDownloadAssetBundleListComplete(ABInfo info, UnityEngine.Object mainAsset)
    {
        AssetBundleVersionList abvl = mainAsset as AssetBundleVersionList;
        // If the main asset is not a version list, the earlier list is kept, yet the caller's
        // callback still receives the raw asset.
        if (abvl != null)
        {
            m_abvl = abvl;
            Debug.Log("OnDownloadAssetBundleListComplete: successed; listData.Count=" + m_abvl.listData.Count);
        }
        
        // 获得 AssetBundle Version List 需要执行的逻辑
        if (m_cbABListComplete != null)
        {
            m_cbABListComplete(info, mainAsset);
        }

    }

    //
    // 下载指定的AssetBundle文件 并以统一的asset name为键值作为访问引用
    // Note: Unity提供一个C#库LZMA算法使用，也有针对asset bundle文件的加密解压缩设置，故并不在该类里面实现解压缩过程
    public void DownloadAssetBundle(ABInfo abInfo, DownloadProgressDelegate cbProgress, DownloadCompleteDelegate cbComplete, DownloadErrorDelegate cbError)
    {
        if (abInfo == null)
        {
            Debug.LogError("DownloadAssetBundle: ABInfo is null");
            return;
        }

        // m_bForceDownloadAssetBundle decides whether the cache is bypassed.
        StartCoroutine(StartDownloadAB(abInfo, m_bForceDownloadAssetBundle, cbProgress, cbComplete, cbError));
    }


    //
    // 快速下载所有的AssetBundle文件 并以统一的the `name of the asset file` as the key
    public void DownloadAllAssetBundle(DownloadProgressDelegate cbProgress, DownloadCompleteDelegate cbComplete, DownloadErrorDelegate cbError)
    {
        if (m_abvl == null)
        {
            Debug.LogError("DownloadAssetBundle: AssetBundleVersionList isn't loaded");
            return;
        }
        else
        {
            // Starts every download at once, so callbacks arrive in completion order, not list
            // order; null entries are skipped.
            foreach (ABInfo info in m_abvl.listData)
            {
                if (info != null)
                {
                    StartCoroutine(StartDownloadAB(info, m_bForceDownloadAssetBundle, cbProgress, cbComplete, cbError));
                }
            }
        }
    }

    // 下载AssetBundle
    private IEnumerator  StartDownloadAB(ABInfo info, bool forceDownload, DownloadProgressDelegate cbProgress, DownloadCompleteDelegate cbComplete, DownloadErrorDelegate cbError)
    {
        Debug.Log(string.Format("StartDownloadAB: pathName={0}, version={1}", info.pathName, info.version));

        WWW www = null;
        if (forceDownload)
        {
            // For a base path "bundles/" and pathName "ui/main", the request is
            // "bundles/ui/main.assetbundle".
            www = new WWW(m_sAssetBundlePath + info.pathName + ".assetbundle");
        }
        else
        {
            // Unity reuses a cached bundle only when its stored version matches info.version;
            // otherwise it downloads again.
            www = WWW.LoadFromCacheOrDownload(m_sAssetBundlePath + info.pathName + ".assetbundle", info.version);
        }
        
        while (string.IsNullOrEmpty(www.error) && !www.isDone)
        {
            if (cbProgress != null)
            {
                cbProgress(info, www.progress);
            }
            // Yielding a WWW resumes only when the download ends, so cbProgress usually fires once
            // before that wait.
            yield return www;
        }

        // Success needs both an empty error and a loaded bundle.
        if (string.IsNullOrEmpty(www.error) && (www.assetBundle) != null)
        {
            UnityEngine.Object obj = www.assetBundle.mainAsset;

            // 以AssetBundle下载路径名作为资源的key 
            if (m_dicAsset.ContainsKey(info.pathName)) // 如果已经存在，则覆盖 - 这种情况在更新时不会发生，仅在后台重新下载的情况下会发生
            {
                m_dicAsset[info.pathName] = obj;
                Debug.LogWarning("Override same key's value in asset table; info.pathName=" + info.pathName);
            }
            else
            {
                m_dicAsset.Add(info.pathName, obj); // 保存到资源表
            }

            // Unload(false) frees the bundle's data but keeps already loaded objects such as obj
            // usable.
            www.assetBundle.Unload(false); // 释放资源表的使用权
            

            if (cbComplete != null)
            {
                cbComplete(info, obj);
            }
        }
        else
        {
            if (cbError != null)
            {
                // If the bundle is null with no error, the error callback receives an empty or
                // null message.
                cbError(info, www.error);
            }
        }

        // Runs on both the success path and the error path.
        www.Dispose();
        www = null;
    }

    public void SlowDownloadAllAssetBundle(DownloadProgressDelegate cbProgress, DownloadCompleteDelegate cbComplete, DownloadErrorDelegate cbError)
    {
       
    }
    
    // 从资源管理表中获取资源 - 跟上层传进来的key值匹配
    public UnityEngine.Object Get(string pathName)
    {
        // Returns null both before Init and for a key never downloaded.
        if (m_dicAsset == null)
        {
            Debug.LogError("ResourceManager has not been initialized");
        }
        else
        {
            UnityEngine.Object lastedAsset = null;
            if (m_dicAsset.TryGetValue(pathName, out lastedAsset))
            {
                return lastedAsset;
            }
        }
        return null;
    }

}
