/*
 * A chapter entry: level identifier, optional alternate, and its container reference, which XML
 * skips.
 */
using System.Xml.Serialization;

public class ChapterLevel
{
	public ulong LevelId;
	public ChapterLevel AlternateLevel;
	public bool IsAlternate;
	[XmlIgnore] public ChapterLevelContainer Container;

	public ChapterLevel()
	{
	}

	public ChapterLevel(ulong levelId)
	{
		LevelId = levelId;
	}
}
