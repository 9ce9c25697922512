/*
 * Reads and writes chapter and level XML through XmlSerializer, with Mode choosing the folder for
 * every call that does not take a mode itself. Chapters are cached by full path: GetChapterByName
 * loads on first use or on reload, and save, remove and rename keep the cache in step with the
 * files. Levels are not cached and are reread from disk on every query.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

// The chapters and levels of a source, as XML files: <source>/Chapters/<chapter name>.xml and <source>/Levels/*.xml,
// the source being Application.streamingAssetsPath for the official levels and persistentDataPath for the user's own.
public static class LevelManager
{
	public enum SourceMode
	{
		OfficialLevels,
		EditorCustomLevels
	}

	/// <summary>
	/// Changing Mode switches folders for later calls; cached chapters stay keyed by their old
	/// paths.
	/// </summary>
	public static SourceMode Mode;

	/// <summary>
	/// Keyed by full file path, so the same name under the two sources is cached separately.
	/// </summary>
	private static readonly Dictionary<string, Chapter> chapters = new Dictionary<string, Chapter>();

	private static string Folder(SourceMode mode, string name)
	{
		return Path.Combine(mode == SourceMode.OfficialLevels ? Application.streamingAssetsPath : Application.persistentDataPath, name);
	}

	private static string ChapterPath(string name, SourceMode mode)
	{
		return Path.Combine(Folder(mode, "Chapters"), name + ".xml");
	}

	private static IEnumerable<string> Files(string name)
	{
		var folder = Folder(Mode, name);
		// Ordinal sort gives one order regardless of culture; a missing folder yields nothing
		// instead of throwing.
		return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml").OrderBy(f => f, System.StringComparer.Ordinal) : Enumerable.Empty<string>();
	}

	private static T Read<T>(string path)
	{
		using (var stream = File.OpenRead(path))
		{
			return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
		}
	}

	public static List<Chapter> GetChapters()
	{
		return Files("Chapters").Select(f => GetChapterByName(Path.GetFileNameWithoutExtension(f), false)).ToList();
	}

	public static Chapter GetChapterByName(string name, bool reload)
	{
		var path = ChapterPath(name, Mode);
		// A missing file returns null even when a cached entry exists for that path.
		if (!File.Exists(path))
		{
			return null;
		}
		if (reload || !chapters.ContainsKey(path))
		{
			var chapter = Read<Chapter>(path);
			chapter.Name = name;
			// Container is skipped by XML, so back references are rebuilt here; an alternate
			// points at its main level's container.
			foreach (var container in chapter.LevelContainers)
			{
				foreach (var level in container.Levels)
				{
					level.Container = container;
					if (level.AlternateLevel != null)
					{
						level.AlternateLevel.Container = container;
					}
				}
			}
			chapters[path] = chapter;
		}
		return chapters[path];
	}

	public static Chapter CreateChapter(string name)
	{
		var chapter = new Chapter { Name = name };
		// Appends 2, 3 and on until a name is free; e.g. with My and My 2 taken, the chapter
		// becomes My 3.
		for (var i = 2; IsChapterNameExists(chapter.Name, Mode); i++)
		{
			chapter.Name = name + " " + i;
		}
		// Saved at once, so the name is claimed on disk and the chapter is cached.
		SaveChapter(chapter);
		return chapter;
	}

	public static void RemoveChapter(Chapter chapter)
	{
		var path = ChapterPath(chapter.Name, Mode);
		File.Delete(path);
		chapters.Remove(path);
	}

	public static void SaveChapter(Chapter chapter)
	{
		var path = ChapterPath(chapter.Name, Mode);
		// Creates the Chapters folder on the first save.
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		using (var stream = File.Create(path))
		{
			new XmlSerializer(typeof(Chapter)).Serialize(stream, chapter);
		}
		// Caches the saved object itself, so later reads without reload return this same instance.
		chapters[path] = chapter;
	}

	public static bool IsChapterNameExists(string name, SourceMode mode)
	{
		return File.Exists(ChapterPath(name, mode));
	}

	public static class ChapterIndex
	{
		/// <summary>
		/// Fails without change when the source is missing or the target name is taken; the file
		/// and cache move before Name changes, because ChapterPath uses the old name.
		/// </summary>
		public static bool RemameChapter(Chapter chapter, string newName)
		{
			var from = ChapterPath(chapter.Name, Mode);
			var to = ChapterPath(newName, Mode);
			if (!File.Exists(from) || File.Exists(to))
			{
				return false;
			}
			File.Move(from, to);
			chapters.Remove(from);
			chapters[to] = chapter;
			chapter.Name = newName;
			return true;
		}
	}

	public static List<Level> GetLevels()
	{
		// Ordered by Id; every level file is read again on each call.
		return Files("Levels").Select(Read<Level>).OrderBy(l => l.Id).ToList();
	}

	public static Dictionary<ulong, Level> GetLevelCollection()
	{
		// ToDictionary throws if two level files share an Id.
		return GetLevels().ToDictionary(l => l.Id);
	}

	public static Level GetLevelById(ulong id)
	{
		Level level;
		return GetLevelCollection().TryGetValue(id, out level) ? level : null;
	}

	public static Level GetLevelByName(string name)
	{
		// The first level in Id order whose name matches exactly, or null.
		return GetLevels().FirstOrDefault(l => l.Name == name);
	}
}
