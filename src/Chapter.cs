/*
 * Holds a chapter's levels in ordered containers, each level possibly carrying one alternate.
 * Entries flattens them in order, and GetAllLevelIds and FixDuplicatedLevelIdentifiers work on
 * identifiers across all containers. Name is skipped by XML, so whoever loads a chapter must set
 * it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class Chapter
{
	[XmlIgnore] public string Name;
	public LocalizableString Title;
	public bool NeedUnlock;
	public bool PlayEndCutscene;
	public ChapterLevel EndCutscene;
	public List<ChapterLevelContainer> LevelContainers = new List<ChapterLevelContainer>();
	public bool Published;
	public ulong SteamWorkshopId;

	public ChapterLevelContainer AddLevelContainer()
	{
		var container = new ChapterLevelContainer();
		LevelContainers.Add(container);
		return container;
	}

	public void AddLevelToContainer(ChapterLevelContainer container, ChapterLevel level)
	{
		// Container is skipped by XML, so this back reference is set here and rebuilt on load.
		level.Container = container;
		container.Levels.Add(level);
	}

	public void RemoveLevelContainer(ChapterLevelContainer container)
	{
		LevelContainers.Remove(container);
	}

	public void RemoveLevelFromContainer(ChapterLevelContainer container, ChapterLevel level)
	{
		container.Levels.Remove(level);
	}

	// every entry: the levels of the containers, each followed by its alternate
	public IEnumerable<ChapterLevel> Entries()
	{
		foreach (var container in LevelContainers)
		{
			foreach (var level in container.Levels)
			{
				yield return level;
				if (level.AlternateLevel != null)
				{
					yield return level.AlternateLevel;
				}
			}
		}
	}

	public C5.HashSet<ulong> GetAllLevelIds()
	{
		// Repeated identifiers collapse into one, so this set can be smaller than the number of
		// entries.
		var ids = new C5.HashSet<ulong>();
		foreach (var level in Entries())
		{
			ids.Add(level.LevelId);
		}
		return ids;
	}

	// keeps the first entry of each level
	public void FixDuplicatedLevelIdentifiers()
	{
		var seen = new HashSet<ulong>();
		foreach (var container in LevelContainers)
		{
			// RemoveAll runs the predicate once per level in order and seen is shared across
			// containers; e.g. two entries with id 5, the second having alternate 7, leave 5 and
			// then an entry with id 7 and no alternate.
			container.Levels.RemoveAll(level =>
			{
				if (!seen.Add(level.LevelId))
				{
					if (level.AlternateLevel == null)
					{
						return true;
					}
					// a repeated entry gives its place to its alternate
					level.LevelId = level.AlternateLevel.LevelId;
					level.AlternateLevel = null;
					// The entry is dropped only if its alternate's identifier was also seen
					// already.
					return !seen.Add(level.LevelId);
				}
				// A kept level whose alternate repeats a seen identifier stays, but loses the
				// alternate.
				if (level.AlternateLevel != null && !seen.Add(level.AlternateLevel.LevelId))
				{
					level.AlternateLevel = null;
				}
				return false;
			});
		}
	}
}
