/*
 * A modal panel that lists files for loading or saving. ShowLoad and ShowSave set the file type,
 * the source and the callbacks, then ConfigureForMode and Show build the UI. Show clears the list
 * and fills it in one of two ways: built-in rule sets are added straight away, while other sources
 * are fetched from FileManager, and OnFilesLoaded then sorts them, adds rows and calls base.Show.
 * Selecting a row records either a FileMetadata or a preset RuleSet, and OnActionButtonPressed
 * acts on whichever is set, according to the current mode. The sort, type and source popups change
 * shared state and call Show again to rebuild the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FileMenu : MenuListPanel
{
	public Text titleText;

	public Text saveAsText;

	public InputField fileNameInputField;

	public ScrollRect fileScrollRect;

	public Button actionButton;

	public Button cancelButton;

	public Button sourceButton;

	public Button fileTypeButton;

	public Button sortButton;

	public Button deleteButton;

	public Button exportButton;

	public Text sortButtonText;

	public Text fileTypeButtonText;

	public Text sourceButtonText;

	public Text actionButtonText;

	public Text cancelButtonText;

	/// <summary>
	/// Decides which files FileManager lists and which save path OnActionButtonPressed takes.
	/// </summary>
	private FileType currentFileType;

	private FilePanelMode currentMode;

	private FileSortMethod sortMethod;

	private FileSource currentFileSource;

	/// <summary>
	/// OnSelectedItem keeps at most one of this and selectedPresetObject non-null, and Show clears
	/// both.
	/// </summary>
	private FileMetadata selectedFileMetadata;

	private object selectedPresetObject;

	/// <summary>
	/// Read only when saving a type that is not a game file or a rule set; a ResourceConfig here is
	/// written out as file contents. Load mode sets it to null.
	/// </summary>
	private object objectToSave;

	/// <summary>
	/// Passed to FileManager.FileNames to be filled. OnFilesLoaded may replace it with a sorted
	/// copy.
	/// </summary>
	private List<FileMetadata> files = new List<FileMetadata>();

	private Menu.OnSelected backButtonDelegate;

	/// <summary>
	/// Null in save mode. In load mode it receives the chosen metadata when the action button is
	/// pressed.
	/// </summary>
	private LoadFileDelegate loadFileDelegate;

	public delegate void LoadFileDelegate(FileMetadata fileMetadata);

	protected void Awake()
	{
		// Set in Awake so it is already in place before the panel is first shown.
		blocksWorldCursor = true;
	}

	public void ShowLoad(FileType fileType, Menu.OnSelected backFunction, LoadFileDelegate nextLoadMethod)
	{
		currentFileType = fileType;
		// The source is reset to local files on every open, so a Workshop or BuiltIn choice from
		// an earlier visit does not carry over.
		currentFileSource = FileSource.LocalFiles;
		backButtonDelegate = backFunction;
		loadFileDelegate = nextLoadMethod;
		// The mode must be configured before Show, because Show only refreshes the list labels and
		// leaves the title, action text and name field to this call.
		ConfigureForMode(FilePanelMode.Load);
		Show();
	}

	/// <summary>
	/// Entry point for save mode. A missing file type falls back to SaveFile with a warning. obj is
	/// stored in objectToSave for the save action.
	/// </summary>
	public void ShowSave(string defaultName, FileType fileType, Menu.OnSelected backFunction, object obj = null)
	{
		if (fileType == FileType.None)
		{
			Debug.LogWarning("Did not specify file type before showing save menu!");
			fileType = FileType.SaveFile;
		}
		loadFileDelegate = null;
		objectToSave = obj;
		currentFileType = fileType;
		currentFileSource = FileSource.LocalFiles;
		backButtonDelegate = backFunction;
		// Every typed character passes through MyValidated. Unity's onValidateInput drops a
		// character when the handler returns '\0'.
		fileNameInputField.onValidateInput += delegate(string text, int charIndex, char addedChar)
		{
			return MyValidated(addedChar);
		};
		ConfigureForMode(FilePanelMode.Save);
		Show();
		// Highlights only those rows already in listItems whose label exactly equals defaultName.
		SelectWithName(defaultName);
	}

	/// <summary>
	/// Replaces path separators, wildcards and other reserved file-name characters with '\0', which
	/// rejects the keystroke. For example, typing a?b leaves "ab". Any other character is returned
	/// unchanged.
	/// </summary>
	private char MyValidated(char charToValidate)
	{
		switch (charToValidate)
		{
		case '*':
		case ':':
		case '/':
		case '\\':
		case '?':
		case '<':
		case '>':
		case '|':
			charToValidate = '\0';
			break;
		}
		return charToValidate;
	}

	private void ConfigureForMode(FilePanelMode mode)
	{
		currentMode = mode;
		if (mode == FilePanelMode.Load)
		{
			objectToSave = null;
			titleText.text = TextDisplay.Text("MenuFunctionLoad");
			actionButtonText.text = TextDisplay.Text("MenuFunctionLoad");
			exportButton.gameObject.SetActive(false);
			fileNameInputField.gameObject.SetActive(false);
			sourceButton.gameObject.SetActive(true);
			saveAsText.text = TextDisplay.Text("LoadFile") + ":";
			fileNameInputField.interactable = false;
			fileNameInputField.text = string.Empty;
			// Stays disabled until OnSelectedItem enables it, so load cannot run without a
			// selection.
			actionButton.interactable = false;
		}
		else if (mode == FilePanelMode.Save)
		{
			titleText.text = TextDisplay.Text("MenuFunctionSave");
			actionButtonText.text = TextDisplay.Text("MenuFunctionSave");
			fileNameInputField.gameObject.SetActive(true);
			sourceButton.gameObject.SetActive(false);
			saveAsText.text = TextDisplay.Text("SaveAs") + ":";
			fileNameInputField.interactable = true;
			// Pre-filled with the game's current file name, so the action button is usable at once
			// in save mode.
			fileNameInputField.text = GameManager.Instance.currentFileName;
			actionButton.interactable = true;
			// Export is offered in save mode only on the Steam platform.
			exportButton.gameObject.SetActive(Platform.Instance is PlatformSteam);
		}
	}

	private void SelectWithName(string fileName)
	{
		if (listItems == null)
		{
			return;
		}
		foreach (ListButton listItem in listItems)
		{
			// Compares the displayed text, so a legacy row shown as "name [Legacy]" does not match
			// "name".
			if (listItem.buttonText.text == fileName)
			{
				listItem.SetSelectionState(nextState: true);
			}
		}
	}

	public override void Show()
	{
		// Read again on every Show, with newest-first as the default. The sort handlers therefore
		// store the preference before they call Show.
		sortMethod = Preferences.GetEnumPreference<FileSortMethod>("FileSortMethod", FileSortMethod.ModifiedDescending);
		if (listItems != null)
		{
			Menu.ClearGrid(listItemGrid);
			listItems.Clear();
		}
		selectedFileMetadata = null;
		selectedPresetObject = null;
		sortButtonText.text = TextDisplay.LabelForSortMode(sortMethod);
		sourceButtonText.text = TextDisplay.LabelForFileSource(currentFileSource);
		fileTypeButtonText.text = TextDisplay.LabelForFileType(currentFileType);
		// Delete stays off until a row is selected, because Show discards the previous selection.
		deleteButton.interactable = false;
		files.Clear();
		if (currentFileSource == FileSource.BuiltIn)
		{
			// Built-in rule sets are added at once from the data dictionary, with the RuleSet
			// itself as each row's object.
			foreach (KeyValuePair<int, RuleSet> ruleSet in Data.Instance.ruleSets)
			{
				ListButton listItem = GetListItem();
				listItem.buttonText.text = TextDisplay.Text(ruleSet.Value.localizationKey);
				listItem.loadedObject = ruleSet.Value;
			}
		}
		else
		{
			// The modal stays up until OnFilesLoaded hides it.
			Menu.Instance.modalMessagePanel.ShowMessage("Loading...");
			FileManager.FileNames(currentFileSource, currentFileType, files, OnFilesLoaded);
		}
	}

	private void OnFilesLoaded()
	{
		Menu.Instance.modalMessagePanel.Hide();
		// AlphabeticalAscending orders by displayName, and ModifiedDescending puts the newest
		// dateLastWritten first. Any other method keeps the order FileManager produced.
		if (sortMethod == FileSortMethod.AlphabeticalAscending)
		{
			files = files.OrderBy((FileMetadata x) => x.displayName).ToList();
		}
		else if (sortMethod == FileSortMethod.ModifiedDescending)
		{
			files = files.OrderByDescending((FileMetadata x) => x.dateLastWritten).ToList();
		}
		foreach (FileMetadata file in files)
		{
			AddFile(file);
		}
		// The base panel is shown only after every row exists.
		base.Show();
	}

	private void AddFile(FileMetadata file)
	{
		ListButton listItem = GetListItem();
		listItem.buttonText.text = file.displayName;
		// OnSelectedItem gets the metadata back from loadedObject.
		listItem.loadedObject = file;
		if (file.fileSource == FileSource.LegacyTowerFolder)
		{
			// Only the label gets the suffix; displayName is unchanged, so selecting the row fills
			// the name field without " [Legacy]".
			listItem.buttonText.text += " [Legacy]";
		}
		listItem.secondaryClickStateDelegate += ShowRightClickMenu;
	}

	private void ShowRightClickMenu(InteractiveMenuElement element, bool state)
	{
		if (state)
		{
			// The clicked row is selected first so that the Show and Delete entries act on it.
			OnSelectedItem(element);
			PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
			popupMenu.rootTransform.position = Input.mousePosition;
			popupMenu.AddLabelButton(TextDisplay.Text("Show")).onSelectedDelegate += OnShowItemPressed;
			popupMenu.AddLabelButton(TextDisplay.Text("Delete") + "...").onSelectedDelegate += OnDeleteButtonPressed;
		}
	}

	protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
	{
		// Enabled for any row, but OnDeleteButtonPressed does nothing when a built-in rule set is
		// selected, because selectedFileMetadata is then null.
		deleteButton.interactable = true;
		base.OnSelectedItem(selectedItem);
		if (selectedItem is ListButton listButton)
		{
			if (listButton.loadedObject is FileMetadata fileMetadata)
			{
				// In save mode, picking a row copies its name into the field, so the save reuses
				// that name.
				fileNameInputField.text = fileMetadata.displayName;
				actionButton.interactable = true;
				selectedFileMetadata = fileMetadata;
				selectedPresetObject = null;
			}
			else if (listButton.loadedObject is RuleSet ruleSet)
			{
				fileNameInputField.text = TextDisplay.Text(ruleSet.localizationKey);
				actionButton.interactable = true;
				selectedFileMetadata = null;
				selectedPresetObject = ruleSet;
			}
		}
	}

	public void OnDeleteButtonPressed()
	{
		if (selectedFileMetadata == null)
		{
			return;
		}
		ButtonFunction cancelButton = new ButtonFunction(TextDisplay.Text("Cancel"), OnDeleteCancelButtonPresssed);
		ButtonFunction confirmButton = new ButtonFunction(TextDisplay.Text("OK"), OnDeleteConfirmButtonPresssed);
		// Only asks for confirmation; the file is removed in OnDeleteConfirmButtonPresssed.
		Menu.Instance.modalMessagePanel.ShowMessage("Confirm Delete '" + selectedFileMetadata.name + "'?", cancelButton, confirmButton);
	}

	public void OnExportPressed()
	{
		// Hides this panel before the export menu opens.
		Hide();
		if (Platform.Instance is PlatformSteam)
		{
			TryWorkshopExport();
		}
		else
		{
			Menu.Instance.exportMenu.ShowExportMode(currentFileType, ExportMethod.TextFile, null);
		}
	}

	/// <summary>
	/// Three cases on Steam. With no primary associated id, a new Workshop export opens. If the
	/// id's file is already loaded, its stored type is used at once. Otherwise its info is
	/// downloaded and ShowPrimaryExport continues.
	/// </summary>
	public void TryWorkshopExport()
	{
		if (Platform.Instance is PlatformSteam platformSteam)
		{
			string primaryAssociatedFileId = GameManager.Instance.primaryAssociatedFileId;
			if (primaryAssociatedFileId == null)
			{
				Menu.Instance.exportMenu.ShowExportMode(currentFileType, ExportMethod.Workshop, null);
				return;
			}
			if (platformSteam.HasLoadedExternalFile(primaryAssociatedFileId))
			{
				FileType externalFileType = platformSteam.GetExternalFileType(primaryAssociatedFileId);
				Menu.Instance.exportMenu.ShowExportMode(externalFileType, ExportMethod.Workshop, primaryAssociatedFileId);
				return;
			}
			Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
			platformSteam.DownloadFileInfo(primaryAssociatedFileId, ShowPrimaryExport);
		}
	}

	/// <summary>
	/// The download callback: it closes the loading modal, then opens the export with the type now
	/// known for the id.
	/// </summary>
	private void ShowPrimaryExport()
	{
		Menu.Instance.modalMessagePanel.Hide();
		if (Platform.Instance is PlatformSteam platformSteam)
		{
			string primaryAssociatedFileId = GameManager.Instance.primaryAssociatedFileId;
			FileType externalFileType = platformSteam.GetExternalFileType(primaryAssociatedFileId);
			Menu.Instance.exportMenu.ShowExportMode(externalFileType, ExportMethod.Workshop, primaryAssociatedFileId);
		}
	}

	/// <summary>
	/// The popup's Delete entry: it starts the same confirmation and closes the popup.
	/// </summary>
	public void OnDeleteButtonPressed(InteractiveMenuElement element)
	{
		OnDeleteButtonPressed();
		Menu.Instance.HidePopupMenu();
	}

	private void OnShowItemPressed(InteractiveMenuElement element)
	{
		// Does nothing for built-in rule sets, which have no file on disk.
		if (selectedFileMetadata != null)
		{
			GameUtility.ShowFile(selectedFileMetadata.fullName);
		}
		Menu.Instance.HidePopupMenu();
	}

	public void OnDeleteCancelButtonPresssed(InteractiveMenuElement button)
	{
		Menu.Instance.modalMessagePanel.Hide();
	}

	public void OnDeleteConfirmButtonPresssed(InteractiveMenuElement button)
	{
		if (selectedFileMetadata != null)
		{
			// The row and the field are reset only when a row holding this metadata is found.
			Platform.Instance.DeleteFile(selectedFileMetadata);
			InteractiveMenuElement item = ListButtonWithObject(selectedFileMetadata);
			if (null != item)
			{
				listItems.Remove(item);
				Object.Destroy(item.gameObject);
				Menu.Instance.modalMessagePanel.Hide();
				deleteButton.interactable = false;
				if (currentMode == FilePanelMode.Load)
				{
					// In save mode the action stays enabled, because a name can still be typed.
					actionButton.interactable = false;
				}
				fileNameInputField.text = string.Empty;
				selectedFileMetadata = null;
			}
		}
	}

	public void OnSortButtonPressed()
	{
		PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
		popupMenu.rootTransform.position = Input.mousePosition;
		// Two sort choices are offered, and each handler saves its choice and rebuilds the list.
		popupMenu.AddLabelButton(TextDisplay.LabelForSortMode(FileSortMethod.ModifiedDescending)).onSelectedDelegate += SortRecent;
		popupMenu.AddLabelButton(TextDisplay.LabelForSortMode(FileSortMethod.AlphabeticalAscending)).onSelectedDelegate += SortAlphabetical;
	}

	public void SortRecent(InteractiveMenuElement sender)
	{
		sortMethod = FileSortMethod.ModifiedDescending;
		Preferences.SetEnumPreference("FileSortMethod", sortMethod);
		Show();
	}

	private void SortAlphabetical(InteractiveMenuElement sender)
	{
		sortMethod = FileSortMethod.AlphabeticalAscending;
		Preferences.SetEnumPreference("FileSortMethod", sortMethod);
		Show();
	}

	public void OnFileTypeButtonPressed()
	{
		PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
		popupMenu.rootTransform.position = Input.mousePosition;
		LabelButton saveFileButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileType(FileType.SaveFile));
		// Each popup entry carries its FileType in loadedObject, which OnFileTypeChanged reads
		// back.
		saveFileButton.loadedObject = FileType.SaveFile;
		saveFileButton.onSelectedDelegate += OnFileTypeChanged;
		LabelButton startingMapButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileType(FileType.StartingMap));
		startingMapButton.loadedObject = FileType.StartingMap;
		startingMapButton.onSelectedDelegate += OnFileTypeChanged;
		LabelButton scenarioButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileType(FileType.Scenario));
		scenarioButton.loadedObject = FileType.Scenario;
		scenarioButton.onSelectedDelegate += OnFileTypeChanged;
		LabelButton ruleSetButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileType(FileType.RuleSet));
		ruleSetButton.loadedObject = FileType.RuleSet;
		ruleSetButton.onSelectedDelegate += OnFileTypeChanged;
	}

	private void OnFileTypeChanged(InteractiveMenuElement sender)
	{
		// Ignores any sender that is not a LabelButton carrying a FileType.
		if (sender is LabelButton labelButton && labelButton.loadedObject is FileType fileType)
		{
			currentFileType = fileType;
			Show();
		}
	}

	public void OnSourceButtonPressed()
	{
		PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
		popupMenu.rootTransform.position = Input.mousePosition;
		LabelButton localFilesButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileSource(FileSource.LocalFiles));
		localFilesButton.loadedObject = FileSource.LocalFiles;
		localFilesButton.onSelectedDelegate += OnChangedFileSource;
		// The BuiltIn source is offered only when loading rule sets, because Show fills BuiltIn
		// rows only from rule sets.
		if (currentFileType == FileType.RuleSet && currentMode == FilePanelMode.Load)
		{
			LabelButton builtInButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileSource(FileSource.BuiltIn));
			builtInButton.loadedObject = FileSource.BuiltIn;
			builtInButton.onSelectedDelegate += OnChangedFileSource;
		}
		// Workshop sources appear only on the Steam platform.
		if (Platform.Instance is PlatformSteam)
		{
			LabelButton subscribedButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileSource(FileSource.WorkshopSubscribed));
			subscribedButton.loadedObject = FileSource.WorkshopSubscribed;
			subscribedButton.onSelectedDelegate += OnChangedFileSource;
			LabelButton userCreatedButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileSource(FileSource.UserCreatedWorkshopFiles));
			userCreatedButton.loadedObject = FileSource.UserCreatedWorkshopFiles;
			userCreatedButton.onSelectedDelegate += OnChangedFileSource;
		}
	}

	private void OnChangedFileSource(InteractiveMenuElement sender)
	{
		// The popup closes even if the sender carries no FileSource.
		Menu.Instance.HidePopupMenu();
		if (sender is LabelButton labelButton && labelButton.loadedObject is FileSource fileSource)
		{
			currentFileSource = fileSource;
			Show();
		}
	}

	public void OnActionButtonPressed()
	{
		if (currentMode == FilePanelMode.Load)
		{
			if (selectedFileMetadata != null)
			{
				// Load mode: a selected file goes to the caller's delegate.
				loadFileDelegate?.Invoke(selectedFileMetadata);
			}
			else if (selectedPresetObject is RuleSet ruleSet)
			{
				// A built-in preset is deep-copied rather than assigned directly, and its id is
				// then set on the copy.
				GameManager.Instance.ruleSet = FileManager.DeepCopy<RuleSet>(ruleSet);
				GameManager.Instance.ruleSet.id = ruleSet.id;
				Hide();
				GameManager.Instance.ApplyAllRuleSets();
				GameManager.Instance.OnLoadResultMiscFile(new LoadResult(LoadResultStatus.OK, null, FileSource.BuiltIn, FileType.RuleSet));
			}
		}
		else if (currentMode == FilePanelMode.Save)
		{
			// The name is checked before any save is attempted; a rejected name only shows a
			// message.
			if (!IsFileNameValid(fileNameInputField.text))
			{
				Menu.ShowPlayerMessage(TextDisplay.Text("MessageInvalidFileName"));
			}
			else if (currentFileType == FileType.SaveFile || currentFileType == FileType.StartingMap || currentFileType == FileType.Scenario)
			{
				// Save games, starting maps and scenarios are written through SaveGameFileAs.
				// Other types are serialized to contents first.
				if (FileManager.SaveGameFileAs(fileNameInputField.text, currentFileType, false))
				{
					// When a menu function is queued, it runs after returning to the root (which
					// clears it); otherwise only this panel closes.
					if (Menu.Instance.basicMenu.queuedMenuFunction != 0)
					{
						// Captured before BackToRoot, because returning to the root clears the
						// queued function.
						MenuFunction queued = Menu.Instance.basicMenu.queuedMenuFunction;
						Menu.BackToRoot();
						Menu.Instance.basicMenu.ExecuteFunction(queued);
					}
					else
					{
						Hide();
					}
				}
			}
			else
			{
				string contents = null;
				if (currentFileType == FileType.RuleSet)
				{
					// Rule sets save the current game's rule set and ignore objectToSave.
					contents = FileManager.AsFileContents(MenuPanel.gm.ruleSet);
				}
				else if (objectToSave is ResourceConfig resourceConfig)
				{
					contents = FileManager.AsFileContents(resourceConfig);
				}
				else
				{
					// After this warning, contents stays null and is still passed to
					// SaveFileContentsAs.
					Debug.LogWarning("No behavior specified for saving file type " + currentFileType);
				}
				// The platform decides where non-game files are written.
				FileSource fileSource = Platform.Instance.GetFileSource();
				if (FileManager.SaveFileContentsAs(fileNameInputField.text, currentFileType, fileSource, contents))
				{
					Menu.ShowTimedMessage(TextDisplay.FormattedString("FormattedSaveMessage", fileNameInputField.text));
					// Unlike the game-file branch, this returns to the root without running the
					// queued function.
					if (Menu.Instance.basicMenu.queuedMenuFunction != 0)
					{
						Menu.BackToRoot();
					}
					else
					{
						Hide();
					}
				}
				else
				{
					Menu.ShowTimedMessage(TextDisplay.FormattedString("SaveMessageError"));
				}
			}
		}
	}

	public void OnSelectedFileToLoad(FileMetadata file)
	{
		// Map-type files switch the game into map loading and reset the menu display before the
		// load starts. Their result goes to OnLoadResultSaveFile.
		if (file.fileType == FileType.StartingMap || file.fileType == FileType.Scenario || file.fileType == FileType.SaveFile)
		{
			GameManager.loadState = LoadState.LoadingMap;
			Menu.Instance.ResetToDefaultDisplayState();
			Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
			FileManager.ClearAndLoadCurrent(file, GameManager.Instance.OnLoadResultSaveFile, LoadFlags.Full);
		}
		else if (file.fileType == FileType.RuleSet)
		{
			// Rule set results go to OnLoadResultMiscFile instead, and only the file menu is
			// hidden.
			Menu.Instance.fileMenu.Hide();
			Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
			FileManager.ClearAndLoadCurrent(file, GameManager.Instance.OnLoadResultMiscFile, LoadFlags.Full);
		}
		else
		{
			Debug.LogError("No action specified for selecting file " + file.fileType);
		}
	}

	/// <summary>
	/// Rejects only an exact, case-sensitive match with the autosave name. An empty name passes
	/// this check.
	/// </summary>
	public bool IsFileNameValid(string testFileName)
	{
		if (testFileName == Data.AutosaveName)
		{
			return false;
		}
		return true;
	}

	public void OnCancelButtonPressed()
	{
		// Does nothing when no back function was given.
		backButtonDelegate?.Invoke();
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalExclusivePermanent;
	}
}
