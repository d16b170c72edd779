/*
 * Static path strings and platform checks. Every path is built from Application.dataPath or
 * streamingAssetsPath in a static initializer, so it is computed once, when Settings is first
 * touched. getPlatformNameInAssetBundle maps the running platform to the asset-bundle folder name,
 * and the is* helpers group platforms for branching.
 */
using UnityEngine;

public static class CurrentBundleVersion
{
    public static readonly string version = "1.2.2";
}

public class Settings
{
    public static string LOCAL_ASSETBUNDLE_PATH = "file://" + Application.dataPath + "/assetbundles/";
    public static string csvDataPathLocal = Application.streamingAssetsPath + "/csvData/";
    public static string xmlDataPathLocal = Application.streamingAssetsPath + "/xmlData/";
    public static string zipDataPathLocal = Application.streamingAssetsPath + "/zipData/";
    public static string jsonDataPathLocal = Application.streamingAssetsPath + "/jsonData/";
    public static string targetAssetBundlePath = Application.dataPath + "/AllAssets/";
    public static string resourcePath = Application.dataPath + "/Resources/";

    public static string getPlatformNameInAssetBundle()
    {
        // Any platform not listed here, including the Windows editor, falls through to "pc".
        if (Application.platform == RuntimePlatform.Android)
        {
            return "android";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            return "ios";
        }
        else
        {
            return "pc";
        }
    }

    public static bool isAndroid()
    {
        return Application.platform == RuntimePlatform.Android;
    }

    /// <summary>
    /// Includes both editors, so isPC is also true while running in the editor.
    /// </summary>
    public static bool isPC()
    {
        return Application.platform == RuntimePlatform.OSXEditor ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.WindowsPlayer;
    }

    /// <summary>
    /// Also true in both editors, so in the editor isPC and isWebPlayer are both true at once.
    /// </summary>
    public static bool isWebPlayer()
    {
        return Application.platform == RuntimePlatform.OSXWebPlayer ||
            Application.platform == RuntimePlatform.WindowsWebPlayer ||
            Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.OSXEditor;
    }

    public static bool isIPhone()
    {
        return Application.platform == RuntimePlatform.IPhonePlayer;
    }

    /// <summary>
    /// True only on device players; the editors return false here.
    /// </summary>
    public static bool isIPhoneOrAndroid()
    {
        return isIPhone() || isAndroid();
    }
}
