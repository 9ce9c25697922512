/*
 * Rejects blank names, names made only of dots, and names with invalid file characters.
 */
using System.IO;

public static class FileHelper
{
	public static bool IsFileNameValid(string name)
	{
		return !string.IsNullOrWhiteSpace(name) && name.Trim('.').Length > 0 && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
	}
}
