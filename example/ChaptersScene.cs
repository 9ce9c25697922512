/*
 * Drives the level editor's chapter menu through a scripted session and prints what it shows and
 * what lands on disk. Build points the app's data paths at one folder, seeds level files there if
 * none exist, and assembles the menu with sub-menus and widgets made on the spot. W, Click, Type,
 * SelectChapter, SelectNode and AddLevel then act on the menu's private widget fields by name, and
 * Press answers whichever UIWidgets dialog is shown. Play first saves a chapter that repeats a
 * level through LevelManager, so the later validation step has duplicate ids to work on.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UIWidgets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ZNT.LevelEditor;

// The level editor's chapter menu: the user's data (Chapters/, Levels/) in a folder, the official data in its StreamingAssets/.
public static class ChaptersScene
{
	/// <summary>
	/// Build writes one file per name and gives file i the id 101 + i, so Farm is 101, Town 102 and
	/// Lab 103; these are the ids Play's Duplicates chapter refers to.
	/// </summary>
	public static readonly string[] Levels = { "Farm", "Town", "Lab" };

	public static EditChapterMenu Build(string folder)
	{
		// Both data paths follow the folder, so levels, chapters and official data are read and
		// written under it.
		Application.persistentDataPath = folder;
		Application.streamingAssetsPath = Path.Combine(folder, "StreamingAssets");
		var levels = Path.Combine(folder, "Levels");
		// Seeds only when Levels is missing or holds no file; if any file exists, the folder is
		// left as it is.
		if (!Directory.Exists(levels) || Directory.GetFiles(levels).Length == 0)
		{
			Directory.CreateDirectory(levels);
			Host.Print("no level yet: writing the levels {0} in {1}, as the level editor would", string.Join(", ", Levels), levels);
			for (var i = 0; i < Levels.Length; i++)
			{
				using (var stream = File.Create(Path.Combine(levels, Levels[i] + ".xml")))
				{
					// Each level carries just its id and name.
					new XmlSerializer(typeof(Level)).Serialize(stream, new Level { Id = 101 + (ulong)i, Name = Levels[i] });
				}
			}
		}
		// Set before the menu is made, so its startup sees the chapter editor scene as active.
		SceneManager.ActiveScene = "EditorEditChapterScene";
		// The menu stays inactive until every field is filled.
		var gameObject = Host.Inactive("EditChapterMenu");
		var menu = gameObject.AddComponent<EditChapterMenu>();
		// Each sub-menu gets a child named after the menu field it fills. All but chapterValidator
		// are activated, so the validator starts hidden.
		foreach (var field in new[] { "chapterTitleMenu", "levelTitleMenu", "objectiveMenu", "challengeTitleMenu", "challengeMenu", "chapterValidator" })
		{
			var part = Host.Inactive(field, gameObject.transform);
			var component = part.AddComponent(field == "chapterValidator" ? typeof(ChapterValidatorMenu) : typeof(LocalizableStringMenu));
			// Fills the sub-menu's own empty widget fields before the menu gets it.
			Host.Widgets(component);
			part.SetActive(field != "chapterValidator");
			Host.Set(menu, field, component);
		}
		Host.Set(menu, "officialOptions", new[] { Host.Inactive("officialOption", gameObject.transform) });
		// Runs after the six sub-menus are assigned; Widgets fills only fields that are still
		// null, so it leaves those six alone.
		Host.Widgets(menu);
		// The options are added before activation, so they exist when the menu starts.
		W<Dropdown>(menu, "sourceDropdown").AddOptions(new[] { "Official", "My chapters" }.Select(o => new Dropdown.OptionData(o)).ToList());
		gameObject.SetActive(true);
		// Runs a second's worth of frames before the menu is returned.
		Engine.Frames(1f);
		return menu;
	}

	/// <summary>
	/// Reads a private menu field by name; T must match the stored value, because Host.Get casts
	/// it.
	/// </summary>
	public static T W<T>(EditChapterMenu menu, string field)
	{
		return Host.Get<T>(menu, field);
	}

	public static void Click(EditChapterMenu menu, string button)
	{
		// Invokes the listeners directly, whether or not the button is interactable.
		W<Button>(menu, button).onClick.Invoke();
	}

	public static void Type(EditChapterMenu menu, string field, string text)
	{
		// A plain InputField is used as is. Any other field is taken as a LocalizableStringMenu
		// and its inner inputField is set, so a field of neither kind makes the cast fail.
		var input = W<object>(menu, field) as InputField ?? Host.Get<InputField>(W<LocalizableStringMenu>(menu, field), "inputField");
		input.text = text;
	}

	public static void SelectChapter(EditChapterMenu menu, string name)
	{
		var list = W<ListView>(menu, "chapterList");
		// Selects by index in the data source; a name that is not there gives an index of -1.
		list.Select(list.DataSource.IndexOf(name));
	}

	public static void SelectNode(EditChapterMenu menu, params string[] path)
	{
		var tree = W<TreeView>(menu, "levelTree");
		// Walks down from a root node by name; First throws when no node at that level has the
		// name.
		var node = tree.Nodes.First(n => n.Item.Name == path[0]);
		foreach (var name in path.Skip(1))
		{
			node = node.Nodes.First(n => n.Item.Name == name);
		}
		tree.SelectNode(node);
	}

	// clicks the add level button and picks the level from the level menu, which opens on a slot or a level without alternate
	public static string[] AddLevel(EditChapterMenu menu, string level = null)
	{
		Click(menu, "addLevelButton");
		var levelMenu = W<ListView>(menu, "levelMenu");
		if (level != null)
		{
			// Picks the level by its index in the menu's items.
			levelMenu.Select(Array.IndexOf(levelMenu.Items, level));
		}
		// Null means the click did not show the level menu and no level was picked; Play uses this
		// to test whether the menu opens.
		return levelMenu.gameObject.activeSelf || level != null ? levelMenu.Items : null;
	}

	public static string Tree(EditChapterMenu menu)
	{
		// Roots are separated by " | ", and children follow in brackets, e.g. "Level 1 [Farm
		// [Lab], Town] | Level 2".
		return string.Join(" | ", W<TreeView>(menu, "levelTree").Nodes.Select(Node));
	}

	private static string Node(TreeNode<TreeViewItem> node)
	{
		// A null or empty child list adds nothing, so a leaf prints as its bare name.
		return node.Item.Name + (node.Nodes == null || node.Nodes.Count == 0 ? "" : " [" + string.Join(", ", node.Nodes.Select(Node)) + "]");
	}

	public static string DialogText()
	{
		// With a dialog shown, gives its title in quotes followed by its button names in brackets.
		return UIWidgets.Dialog.Shown == null ? "none" : "\"" + UIWidgets.Dialog.Shown.Title + "\" [" + string.Join(", ", UIWidgets.Dialog.Shown.Buttons.Keys) + "]";
	}

	public static void Press(string button)
	{
		Host.Print("dialog {0}: {1}", DialogText(), button);
		// Needs a dialog on screen; the button is chosen by its name.
		UIWidgets.Dialog.Shown.Click(button);
	}

	private static void Show(EditChapterMenu menu)
	{
		var cutscene = W<Dropdown>(menu, "cutsceneDropdown");
		Host.Print("title \"{0}\", need unlock {1}, play end cutscene {2}, cutscene {3}, validation shown {4}, workshop shown {5} id {6}, file name \"{7}\"",
			Host.Get<InputField>(W<LocalizableStringMenu>(menu, "chapterTitleMenu"), "inputField").text, W<Toggle>(menu, "needUnlockToggle").isOn,
			W<Toggle>(menu, "playEndCutsceneToggle").isOn, cutscene.options[cutscene.value].text, W<Button>(menu, "validationButton").gameObject.activeSelf,
			W<GameObject>(menu, "workshopIdContainer").activeSelf, W<InputField>(menu, "workshopIdField").text, W<InputField>(menu, "fileNameField").text);
		Host.Print("level tree: {0}", Tree(menu));
	}

	private static void List(EditChapterMenu menu)
	{
		// Sets the menu's list beside the files actually in Chapters under the data path, sorted
		// by name.
		Host.Print("chapter list: {0}; files: {1}", string.Join(", ", W<ListView>(menu, "chapterList").Items),
			string.Join(", ", Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Chapters")).Select(Path.GetFileName).OrderBy(f => f)));
	}

	public static void Play(string[] args)
	{
		Host.Begin("chapters");
		// Uses the first argument, or chapters-data under the working folder, made absolute.
		var folder = Path.GetFullPath(args.FirstOrDefault() ?? "chapters-data");
		// Set before saving so the chapter below is written into this folder; Build sets it again.
		Application.persistentDataPath = folder;
		LevelManager.Mode = LevelManager.SourceMode.EditorCustomLevels;
		// Farm (101) appears in two containers, and the second Farm has Lab (103) as its
		// alternate; Town (102) shares the first container. The chapter is published with workshop
		// id 4242, which the unlink step acts on later.
		var twice = new Chapter { Name = "Duplicates", Published = true, SteamWorkshopId = 4242 };
		var slot = twice.AddLevelContainer();
		twice.AddLevelToContainer(slot, new ChapterLevel(101));
		twice.AddLevelToContainer(twice.AddLevelContainer(), new ChapterLevel(101) { AlternateLevel = new ChapterLevel(103) { IsAlternate = true } });
		twice.AddLevelToContainer(slot, new ChapterLevel(102));
		LevelManager.SaveChapter(twice);
		Host.Print("folder {0}: written the chapter Duplicates (Farm used twice, the second with Lab, used once, as its alternate), published as 4242", folder);

		var menu = Build(folder);
		var source = W<Dropdown>(menu, "sourceDropdown");
		Host.Print("1. developer {0}: source \"{1}\", switchable {2}, mode {3}, official options shown {4}", UserManager.IsUserDev, source.options[source.value].text,
			source.interactable, LevelManager.Mode, W<GameObject[]>(menu, "officialOptions")[0].activeSelf);
		List(menu);

		Click(menu, "addChapterButton");
		Click(menu, "addChapterButton");
		// The two chapters just added are the last two items of the list.
		var names = W<ListView>(menu, "chapterList").Items.Skip(W<ListView>(menu, "chapterList").Items.Length - 2).ToArray();
		Host.Print("2. add chapter twice");
		List(menu);

		SelectChapter(menu, names[0]);
		Host.Print("3. select {0}", names[0]);
		Show(menu);

		Host.Print("6. edit {0}", names[0]);
		Type(menu, "chapterTitleMenu", "The Farm");
		W<Toggle>(menu, "needUnlockToggle").isOn = true;
		W<Toggle>(menu, "playEndCutsceneToggle").isOn = true;
		W<Dropdown>(menu, "cutsceneDropdown").value = 2;
		AddLevel(menu);
		AddLevel(menu);
		SelectNode(menu, "Level 1");
		// Each AddLevel call with a name picks that level on the selected node and returns what
		// the level menu offered.
		Host.Print("on Level 1 the level menu offers {0}", string.Join(", ", AddLevel(menu, "Farm")));
		var cutscene = W<Dropdown>(menu, "cutsceneDropdown");
		Host.Print("end cutscene shown {0}, choices {1}", cutscene.options[cutscene.value].text, string.Join(", ", cutscene.options.Select(o => o.text)));
		SelectNode(menu, "Level 1");
		Host.Print("on Level 1 the level menu offers {0}", string.Join(", ", AddLevel(menu, "Town")));
		SelectNode(menu, "Level 1", "Farm");
		Host.Print("on Farm the level menu offers {0}", string.Join(", ", AddLevel(menu, "Lab")));
		SelectNode(menu, "Level 1", "Farm");
		// Tests whether the level menu still opens on a level that already has an alternate.
		Host.Print("on Farm, which has its alternate, the level menu opens: {0}", AddLevel(menu) != null);
		SelectNode(menu, "Level 1");
		Type(menu, "levelTitleMenu", "Arrival");
		Type(menu, "objectiveMenu", "Infect everyone");
		Type(menu, "challengeTitleMenu", "Quick");
		Type(menu, "challengeMenu", "In one minute");
		W<Toggle>(menu, "showControlsToggle").isOn = true;
		W<Toggle>(menu, "showMutationChartToggle").isOn = true;
		// Deselects so the next Add Level is not made on Level 1.
		W<TreeView>(menu, "levelTree").DeselectCurrent();
		AddLevel(menu);
		Host.Print("level tree: {0}", Tree(menu));
		SelectNode(menu, "Level 2");
		Click(menu, "removeLevelButton");
		// Path from the slot down: Level 1, its level Farm, then Farm's alternate Lab.
		SelectNode(menu, "Level 1", "Farm", "Lab");
		Click(menu, "removeLevelButton");
		Host.Print("removed the slot Level 2 and the alternate Lab: {0}", Tree(menu));
		SelectNode(menu, "Level 1", "Town");
		Click(menu, "removeLevelButton");
		AddLevel(menu);
		Host.Print("removed the level Town, then Add Level adds a slot: {0}", Tree(menu));

		Click(menu, "saveChapterButton");
		// The prints call the save button's interactable flag "unsaved".
		Host.Print("7. save: unsaved {0}; {1}.xml:", W<Button>(menu, "saveChapterButton").interactable, names[0]);
		Console.WriteLine(File.ReadAllText(Path.Combine(folder, "Chapters", names[0] + ".xml")));

		Host.Print("3. need unlock off, then select {0}", names[1]);
		// Turning the toggle off makes an unsaved change, so switching chapters raises a dialog:
		// Cancel keeps the change, then Don't Save drops it.
		W<Toggle>(menu, "needUnlockToggle").isOn = false;
		SelectChapter(menu, names[1]);
		Press("Cancel");
		Host.Print("cancelled: need unlock {0}, unsaved {1}", W<Toggle>(menu, "needUnlockToggle").isOn, W<Button>(menu, "saveChapterButton").interactable);
		SelectChapter(menu, names[1]);
		Press("Don't Save");
		Show(menu);
		Host.Print("7. select {0} again", names[0]);
		SelectChapter(menu, names[0]);
		Show(menu);

		Host.Print("4. rename {0}", names[0]);
		// Tries three names: one with a slash, one already used by the other new chapter, and a
		// plain one; any dialog a name raises is dismissed with Ok.
		foreach (var name in new[] { "Farm/Days", names[1], "Farm Days" })
		{
			Type(menu, "fileNameField", name);
			Click(menu, "renameFileButton");
			Host.Print("to \"{0}\": dialog {1}", name, DialogText());
			if (UIWidgets.Dialog.Shown != null)
			{
				Press("Ok");
			}
		}
		List(menu);

		// Removes the renamed chapter and the second new one, confirming each with Delete.
		foreach (var name in new[] { "Farm Days", names[1] })
		{
			Host.Print("5. remove {0}", name);
			SelectChapter(menu, name);
			Click(menu, "removeChapterButton");
			Press("Delete");
			List(menu);
			Host.Print("selected: {0}", W<InputField>(menu, "fileNameField").text);
		}

		Host.Print("8. select and validate Duplicates");
		SelectChapter(menu, "Duplicates");
		Show(menu);
		// Duplicates holds level 101 in two containers, and the fix button that follows acts on
		// the repeated ids.
		Click(menu, "validationButton");
		Host.Print("validator shows {0}, fix shown {1}", string.Join(", ", Host.Get<ListView>(W<ChapterValidatorMenu>(menu, "chapterValidator"), "errorList").Items),
			W<Button>(menu, "fixDuplicateIdsButton").gameObject.activeSelf);
		Click(menu, "fixDuplicateIdsButton");
		Host.Print("fixed: validation shown {0}, fix shown {1}, unsaved {2}", W<Button>(menu, "validationButton").gameObject.activeSelf,
			W<Button>(menu, "fixDuplicateIdsButton").gameObject.activeSelf, W<Button>(menu, "saveChapterButton").interactable);

		Host.Print("9. unlink Duplicates from the workshop");
		Click(menu, "unlinkWorkshopButton");
		Press("Unlink");
		Host.Print("workshop id \"{0}\", unsaved {1}", W<InputField>(menu, "workshopIdField").text, W<Button>(menu, "saveChapterButton").interactable);
		// Saves, then selects Duplicates again to show what was kept.
		Click(menu, "saveChapterButton");
		SelectChapter(menu, "Duplicates");
		Show(menu);

		Host.Print("10. need unlock on, then quit");
		// A last unsaved change, so that closing raises the save dialog.
		W<Toggle>(menu, "needUnlockToggle").isOn = true;
		Click(menu, "closeButton");
		Press("Save");
		// menu == null uses Unity's destroyed-object equality, so it is true once the menu's
		// object is gone.
		Host.Print("dialog {0}, menu unloaded {1}", DialogText(), menu == null);
		Host.Print("files: {0}; Duplicates.xml:", string.Join(", ", Directory.GetFiles(Path.Combine(folder, "Chapters")).Select(Path.GetFileName).OrderBy(f => f)));
		Console.WriteLine(File.ReadAllText(Path.Combine(folder, "Chapters", "Duplicates.xml")));
	}
}
