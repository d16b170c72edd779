/*
 * Holds a chapter's name and its ordered list of stage LevelInfo records.
 */
using System.Collections.Generic;

using System.Xml.Serialization;

public class ChapterInfo
{
	public string chapterName;
	
	public List<LevelInfo> stageList = new List<LevelInfo>();
}
