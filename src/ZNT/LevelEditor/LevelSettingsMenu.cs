/*
 * Builds the level editor's settings panel by binding UI widgets to the LevelSettings singleton
 * and, for mutations, to MutationSelector.Instance. OnAwake stores and clears the active editor
 * tool and caches the main menu and mutation selector. Start then runs six Init methods in a fixed
 * order; each registers a widget listener and then loads the stored value into that widget, and
 * the listeners write later edits straight back. The camera section adds modal sub-menus, and
 * Update drives a tile-snapped camera placement mode. The challenge section finds rule types by
 * reflection and keeps the add dropdown limited to rules the level does not already have.
 * OnDestroy undoes the tool and editor-UI changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

namespace ZNT.LevelEditor
{
    /// <summary>
    /// All reads and writes go through the LevelSettings property, which resolves
    /// LevelSettings.Instance on each access. Quit unloads the scene named EditorSettingScene.
    /// </summary>
    public class LevelSettingsMenu : EditorBaseMenu
    {
        /// <summary>
        /// Wired in InitGeneralSettings. Dropdown indices are cast directly to enums, so the option
        /// order must match the enum declaration order.
        /// </summary>
        [Header("General Settings")]
        [SerializeField]
        private Dropdown levelTypeMenu;
        [SerializeField]
        private Dropdown gravityMenu;
        [SerializeField]
        private Slider ambientLightSlider;
        [SerializeField]
        private Slider skyColorSlider;
        [SerializeField]
        private Toggle allowRiseToggle;
        [SerializeField]
        private Spinner maxZombieSpinner;
        [SerializeField]
        private Spinner maxEnemySpinner;

        /// <summary>
        /// Each optional condition toggle also shows or hides its container of detail fields.
        /// </summary>
        [Header("End Conditions")]
        [SerializeField]
        private Toggle canLoseToggle;
		/// <summary>
		/// Visible only while the zombies-remaining (lose) condition is enabled.
		/// </summary>
		[SerializeField]
		private GameObject loseContainer;
        [SerializeField]
        private Dropdown onLoseMenu;
        [SerializeField]
        private SpinnerFloat loseDelaySpinner;
        [SerializeField]
        private Toggle killHumansToggle;
		/// <summary>
		/// Visible only while the kill-humans condition is enabled.
		/// </summary>
		[SerializeField]
		private GameObject killHumansContainer;
        [SerializeField]
        private Spinner killNeededSpinner;
        [SerializeField]
        private Toggle killTargetsToggle;
        [SerializeField]
        private Toggle escapeLevelToggle;
		/// <summary>
		/// Visible only while the zombies-escape condition is enabled.
		/// </summary>
		[SerializeField]
		private GameObject escapeContainer;
        [SerializeField]
        private Dropdown escapeZombieTypeMenu;
        [SerializeField]
        private Spinner escapeCountSpinner;
        [SerializeField]
        private Dropdown playerWinMenu;
        [SerializeField]
        private Dropdown onWinMenu;
        [SerializeField]
        private Dropdown onCompleteMenu;
        [SerializeField]
        private SpinnerFloat completeDelaySpinner;

        /// <summary>
        /// These widgets write to the MutationSelector rather than to LevelSettings.
        /// </summary>
        [Header("Mutations")]
        [SerializeField]
        private Toggle infiniteDna;
        /// <summary>
        /// Made non-interactable while infinite DNA is on, which locks the start and max DNA
        /// fields.
        /// </summary>
        [SerializeField]
        private CanvasGroup dnaGroup;
        [SerializeField]
        private InputField startDnaField;
        [SerializeField]
        private InputField maxDnaField;
        [SerializeField]
        private Toggle sacrificeToggle;
        [SerializeField]
        private Toggle contaminationToggle;
        [SerializeField]
        private InputField contaminationCountField;
        [SerializeField]
        private Toggle overlordToggle;
        [SerializeField]
        private Toggle crawlerToggle;
        [SerializeField]
        private Toggle tankToggle;
        [SerializeField]
        private Toggle explodeToggle;
        [SerializeField]
        private Toggle runToggle;
        [SerializeField]
        private Toggle jumpToggle;
        [SerializeField]
        private Toggle screamToggle;
        [SerializeField]
        private Toggle spitToggle;

        [Header("Camera")]
        [SerializeField]
        private Button testZoomButton;
        [SerializeField]
        private Button getZoomButton;
        [SerializeField]
        private Toggle canScrollToggle;
        [SerializeField]
        private Toggle canZoomToggle;
        [SerializeField]
        private SpinnerFloat startZoomSpinner;
        [SerializeField]
        private SpinnerFloat minZoomSpinner;
        [SerializeField]
        private SpinnerFloat maxZoomSpinner;
        /// <summary>
        /// Shown between StartEditCamera and ClosePlaceCamera.
        /// </summary>
        [SerializeField]
        private GameObject cameraPlacementMenu;
        /// <summary>
        /// Shown between StartSetCameraBounds and CloseSetCameraBounds.
        /// </summary>
        [SerializeField]
        private GameObject cameraBoundsMenu;

        [Header("Challenge")]
        [SerializeField]
        private Toggle showChallengeCompleteToggle;
        [SerializeField]
        private Toggle showChallengeFailedToggle;
        [SerializeField]
        private Dropdown challengeTypes;
        [SerializeField]
        private Button addChallengeButton;
        [SerializeField]
        private Transform rulesContainer;
        /// <summary>
        /// Prefabs are looked up by the rule type's short Name.
        /// </summary>
        [SerializeField]
        private ChallengeRulesAsset rulePrefabs;
        /// <summary>
        /// Shown only when the level type is Normal (see SetLevelType).
        /// </summary>
        [SerializeField]
        private GameObject challengeContainer;

        /// <summary>
        /// Maps each rule's display title, taken from its static GetTitle, to its type. Titles must
        /// be unique, because Dictionary.Add throws on a duplicate key.
        /// </summary>
        private readonly Dictionary<string, Type> rulesTypes = new Dictionary<string, Type>();
        /// <summary>
        /// allRules and rulesNames are parallel lists, so the same index refers to the same rule in
        /// both.
        /// </summary>
        private List<Type> allRules;
        private List<string> rulesNames;
        /// <summary>
        /// Index into challengeTypes.options, kept current by the dropdown's listener.
        /// </summary>
        private int selectedRule;

        [Header("Sounds")]
        [SerializeField]
        private Dropdown musicDropdown;
        [SerializeField]
        private Dropdown ambientSoundsDropdown;

        [Header("Misc.")]
        [SerializeField]
        private GameObject container;

        /// <summary>
        /// Tool that was active when the panel opened; OnDestroy restores it.
        /// </summary>
        private Toolbox.ToolType previousTool;
        private MutationSelector mutationSelector;
        /// <summary>
        /// Set when the left button goes down in camera placement mode. A release then only commits
        /// a position if the press also happened in that mode.
        /// </summary>
        private bool mouseDown;

        /// <summary>
        /// Hides the main editor UI and stops it from taking raycasts, so clicks on this panel do
        /// not reach it. OnDestroy reverses both.
        /// </summary>
        private void InitGeneralSettings()
        {
            LevelEditorUi.Instance.group.alpha = 0;
            LevelEditorUi.Instance.group.blocksRaycasts = false;

            // The listener is added before the value is assigned. A change from the widget's
            // default can therefore run the setter with the value that is already stored.
            levelTypeMenu.onValueChanged.AddListener(SetLevelType);
            levelTypeMenu.value = (int)LevelSettings.LevelType;

            gravityMenu.onValueChanged.AddListener(SetGravity);
            gravityMenu.value = (int)LevelSettings.Gravity;

            ambientLightSlider.onValueChanged.AddListener(SetAmbientLight);
            ambientLightSlider.value = LevelSettings.AmbientLight;

            skyColorSlider.onValueChanged.AddListener(SetSkyColor);
            skyColorSlider.value = LevelSettings.SkyColor;

            allowRiseToggle.onValueChanged.AddListener(SetAllowRiseFromTheDead);
            allowRiseToggle.isOn = LevelSettings.AllowRiseFromTheDead;

            maxZombieSpinner.onEndEditInt.AddListener(SetMaxZombie);
            maxZombieSpinner.Value = LevelSettings.MaxSpawnedZombies;

            maxEnemySpinner.onEndEditInt.AddListener(SetMaxEnemy);
            maxEnemySpinner.Value = LevelSettings.MaxSpawnedHumans;
        }

        /// <summary>
        /// The dropdown index is cast straight to LevelType. Challenges only apply to Normal
        /// levels, so any other type hides the challenge section.
        /// </summary>
        private void SetLevelType(int levelType)
        {
            LevelSettings.LevelType = (LevelType)levelType;

            challengeContainer.SetActive(LevelSettings.LevelType == LevelType.Normal);
        }

        private void SetGravity(int gravity)
        {
            LevelSettings.Gravity = (LevelSettings.GravityStyle)gravity;
        }

        /// <summary>
        /// Stored light is limited to 0..0.25, so a slider value of 0.4 is saved as 0.25. The
        /// slider itself is not moved back.
        /// </summary>
        private void SetAmbientLight(float light)
        {
            LevelSettings.AmbientLight = Mathf.Clamp(light, 0, 0.25f);
        }

        /// <summary>
        /// Stored sky colour is clamped to 0..1.
        /// </summary>
        private void SetSkyColor(float color)
        {
            LevelSettings.SkyColor = Mathf.Clamp(color, 0, 1f);
        }

        private void SetAllowRiseFromTheDead(bool allow)
        {
            LevelSettings.AllowRiseFromTheDead = allow;
        }

        /// <summary>
        /// Values are stored without clamping; the spinner's own limits are the only bound.
        /// </summary>
        private void SetMaxZombie(int count)
        {
            LevelSettings.MaxSpawnedZombies = count;
        }

        private void SetMaxEnemy(int count)
        {
            LevelSettings.MaxSpawnedHumans = count;
        }

        public void Quit()
        {
            UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("EditorSettingScene");
        }

        /// <summary>
        /// Container visibility is set directly from the stored flags. Assigning isOn does not
        /// guarantee the listener runs.
        /// </summary>
        private void InitEndContionsSettings()
        {
            canLoseToggle.onValueChanged.AddListener(SetCanLose);
            canLoseToggle.isOn = LevelSettings.UseZombiesRemainingConditions;
            loseContainer.SetActive(LevelSettings.UseZombiesRemainingConditions);

            onLoseMenu.onValueChanged.AddListener(SetOnLose);
            onLoseMenu.value = (int)LevelSettings.OnLoseOption;

            loseDelaySpinner.onEndEditFloat.AddListener(SetLoseMenuDelay);
            loseDelaySpinner.Value = LevelSettings.LoseTiming;

            killHumansToggle.onValueChanged.AddListener(SetKillHumans);
            killHumansToggle.isOn = LevelSettings.UseKillHumansConditions;
            killHumansContainer.SetActive(LevelSettings.UseKillHumansConditions);

            killNeededSpinner.onEndEditInt.AddListener(SetKillNeeded);
            killNeededSpinner.Value = LevelSettings.KillHumansNeeded;

            killTargetsToggle.onValueChanged.AddListener(SetKillTargets);
            killTargetsToggle.isOn = LevelSettings.UseKillTargetConditions;

            escapeLevelToggle.onValueChanged.AddListener(SetEscapeLevel);
            escapeLevelToggle.isOn = LevelSettings.UseZombiesEscapeConditions;
            escapeContainer.SetActive(LevelSettings.UseZombiesEscapeConditions);

            escapeZombieTypeMenu.onValueChanged.AddListener(SetEscapeType);
            escapeZombieTypeMenu.value = (int)LevelSettings.ZombiesEscapeType;

            escapeCountSpinner.onEndEditInt.AddListener(SetEscapeCount);
            escapeCountSpinner.Value = LevelSettings.ZombiesEscapeNeeded;

            playerWinMenu.onValueChanged.AddListener(SetPlayerWin);
            playerWinMenu.value = (int)LevelSettings.WinConditions;

            onWinMenu.onValueChanged.AddListener(SetOnWin);
            // Option index 1 means "load a level on win"; index 0 means it does not.
            onWinMenu.value = LevelSettings.LoadLevelOnWin ? 1 : 0;

            onCompleteMenu.onValueChanged.AddListener(SetOnComplete);
            onCompleteMenu.value = LevelSettings.LoadLevelOnComplete ? 1 : 0;

            completeDelaySpinner.onEndEditFloat.AddListener(SetCompleteMenuDelay);
            completeDelaySpinner.Value = LevelSettings.CompleteTiming;
        }

        /// <summary>
        /// Stores the flag and shows or hides the lose details to match.
        /// </summary>
        private void SetCanLose(bool canLose)
        {
            LevelSettings.UseZombiesRemainingConditions = canLose;

            loseContainer.SetActive(canLose);
        }

        private void SetOnLose(int onLose)
        {
            LevelSettings.OnLoseOption = (LevelSettings.LoseOption)onLose;
        }

        private void SetLoseMenuDelay(float delay)
        {
            LevelSettings.LoseTiming = delay;
        }

        private void SetKillHumans(bool killHumans)
        {
            LevelSettings.UseKillHumansConditions = killHumans;

            killHumansContainer.SetActive(killHumans);
        }

        private void SetKillNeeded(int killNeeded)
        {
            LevelSettings.KillHumansNeeded = killNeeded;
        }

        private void SetKillTargets(bool killTargets)
        {
            LevelSettings.UseKillTargetConditions = killTargets;
        }

        private void SetEscapeLevel(bool escape)
        {
            LevelSettings.UseZombiesEscapeConditions = escape;

            escapeContainer.SetActive(escape);
        }

        private void SetEscapeType(int type)
        {
            LevelSettings.ZombiesEscapeType = (LevelSettings.EscapeType)type;
        }

        private void SetEscapeCount(int count)
        {
            LevelSettings.ZombiesEscapeNeeded = count;
        }

        private void SetPlayerWin(int playerWin)
        {
            LevelSettings.WinConditions = (WinConditions)playerWin;
        }

        /// <summary>
        /// Only index 1 sets LoadLevelOnWin; every other index clears it.
        /// </summary>
        private void SetOnWin(int onWin)
        {
            LevelSettings.LoadLevelOnWin = onWin == 1;
        }

        /// <summary>
        /// Same mapping as SetOnWin: index 1 means load a level on complete.
        /// </summary>
        private void SetOnComplete(int onComplete)
        {
            LevelSettings.LoadLevelOnComplete = onComplete == 1;
        }

        private void SetCompleteMenuDelay(float delay)
        {
            LevelSettings.CompleteTiming = delay;
        }

        /// <summary>
        /// mutationSelector must already be cached by OnAwake when Start calls this.
        /// </summary>
        private void InitMutationSettings()
        {
            infiniteDna.onValueChanged.AddListener(SetInfiniteDna);
            infiniteDna.isOn = mutationSelector.InfiniteDna;
            // Start and max DNA can only be edited while DNA is finite.
            dnaGroup.interactable = !infiniteDna.isOn;

            startDnaField.onValueChanged.AddListener(SetStartDna);
            startDnaField.text = mutationSelector.Dna.ToString();

            maxDnaField.onValueChanged.AddListener(SetMaxDna);
            maxDnaField.text = mutationSelector.DnaMax.ToString();

            sacrificeToggle.onValueChanged.AddListener(SetSacrifice);
            sacrificeToggle.isOn = mutationSelector.AvailableMutations[MutationType.Sacrifice];

            contaminationToggle.onValueChanged.AddListener(SetContamination);
            contaminationToggle.isOn = mutationSelector.AvailableMutations[MutationType.Contamination];

            // The count field follows the contamination toggle; it is editable only when that
            // mutation is available.
            contaminationCountField.interactable = contaminationToggle.isOn;
            contaminationCountField.onValueChanged.AddListener(SetContaminationCount);
            contaminationCountField.text = mutationSelector.MutationCounts[MutationType.Contamination].ToString();

            overlordToggle.onValueChanged.AddListener(SetOverlord);
            overlordToggle.isOn = mutationSelector.AvailableMutations[MutationType.Overlord];

            crawlerToggle.onValueChanged.AddListener(SetCrawler);
            crawlerToggle.isOn = mutationSelector.AvailableMutations[MutationType.Crawler];

            tankToggle.onValueChanged.AddListener(SetTank);
            tankToggle.isOn = mutationSelector.AvailableMutations[MutationType.Tank];

            explodeToggle.onValueChanged.AddListener(SetExplode);
            explodeToggle.isOn = mutationSelector.AvailableMutations[MutationType.Explode];

            runToggle.onValueChanged.AddListener(SetRun);
            runToggle.isOn = mutationSelector.AvailableMutations[MutationType.Run];

            jumpToggle.onValueChanged.AddListener(SetJump);
            jumpToggle.isOn = mutationSelector.AvailableMutations[MutationType.Jump];

            screamToggle.onValueChanged.AddListener(SetScream);
            screamToggle.isOn = mutationSelector.AvailableMutations[MutationType.Scream];

            spitToggle.onValueChanged.AddListener(SetSpit);
            spitToggle.isOn = mutationSelector.AvailableMutations[MutationType.Spit];
        }

        /// <summary>
        /// Stores the flag and locks or unlocks the DNA fields.
        /// </summary>
        private void SetInfiniteDna(bool value)
        {
            mutationSelector.InfiniteDna = value;

            dnaGroup.interactable = !value;
        }

        /// <summary>
        /// Text that is not an integer is ignored, so the previous Dna stays. A parsed value is
        /// capped at DnaMax. Example: with DnaMax 100, typing 250 stores 100 and rewrites the field
        /// to "100". That rewrite fires this handler again, which parses 100, finds the text equal
        /// and stops.
        /// </summary>
        private void SetStartDna(string dna)
        {
            if (int.TryParse(dna, out var value))
            {
                mutationSelector.Dna = Mathf.Min(value, mutationSelector.DnaMax);

                // The text is compared first so the field is only rewritten when the value was
                // capped. This avoids an endless onValueChanged loop.
                if (mutationSelector.Dna.ToString() != startDnaField.text)
                {
                    startDnaField.text = mutationSelector.Dna.ToString();
                }
            }
        }

        /// <summary>
        /// Stores the new maximum, then runs SetStartDna again with the current Dna so it is
        /// re-capped. Example: with Dna 80, lowering the max to 50 leaves Dna at 50 and the start
        /// field showing "50". No lower bound is applied.
        /// </summary>
        private void SetMaxDna(string dna)
        {
            if (int.TryParse(dna, out var value))
            {
                mutationSelector.DnaMax = value;

                SetStartDna(mutationSelector.Dna.ToString());
            }
        }

        private void SetSacrifice(bool value)
        {
            mutationSelector.AvailableMutations[MutationType.Sacrifice] = value;
        }

        /// <summary>
        /// Enables the count field together with the availability flag.
        /// </summary>
        private void SetContamination(bool value)
        {
            contaminationCountField.interactable = value;
            mutationSelector.AvailableMutations[MutationType.Contamination] = value;
        }

        /// <summary>
        /// Text that is not an integer is ignored and the previous count is kept.
        /// </summary>
        private void SetContaminationCount(string count)
        {
            if (int.TryParse(count, out var value))
            {
                mutationSelector.MutationCounts[MutationType.Contamination] = value;
            }
        }

        private void SetOverlord(bool value)
        {
            mutationSelector.AvailableMutations[MutationType.Overlord] = value;
        }

        private void SetCrawler(bool value)
        {
            mutationSelector.AvailableMutations[MutationType.Crawler] = value;
        }

        private void SetTank(bool value)
        {
            mutationSelector.AvailableMutations[MutationType.Tank] = value;
        }

        private void SetExplode(bool value)
        {
            mutationSelector.AvailableMutations[MutationType.Explode] = value;
        }

        private void SetRun(bool value)
        {
            mutationSelector.AvailableMutations[MutationType.Run] = value;
        }

        private void SetJump(bool value)
        {
            mutationSelector.AvailableMutations[MutationType.Jump] = value;
        }

        private void SetScream(bool value)
        {
            mutationSelector.AvailableMutations[MutationType.Scream] = value;
        }

        private void SetSpit(bool value)
        {
            mutationSelector.AvailableMutations[MutationType.Spit] = value;
        }

        /// <summary>
        /// The start-zoom spinner is limited to the stored min and max zoom. The min and max
        /// spinners are limited to 5..50, the same bounds SetMinZoom and SetMaxZoom use.
        /// </summary>
        private void InitCameraSettings()
        {
            testZoomButton.onClick.AddListener(TestCurrentZoom);
            getZoomButton.onClick.AddListener(ApplyCurrentZoom);

            canScrollToggle.onValueChanged.AddListener(SetCanScroll);
            canScrollToggle.isOn = LevelSettings.AllowScrolling;

            canZoomToggle.onValueChanged.AddListener(SetCanZoom);
            canZoomToggle.isOn = LevelSettings.AllowZooming;

            startZoomSpinner.Min = LevelSettings.MinZoom;
            startZoomSpinner.Max = LevelSettings.MaxZoom;
            startZoomSpinner.onEndEditFloat.AddListener(SetStartZoom);
            startZoomSpinner.Value = LevelSettings.StartZoom;

            minZoomSpinner.Min = 5;
            minZoomSpinner.Max = 50;
            minZoomSpinner.onEndEditFloat.AddListener(SetMinZoom);
            minZoomSpinner.Value = LevelSettings.MinZoom;

            maxZoomSpinner.Min = 5;
            maxZoomSpinner.Max = 50;
            maxZoomSpinner.onEndEditFloat.AddListener(SetMaxZoom);
            maxZoomSpinner.Value = LevelSettings.MaxZoom;

            // Both camera sub-menus start hidden. They are opened by StartEditCamera and
            // StartSetCameraBounds.
            cameraPlacementMenu.SetActive(false);
            cameraBoundsMenu.SetActive(false);
        }

        private void SetCanScroll(bool scroll)
        {
            LevelSettings.AllowScrolling = scroll;
        }

        private void SetCanZoom(bool zoom)
        {
            LevelSettings.AllowZooming = zoom;
        }

        /// <summary>
        /// Keeps StartZoom within [MinZoom, MaxZoom]. The spinner is not updated here, so callers
        /// that need the displayed value corrected write it themselves (see ApplyCurrentZoom).
        /// </summary>
        private void SetStartZoom(float zoom)
        {
            LevelSettings.StartZoom = Mathf.Clamp(zoom, LevelSettings.MinZoom, LevelSettings.MaxZoom);
        }

        /// <summary>
        /// Clamps the new minimum to [5, MaxZoom], re-clamps StartZoom, then raises the lower
        /// limits of the other two spinners. Example: with MaxZoom 20, entering 30 stores MinZoom
        /// 20 and forces StartZoom to 20.
        /// </summary>
        private void SetMinZoom(float zoom)
        {
            LevelSettings.MinZoom = Mathf.Clamp(zoom, 5, LevelSettings.MaxZoom);

            SetStartZoom(LevelSettings.StartZoom);

            startZoomSpinner.Min = LevelSettings.MinZoom;
            maxZoomSpinner.Min = LevelSettings.MinZoom;
        }

        /// <summary>
        /// Mirror of SetMinZoom: clamps to [MinZoom, 50], re-clamps StartZoom, and lowers the upper
        /// limits of the other spinners.
        /// </summary>
        private void SetMaxZoom(float zoom)
        {
            LevelSettings.MaxZoom = Mathf.Clamp(zoom, LevelSettings.MinZoom, 50);

            SetStartZoom(LevelSettings.StartZoom);

            startZoomSpinner.Max = LevelSettings.MaxZoom;
            minZoomSpinner.Max = LevelSettings.MaxZoom;
        }
        
        /// <summary>
        /// Sends the stored start zoom to the level's camera zoom component so it can be previewed.
        /// </summary>
        public void TestCurrentZoom()
        {
            LevelSettings.CameraZoom.SetZoom(LevelSettings.StartZoom, false);
        }

        /// <summary>
        /// Takes the main camera's current orthographic size as the start zoom. It is clamped to
        /// the min/max range, and the spinner is refreshed because SetStartZoom does not touch it.
        /// </summary>
        public void ApplyCurrentZoom()
        {
            SetStartZoom(UnityEngine.Camera.main.orthographicSize);
            startZoomSpinner.Value = LevelSettings.StartZoom;
        }
        
        /// <summary>
        /// Update only acts in EditCameraPosition. EditCameraBounds is only recorded here, and the
        /// resize handles do the actual work.
        /// </summary>
        private Mode editMode;

        /// <summary>
        /// Assigned at the end of Start and used by Update to snap the camera icon to tiles.
        /// </summary>
        private Rotorz.Tile.TileSystem tileSystem;
        private MainMenu mainMenu;

        /// <summary>
        /// Opens the camera placement sub-menu and hides this panel and the main menu canvas. The
        /// mode stays Normal until StartPlaceCamera, so the icon does not follow the mouse yet.
        /// </summary>
        public void StartEditCamera()
        {
            editMode = Mode.Normal;

            container.SetActive(false);
            cameraPlacementMenu.SetActive(true);
            mainMenu.Canvas.enabled = false;
        }

        /// <summary>
        /// Switches on placement mode. Update then moves the icon each frame until the next
        /// committed click.
        /// </summary>
        public void StartPlaceCamera()
        {
            editMode = Mode.EditCameraPosition;
        }

        /// <summary>
        /// Deactivates this whole GameObject, which also stops Update from running.
        /// </summary>
        public void PlaceCamera()
        {
            gameObject.SetActive(false);
        }
        
        public void CenterToCamera()
        {
            UnityEngine.Camera.main.transform.position = LevelSettings.CameraIcon.transform.position;
        }
        
        /// <summary>
        /// Leaves placement mode, shows the camera icon, and restores this panel and the main menu
        /// canvas.
        /// </summary>
        public void ClosePlaceCamera()
        {
            editMode = Mode.Normal;

            container.SetActive(true);
            LevelSettings.CameraIcon.ShowCameraIcon(true);
            cameraPlacementMenu.SetActive(false);
            mainMenu.Canvas.enabled = true;
        }

        /// <summary>
        /// Shows the level's resize handles and the bounds sub-menu, and hides this panel and the
        /// main menu canvas.
        /// </summary>
        public void StartSetCameraBounds()
        {
            editMode = Mode.EditCameraBounds;

            container.SetActive(false);
            LevelSettings.ShowResizeHandles(true);
            cameraBoundsMenu.SetActive(true);
            mainMenu.Canvas.enabled = false;
        }

        public void FitCameraBoundsToLevel()
        {
            LevelSettings.FitCameraBoundsToLevel();
        }

        /// <summary>
        /// Reverses StartSetCameraBounds: hides the handles and sub-menu and shows the panels
        /// again.
        /// </summary>
        public void CloseSetCameraBounds()
        {
            editMode = Mode.Normal;

            container.SetActive(true);
            LevelSettings.ShowResizeHandles(false);
            cameraBoundsMenu.SetActive(false);
            mainMenu.Canvas.enabled = true;
        }

        private enum Mode
        {
            Normal,
            EditCameraPosition,
            EditCameraBounds
        }

        /// <summary>
        /// In placement mode, each frame casts a ray from the mouse and snaps the camera icon to
        /// the nearest tile's world position. A press followed by a release commits that position
        /// to LevelSettings and returns to Normal mode. The placement sub-menu stays open until
        /// ClosePlaceCamera.
        /// </summary>
        private void Update()
        {
            if (editMode == Mode.EditCameraPosition)
            {
                if (MouseHelper.GetMouseButtonDown(MouseButton.Left))
                {
                    mouseDown = true;
                }

                Ray ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);

                var index = tileSystem.ClosestTileIndexFromRay(ray);
                
                var worldPosition = tileSystem.WorldPositionFromTileIndex(index);
                
                LevelSettings.CameraIcon.MoveCameraIcon(worldPosition);

                // A release only counts if the press was seen in this mode, so the click that
                // started placement cannot commit a position by itself.
                if (mouseDown && MouseHelper.GetMouseButtonUp(MouseButton.Left))
                {
                    LevelSettings.UpdateCameraPosition(worldPosition);

                    mouseDown = false;
                    editMode = Mode.Normal;
                }
            }
        }

        /// <summary>
        /// Every rule type must expose a static, parameterless GetTitle returning a string; both
        /// the title list and the existing-rule widgets call it by reflection.
        /// </summary>
        private void InitChallengeSettings()
        {
            showChallengeCompleteToggle.onValueChanged.AddListener(SetChallengeComplete);
            showChallengeCompleteToggle.isOn = LevelSettings.Challenge.AllowChallengeCompleted;

            showChallengeFailedToggle.onValueChanged.AddListener(SetChallengeFailed);
            showChallengeFailedToggle.isOn = LevelSettings.Challenge.AllowChallengeFailed;

            challengeTypes.onValueChanged.AddListener(SetSelectedRule);
            addChallengeButton.onClick.AddListener(AddChallenge);
            
            allRules = Utils.GetSubclassOf<ChallengeRule>(true, true).ToList();

            // Titles are collected in the same order as allRules, which keeps the two lists
            // index-aligned.
            rulesNames = allRules.Select(r => (string) r.GetMethod("GetTitle").Invoke(null, null)).ToList();

            for (int i = 0; i < allRules.Count; i++)
            {
                var rule = allRules[i];
                var name = rulesNames[i];
                rulesTypes.Add(name, rule);
            }

            // Clears any rule widgets left in the container, then creates one widget for each rule
            // already stored in the level.
            rulesContainer.DestroyChildren();

            foreach (var keyValue in LevelSettings.Challenge.Rules)
            {
                var ruleTitle = (string)keyValue.Key.GetMethod("GetTitle").Invoke(null, null);
                
                // Binds each widget to its stored rule instance and title. RemoveChallenge is
                // passed in as the callback for removing that rule.
                Instantiate(rulePrefabs.Prefabs[keyValue.Key.Name], rulesContainer).Bind(keyValue.Value, ruleTitle,
                    RemoveChallenge);
            }

            // Fills the add dropdown with only the rule types that are not yet in the level.
            RebuildChallengeList();
        }

        private void SetChallengeComplete(bool complete)
        {
            LevelSettings.Challenge.AllowChallengeCompleted = complete;
        }

        private void SetChallengeFailed(bool failed)
        {
            LevelSettings.Challenge.AllowChallengeFailed = failed;
        }

        private void SetSelectedRule(int index)
        {
            selectedRule = index;
        }

        /// <summary>
        /// Turns the selected option's title into a type through rulesTypes. It adds the rule only
        /// if the level does not already contain it, creates a widget from the prefab matching the
        /// type's short name, and removes the option so it cannot be picked again.
        /// </summary>
        private void AddChallenge()
        {
            if (ArrayExtensions.IsIndexValid(challengeTypes.options, selectedRule))
            {
                var ruleTitle = challengeTypes.options[selectedRule].text;
                
                var ruleName = rulesTypes[ruleTitle].Name;
                
                // Resolves the type again from its short name. This Type instance is the one used
                // both as the Rules key and for AddChallengeRule.
                var ruleType = Type.GetType(ruleName);

                if (!LevelSettings.Challenge.Rules.ContainsKey(ruleType))
                {
                    var rule = LevelSettings.AddChallengeRule(ruleType);

                    Instantiate(rulePrefabs.Prefabs[ruleName], rulesContainer).Bind(rule, ruleTitle, RemoveChallenge);

                    challengeTypes.options.RemoveAt(selectedRule);
                }
            }

            // Once the list is empty the caption is blanked; otherwise it would keep showing the
            // last chosen title.
            if (challengeTypes.options.Count == 0)
            {
                challengeTypes.captionText.text = "";
            }

            RefreshRulesMenu();
        }

        /// <summary>
        /// Called back from a rule widget. The rule is removed from the level and the dropdown is
        /// rebuilt so that type can be added again.
        /// </summary>
        private void RemoveChallenge(Type type)
        {
            LevelSettings.RemoveChallengeRule(type);
            
            RebuildChallengeList();
        }

        /// <summary>
        /// Rebuilds the options in discovery order and skips rules the level already has. The index
        /// i walks rulesNames and allRules together.
        /// </summary>
        private void RebuildChallengeList()
        {
            challengeTypes.options.Clear();

            for (int i = 0; i < rulesNames.Count; i++)
            {
                var name = rulesNames[i];
                var ruleType = allRules[i];
                if (!LevelSettings.Challenge.Rules.ContainsKey(ruleType))
                {
                    challengeTypes.options.Add(new Dropdown.OptionData(name));
                }
            }

            RefreshRulesMenu();
        }

        /// <summary>
        /// With options present, the value is moved through -1 to 0 so the dropdown ends on the
        /// first remaining option. With no options it is left unchanged.
        /// </summary>
        private void RefreshRulesMenu()
        {
            if (challengeTypes.options.Count > 0)
            {
                challengeTypes.value = -1;
                challengeTypes.value = 0;
            }
        }
        
        /// <summary>
        /// Options are built from enum names in declaration order, so each dropdown index equals
        /// the enum value the setters cast back to.
        /// </summary>
        private void InitSoundsSettings()
        {
            var songNames = Enum.GetNames(typeof(MusicPlayer.IngameTrack)).ToList();

            var soundNames = Enum.GetNames(typeof(AmbiantSoundPlayer.IngameTrack)).ToList();

            musicDropdown.onValueChanged.AddListener(SetMusic);
            // The listener is added before the options, and then the stored track is selected by
            // its enum value.
            musicDropdown.AddOptions(songNames);
            musicDropdown.value = (int)LevelSettings.MusicTrack;

            ambientSoundsDropdown.onValueChanged.AddListener(SetAmbientSounds);
            ambientSoundsDropdown.AddOptions(soundNames);
            ambientSoundsDropdown.value = (int)LevelSettings.AmbiantTrack;
        }

        private void SetMusic(int music)
        {
            LevelSettings.MusicTrack = (MusicPlayer.IngameTrack)music;
        }

        private void SetAmbientSounds(int sound)
        {
            LevelSettings.AmbiantTrack = (AmbiantSoundPlayer.IngameTrack) sound;
        }

        /// <summary>
        /// Clears the current editor tool so editing tools stay idle while the panel is open, and
        /// caches the main menu and mutation selector that the Init methods and camera menus need.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();

            previousTool = Toolbox.Instance.CurrentToolType;

            Toolbox.Instance.CurrentToolType = Toolbox.ToolType.None;

            mainMenu = FindObjectOfType<MainMenu>();

            mutationSelector = MutationSelector.Instance;
        }

        /// <summary>
        /// Inside this class, LevelSettings names this property, so every setter writes to
        /// whichever instance is current. Nested types such as LevelSettings.GravityStyle still
        /// resolve through the same name.
        /// </summary>
        private LevelSettings LevelSettings => LevelSettings.Instance;

        /// <summary>
        /// The Init order is fixed. InitChallengeSettings runs before InitCameraSettings, and the
        /// tile system is fetched last. Update only needs it after StartPlaceCamera.
        /// </summary>
        public void Start()
        {
            InitGeneralSettings();
            InitEndContionsSettings();
            InitMutationSettings();
            InitChallengeSettings();
            InitCameraSettings();
            InitSoundsSettings();

            tileSystem = TilesDetection.GameplayTileSystem;
        }

        /// <summary>
        /// When ApplicationClosing is true, nothing is restored. Otherwise the previous tool and
        /// the editor UI's visibility and raycast blocking are put back, undoing OnAwake and
        /// InitGeneralSettings.
        /// </summary>
        private void OnDestroy()
        {
            if (ApplicationClosing)
            {
                return;
            }

            Toolbox.Instance.CurrentToolType = previousTool;

            LevelEditorUi.Instance.group.alpha = 1;
            LevelEditorUi.Instance.group.blocksRaycasts = true;
        }
    }
}
