using System.IO;
using System.IO.Compression;

/// <summary>
/// Reads text entries out of one zip archive. An entry is found by its name in the archive, or by
/// its file name alone.
/// </summary>
public class ZipLoader
{
	private string m_zipPath;

	public ZipLoader(string zipPath)
	{
		m_zipPath = zipPath;
	}

	/// <summary>
	/// Returns null when the archive or the entry is missing.
	/// </summary>
	public string LoadText(string entryName)
	{
		if (m_zipPath == null || !File.Exists(m_zipPath))
		{
			return null;
		}

		string shortName = Path.GetFileName(entryName);
		using (ZipArchive archive = ZipFile.OpenRead(m_zipPath))
		{
			ZipArchiveEntry entry = archive.GetEntry(entryName);
			if (entry == null)
			{
				entry = archive.GetEntry(shortName);
			}
			if (entry == null)
			{
				return null;
			}

			using (StreamReader reader = new StreamReader(entry.Open(), System.Text.Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
