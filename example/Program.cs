/*
 * Runs one demo scene chosen by the first command-line argument and passes it the remaining
 * arguments. "all" runs every scene in the table with no arguments, and a missing or unknown name
 * prints the usage and returns 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class Program
{
	public static readonly Dictionary<string, Action<string[]>> Scenes = new Dictionary<string, Action<string[]>>
	{
		{ "alarm", PropScenes.Alarm },
		{ "barricade", PropScenes.Barricade },
		{ "barrel", PropScenes.Barrel },
		{ "brain", BrainScene.Play },
		{ "human", HumanScene.Play },
		{ "settings", SettingsScene.Play },
		{ "chapters", ChaptersScene.Play },
	};

	public static int Main(string[] args)
	{
		var scene = args.FirstOrDefault();
		if (scene == "all")
		{
			foreach (var play in Scenes.Values)
			{
				play(new string[0]);
			}
			return 0;
		}
		if (scene == null || !Scenes.ContainsKey(scene))
		{
			Console.Error.WriteLine("usage: <scene> [args]; scenes: all, " + string.Join(", ", Scenes.Keys));
			return 1;
		}
		Scenes[scene](args.Skip(1).ToArray());
		return 0;
	}
}
