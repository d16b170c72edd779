using System.IO;

/// <summary>
/// Holds the zip archives the game loads its tables from. settingFile is the archive of the
/// setting tables in the local zip folder; it stays null when no such archive ships, and the
/// tables are then read as plain files.
/// </summary>
public class ZipLoaderManager
{
	public const string SETTING_FILE_NAME = "setting.zip";

	public ZipLoader settingFile = null;

	private static ZipLoaderManager mInstance = null;

	public static ZipLoaderManager instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new ZipLoaderManager();
			}
			return mInstance;
		}
	}

	private ZipLoaderManager()
	{
		string path = UtilityConfig.instance.zipDataPathLocal + SETTING_FILE_NAME;
		if (File.Exists(path))
		{
			settingFile = new ZipLoader(path);
		}
	}
}
