/*
 * Xunit tests of the chapter editing menu. Each test gets its own temporary folder as
 * persistentDataPath, which Dispose deletes, and works in EditorCustomLevels mode unless it
 * switches. Chapters are created and saved through LevelManager, then Menu builds the menu over
 * that folder. The ChaptersScene helpers click buttons, type into fields, select chapters and tree
 * nodes, and render the level tree as text such as Level 1 [Farm [Lab]]. W reads a named widget of
 * the menu, and Dialog.Shown is the dialog left open by the last action.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZNT.LevelEditor;
using static ChaptersScene;

public class ChaptersTests : IDisposable
{
	/// <summary>
	/// A new GUID per test instance keeps separate runs from sharing chapter files.
	/// </summary>
	private readonly string folder = Path.Combine(Path.GetTempPath(), "znt-chapters-" + Guid.NewGuid());
	/// <summary>
	/// Set by Menu; the helpers below read widgets from whichever menu was built last.
	/// </summary>
	private EditChapterMenu menu;

	public ChaptersTests()
	{
		Host.Begin("test");
		Application.persistentDataPath = folder;
		LevelManager.Mode = LevelManager.SourceMode.EditorCustomLevels;
	}

	public void Dispose()
	{
		Directory.Delete(folder, true);
	}

	/// <summary>
	/// Creates the named chapters before the menu is built, so the menu's list starts with them in
	/// that order.
	/// </summary>
	private EditChapterMenu Menu(params string[] chapters)
	{
		foreach (var name in chapters)
		{
			LevelManager.CreateChapter(name);
		}
		return menu = Build(folder);
	}

	private T W<T>(string field)
	{
		return ChaptersScene.W<T>(menu, field);
	}

	private string[] List()
	{
		return W<ListView>("chapterList").Items;
	}

	/// <summary>
	/// Chapter D has two slots. The first holds level 101 with alternate 102; the second holds 102,
	/// 101 and 103, so 101 and 102 each appear twice. It is published with workshop id 7 and saved
	/// before any menu exists.
	/// </summary>
	private Chapter Duplicated()
	{
		var chapter = LevelManager.CreateChapter("D");
		chapter.AddLevelToContainer(chapter.AddLevelContainer(), new ChapterLevel(101) { AlternateLevel = new ChapterLevel(102) { IsAlternate = true } });
		var slot = chapter.AddLevelContainer();
		foreach (var id in new ulong[] { 102, 101, 103 })
		{
			chapter.AddLevelToContainer(slot, new ChapterLevel(id));
		}
		chapter.Published = true;
		chapter.SteamWorkshopId = 7;
		LevelManager.SaveChapter(chapter);
		return chapter;
	}

	[Fact]
	public void OnlyADeveloperSwitchesTheSource()
	{
		// Official levels live under streamingAssetsPath, placed here inside the test folder so
		// that Dispose removes them too.
		Application.streamingAssetsPath = Path.Combine(folder, "StreamingAssets");
		LevelManager.Mode = LevelManager.SourceMode.OfficialLevels;
		LevelManager.CreateChapter("Story");
		// IsUserDev is static and is reset in finally, so a failing assert cannot leave later
		// tests running as a developer.
		UserManager.IsUserDev = true;
		try
		{
			Menu();
			Assert.False(W<CanvasGroup>("levelGroup").blocksRaycasts);
			Assert.Equal(new[] { "Story" }, List());
			SelectChapter(menu, "Story");
			Type(menu, "chapterTitleMenu", "Alpha");
			// Switching the source with an unsaved title change first asks to save Story. After
			// saving and a second of frames, the other source lists no chapters and editing is
			// locked.
			W<Dropdown>("sourceDropdown").value = 1;
			Assert.Equal("Save Story?", Dialog.Shown.Title);
			Dialog.Shown.Click("Save");
			Engine.Frames(1f);
			Assert.Empty(List());
			Assert.False(W<Button>("saveChapterButton").interactable || W<CanvasGroup>("levelGroup").blocksRaycasts);
		}
		finally
		{
			UserManager.IsUserDev = false;
		}
		// A second Begin starts a new scene for the non-developer half, where the source dropdown
		// cannot be used.
		Host.Begin("test");
		Menu("Mine");
		Assert.False(W<Dropdown>("sourceDropdown").interactable);
		Assert.Equal(new[] { "Mine" }, List());
	}

	[Fact]
	public void AddingTwiceGivesTwoChapters()
	{
		Menu();
		Click(menu, "addChapterButton");
		Click(menu, "addChapterButton");
		// The second added chapter gets the suffix 2 instead of a repeated name, and is written to
		// disk at once as Chapters/New Chapter 2.xml.
		Assert.Equal(new[] { "New Chapter", "New Chapter 2" }, List());
		Assert.True(File.Exists(Path.Combine(folder, "Chapters", "New Chapter 2.xml")));
	}

	[Fact]
	public void SelectingAfterAChangeAsksToSaveFirst()
	{
		Menu("A", "B");
		SelectChapter(menu, "A");
		Type(menu, "chapterTitleMenu", "Alpha");
		SelectChapter(menu, "B");
		Assert.Equal("Save A?", Dialog.Shown.Title);
		Dialog.Shown.Click("Save");
		Assert.Equal("B", W<InputField>("fileNameField").text);
		Assert.Equal("Alpha", LevelManager.GetChapterByName("A", true).Title.Text);
	}

	[Fact]
	public void RenameRefusesABadOrUsedName()
	{
		Menu("A", "B");
		SelectChapter(menu, "A");
		// Each name is typed and submitted in turn: x/y is refused as invalid, B as already used,
		// and C is accepted with no dialog, so Dialog.Shown?.Title is null then. Dialog.Close runs
		// every round, even when nothing is shown.
		foreach (var name in new[] { "x/y", "B", "C" })
		{
			Type(menu, "fileNameField", name);
			Click(menu, "renameFileButton");
			Assert.Equal(name == "C" ? null : name == "B" ? "Name Already Used" : "Invalid File Name", Dialog.Shown?.Title);
			Dialog.Close();
		}
		// The renamed chapter keeps its place before B, and A.xml is gone from the folder.
		Assert.Equal(new[] { "C", "B" }, List());
		Assert.False(File.Exists(Path.Combine(folder, "Chapters", "A.xml")));
	}

	[Fact]
	public void RemoveDeletesAndSelectsTheOneBefore()
	{
		Menu("A", "B");
		SelectChapter(menu, "B");
		Click(menu, "removeChapterButton");
		// Removal needs the Delete confirmation, after which the chapter before the removed one
		// becomes selected.
		Dialog.Shown.Click("Delete");
		Assert.Equal(new[] { "A" }, List());
		Assert.False(File.Exists(Path.Combine(folder, "Chapters", "B.xml")));
		Assert.Equal("A", W<InputField>("fileNameField").text);
	}

	[Fact]
	public void LevelMenuOpensOnSlotsAndLevelsWithoutAlternateOfferingUnusedLevels()
	{
		Menu("A");
		SelectChapter(menu, "A");
		// AddLevel returns the level names it offers, or null when it offers none. The slot is
		// offered every level, and Farm's list leaves out Farm, which is already used. Farm, once
		// it has an alternate, and the alternate Lab are offered nothing.
		AddLevel(menu);
		// The cutscene index set here is read back at the end as the option text Lab.
		W<Dropdown>("cutsceneDropdown").value = 2;
		SelectNode(menu, "Level 1");
		Assert.Equal(Levels, AddLevel(menu, "Farm"));
		SelectNode(menu, "Level 1", "Farm");
		Assert.Equal(new[] { "Town", "Lab" }, AddLevel(menu, "Lab"));
		SelectNode(menu, "Level 1", "Farm");
		Assert.Null(AddLevel(menu));
		SelectNode(menu, "Level 1", "Farm", "Lab");
		Assert.Null(AddLevel(menu));
		Assert.Equal("Level 1 [Farm [Lab]]", Tree(menu));
		var cutscene = W<Dropdown>("cutsceneDropdown");
		Assert.Equal("Lab", cutscene.options[cutscene.value].text);
	}

	[Fact]
	public void RemovingRenumbersSlotsAndUnlinksAlternates()
	{
		Menu("A");
		SelectChapter(menu, "A");
		AddLevel(menu);
		AddLevel(menu);
		SelectNode(menu, "Level 2");
		AddLevel(menu, "Farm");
		SelectNode(menu, "Level 2", "Farm");
		AddLevel(menu, "Town");
		SelectNode(menu, "Level 1");
		// Removing Level 1 renumbers the second slot to Level 1. Removing Town afterwards must
		// also clear Farm's AlternateLevel link, which is checked on the model.
		Click(menu, "removeLevelButton");
		Assert.Equal("Level 1 [Farm [Town]]", Tree(menu));
		SelectNode(menu, "Level 1", "Farm", "Town");
		Click(menu, "removeLevelButton");
		Assert.Equal("Level 1 [Farm]", Tree(menu));
		Assert.Null(Host.Get<Chapter>(menu, "selectedChapter").LevelContainers[0].Levels[0].AlternateLevel);
	}

	[Fact]
	public void SavedChapterShowsAgainAsSaved()
	{
		Menu("A", "B");
		SelectChapter(menu, "A");
		W<Toggle>("needUnlockToggle").isOn = true;
		AddLevel(menu);
		SelectNode(menu, "Level 1");
		Type(menu, "objectiveMenu", "Infect");
		W<Toggle>("showControlsToggle").isOn = true;
		// Values on the chapter and on its level are saved, then reloaded by selecting another
		// chapter and coming back.
		Click(menu, "saveChapterButton");
		SelectChapter(menu, "B");
		SelectChapter(menu, "A");
		SelectNode(menu, "Level 1");
		Assert.True(W<Toggle>("needUnlockToggle").isOn);
		Assert.True(W<Toggle>("showControlsToggle").isOn);
		Assert.Equal("Infect", Host.Get<InputField>(W<LocalizableStringMenu>("objectiveMenu"), "inputField").text);
	}

	[Fact]
	public void FixKeepsTheFirstEntryOfEachLevel()
	{
		Duplicated();
		Menu();
		SelectChapter(menu, "D");
		// The fix button is already shown on selection. Validation lists a single error for the
		// repeated ids, and after the fix the validation button is hidden.
		Assert.True(W<Button>("fixDuplicateIdsButton").gameObject.activeSelf);
		Click(menu, "validationButton");
		Assert.Equal(new[] { "DuplicateLevelIdentifiers" }, Host.Get<ListView>(W<ChapterValidatorMenu>("chapterValidator"), "errorList").Items);
		Click(menu, "fixDuplicateIdsButton");
		Assert.False(W<Button>("validationButton").gameObject.activeSelf);
		// After saving and reselecting, the first slot is unchanged and the second is reduced to
		// 103, with its repeats 102 and 101 dropped.
		Click(menu, "saveChapterButton");
		SelectChapter(menu, "D");
		Assert.Equal("Level 1 [Farm [Town]] | Level 2 [Lab]", Tree(menu));
	}

	[Fact]
	public void FixKeepsTheAlternateOfARepeatedEntry()
	{
		var chapter = LevelManager.CreateChapter("D");
		chapter.AddLevelToContainer(chapter.AddLevelContainer(), new ChapterLevel(101));
		// Slot 2 repeats 101 but carries alternate 102. The fix drops the repeat and keeps 102 in
		// its place, leaving two slots of one level each.
		chapter.AddLevelToContainer(chapter.AddLevelContainer(), new ChapterLevel(101) { AlternateLevel = new ChapterLevel(102) { IsAlternate = true } });
		LevelManager.SaveChapter(chapter);
		Menu();
		SelectChapter(menu, "D");
		Click(menu, "fixDuplicateIdsButton");
		Click(menu, "saveChapterButton");
		SelectChapter(menu, "D");
		Assert.Equal("Level 1 [Farm] | Level 2 [Town]", Tree(menu));
	}

	[Fact]
	public void AddLevelAfterRemovingALevelAddsASlot()
	{
		Menu("A");
		SelectChapter(menu, "A");
		AddLevel(menu);
		SelectNode(menu, "Level 1");
		AddLevel(menu, "Farm");
		SelectNode(menu, "Level 1", "Farm");
		Click(menu, "removeLevelButton");
		// Adding after the alternate is removed gives a second slot rather than a new alternate.
		AddLevel(menu);
		Assert.Equal("Level 1 | Level 2", Tree(menu));
	}

	[Fact]
	public void CancelKeepsTheEdits()
	{
		Menu("A", "B");
		SelectChapter(menu, "A");
		W<Toggle>("needUnlockToggle").isOn = true;
		SelectChapter(menu, "B");
		// Cancel in the save prompt keeps chapter A selected with its unsaved change, and Save
		// stays enabled.
		Dialog.Shown.Click("Cancel");
		Assert.True(Host.Get<Chapter>(menu, "selectedChapter").NeedUnlock);
		Assert.True(W<Button>("saveChapterButton").interactable);
	}

	[Fact]
	public void UnlinkClearsTheWorkshopLink()
	{
		Duplicated();
		Menu();
		SelectChapter(menu, "D");
		Click(menu, "unlinkWorkshopButton");
		// Unlinking after confirmation clears Published and changes the workshop id from 7 to 0.
		// This counts as an unsaved change, so Save is enabled.
		Dialog.Shown.Click("Unlink");
		var chapter = Host.Get<Chapter>(menu, "selectedChapter");
		Assert.False(chapter.Published);
		Assert.Equal(0ul, chapter.SteamWorkshopId);
		Assert.True(W<Button>("saveChapterButton").interactable);
	}

	[Fact]
	public void QuitUnloadsTheScene()
	{
		Menu();
		Click(menu, "closeButton");
		// Compares with == rather than Assert.Null, so the check goes through UnityEngine.Object's
		// equality, under which a destroyed component equals null.
		Assert.True(menu == null);
	}

	[Fact]
	public void ChapterReadsBackAsSaved()
	{
		var saved = Duplicated();
		var read = LevelManager.GetChapterByName("D", true);
		var xml = new XmlSerializer(typeof(Chapter));
		var texts = new[] { new StringWriter(), new StringWriter() };
		// Both chapters are written as XML and the texts compared, so every serialized field must
		// survive the save and load. NotSame makes sure the loaded chapter is a new object, not
		// the one already in memory.
		xml.Serialize(texts[0], saved);
		xml.Serialize(texts[1], read);
		Assert.NotSame(saved, read);
		Assert.Equal(texts[0].ToString(), texts[1].ToString());
		// Loading must also point the alternate's Container back at the very slot that holds it.
		Assert.Same(read.LevelContainers[0], read.LevelContainers[0].Levels[0].AlternateLevel.Container);
	}
}
