/*
 * Builds a level editor with its settings menu, works the menu's widgets as a user would, and
 * prints how the level settings, mutation selector, camera and challenge rules respond. Build adds
 * each component with its fields already set and switches the objects on only at the end. The menu
 * is made while another scene is active, then the old scene returns and one frame runs. Use and
 * Mouse feed input, while Shown, Show, Mutations and Rules turn state into text. Play calls Build
 * first and then reads the components' Instance properties.
 */
using System;
using System.Linq;
using Rotorz.Tile;
using UIWidgets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ZNT.LevelEditor;

public static class SettingsScene
{
	// The level open in the editor, then the additive scene "EditorSettingScene" holding the menu, as Unity loads them.
	public static LevelSettingsMenu Build()
	{
		var level = Host.Inactive("level");
		var camera = Host.Add<Camera>(Host.Inactive("camera", level.transform), "orthographicSize", 10f, "pixelWidth", 800, "pixelHeight", 600);
		camera.transform.position = new Vector3(0, 0, -10);
		// These are the starting values that later prints are compared against, such as zoom 10
		// within 5..20. CameraZoom and CameraIcon are passed in as references to components made
		// here.
		Host.Add<LevelSettings>(level, "AmbientLight", 0.1f, "SkyColor", 0.5f, "MaxSpawnedZombies", 20, "MaxSpawnedHumans", 10, "UseZombiesRemainingConditions", true,
			"LoseTiming", 2f, "KillHumansNeeded", 5, "ZombiesEscapeNeeded", 3, "CompleteTiming", 1f, "AllowScrolling", true, "StartZoom", 10f, "MinZoom", 5f, "MaxZoom", 20f,
			"MusicTrack", MusicPlayer.IngameTrack.Track2, "CameraZoom", camera.gameObject.AddComponent<CameraZoom>(), "CameraIcon", Host.Inactive("camera icon", level.transform).AddComponent<CameraIcon>(),
			"resizeHandles", Host.Inactive("resize handles", level.transform));
		// DNA starts at 10 of 50, and only Contamination and Run are available, with a
		// contamination count of 3.
		var selector = Host.Add<MutationSelector>(level, "Dna", 10, "DnaMax", 50);
		selector.AvailableMutations[MutationType.Contamination] = selector.AvailableMutations[MutationType.Run] = true;
		selector.MutationCounts[MutationType.Contamination] = 3;
		Host.Add<Toolbox>(level, "CurrentToolType", Toolbox.ToolType.Brush);
		var ui = Host.Inactive("editor ui", level.transform);
		Host.Add<LevelEditorUi>(ui, "group", ui.AddComponent<CanvasGroup>(), "LevelEditor", level.AddComponent<LevelEditorManager>());
		Host.Inactive("main menu", level.transform).AddComponent<MainMenu>();
		// Ten rows by twenty columns of unit cells placed at (-10, 5) make the level area that
		// Play later fits the camera bounds to.
		Host.Add<TileSystem>(Host.Inactive("tiles", level.transform), "RowCount", 10, "ColumnCount", 20, "CellSize", new Vector3(1, 1, 0)).transform.position = new Vector3(-10, 5);
		// Every direct child is switched on except the resize handles, which stay hidden until
		// StartSetCameraBounds. The level itself goes active last, once all its components hold
		// their values.
		foreach (Transform child in level.transform)
		{
			child.gameObject.SetActive(child.name != "resize handles");
		}
		level.SetActive(true);

		// The current scene is kept so it can be put back at the end, while the rule views and the
		// menu below are made with EditorSettingScene active.
		var scene = SceneManager.ActiveScene;
		SceneManager.ActiveScene = "EditorSettingScene";
		// Each rule type gets a prefab carrying a ChallengeRuleView, stored under the type's name
		// in the asset that the menu receives as rulePrefabs.
		var rules = new ChallengeRulesAsset();
		foreach (var type in new[] { typeof(KillAllHumansRule), typeof(NoMutationRule) })
		{
			var view = Engine.Prefab(type.Name).AddComponent<ChallengeRuleView>();
			Host.Widgets(view);
			rules.Prefabs[type.Name] = view;
		}
		var menu = Host.Add<LevelSettingsMenu>(Host.Inactive("settings menu"), "rulePrefabs", rules);
		Host.Widgets(menu);
		Host.Widgets(Host.Get<Dropdown>(menu, "challengeTypes"));
		// Enum.GetNames lists names in the order of their values, so each dropdown's entries
		// follow its enum and Use(menu, "levelTypeMenu", 1) picks the second LevelType.
		Options(menu, "levelTypeMenu", Enum.GetNames(typeof(LevelType)));
		Options(menu, "gravityMenu", Enum.GetNames(typeof(LevelSettings.GravityStyle)));
		Options(menu, "onLoseMenu", Enum.GetNames(typeof(LevelSettings.LoseOption)));
		Options(menu, "escapeZombieTypeMenu", Enum.GetNames(typeof(LevelSettings.EscapeType)));
		Options(menu, "playerWinMenu", Enum.GetNames(typeof(WinConditions)));
		Options(menu, "onWinMenu", "Stay", "Load level");
		Options(menu, "onCompleteMenu", "Stay", "Load level");
		menu.gameObject.SetActive(true);
		SceneManager.ActiveScene = scene;
		Engine.Frame();
		return menu;
	}

	/// <summary>
	/// Appends the texts to the named dropdown, after any entries it already has.
	/// </summary>
	private static void Options(LevelSettingsMenu menu, string dropdown, params string[] texts)
	{
		Host.Get<Dropdown>(menu, dropdown).AddOptions(texts.ToList());
	}

	// What a user does with the menu's widgets, by field name: ticks a toggle, picks an entry, moves a slider,
	// ends an edit in a spinner (it keeps the number within its bounds) or types in a field.
	public static void Use(LevelSettingsMenu menu, params object[] steps)
	{
		// Steps come as name, value pairs, so i moves by two. An odd count makes the last steps[i
		// + 1] fall outside the array and throw.
		for (int i = 0; i < steps.Length; i += 2)
		{
			var value = steps[i + 1];
			// The case follows the widget's type, and the value is unboxed to exactly that case's
			// type, so a float spinner given 40 rather than 40f throws an InvalidCastException. A
			// Button ignores its value, which is why Play passes null.
			switch (Host.Get<object>(menu, (string)steps[i]))
			{
				case Toggle toggle: toggle.isOn = (bool)value; break;
				case Dropdown dropdown: dropdown.value = (int)value; break;
				case Slider slider: slider.value = (float)value; break;
				// The end-edit handler gets the spinner's Value as it stands after the setting,
				// not the number that was asked for.
				case Spinner spinner: spinner.Value = (int)value; spinner.onEndEditInt.Invoke(spinner.Value); break;
				case SpinnerFloat spinner: spinner.Value = (float)value; spinner.onEndEditFloat.Invoke(spinner.Value); break;
				case Button button: button.onClick.Invoke(); break;
				case InputField field: field.text = (string)value; break;
			}
		}
	}

	public static object Shown(object value)
	{
		// A value of any type not listed, such as a settings field, comes back unchanged.
		switch (value)
		{
			case Toggle toggle: return toggle.isOn;
			// An index outside the options, as with -1 or an empty list, shows '-' instead of
			// throwing.
			case Dropdown dropdown: return dropdown.options.IsIndexValid(dropdown.value) ? dropdown.options[dropdown.value].text : "-";
			case Slider slider: return slider.value;
			case Spinner spinner: return spinner.Value;
			// The range shows only when there is a real upper bound: Value 10 with Min 5 and Max
			// 20 gives '10 in 5..20', while Max at float.MaxValue gives just '10'.
			case SpinnerFloat spinner: return spinner.Value + (spinner.Max < float.MaxValue ? " in " + spinner.Min + ".." + spinner.Max : "");
			case InputField field: return field.text + (field.interactable ? "" : " (disabled)");
			case GameObject gameObject: return gameObject.activeSelf ? "shown" : "hidden";
		}
		return value;
	}

	public static string Show(object target, params string[] names)
	{
		// Each name becomes 'name value', joined with commas, so Show(settings, "StartZoom") right
		// after Build reads 'StartZoom 10'.
		return string.Join(", ", names.Select(n => n + " " + Shown(Host.Get<object>(target, n))));
	}

	// The mouse at a screen position for one frame, its left button going down or up in that frame.
	public static void Mouse(Vector3 position, bool down = false, bool up = false)
	{
		Input.mousePosition = position;
		Input.mouseButtonsDown[0] = down;
		Input.mouseButtonsUp[0] = up;
		Engine.Frame();
		// Clearing the flags after the frame makes a press or release last one frame, so the next
		// Mouse call without flags sees neither.
		Input.mouseButtonsDown[0] = Input.mouseButtonsUp[0] = false;
	}

	public static string Mutations(MutationSelector selector)
	{
		// Only mutations whose flag is true are listed, and ' infinite' is added when InfiniteDna
		// is set. The DNA numbers appear either way.
		return "DNA " + selector.Dna + "/" + selector.DnaMax + (selector.InfiniteDna ? " infinite" : "") + ", available " + string.Join(" ", selector.AvailableMutations.Where(m => m.Value).Select(m => m.Key))
			+ ", contamination count " + selector.MutationCounts[MutationType.Contamination];
	}

	public static string Rules(LevelSettingsMenu menu)
	{
		// This gives three views of the same rules: the rule types in the level's challenge, the
		// text of every Text under the rules container, and the entries the add dropdown still
		// offers.
		var container = Host.Get<Transform>(menu, "rulesContainer");
		return "rules " + string.Join(", ", LevelSettings.Instance.Challenge.Rules.Keys.Select(t => t.Name)) + "; views " + string.Join(", ", container.gameObject.GetComponentsInChildren<Text>().Select(t => t.text))
			+ "; listed to add [" + string.Join(", ", Host.Get<Dropdown>(menu, "challengeTypes").options.Select(o => o.text)) + "]";
	}

	public static void Play(string[] args)
	{
		Host.Begin("settings");
		var menu = Build();
		// These are taken once after Build and reused by every step, so each print shows what the
		// steps so far have left behind.
		var settings = LevelSettings.Instance;
		var selector = MutationSelector.Instance;
		var ui = LevelEditorUi.Instance.group;
		Host.Print("1 open: tool {0}, editor UI alpha {1} blocks raycasts {2}", Toolbox.Instance.CurrentToolType, ui.alpha, ui.blocksRaycasts);
		Host.Print("  controls show: {0}", Show(menu, "levelTypeMenu", "gravityMenu", "ambientLightSlider", "skyColorSlider", "allowRiseToggle", "maxZombieSpinner", "maxEnemySpinner",
			"canLoseToggle", "loseContainer", "loseDelaySpinner", "killHumansToggle", "killHumansContainer", "escapeContainer", "onWinMenu", "completeDelaySpinner",
			"infiniteDna", "startDnaField", "maxDnaField", "contaminationToggle", "contaminationCountField", "runToggle", "tankToggle", "canScrollToggle", "startZoomSpinner",
			"minZoomSpinner", "maxZoomSpinner", "cameraPlacementMenu", "musicDropdown", "ambientSoundsDropdown"));

		Use(menu, "levelTypeMenu", 1);
		Host.Print("2 general, level type Tutorial: {0}, challenge section {1}", Show(settings, "LevelType"), Shown(Host.Get<GameObject>(menu, "challengeContainer")));
		Use(menu, "levelTypeMenu", 0, "gravityMenu", 1, "ambientLightSlider", 0.6f, "skyColorSlider", 0.7f, "allowRiseToggle", false, "maxZombieSpinner", 30, "maxEnemySpinner", 15);
		Host.Print("  back to Normal, gravity, light 0.6 (kept in 0..0.25), sky, rise, max zombies and humans: {0}, challenge section {1}",
			Show(settings, "LevelType", "Gravity", "AmbientLight", "SkyColor", "AllowRiseFromTheDead", "MaxSpawnedZombies", "MaxSpawnedHumans"), Shown(Host.Get<GameObject>(menu, "challengeContainer")));

		Use(menu, "canLoseToggle", false, "killHumansToggle", true, "escapeLevelToggle", true);
		Host.Print("3 end conditions, can lose off, kill humans and escape on: {0}", Show(menu, "loseContainer", "killHumansContainer", "escapeContainer"));
		Use(menu, "canLoseToggle", true, "onLoseMenu", 1, "loseDelaySpinner", 2.5f, "killNeededSpinner", 12, "killTargetsToggle", true, "escapeZombieTypeMenu", 1, "escapeCountSpinner", 4,
			"playerWinMenu", 1, "onWinMenu", 1, "onCompleteMenu", 1, "completeDelaySpinner", 3f);
		Host.Print("  {0}", Show(settings, "UseZombiesRemainingConditions", "OnLoseOption", "LoseTiming", "UseKillHumansConditions", "KillHumansNeeded", "UseKillTargetConditions",
			"UseZombiesEscapeConditions", "ZombiesEscapeType", "ZombiesEscapeNeeded", "WinConditions", "LoadLevelOnWin", "LoadLevelOnComplete", "CompleteTiming"));

		Use(menu, "infiniteDna", true);
		Host.Print("4 mutations, infinite DNA: {0}, DNA fields interactable {1}", Mutations(selector), Host.Get<CanvasGroup>(menu, "dnaGroup").interactable);
		// Max is set before start, so a start of 70 meets a maximum that is already 40.
		Use(menu, "infiniteDna", false, "maxDnaField", "40", "startDnaField", "70");
		Host.Print("  max 40, start 70: {0}, start field shows {1}", Mutations(selector), Shown(Host.Get<InputField>(menu, "startDnaField")));
		Use(menu, "maxDnaField", "30");
		Host.Print("  max 30: {0}, start field shows {1}", Mutations(selector), Shown(Host.Get<InputField>(menu, "startDnaField")));
		Use(menu, "startDnaField", "lots", "maxDnaField", "many");
		Host.Print("  start 'lots', max 'many' (no numbers): {0}", Mutations(selector));
		Use(menu, "contaminationToggle", false);
		Host.Print("  contamination off: {0}, {1}", Mutations(selector), Show(menu, "contaminationCountField"));
		Use(menu, "contaminationToggle", true, "contaminationCountField", "5", "sacrificeToggle", true, "runToggle", false, "tankToggle", true, "spitToggle", true);
		Use(menu, "contaminationCountField", "five");
		Host.Print("  contamination on, count 5 then 'five', sacrifice, tank, spit on, run off: {0}", Mutations(selector));

		Use(menu, "canScrollToggle", false, "canZoomToggle", true, "minZoomSpinner", 40f);
		Host.Print("5 camera, no scrolling, zooming, min zoom 40: {0}; {1}", Show(settings, "AllowScrolling", "AllowZooming", "StartZoom", "MinZoom", "MaxZoom"), Show(menu, "startZoomSpinner", "maxZoomSpinner"));
		// A spinner may appear twice in one call. Maximum zoom becomes 60 and then 15, each with
		// its own end-edit call, before start zoom is set to 30.
		Use(menu, "minZoomSpinner", 2f, "maxZoomSpinner", 60f, "maxZoomSpinner", 15f, "startZoomSpinner", 30f);
		Host.Print("  min 2, max 60, max 15, start 30: {0}; {1}", Show(settings, "StartZoom", "MinZoom", "MaxZoom"), Show(menu, "startZoomSpinner", "minZoomSpinner", "maxZoomSpinner"));
		Use(menu, "startZoomSpinner", 12f, "testZoomButton", null);
		Host.Print("  start 12, test zoom: camera size {0}", Camera.main.orthographicSize);
		Camera.main.orthographicSize = 8;
		Use(menu, "getZoomButton", null);
		Host.Print("  camera zoomed to 8, get zoom: {0}, {1}", Show(settings, "StartZoom"), Show(menu, "startZoomSpinner"));
		// The canvas is taken before camera editing begins, so its enabled flag can be compared
		// after StartEditCamera and again after ClosePlaceCamera.
		var canvas = UnityEngine.Object.FindObjectOfType<MainMenu>().Canvas;
		menu.StartEditCamera();
		Host.Print("  StartEditCamera: {0}, main menu canvas enabled {1}", Show(menu, "container", "cameraPlacementMenu"), canvas.enabled);
		menu.StartPlaceCamera();
		// A frame with no button event comes first. The drag that follows has its press and its
		// release in two separate frames.
		Mouse(new Vector3(600, 450));
		Host.Print("  StartPlaceCamera, mouse at (600, 450) on an 800x600 screen: camera icon at {0}", settings.CameraIcon.transform.position);
		Mouse(new Vector3(600, 450), down: true);
		Mouse(new Vector3(200, 150), up: true);
		Host.Print("  pressed, moved to (200, 150), released: camera position {0}, icon at {1}", settings.CameraPosition, settings.CameraIcon.transform.position);
		menu.CenterToCamera();
		menu.ClosePlaceCamera();
		Host.Print("  CenterToCamera: camera at {0}; ClosePlaceCamera: {1}, icon shown {2}, main menu canvas enabled {3}", Camera.main.transform.position,
			Show(menu, "container", "cameraPlacementMenu"), settings.CameraIcon.gameObject.activeSelf, canvas.enabled);
		var handles = Host.Get<GameObject>(settings, "resizeHandles");
		menu.StartSetCameraBounds();
		Host.Print("  StartSetCameraBounds: resize handles {0}, {1}", Shown(handles), Show(menu, "container", "cameraBoundsMenu"));
		menu.FitCameraBoundsToLevel();
		menu.CloseSetCameraBounds();
		Host.Print("  FitCameraBoundsToLevel (tiles 20x10 from (-10, 5)): {0}; CloseSetCameraBounds: resize handles {1}, {2}", Show(settings, "CameraBoundsMin", "CameraBoundsMax"), Shown(handles), Show(menu, "container", "cameraBoundsMenu"));

		Use(menu, "showChallengeCompleteToggle", true, "showChallengeFailedToggle", true);
		Host.Print("6 challenge: completed {0} failed {1}; {2}", settings.Challenge.AllowChallengeCompleted, settings.Challenge.AllowChallengeFailed, Rules(menu));
		Use(menu, "challengeTypes", 1, "addChallengeButton", null);
		Host.Print("  add the second: {0}", Rules(menu));
		Use(menu, "addChallengeButton", null);
		Host.Print("  add the other: {0}, caption '{1}'", Rules(menu), Host.Get<Dropdown>(menu, "challengeTypes").captionText.text);
		Host.Get<Transform>(menu, "rulesContainer").gameObject.GetComponentsInChildren<ChallengeRuleView>()[0].GetComponentInChildren<Button>().onClick.Invoke();
		Host.Print("  remove the first view's rule: {0}", Rules(menu));

		Use(menu, "musicDropdown", 2, "ambientSoundsDropdown", 1);
		Host.Print("7 sounds: {0}, picked from {1}", Show(settings, "MusicTrack", "AmbiantTrack"), string.Join(" ", Host.Get<Dropdown>(menu, "musicDropdown").options.Select(o => o.text)));

		menu.Quit();
		// menu == null uses Unity's equality, which reads true for a destroyed object even though
		// the C# reference remains.
		Host.Print("8 Quit: menu unloaded {0}, tool {1}, editor UI alpha {2} blocks raycasts {3}", menu == null, Toolbox.Instance.CurrentToolType, ui.alpha, ui.blocksRaycasts);
	}
}
