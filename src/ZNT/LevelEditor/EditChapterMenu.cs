/*
 * Drives the chapter editor screen. The user picks a level source, chooses a chapter from a list,
 * and edits its tree of level containers, levels and alternate levels, along with titles, end
 * cutscene, unlock flag, Steam Workshop link and file name, then saves through LevelManager. Most
 * handlers share the selected chapter, the selected tree node and that node's depth. The
 * ignoreEvents flag silences change handlers while the code itself fills in toggles and menus.
 * Edits set Unsaved, which is stored in the save button's interactable state, and actions that
 * leave the current chapter first pass through ShowSaveDialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using C5;
using FullInspector;
using UIWidgets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Xml.Serialization;
using DG.Tweening;

namespace ZNT.LevelEditor
{
    public class EditChapterMenu : BaseComponent
    {
        /// <summary>
        /// Objects shown only while the official level source is chosen; SetOfficialMode toggles
        /// all of them together.
        /// </summary>
        [SerializeField] GameObject[] officialOptions;
        [SerializeField] Dropdown sourceDropdown;
        [SerializeField] ListView chapterList;
        [SerializeField] Button addChapterButton;
        [SerializeField] Button removeChapterButton;
        [SerializeField] Button saveChapterButton;
        [SerializeField] Button closeButton;

        [SerializeField] CanvasGroup levelGroup;
        [SerializeField] CanvasGroup levelDetailGroup;
        [SerializeField] LocalizableStringMenu chapterTitleMenu;
        [SerializeField] TreeView levelTree;
        [SerializeField] Button addLevelButton;
        [SerializeField] Button removeLevelButton;
        [SerializeField] Toggle needUnlockToggle;
        [SerializeField] ListView levelMenu;

        [SerializeField] Toggle playEndCutsceneToggle;
        [SerializeField] Dropdown cutsceneDropdown;
        [SerializeField] LocalizableStringMenu levelTitleMenu;
        [SerializeField] LocalizableStringMenu objectiveMenu;
        [SerializeField] LocalizableStringMenu challengeTitleMenu;
        [SerializeField] LocalizableStringMenu challengeMenu;
        [SerializeField] Toggle showControlsToggle;
        [SerializeField] Toggle showMutationChartToggle;

        [SerializeField] Dialog dialog;

        [SerializeField] ChapterValidatorMenu chapterValidator;
        [SerializeField] Button validationButton;

        [SerializeField] Button fixDuplicateIdsButton;

        [SerializeField] InputField workshopIdField;
        [SerializeField] Button unlinkWorkshopButton;
        [SerializeField] GameObject workshopIdContainer;

        [SerializeField] InputField fileNameField;
        [SerializeField] Button renameFileButton;
        [SerializeField] Button cancelRenameButton;

        /// <summary>
        /// Chapter being edited; null until a chapter is picked, and null again after a source
        /// change or a removal.
        /// </summary>
        Chapter selectedChapter;
        /// <summary>
        /// List index of the selected chapter; CancelShowSaveChapter restores the list selection
        /// from it, and RemoveChapter selects the entry just before it.
        /// </summary>
        int selectedChapterIndex = 0;
        TreeNode<TreeViewItem> selectedLevelNode = null;
        /// <summary>
        /// Path count of selectedLevelNode, or -1 when nothing is selected; AddLevel treats 0 as a
        /// container node and 1 as a level node, and OpenLevelMenu refuses anything deeper.
        /// </summary>
        int selectedNodeDepth = -1;

        /// <summary>
        /// While true, change handlers return at once, so code-driven UI updates neither mark the
        /// chapter unsaved nor write values back into it.
        /// </summary>
        bool ignoreEvents = false;
        /// <summary>
        /// While true, SelectChapter returns early, so a code-driven change of the list selection
        /// does not reload the chapter.
        /// </summary>
        bool ignoreReload = false;
        /// <summary>
        /// Set whenever the set of used levels may have changed, so UpdateLevelMenu rebuilds the
        /// picker the next time it opens.
        /// </summary>
        bool reloadLevelMenu = true;

        /// <summary>
        /// Text last typed in the file name field, kept for RenameChapter.
        /// </summary>
        string tempFileName;

        /// <summary>
        /// The unsaved state lives in the save button itself, so the button is enabled exactly
        /// while there are edits to save.
        /// </summary>
        bool Unsaved
        {
            set
            {
                saveChapterButton.interactable = value;
            }
            get
            {
                return saveChapterButton.interactable;
            }
        }

        protected override void OnCreate()
        {
            // Starts in official mode. The dropdown assignment below can switch modes, because its
            // listener is attached before the value is set.
            LevelManager.Mode = LevelManager.SourceMode.OfficialLevels;

            validationButton.gameObject.SetActive(false);
            fixDuplicateIdsButton.gameObject.SetActive(false);

            // prevent clicking on the other window before selection
            levelGroup.alpha = 0;
            levelGroup.blocksRaycasts = false;
            levelDetailGroup.alpha = 0;
            levelDetailGroup.blocksRaycasts = false;

            sourceDropdown.onValueChanged.RemoveAllListeners();
            sourceDropdown.onValueChanged.AddListener(ChangeChapterSource);
            // Only developers may switch the source. Others are held to option 1; if that changes
            // the dropdown value, the listener switches LevelManager to custom levels.
            if (UserManager.IsUserDev)
            {
                sourceDropdown.value = 0;
                sourceDropdown.interactable = true;
            }
            else
            {
                sourceDropdown.value = 1;
                sourceDropdown.interactable = false;
            }

            // chapter selection
            chapterList.OnSelect.RemoveAllListeners();
            // Selection goes through the save prompt, so unsaved edits of the current chapter can
            // be kept or dropped before SelectChapter replaces it.
            chapterList.OnSelect.AddListener((index, item) =>
            {
                ShowSaveDialog(() =>
                {
                    SelectChapter(index);
                });
            });
            if (chapterList.GetItemsCount() > 0)
            {
                chapterList.DeselectCurrent();
            }

            addChapterButton.onClick.RemoveAllListeners();
            addChapterButton.onClick.AddListener(AddChapter);
            removeChapterButton.onClick.RemoveAllListeners();
            removeChapterButton.onClick.AddListener(ShowRemoveDialog);
            saveChapterButton.onClick.RemoveAllListeners();
            saveChapterButton.onClick.AddListener(() =>
            {
                SaveCurrentChapter();
            });
            Unsaved = false;
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(() =>
            {
                ShowSaveDialog(Quit);
            });

            // level tree
            levelTree.NodeSelected.RemoveAllListeners();
            levelTree.NodeSelected.AddListener(SelectLevel);
            levelTree.NodeDeselected.AddListener(DeselectCurrentLevel);

            addLevelButton.onClick.RemoveAllListeners();
            addLevelButton.onClick.AddListener(OpenLevelMenu);
            removeLevelButton.onClick.RemoveAllListeners();
            removeLevelButton.onClick.AddListener(RemoveLevel);
            needUnlockToggle.onValueChanged.RemoveAllListeners();
            needUnlockToggle.onValueChanged.AddListener(SetNeedUnlock);
            // level menu
            levelMenu.OnSelectString.RemoveAllListeners();
            levelMenu.OnSelectString.AddListener(AddLevel);
            playEndCutsceneToggle.onValueChanged.RemoveAllListeners();
            playEndCutsceneToggle.onValueChanged.AddListener(SetPlayEndCutscene);
            // Cutscene options are level names. SetCutscene maps the chosen text back to a level
            // by name, so this list and LevelManager's names must agree.
            List<Dropdown.OptionData> options = LevelManager.GetLevels().Select((level) =>
            {
                return new Dropdown.OptionData(level.Name);
            }).ToList();
            cutsceneDropdown.AddOptions(options);
            cutsceneDropdown.onValueChanged.RemoveAllListeners();
            cutsceneDropdown.onValueChanged.AddListener(SetCutscene);

            validationButton.onClick.RemoveAllListeners();
            validationButton.onClick.AddListener(ShowChapterErrors);

            fixDuplicateIdsButton.onClick.RemoveAllListeners();
            fixDuplicateIdsButton.onClick.AddListener(FixDuplicateLevelIds);

            // The Workshop id is display only; it changes only through the unlink dialog.
            workshopIdField.interactable = false;
            unlinkWorkshopButton.onClick.RemoveAllListeners();
            unlinkWorkshopButton.onClick.AddListener(ShowWorkshopDialog);

            renameFileButton.onClick.RemoveAllListeners();
            renameFileButton.onClick.AddListener(RenameChapter);
            cancelRenameButton.onClick.RemoveAllListeners();
            cancelRenameButton.onClick.AddListener(CancelRenameChapter);

            fileNameField.onValueChanged.RemoveAllListeners();
            fileNameField.onValueChanged.AddListener(UpdateTempFileName);

            LoadChapterList();
        }

        private void UpdateTempFileName(string tempName)
        {
            tempFileName = tempName;
            // The rename button is enabled, and the cancel button shown, only while the typed text
            // differs from the selected chapter's name; with no chapter both stay off.
            var isNameChanged = selectedChapter != null && selectedChapter.Name != tempName;
            cancelRenameButton.gameObject.SetActive(isNameChanged);
            renameFileButton.interactable = isNameChanged;
        }

        private void CancelRenameChapter()
        {
            // Restores the stored name; the field's change handler then sets tempFileName to
            // match.
            fileNameField.text = selectedChapter.Name;
            cancelRenameButton.gameObject.SetActive(false);
            renameFileButton.interactable = false;
        }

        private void RenameChapter()
        {
            // Invalid names, and names already used in the current source mode, stop the rename
            // with a message; only otherwise is the rename attempted.
            if (!FileHelper.IsFileNameValid(tempFileName))
            {
                ShowInvalidDialog();
                return;
            }
            if (LevelManager.IsChapterNameExists(tempFileName, LevelManager.Mode))
            {
                ShowOverrideDialog();
                return;
            }
            ConfirmRename();
        }

        private void ConfirmRename()
        {
            // The list is changed only when the chapter index reports success; on failure the
            // field keeps the typed name.
            var isSuccessRename = LevelManager.ChapterIndex.RemameChapter(selectedChapter, tempFileName);
            if (isSuccessRename)
            {
                // Keeps the selection change below from reaching SelectChapter and reloading the
                // chapter.
                ignoreReload = true;
                chapterList.DataSource[chapterList.SelectedIndex] = tempFileName;
                chapterList.UpdateItems();
                // Reselects by the new name after UpdateItems so the renamed entry stays
                // highlighted.
                chapterList.SelectedIndex = chapterList.DataSource.IndexOf(tempFileName);
                renameFileButton.interactable = false;
                cancelRenameButton.gameObject.SetActive(false);
                ignoreReload = false;
            }
        }

        private void ShowOverrideDialog()
        {
            dialog.Template().Show("Name Already Used", $"A chapter with this already exists.", new DialogActions
            {
                {"Ok", Dialog.Close }
            }, "Ok", null, null, true, null, new Color(0f, 0f, 0f, 0.75f));
        }

        private void ShowInvalidDialog()
        {
            dialog.Template().Show("Invalid File Name", $"The file name entered is not valid.", new DialogActions
            {
                {"Ok", Dialog.Close }
            }, "Overwrite", null, null, true, null, new Color(0f, 0f, 0f, 0.75f));
        }

        private void ShowWorkshopDialog()
        {

            dialog.Template().Show($"Unlink {selectedChapter.Name} from Steam Workshop?", $"You are about to unlink this chapter from the Steam Workshop. If the Workshop item still exist, you will not be able to update it after the unlink is done and the chapter saved.", new DialogActions
            {
                {"Unlink", UnlinkWorkshop },
                {"Cancel", Dialog.Close }
            }, "Delete", null, null, true, null, new Color(0f, 0f, 0f, 0.75f));
        }

        private bool UnlinkWorkshop()
        {
            // Only the in-memory chapter changes here; the link stays on disk until the chapter is
            // saved, which Unsaved prompts for.
            selectedChapter.Published = false;
            selectedChapter.SteamWorkshopId = 0;
            unlinkWorkshopButton.interactable = false;
            workshopIdField.text = "";
            Unsaved = true;
            return true;
        }

        private void ShowChapterErrors()
        {
            // The error list opens only when validation fails; for a valid chapter the call just
            // hides the buttons.
            if (!ValidateChapter())
            {
                chapterValidator.Show();
            }
        }

        private bool ValidateChapter()
        {
            var valid = chapterValidator.Validate(selectedChapter, false);
            validationButton.gameObject.SetActive(!valid);
            if (!valid)
            {
                // The fix button appears only when the error codes include duplicate level
                // identifiers, the error FixDuplicateLevelIds repairs.
                var hasNodeDuplicates = chapterValidator.ErrorCodes.Contains(ChapterValidator.ErrorCode.DuplicateLevelIdentifiers);
                fixDuplicateIdsButton.gameObject.SetActive(hasNodeDuplicates);
            }
            else
            {
                fixDuplicateIdsButton.gameObject.SetActive(false);
            }
            return valid;
        }

        private void FixDuplicateLevelIds()
        {
            selectedChapter.FixDuplicatedLevelIdentifiers();
            // Validation reruns so the buttons reflect the repaired chapter; the repair stays
            // unsaved until SaveCurrentChapter.
            ValidateChapter();
            Unsaved = true;
        }

        void Start()
        {
            // The level picker starts hidden and is shown only by OpenLevelMenu.
            levelMenu.gameObject.SetActive(false);
        }

        private void SelectChapter(int index)
        {
            if (ignoreReload)
            {
                return;
            }

            // Handlers stay silenced while the toggles, dropdown and title are filled from the
            // chapter, so loading does not mark it unsaved.
            ignoreEvents = true;
            // Drops any level selection from the previous chapter so the depth and detail panel do
            // not refer to its nodes.
            DeselectCurrentLevel(null);
            var chapterName = chapterList.DataSource[index];
            selectedChapterIndex = index;
            selectedChapter = LevelManager.GetChapterByName(chapterName, true);
            if (selectedChapter == null)
            {
                Debug.LogError("Selected Chapter is null");
                return;
            }

            // The level panel opens, but the detail panel stays hidden until a tree node is
            // picked.
            levelGroup.alpha = 1;
            levelGroup.blocksRaycasts = true;
            levelDetailGroup.alpha = 0;
            levelDetailGroup.blocksRaycasts = false;

            // Binding by ref lets the title menu write straight into the chapter's Title, with
            // OnLocChanged marking the edit.
            chapterTitleMenu.Bind(ref selectedChapter.Title, OnLocChanged);

            // clear and load levels
            selectedLevelNode = null;

            needUnlockToggle.isOn = selectedChapter.NeedUnlock;
            playEndCutsceneToggle.isOn = selectedChapter.PlayEndCutscene;
            // The dropdown is matched by level name. If the cutscene level is not found, or no
            // option has its name, the dropdown keeps its previous value.
            if (selectedChapter.EndCutscene != null)
            {
                var endLevel = LevelManager.GetLevelById(selectedChapter.EndCutscene.LevelId);
                if (endLevel != null)
                {
                    for (int i = 0; i < cutsceneDropdown.options.Count; i++)
                    {
                        if (cutsceneDropdown.options[i].text == endLevel.Name)
                        {
                            cutsceneDropdown.value = i;
                            break;
                        }
                    }
                }
            }

            // The new chapter uses different levels, so the picker must be rebuilt.
            reloadLevelMenu = true;
            LoadLevelList();
            // ignoreEvents is cleared before the file name is set. The field's change handler then
            // runs UpdateTempFileName, which finds the name unchanged.
            ignoreEvents = false;
            ValidateChapter();

            // The Workshop id row is shown only for published chapters.
            workshopIdContainer.SetActive(selectedChapter.Published);
            workshopIdField.text = selectedChapter.SteamWorkshopId.ToString();
            fileNameField.text = tempFileName = selectedChapter.Name;
            cancelRenameButton.gameObject.SetActive(false);
            renameFileButton.interactable = false;
        }

        private void SetPlayEndCutscene(bool play)
        {
            if (ignoreEvents)
            {
                return;
            }

            selectedChapter.PlayEndCutscene = play;
            // The cutscene choice is editable only while the end cutscene is switched on.
            cutsceneDropdown.interactable = play;
            Unsaved = true;
        }

        private void SetNeedUnlock(bool unlock)
        {
            if (ignoreEvents)
            {
                return;
            }

            selectedChapter.NeedUnlock = unlock;
            Unsaved = true;
        }

        private void SetCutscene(int levelIndex)
        {
            if (ignoreEvents)
            {
                return;
            }

            // The option text is mapped back to a level by name, and only its id is stored in the
            // chapter.
            var level = LevelManager.GetLevelByName(cutsceneDropdown.options[levelIndex].text);
            selectedChapter.EndCutscene = new ChapterLevel(level.Id);
            Unsaved = true;
        }

        private void ChangeChapterSource(int index)
        {
            // With unsaved edits, the switch waits for the save dialog. Its continuation calls
            // this method again, which then passes because saving or discarding clears Unsaved.
            if (Unsaved && selectedChapter != null)
            {
                ShowSaveDialog(() => ChangeChapterSource(index));
                return;
            }
            var prevMode = LevelManager.Mode;

            // Index 0 means official levels and 1 means custom editor levels; any other index
            // leaves the mode unchanged.
            switch (index)
            {
                case 0:
                    LevelManager.Mode = LevelManager.SourceMode.OfficialLevels;
                    SetOfficialMode(true);
                    break;
                case 1:
                    LevelManager.Mode = LevelManager.SourceMode.EditorCustomLevels;
                    SetOfficialMode(false);
                    break;
            }
            // The reset happens only on a real mode change, so re-selecting the same source, as
            // CancelShowSaveChapter does, keeps the current chapter.
            if (prevMode != LevelManager.Mode)
            {
                // prevent clicking on the other window before selection
                levelGroup.alpha = 0;
                levelGroup.blocksRaycasts = false;

                // Once the selection is cleared, ShowSaveDialog no longer prompts; the cutscene
                // options are then rebuilt from the new source's levels.
                selectedChapterIndex = -1;
                selectedChapter = null;

                // reset things
                UpdateCutsceneMenu();
                DeselectCurrentLevel(null);
                LoadChapterList();
            }
        }

        private void SetOfficialMode(bool vis)
        {
            foreach (var option in officialOptions)
            {
                option.SetActive(vis);
            }
        }

        public void LoadChapterList()
        {
            // Stops any load still in progress so two loads cannot both fill the list.
            StopAllCoroutines();
            StartCoroutine(LoadChapterAsync());
        }

        IEnumerator LoadChapterAsync()
        {
            // One frame passes before the list is cleared. The loop then yields after items 0, 8,
            // 16 and so on, so 20 chapters arrive in four batches: 0, 1–8, 9–16 and 17–19.
            yield return null;
            chapterList.Clear();
            var chapters = LevelManager.GetChapters();
            for (var i = 0; i < chapters.Count; i++)
            {
                var chapter = chapters[i];
                chapterList.Add(chapter.Name);
                if (i % 8 == 0)
                {
                    yield return null;
                }
            }
        }

        private void AddChapter()
        {
            // The chapter is created by LevelManager and only its name is appended to the list; it
            // is not selected.
            var chapter = LevelManager.CreateChapter("New Chapter");
            chapterList.Add(chapter.Name);
        }

        private void ShowRemoveDialog()
        {
            // Without a selection there is nothing to delete.
            if (selectedChapter == null)
            {
                return;
            }
            dialog.Template().Show($"Delete {selectedChapter.Name}?", $"If you delete a published chapter, you will not be able to update the published chapter. Are you sure you want to delete it?", new DialogActions
            {
                {"Delete", RemoveChapter },
                {"Cancel", Dialog.Close }
            }, "Delete", null, null, true, null, new Color(0f, 0f, 0f, 0.75f));
        }

        private void ShowSaveDialog(Action onSaved)
        {
            // With nothing unsaved, or no chapter, the continuation runs at once. Otherwise it
            // runs only after Save or Don't Save, and Cancel drops it.
            if (!Unsaved || selectedChapter == null)
            {
                onSaved?.Invoke();
                return;
            }
            dialog.Template().Show($"Save {selectedChapter.Name}?", $"You have unsaved data. Do you want to save?", new DialogActions
            {
                {"Save", () => { return SaveCurrentChapter(onSaved); } },
                {"Don't Save", () => { return DontSaveCurrentChapter(onSaved); } },
                {"Cancel", CancelShowSaveChapter }
            }, "Delete", null, null, true, null, new Color(0f, 0f, 0f, 0.75f));
        }

        private bool RemoveChapter()
        {
            // Removal is refused while code-driven UI updates are in progress.
            if (ignoreEvents)
            {
                return false;
            }
            if (selectedChapter != null)
            {
                LevelManager.RemoveChapter(selectedChapter);
                chapterList.Remove(selectedChapter.Name);
                selectedChapter = null;
                // The entry before the removed one is selected next. If this raises OnSelect,
                // ShowSaveDialog passes straight to SelectChapter, because selectedChapter is now
                // null.
                var newSelectedIndex = selectedChapterIndex - 1;
                chapterList.Select(newSelectedIndex);
            }
            // Both panels are hidden and the tree selection dropped, whether or not anything was
            // removed.
            levelGroup.alpha = 0;
            levelGroup.blocksRaycasts = false;
            levelDetailGroup.alpha = 0;
            levelDetailGroup.blocksRaycasts = false;
            levelTree.DeselectCurrent();
            Dialog.Close();
            return true;
        }

        public void LoadLevelList()
        {
            // The tree is emptied and redrawn before rebuilding, so no nodes of the previous
            // chapter remain.
            levelTree.Nodes.Clear();
            levelTree.Refresh();

            // Nodes are added between BeginUpdate and EndUpdate so the tree handles the whole
            // rebuild as one change.
            levelTree.Nodes.BeginUpdate();
            // Containers form the root level and their levels the second. A level's alternate, if
            // any, becomes its single child.
            foreach (var container in selectedChapter.LevelContainers)
            {
                var containerNode = CreateContainerNode(container);
                levelTree.Nodes.Add(containerNode);

                for (var j = 0; j < container.Levels.Count; j++)
                {
                    // Child lists are created only when needed; a container without levels keeps a
                    // null Nodes.
                    if (containerNode.Nodes == null)
                    {
                        containerNode.Nodes = new ObservableList<TreeNode<TreeViewItem>>();
                    }

                    ChapterLevel chapterLevel = container.Levels[j];
                    var levelNode = CreateLevelNode(chapterLevel);
                    containerNode.Nodes.Add(levelNode);

                    if (chapterLevel.AlternateLevel != null)
                    {
                        if (levelNode.Nodes == null)
                        {
                            levelNode.Nodes = new ObservableList<TreeNode<TreeViewItem>>();
                        }
                        var alternateNode = CreateLevelNode(chapterLevel.AlternateLevel);
                        levelNode.Nodes.Add(alternateNode);
                    }
                }
            }
            levelTree.Nodes.EndUpdate();
        }

        private TreeNode<TreeViewItem> CreateContainerNode(ChapterLevelContainer container)
        {
            // The name is taken from the root count before the node is added, so the first
            // container becomes "Level 1" and the third "Level 3".
            return new TreeNode<TreeViewItem>(new TreeViewItem("Level " + (levelTree.Nodes.Count + 1))
            {
                Data = container
            }, null, false, true);
        }

        private TreeNode<TreeViewItem> CreateLevelNode(ChapterLevel chapterLevel)
        {
            var level = LevelManager.GetLevelById(chapterLevel.LevelId);
            // A level whose id is no longer known shows a placeholder name but keeps its
            // ChapterLevel data.
            return new TreeNode<TreeViewItem>(new TreeViewItem(level == null ? "<missing level>" : level.Name)
            {
                Data = chapterLevel
            }, null, false, true);
        }

        void SelectLevel(TreeNode<TreeViewItem> node)
        {
            ignoreEvents = true;
            selectedLevelNode = node;
            // This depth decides what OpenLevelMenu allows and how AddLevel attaches a new level.
            selectedNodeDepth = selectedLevelNode.Path.Count;
            // Only containers have editable details; selecting a level or an alternate hides the
            // detail panel and unbinds the text menus.
            var container = selectedLevelNode.Item.Data as ChapterLevelContainer;
            if (container != null)
            {
                levelDetailGroup.alpha = 1;
                levelDetailGroup.blocksRaycasts = true;

                levelTitleMenu.Bind(ref container.Title, OnLocChanged);
                objectiveMenu.Bind(ref container.Objective, OnLocChanged);
                challengeTitleMenu.Bind(ref container.ChallengeTitle, OnLocChanged);
                challengeMenu.Bind(ref container.Challenge, OnLocChanged);

                // Listeners are removed before isOn is set and re-added afterwards, so loading the
                // container's value does not call the setter.
                showControlsToggle.onValueChanged.RemoveAllListeners();
                showControlsToggle.isOn = container.ShowControls;
                showControlsToggle.onValueChanged.AddListener(SetShowControl);

                showMutationChartToggle.onValueChanged.RemoveAllListeners();
                showMutationChartToggle.isOn = container.ShowMutationChart;
                showMutationChartToggle.onValueChanged.AddListener(SetShowMutationChart);
            }
            else
            {
                levelDetailGroup.alpha = 0;
                levelDetailGroup.blocksRaycasts = false;
                levelTitleMenu.Unbind();
                objectiveMenu.Unbind();
                challengeTitleMenu.Unbind();
                challengeMenu.Unbind();
            }
            ignoreEvents = false;
        }

        void OnLocChanged()
        {
            if (ignoreEvents)
            {
                return;
            }
            Unsaved = true;
        }

        void SetShowControl(bool show)
        {
            if (ignoreEvents)
            {
                return;
            }
            // The value is written only when the selected node is a container.
            var container = selectedLevelNode.Item.Data as ChapterLevelContainer;
            if (container != null)
            {
                container.ShowControls = show;
            }
            Unsaved = true;
        }

        void SetShowMutationChart(bool show)
        {
            if (ignoreEvents)
            {
                return;
            }
            var container = selectedLevelNode.Item.Data as ChapterLevelContainer;
            if (container != null)
            {
                container.ShowMutationChart = show;
            }
            Unsaved = true;
        }

        void DeselectCurrentLevel(TreeNode<TreeViewItem> node)
        {
            levelDetailGroup.alpha = 0;
            levelDetailGroup.blocksRaycasts = false;
            // Called by the tree's deselect event and also directly; the node argument is not
            // used.
            selectedLevelNode = null;
            selectedNodeDepth = -1;
        }

        void OpenLevelMenu()
        {
            // Depth 2 is an alternate level, which cannot take children.
            if (selectedNodeDepth > 1)
            {
                // you can only create level on container or nested level
                return;
            }
            if (selectedNodeDepth < 0)
            {
                // nothing selected so create a container
                AddLevel(0, "");
                return;
            }
            // A container can take more levels, but a level takes only one alternate, so a level
            // that already has a child gets no picker.
            if (selectedNodeDepth == 0 || (selectedNodeDepth == 1 && (selectedLevelNode.Nodes == null || selectedLevelNode.Nodes.Count == 0)) /*level with no alternate*/)
            {
                UpdateLevelMenu();
                levelMenu.gameObject.SetActive(true);
            }
        }

        void UpdateLevelMenu()
        {
            // The rebuild is skipped unless reloadLevelMenu was set since the last one.
            if (reloadLevelMenu)
            {
                levelMenu.Clear();
                // Only levels not yet used anywhere in the chapter are offered, so the picker
                // cannot add a level twice.
                C5.HashSet<ulong> usedLevels = selectedChapter.GetAllLevelIds();
                foreach (var level in LevelManager.GetLevelCollection())
                {
                    if (!usedLevels.Contains(level.Key))
                    {
                        levelMenu.Add(level.Value.Name);
                    }
                }
                reloadLevelMenu = false;
            }
        }

        void UpdateCutsceneMenu()
        {
            // Options are rebuilt from the current source's levels; the previous dropdown value is
            // not restored.
            cutsceneDropdown.ClearOptions();
            foreach (var level in LevelManager.GetLevelCollection())
            {
                cutsceneDropdown.options.Add(new Dropdown.OptionData(level.Value.Name));
            }
        }

        /// <summary>
        /// Receives the picked index and level name from the picker, or an empty name from
        /// OpenLevelMenu for a new container; the index is not used.
        /// </summary>
        void AddLevel(int index, string levelName)
        {
            // With no selection, a container is appended at the root and named from the new root
            // count, so with two containers already present it becomes "Level 3".
            if (selectedLevelNode == null) // no selection, new container
            {
                var containerData = new TreeViewItem(levelName);
                var newNode = new TreeNode<TreeViewItem>(containerData, null, false, true);
                ChapterLevelContainer containerLevel = selectedChapter.AddLevelContainer();
                containerData.Data = containerLevel;
                levelTree.Nodes.Add(newNode);
                containerData.Name = "Level " + levelTree.Nodes.Count;
            }
            else
            {
                var levelData = new TreeViewItem(levelName);
                var newNode = new TreeNode<TreeViewItem>(levelData, null, false, true);
                // The picked name is mapped back to a level id through LevelManager's name lookup.
                var level = new ChapterLevel(LevelManager.GetLevelByName(levelName).Id);
                switch (selectedNodeDepth)
                {
                    case 0: // container node
                        var containerData = (ChapterLevelContainer)selectedLevelNode.Item.Data;
                        selectedChapter.AddLevelToContainer(containerData, level);
                        break;
                    // An alternate shares its parent's container and is stored as the parent's
                    // AlternateLevel rather than in the container's level list.
                    case 1: // level node
                        var parentLevelData = (ChapterLevel)selectedLevelNode.Item.Data;
                        level.IsAlternate = true;
                        level.Container = parentLevelData.Container;
                        parentLevelData.AlternateLevel = level;
                        break;
                }
                levelData.Data = level;
                if (selectedLevelNode.Nodes == null)
                {
                    selectedLevelNode.Nodes = new ObservableList<TreeNode<TreeViewItem>>();
                }
                // The node goes under the selected node, which is then expanded so the new child
                // is visible.
                selectedLevelNode.Nodes.Add(newNode);
                selectedLevelNode.IsExpanded = true;
            }
            levelMenu.gameObject.SetActive(false);
            // The picker closes and is marked for a rebuild, since the set of used levels has
            // changed.
            reloadLevelMenu = true;
            Unsaved = true;
        }

        private bool SaveCurrentChapter(Action onSaved = null)
        {
            LevelManager.SaveChapter(selectedChapter);
            Unsaved = false;
            // Validation reruns after the save so the error buttons match the saved chapter; the
            // ShowSaveDialog continuation runs last.
            ValidateChapter();
            onSaved?.Invoke();
            return true;
        }

        private bool DontSaveCurrentChapter(Action onSaved = null)
        {
            // Edits stay in the in-memory chapter; only the unsaved flag is cleared before
            // continuing.
            Unsaved = false;
            Dialog.Close();
            onSaved?.Invoke();
            return true;
        }

        private bool CancelShowSaveChapter()
        {
            // Unsaved is cleared while the dropdown and list are put back, so ChangeChapterSource
            // and the list's OnSelect run without prompting. It is set again afterwards because
            // the edits remain.
            Dialog.Close();
            Unsaved = false;
            // Restores the dropdown to the mode still in effect; ChangeChapterSource then sees no
            // mode change and keeps the chapter.
            sourceDropdown.value = LevelManager.Mode == LevelManager.SourceMode.OfficialLevels ? 0 : 1;
            // Keeps the reselection from reloading the chapter through SelectChapter.
            ignoreReload = true;
            chapterList.SelectedIndex = selectedChapterIndex;
            ignoreReload = false;
            Unsaved = true;
            return true;
        }

        void RemoveLevel()
        {
            if (ignoreEvents || selectedLevelNode == null)
            {
                return;
            }

            // The node is taken out of the tree first, then the matching data is removed from the
            // chapter.
            selectedLevelNode.Parent.Nodes.Remove(selectedLevelNode);
            if (selectedLevelNode.Item.Data is ChapterLevelContainer)
            {
                var container = (ChapterLevelContainer)selectedLevelNode.Item.Data;
                selectedChapter.RemoveLevelContainer(container);

                // refresh list
                if (levelTree.GetItemsCount() == 0)
                {
                    levelTree.Clear();
                    levelTree.Refresh();
                }
                // Remaining containers are renumbered from 1 to match their positions; removing
                // "Level 2" of three renames "Level 3" to "Level 2".
                for (int i = 0; i < levelTree.Nodes.Count; i++)
                {
                    levelTree.Nodes[i].Item.Name = "Level " + (i + 1);
                }
            }
            else if (selectedLevelNode.Item.Data is ChapterLevel)
            {
                var chapterLevel = (ChapterLevel)selectedLevelNode.Item.Data;
                // An alternate is also unlinked from its parent level before being removed from
                // the container it shares.
                if (chapterLevel.IsAlternate)
                {
                    ((ChapterLevel)selectedLevelNode.Parent.Item.Data).AlternateLevel = null;
                }
                selectedChapter.RemoveLevelFromContainer(chapterLevel.Container, chapterLevel);
            }
            DeselectCurrentLevel(null);
            // The removed level becomes available again in the picker.
            reloadLevelMenu = true;
            Unsaved = true;
        }

        public void Quit()
        {
            // Unloads the editor's scene asynchronously; the close button runs ShowSaveDialog
            // before this.
            SceneManager.UnloadSceneAsync("EditorEditChapterScene");
        }
    }
}
