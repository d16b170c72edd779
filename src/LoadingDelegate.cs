using System.Collections;

/// <summary>
/// The callback types of the loaders (ResourceCenter, CSVHandler, XMLhandler, JsonHandler).
/// </summary>
public class LoadingDelegate
{
	public delegate void VoidDelegate();

	/// <summary>
	/// A resource or package finished; args are the caller's own values passed on unchanged.
	/// </summary>
	public delegate void LoadingFinishedDelegate(UnityEngine.Object obj, string name, params object[] args);

	/// <summary>
	/// progress runs from 0 to 1 over a package.
	/// </summary>
	public delegate void LoadingProgressDelegate(float progress, string name, params object[] args);

	/// <summary>
	/// text is null when the file could not be read.
	/// </summary>
	public delegate void LoadingStringFinishedDelegate(string fileName, string text);

	public delegate void LoadingObjectFinishedDelegate(string fileName, object result);

	/// <summary>
	/// rows holds one string[] per CSV line.
	/// </summary>
	public delegate void LoadingArrayListFinishedDelegate(string name, ArrayList rows);
}
