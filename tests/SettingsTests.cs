/*
 * Drives the level editor's settings menu through its widgets and checks what reaches
 * LevelSettings, MutationSelector, the camera and the editor. The constructor starts the host and
 * builds the menu scene, and Dispose quits it after every test. Use, from SettingsScene, takes
 * pairs of a widget field name and a value, and buttons are paired with null.
 */
using System.Linq;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZNT.LevelEditor;
using static SettingsScene;

public class SettingsTests : System.IDisposable
{
	private readonly LevelSettingsMenu menu;
	private readonly LevelSettings settings;
	private readonly MutationSelector selector;

	public SettingsTests()
	{
		Host.Begin("test");
		menu = Build();
		settings = LevelSettings.Instance;
		selector = MutationSelector.Instance;
	}

	// The menu's scene is unloaded before the level's, as the editor does, so that its OnDestroy finds the toolbox.
	public void Dispose()
	{
		menu.Quit();
	}

	[Fact]
	public void OpenPutsTheToolAsideHidesTheEditorAndShowsTheValues()
	{
		// Opening the menu sets the editor's tool to None and hides the editor UI. The values
		// shown come from the level that Build sets up.
		Assert.Equal(Toolbox.ToolType.None, Toolbox.Instance.CurrentToolType);
		Assert.Equal(0, LevelEditorUi.Instance.group.alpha);
		Assert.Equal(20, Host.Get<Spinner>(menu, "maxZombieSpinner").Value);
		Assert.Equal("10", Host.Get<InputField>(menu, "startDnaField").text);
		Assert.Equal(1, Host.Get<Dropdown>(menu, "musicDropdown").value);
	}

	[Fact]
	public void GeneralSettingsAreSetWithTheLightInRange()
	{
		// Level type index 1 is Tutorial, which hides the challenge section. The slider's 0.6 is
		// stored as 0.25, not as the raw value.
		Use(menu, "levelTypeMenu", 1, "gravityMenu", 1, "ambientLightSlider", 0.6f, "allowRiseToggle", false, "maxEnemySpinner", 15);
		Assert.Equal(LevelType.Tutorial, settings.LevelType);
		Assert.False(Host.Get<GameObject>(menu, "challengeContainer").activeSelf);
		Assert.Equal(LevelSettings.GravityStyle.Reversed, settings.Gravity);
		Assert.Equal(0.25f, settings.AmbientLight);
		Assert.False(settings.AllowRiseFromTheDead);
		Assert.Equal(15, settings.MaxSpawnedHumans);
	}

	[Fact]
	public void EndConditionsAreSetAndTheirSectionsFollowTheToggles()
	{
		// Turning losing off hides its section and clears the zombies-remaining condition. Win
		// menu index 1 sets LoadLevelOnWin.
		Use(menu, "canLoseToggle", false, "escapeLevelToggle", true, "escapeCountSpinner", 4, "onWinMenu", 1, "completeDelaySpinner", 3f);
		Assert.False(Host.Get<GameObject>(menu, "loseContainer").activeSelf);
		Assert.True(Host.Get<GameObject>(menu, "escapeContainer").activeSelf);
		Assert.False(settings.UseZombiesRemainingConditions);
		Assert.Equal(4, settings.ZombiesEscapeNeeded);
		Assert.True(settings.LoadLevelOnWin);
		Assert.Equal(3f, settings.CompleteTiming);
	}

	[Fact]
	public void StartDnaIsKeptUnderTheMaxAndTextThatIsNoNumberIgnored()
	{
		Use(menu, "infiniteDna", true);
		Assert.False(Host.Get<CanvasGroup>(menu, "dnaGroup").interactable);
		// A start of 70 against a max of 40 is cut to 40, both in the selector and in the field's
		// text.
		Use(menu, "maxDnaField", "40", "startDnaField", "70");
		Assert.Equal(40, selector.Dna);
		Assert.Equal("40", Host.Get<InputField>(menu, "startDnaField").text);
		// The text lots is not a number and is ignored, but the lower max of 30 still cuts Dna to
		// 30. Turning contamination off disables its count field, yet the count of 5 is kept.
		Use(menu, "maxDnaField", "30", "startDnaField", "lots", "contaminationToggle", false, "contaminationCountField", "5", "tankToggle", true);
		Assert.Equal(30, selector.Dna);
		Assert.False(Host.Get<InputField>(menu, "contaminationCountField").interactable);
		Assert.Equal(5, selector.MutationCounts[MutationType.Contamination]);
		Assert.False(selector.AvailableMutations[MutationType.Contamination]);
		Assert.True(selector.AvailableMutations[MutationType.Tank]);
	}

	[Fact]
	public void ZoomsAreClampedAndTheSpinnersBoundsFollow()
	{
		// A minimum of 40 is clamped to 20, and the start zoom is pulled up with it.
		Use(menu, "minZoomSpinner", 40f);
		Assert.Equal(20f, settings.MinZoom);
		Assert.Equal(20f, settings.StartZoom);
		Use(menu, "minZoomSpinner", 6f, "maxZoomSpinner", 15f, "startZoomSpinner", 12f, "testZoomButton", null);
		Assert.Equal(6f, Host.Get<SpinnerFloat>(menu, "startZoomSpinner").Min);
		Assert.Equal(15f, Host.Get<SpinnerFloat>(menu, "minZoomSpinner").Max);
		Assert.Equal(12f, Camera.main.orthographicSize);
		Camera.main.orthographicSize = 30;
		// The camera's 30 is taken as the start zoom but clamped to the max of 15.
		Use(menu, "getZoomButton", null);
		Assert.Equal(15f, settings.StartZoom);
	}

	[Fact]
	public void TheCameraIsPlacedOnTheTileUnderTheMouse()
	{
		menu.StartEditCamera();
		menu.StartPlaceCamera();
		// A press at screen point 400,300 puts the icon on the centre of the tile under it,
		// 0.5,-0.5. The release at 0,0 stores -9.5,-4.5.
		Mouse(new Vector3(400, 300), down: true);
		Assert.Equal(new Vector3(0.5f, -0.5f), settings.CameraIcon.transform.position);
		Mouse(new Vector3(0, 0), up: true);
		Assert.Equal(new Vector3(-9.5f, -4.5f), settings.CameraPosition);
		menu.StartSetCameraBounds();
		menu.FitCameraBoundsToLevel();
		// The bounds are compared as formatted strings rather than as exact floats.
		Assert.Equal(new Vector2(10, 5).ToString(), settings.CameraBoundsMax.ToString());
	}

	[Fact]
	public void AddedRulesLeaveTheListAndRemovedOnesComeBack()
	{
		Use(menu, "challengeTypes", 1, "addChallengeButton", null, "addChallengeButton", null);
		var views = Host.Get<Transform>(menu, "rulesContainer").gameObject.GetComponentsInChildren<ChallengeRuleView>();
		Assert.Equal(2, views.Length);
		Assert.Empty(Host.Get<Dropdown>(menu, "challengeTypes").options);
		// Removing the first view leaves only KillAllHumansRule in the challenge, and the removed
		// type returns to the dropdown as No mutation.
		views[0].GetComponentInChildren<Button>().onClick.Invoke();
		Assert.Equal(new[] { typeof(KillAllHumansRule) }, settings.Challenge.Rules.Keys);
		Assert.Equal("No mutation", Host.Get<Dropdown>(menu, "challengeTypes").options.Single().text);
		Assert.Single(Host.Get<Transform>(menu, "rulesContainer").gameObject.GetComponentsInChildren<ChallengeRuleView>());
	}

	[Fact]
	public void MusicAndAmbientSoundArePickedByName()
	{
		Use(menu, "musicDropdown", 2, "ambientSoundsDropdown", 1);
		Assert.Equal(MusicPlayer.IngameTrack.Track3, settings.MusicTrack);
		Assert.Equal(AmbiantSoundPlayer.IngameTrack.Ambiance2, settings.AmbiantTrack);
	}

	[Fact]
	public void QuitGivesTheToolBackAndShowsTheEditor()
	{
		menu.Quit();
		// Unity's overloaded equality makes a destroyed menu compare equal to null.
		Assert.True(menu == null);
		Assert.Equal(Toolbox.ToolType.Brush, Toolbox.Instance.CurrentToolType);
		Assert.Equal(1, LevelEditorUi.Instance.group.alpha);
	}
}
