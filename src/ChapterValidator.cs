/*
 * Checks a chapter and returns its error codes, an empty list when none apply.
 */
using System.Collections.Generic;
using System.Linq;

public static class ChapterValidator
{
	public enum ErrorCode
	{
		DuplicateLevelIdentifiers
	}

	public static List<ErrorCode> Validate(Chapter chapter)
	{
		var errors = new List<ErrorCode>();
		// Entries counts alternates too, so fewer distinct identifiers than entries means some
		// identifier repeats.
		if (chapter.Entries().Count() > chapter.GetAllLevelIds().Count)
		{
			errors.Add(ErrorCode.DuplicateLevelIdentifiers);
		}
		return errors;
	}
}
