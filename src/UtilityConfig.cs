/*
 * Holds the game's server addresses, server result codes and resource path settings, reached
 * mostly through the lazily created instance. Paths under FILE_SERVER_PATH are rebuilt on every
 * read, so they follow whatever UpdateAllPaths last copied from a GameConfig. Before that call,
 * FILE_SERVER_PATH is empty and those paths are bare relative folders such as "csvData/". Local
 * paths come from Application.dataPath and streamingAssetsPath, and bundle folders get a platform
 * suffix from getPlatformNameInAssetBundle. The prefab, audio and format strings are fixed values
 * handed out by getters.
 */
using System;
using UnityEngine;

public class UtilityConfig
{
    
    public static string DEMO_SERVER_IP = "game-demo.example:8080";
	/// <summary>
	/// Static initializers run in textual order, so DEMO_SERVER_IP must stay declared above this
	/// line. If it were declared below, it would still be null here and the host would be left out
	/// of the path. PreDownloadStage replaces it with the "DemoServer" entry of the server list.
	/// </summary>
	public static string DEMO_SERVER_PATH = "http://" + DEMO_SERVER_IP + "/index.php";
    public static string DEV_SERVER_PATH = "http://127.0.0.1/index.php";
    public static string WEB_STREAM_ASSETS_PATH = "https://game-assets.example/StreamingAssets";

    /// <summary>
    /// Result codes in field 0 of the server's replies. 0 is success. 1 is a plain failure, 997
    /// "no data" and 1001 "no such player", as in DLogin. 998 and 999 mean the server has lost the
    /// session or its data; HttpHandler then starts the session again.
    /// </summary>
    public const int LOGIN_SUCCESS = 0;
    public const int NETWORK_OS_ERROR = 998;
    public const int NETWORK_DB_ERROR = 999;
    public const int GET_PLAYER_INFO_SUCCESS = 0;
    public const int NEW_PLAYER = 1001;
    public const int SET_LEVEL_SUCCESS = 0;
    public const int GET_ALL_FRIEND_LEVEL_OK = 0;
    public const int FRIEND_LEVEL_NO_DATA = 997;
    public const int PLAYER_NOT_FOUND = 1001;
    public const int GET_LEVEL_RANK_SUCCESS = 0;
    public const int GET_LEVEL_RANK_FAIL = 1;
    public const int GET_LEVEL_RANK_NO_DATA = 997;
    public const int LOG_EVENT_OK = 0;
    public const int LOG_EVENT_FAIL = 1;
    public const int UPDTAE_LEVEL_LIKE_RANK_OK = 0;
    public const int UPDTAE_LEVEL_LIKE_RANK_FAIL = 1;
    public const int GET_LEVEL_LIKE_RANK_OK = 0;
    public const int GET_LEVEL_LIKE_RANK_FAIL = 1;
    public const int UPDATE_SUCCESS = 0;
    public const int CHEAT_DB_UPDATED = 0;
    public const int CHEAT_DB_NO_UPDATE = 1;
    /// <summary>
    /// A DSystem reply with SYSTEM_POST carries a post to show; its index SYSTEM_VERSION_TOO_OLD
    /// (DSystem.RETURN_VERSION_ERR) asks for a newer version. 1011 (new extra chapters) is
    /// DSystem.RETURN_EXTRA_CHAPTER_UPDATE.
    /// </summary>
    public const int SYSTEM_OK = 0;
    public const int SYSTEM_POST = 2;
    public const int SYSTEM_VERSION_TOO_OLD = DSystem.RETURN_VERSION_ERR;
    public const int GIFT_SYSTEM_OK = 0;
    public const int GIFT_SYSTEM_FAIL = 1;
    public const int GET_LEVEL_SUCCESS = 0;
    public const int GET_LEVEL_FAIL = 997;
    public const int NEW_LEVEL_ID_OK = 0;
    public const int NEW_LEVEL_ID_FAIL = 1;
    public const int GET_LEVEL_LIST_OK = 0;
    public const int GET_LEVEL_LIST_NO_DATA = 997;
    public const int UPDATE_EDIT_LEVEL_OK = 0;
    public const int UPDATE_EDIT_LEVEL_FAIL = 1;
    public const int GET_EDIT_LEVEL_LIST_DATA = 0;
    public const int GET_EDIT_LEVEL_LIST_NO_DATA = 997;
    public const int GET_EDIT_LEVEL_DATA = 0;
    public const int GET_EDIT_LEVEL_NO_DATA = 997;
    public const int LOG_SYNC_OK = 0;
    public const int LOG_SYNC_FAIL = 1;
    public const int GET_EXTRA_LEVEL_RANK_SUCCESS = 0;
    public const int GET_EXTRA_LEVEL_RANK_FAIL = 1;
    public const int GET_EXTRA_LEVEL_RANK_NO_DATA = 997;
    public const int GET_AVATAR_SUCCESS = 0;
    public const int GET_AVATAR_FAIL = 1;
    public const int ANNOUNCEMENT_OK = 0;
    /// <summary>
    /// ServerSessionMgr.CheckNetWork masks (NetWorkType bits): both need only the internet.
    /// </summary>
    public const int FB_NETWORK_ERROR = (int)ServerSessionMgr.NetWorkType.Internet;
    public const int NETWORK_CONNECTION_ERROR = (int)ServerSessionMgr.NetWorkType.Internet;
	
    /// <summary>
    /// An instance field, so it captures DEMO_SERVER_IP when the singleton is constructed. A later
    /// change to DEMO_SERVER_IP does not reach it.
    /// </summary>
    public string GAME_SETTING_PATH = "http://" + DEMO_SERVER_IP + "/";
    /// <summary>
    /// Stays empty until UpdateAllPaths copies gameVersion from a GameConfig.
    /// </summary>
    public string GAME_VERSION = string.Empty;
    public string SERVER_PATH = string.Empty;
    /// <summary>
    /// Base URL for every server-side data path below. It is empty until UpdateAllPaths runs, and
    /// it is expected to end with a slash, because subfolders are appended directly.
    /// </summary>
    public string FILE_SERVER_PATH = string.Empty;
    public string SERVER_ASSETBUNDLE_PATH
    {
        get
        {
            // The getter rebuilds the path from FILE_SERVER_PATH on every read. A value given to
            // the setter is therefore replaced at the next read, and this path always follows
            // FILE_SERVER_PATH.
            mSERVER_ASSETBUNDLE_PATH = FILE_SERVER_PATH + "AssetBundles/";
            return mSERVER_ASSETBUNDLE_PATH;
        }
        set
        {
            mSERVER_ASSETBUNDLE_PATH = value;
        }
    }
    public string ASSETBUNDLE_FILE_TYPE = ".assetbundle";

	private string mSERVER_ASSETBUNDLE_PATH = string.Empty;

	/// <summary>
	/// Unlike the Settings static field, this property is recomputed on each read.
	/// </summary>
	public string LOCAL_ASSETBUNDLE_PATH { get {return "file://" + Application.dataPath + "/assetbundles/";} }

    public string csvDataPathLocal { get { return Application.streamingAssetsPath + "/csvData/"; } }
    public string jsonDataPathLocal { get { return Application.streamingAssetsPath + "/jsonData/";} }
    public string xmlDataPathLocal { get { return Application.streamingAssetsPath + "/xmlData/";} }
    public string zipDataPathLocal { get { return Application.streamingAssetsPath + "/zipData/";} }

    /// <summary>
    /// Private; it is reached only through getClassFileDataPath and the backup path below.
    /// </summary>
    private string classFileDataPath { get { return Application.streamingAssetsPath + "/classFileData/";} }

    /// <summary>
    /// For example, with FILE_SERVER_PATH "X/" this gives "X/csvData/".
    /// </summary>
    public string csvDataPath { get { return FILE_SERVER_PATH + "csvData/"; } }
    public string xmlDataPath { get { return FILE_SERVER_PATH + "xmlData/";} }
    public string zipDataPath { get { return FILE_SERVER_PATH + "zipData/";} }
    
    /// <summary>
    /// Built on the local StreamingAssets csv folder.
    /// </summary>
    private string csvDataBackupPath { get {return csvDataPathLocal + "_backup/";} }
    /// <summary>
    /// Built on the server xml folder, not the local one, so it changes whenever FILE_SERVER_PATH
    /// does.
    /// </summary>
    private string xmlDataBackupPath { get { return xmlDataPath + "_backup/";} }
	private string classFileDataBackupPath { get { return classFileDataPath + "_backup/";} }
	
	public string targetAssetBundlePath { get { return Application.dataPath + "/AllAssets/";} }
	public string resourcePath { get {return Application.dataPath + "/Resources/";} }

    private static UtilityConfig mInstance = null;

    public string animationEventPath = "Assets/AnimationEvents";

    /// <summary>
    /// Creates the single instance on first access. Every later read returns that same object.
    /// </summary>
    public static UtilityConfig instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new UtilityConfig();
            }
            return mInstance;
        }
    }

    public string getXMLDataPath()
    {
        return xmlDataPath;
    }

    public string getClassFileDataPath()
    {
        return classFileDataPath;
    }

    public string getCSVDataBackupPath()
    {
        return csvDataBackupPath;
    }

    public string getXMLDataBackupPath()
    {
        return xmlDataBackupPath;
    }

    public string getClassFileDataBackupPath()
    {
        return classFileDataBackupPath;
    }
	
	private string prefabsAvatarPath = "Prefabs/Avatar/";
	private string prefabsCharactersPath = "Prefabs/Battle/";
	private string prefabsWeaponPath = "Prefabs/Weapons/";
	private string prefabsDebugPath = "Prefabs/Debug/";
	private string prefabsMapPath = "Prefabs/Map/";
	private string prefabsObjectPath = "Prefabs/Object/";
	private string prefabsParticlesPath = "Prefabs/Particles/";
	private string prefabsTestPath = "Prefabs/Test/";
	private string prefabsTunnelPath = "Prefabs/Tunnel/";
    private string prefabsUIPath = "Prefabs/UI/";
    private string prefabsCardPath = "Prefabs/Card/";
    private string prefabsDialogPath = "Prefabs/Dialog/";
    private string prefabsCutInPath = "Prefabs/CutIn/";
    /// <summary>
    /// This ends in a file-name prefix, not a folder, so callers append the rest of the name
    /// directly.
    /// </summary>
    private string prefabsCutInIllustPath = "Prefabs/CutIn_Illust/Cut_";
    private string prefabsMonsterPath = "Prefabs/Mstr/";
    private string prefabsCharacterPath = "Prefabs/Character/";
    private string prefabsCardIllust = "Prefabs/Card_Illust/";
    /// <summary>
    /// This is also a file-name prefix ("Por_") rather than a folder.
    /// </summary>
    private string prefabsPortrait = "Prefabs/Portrait/Por_";
    private string prefabsAreaBG = "Prefabs/AreaBG/";
    private string prefabsCardHeroTP1Path = "Prefabs/Card/Hero_TP1/";

    private string pngFormat = ".png";
    /// <summary>
    /// Sound effects use ".wav", while background music uses mp3Format through getBGMFormat.
    /// </summary>
    private string audioFormat = ".wav";
    private string mp3Format = ".mp3";
	
	private string audioSoundPath = "Audio/Sound/";
	private string audioSoundUIPath = "Audio/Sound/GUI/";
    private string audioSoundAnimPath = "Audio/Sound/Anim/";
    private string audioBGMPath = "Audio/Music/";
    private string audioEventPath = "Audio/Sound/Event/";
    private string audioLevelPath = "Audio/Sound/Level/";
    private string audioAnimEventPath = "Audio/Sound/AnimEvent/";


    private string materialPath = "Material/";
    private string uicomponentPath = "UIComponent/";

    /// <summary>
    /// With FILE_SERVER_PATH "X/" on Android, this returns "X/AssetBundles/android/".
    /// </summary>
    public string getAssetBundlePath()
    {
        string SERVER_TO_DOWNLOAD = SERVER_ASSETBUNDLE_PATH + getPlatformNameInAssetBundle() + "/";

        return SERVER_TO_DOWNLOAD;
    }

    public string getLocalAssetBundlePath()
    {
        // The local variable shadows the property of the same name, so "this." is needed to read
        // the property.
        string LOCAL_ASSETBUNDLE_PATH = this.LOCAL_ASSETBUNDLE_PATH + getPlatformNameInAssetBundle() + "/";

        return LOCAL_ASSETBUNDLE_PATH;
    }

	public string GetGameSettinfPath()
	{
        // "this." reads the instance field that the local variable shadows. With the field "H/" on
        // iOS, the result is "H/AssetBundles/ios/".
        string GAME_SETTING_PATH = this.GAME_SETTING_PATH + "AssetBundles/" + getPlatformNameInAssetBundle() + "/";
		
		return GAME_SETTING_PATH;
	}

    public string getSLBConfigPath()
    {
        string path = string.Empty;
		
		return path;
    }

	/// <summary>
	/// For example, "Map1" becomes "Map1Template".
	/// </summary>
	public string getMapTemplateName(string fileName)
	{
		return fileName + "Template";
	}
	
    public string getCSVDataPath()
    {
		return csvDataPath;
    }

	public void UpdateAllPaths(GameConfig _config)
	{
        // A null config leaves every path and the version unchanged.
        if (_config == null)
            return;
		
		// Every server-side path getter reads this field on each call, so all of them switch to
		// the new server at once.
		FILE_SERVER_PATH =  _config.fileServerPath;

        GAME_VERSION = _config.gameVersion;

        // The getter rebuilds the same value from FILE_SERVER_PATH anyway, so this assignment only
        // updates the backing field early.
        SERVER_ASSETBUNDLE_PATH = FILE_SERVER_PATH + "AssetBundles/";
	}

	public string getPrefabsAvatarPath()
	{
		return prefabsAvatarPath;
	}
	
	public string getPrefabsCharactersPath()
	{
		return prefabsCharactersPath;
	}
	
	public string getPrefabsWeaponPath()
	{
		return prefabsWeaponPath;
	}
	
	public string getPrefabsDebugPath()
	{
		return prefabsDebugPath;
	}
	
	public string getPrefabsMapPath()
	{
		return prefabsMapPath;
	}
	
	public string getPrefabsObjectPath()
	{
		return prefabsObjectPath;
	}
	
	public string getPrefabsParticlesPath()
	{
		return prefabsParticlesPath;
	}
	
	public string getPrefabsTestPath()
	{
		return prefabsTestPath;
	}
	
	public string getPrefabsTunnelPath()
	{
		return prefabsTunnelPath;
	}

    public string getPrefabsUIPath()
    {
        return prefabsUIPath;
    }

    public string getPrefabsCardPath()
    {
        return prefabsCardPath;
    }

    public string getPrefabsDialogPath()
    {
        return prefabsDialogPath;
    }

    public string getPrefabsCutInPath()
    {
        return prefabsCutInPath;
    }

    public string getPrefabsCutInIllustPath()
    {
        return prefabsCutInIllustPath;
    }

    public string getPrefabsMonsterPath()
    {
        return prefabsMonsterPath;
    }

    public string getPrefabsCharacterPath()
    {
        return prefabsCharacterPath;
    }

    public string getMaterialPath()
    {
        return materialPath;
    }

    public string getUIComponentPath()
    {
        return uicomponentPath;
    }

    public string getAudioSoundPath()
    {
		return audioSoundPath;
    }
	
	public string getAudioSoundUIPath()
	{
		return audioSoundUIPath;
	}
	
	public string getAudioSoundAnimPath()
	{
		return audioSoundAnimPath;
	}
	
	public string getAudioBGMPath()
	{
		return audioBGMPath;
	}
	
    public string getAudioEventPath()
    {
        return audioEventPath;
    }

    public string getAudioLevelPath()
    {
        return audioLevelPath;
    }

    public string getAudioAnimEventPath()
    {
        return audioAnimEventPath;
    }

    public string getAanimationEventPath()
    {
        return animationEventPath;
    }

    public string getCardIllustPath()
    {
        return prefabsCardIllust;
    }

    public string getPortraitPath()
    {
        return prefabsPortrait;
    }

    public string getAreaBGPath()
    {
        return prefabsAreaBG;
    }
	
	public string getCardHeroTP1Path()
	{
		return prefabsCardHeroTP1Path;
	}
	
	public string getAudioFormat()
    {
        return audioFormat;
    }

    public string getBGMFormat()
    {
        return mp3Format;
    }

    /// <summary>
    /// The card cut-in and card illustration getters both return pngFormat.
    /// </summary>
    public string getCardInIllustFormat()
    {
        return pngFormat;
    }
	
    public string getCardIllustFormat()
    {
		return pngFormat;
    }

	/// <summary>
	/// The platform helpers below match the static ones in Settings case for case. They are
	/// available here as instance methods.
	/// </summary>
	public bool isAndroid()
	{
		return Application.platform == RuntimePlatform.Android;
	}
	
	public bool isPC()
	{
		return Application.platform == RuntimePlatform.OSXEditor ||
			   Application.platform == RuntimePlatform.OSXPlayer ||
			   Application.platform == RuntimePlatform.WindowsEditor ||
			   Application.platform == RuntimePlatform.WindowsPlayer;
	}
	
	public bool isWebPlayer()
	{
		return Application.platform == RuntimePlatform.OSXWebPlayer ||
			   Application.platform == RuntimePlatform.WindowsWebPlayer ||
			   Application.platform == RuntimePlatform.WindowsEditor ||
			   Application.platform == RuntimePlatform.OSXEditor;
	}
	
	public bool isIPhone()
	{
		return Application.platform == RuntimePlatform.IPhonePlayer;
	}
	
	public bool isIPhoneOrAndroid()
	{
		return isIPhone() || isAndroid();
	}
	
	/// <summary>
	/// The Mac editor maps to "ios" and any unlisted platform to "pc". This name is the last folder
	/// in the server, local and game-setting bundle paths.
	/// </summary>
	public string getPlatformNameInAssetBundle()
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			return "android";
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer || 
				Application.platform == RuntimePlatform.OSXEditor)
		{
			return "ios";
		}
		else
		{
			return "pc";
		}
	}
}
