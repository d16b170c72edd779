/*
 * Resolves server addresses and downloads any asset bundles missing from the cache before changing
 * to STAGE_INIT. init requests the server info XML. Its callback sets the file server paths,
 * initialises ResourceCenter again and, in asset bundle mode, requests the file version list,
 * whose callback queues uncached files. update then requests one queued file at a time, onLoaded
 * advances listIndex, and once the index reaches the queue length the stage changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class PreDownloadStage :BasicStage{

	List<string> downloadFileList = new List<string>();
	const string PREDOWNLOAD_BGM = "SLB_Predownload_BGM";
	/// <summary>
	/// Static, so the music object found in the scene persists across stage changes and is only
	/// looked up while null.
	/// </summary>
	public static GameObject predownloadBGM = null;
	private PreDownloadList downloadList = null;
	private bool currFileDownloaded = true;
	private bool listLoaded = false;
	private int listIndex = 0;
	private bool needDownload = false;
	private ResourceCenter rc = null;

	public bool m_GetLocalServerInfo = false;
	
	public PreDownloadStage():base(){
	}
	
	public override void init (ChangeStageParamater param)
	{

		rc = ResourceCenter.instance;
		
		// The flag picks whether the server info list is read from the game settings path or the
		// local XML data path; both paths use the same callback.
		if( !StageEntry.instance.m_GetLocalServerInfo ){
			string sInfoPath = "ServerInfoList";
			XMLhandler.instance.loadXML( UtilityConfig.instance.GetGameSettinfPath() + sInfoPath, typeof(ServerInfo[]),
									 OnServerInfoListLoaded);
		}
		else{
			string sInfoPath = "ServerInfoList";
			XMLhandler.instance.loadXML( UtilityConfig.instance.xmlDataPathLocal
				+ sInfoPath, typeof(ServerInfo[]), OnServerInfoListLoaded );
		}
		
		listLoaded = true;

		rc.init ();
		
		// find and save bgm object.
		if(predownloadBGM==null){
			predownloadBGM = GameObject.Find(PREDOWNLOAD_BGM);
			if(predownloadBGM!=null){
				Object.DontDestroyOnLoad(predownloadBGM);
			}
		}
	}
	
	private void OnServerInfoListLoaded( string fileName, object resultObject )
	{
		ServerInfo[] list = ( ServerInfo[] )resultObject;
		if( list == null ){
			Debug.LogError( "ServerInfoList.xml loading failed" );
			return;
		}
		
		// An entry with ID FileServer sets the file server path and the asset bundle path derived
		// from it. Every other entry, DemoServer included, is added to ServerInfoList.
		foreach( ServerInfo info in list ){
			if( info.serverID == "DemoServer" )
				UtilityConfig.DEMO_SERVER_PATH = info.serverURL;
			if( info.serverID == "FileServer" )
			{
				UtilityConfig.instance.FILE_SERVER_PATH = info.serverURL;
				UtilityConfig.instance.SERVER_ASSETBUNDLE_PATH = ( UtilityConfig.instance.FILE_SERVER_PATH + "AssetBundles/" );
				Debug.LogWarning( "FILE_SERVER_PATH: " + UtilityConfig.instance.FILE_SERVER_PATH );
			}
			else
				ServerInfoList.AddTo( info );
		}
		
		// Initialised again here, after the server paths above have been set.
		rc.init ();

		if( rc.LoadingMode == ResourceCenter.eLOADINGMODE.ASSET_BUNDLE )
		{
			string fileVerList = "FileVersionList";
			XMLhandler.instance.loadXML( UtilityConfig.instance.getAssetBundlePath()
										 + fileVerList, typeof( DownloadFileInfo[] ),
										 OnFileVerListLoaded );
			Debug.LogWarning( "SERVER_ASSETBUNDLE_PATH: " + UtilityConfig.instance.SERVER_ASSETBUNDLE_PATH );		
		}
		else // ResouceCenter.LoadingMode == ResourceCenter.eLOADINGMODE.ASSET_DATABASE for debug
			listLoaded = true;
	}
	
	
	private void OnFileVerListLoaded( string fileName, object resultObject )
	{
		DownloadFileInfo[] versionList = ( DownloadFileInfo[] )resultObject;
		
		if( versionList == null ){
			Debug.LogError( "FileVersionList.xml" + " loading failed" );
			return;
		}
		
		for(int index = 0;index < versionList.Length;index++){
			DownloadFileInfo info = versionList[index];
			if(!rc.FileVersionTable.ContainsKey(info.filename)){
				rc.FileVersionTable.Add(info.filename, info.version);
			}
			// A file is queued only when its version is not cached at the CDN URL built from its
			// name and version, and its name contains neither assetsbundleCategory nor
			// FileVersionList. The version table keeps the first version seen for each name.
			if(!Caching.IsVersionCached(rc.getCDNURL(info.filename,info.version),info.version) && 
						   !info.filename.Contains("assetsbundleCategory") &&
						   !info.filename.Contains("FileVersionList")){
				downloadFileList.Add(info.filename);				
			}
		}
		
		if(downloadFileList.Count==0)
			needDownload = false;
		else
			needDownload = true;
		
		listLoaded = true;		
	}
	
	/// <summary>
	/// With the queue empty, listIndex is no longer below Count, so update goes to the next stage.
	/// </summary>
	public override void suspend (){
		downloadFileList.Clear();
	}
	
	public override void resume (){
	}
	
	public override void update (float deltaTime){
		// Only one download is in flight at a time: currFileDownloaded goes false when a request
		// starts and back to true in onLoaded.
		if(rc.isReady() && listLoaded){
			if(downloadFileList!=null && listIndex<downloadFileList.Count){
				if(listIndex<downloadFileList.Count && currFileDownloaded){
					string file = downloadFileList[listIndex];
					
					Debug.Log("Start Downloading "+file);
					rc.PreloadAssetBundle(file,new LoadingDelegate.LoadingFinishedDelegate(onLoaded));
					currFileDownloaded = false;
				}
			}
			else{
				goNextStage();
			}
		}
		
	}
	
	public override void draw (){
	}
	
	public override void goNextStage (){
		StageManager.instance.changeStage(StageType.STAGE_INIT, null, false);
	}
	
	private void onLoaded(Object obj, string name, params object[] args){
		listIndex++;
		currFileDownloaded = true;
	}
}
