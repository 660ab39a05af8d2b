using System.IO;
using UnityEngine;
using UnityEngine.UI;

#if ENABLE_STEAMWORKS
using Steamworks;
#endif

public class ExportMenu : MenuPanel {
    public InputField titleInput;
    public InputField descriptionInput;
    public Text fileSourceValueLabel;

    public Text fileIdValueLabel;
    public Button fileIdButton;

    public GameObject fileIdContainer;
    public GameObject fileSourceContainer;
    public GameObject scrollViewContainer;
    public GameObject visibilityContainer;
    public GameObject thumbnailContainer;
    public GameObject fileTypeContainer;

    public Image thumbnailImage;
    public Text visibilityValueLabel;

    public FileType displayedMode;
    string externalFileId;
    public WorkshopVisibility currentVisibility;

    string thumbnailUrl;
    public Button viewButton;
    public Button fileTypeButton;
    public Text fileTypeValueLabel;

    public void ShowExportMode(FileType mode, ExportMethod defaultExportMethod, string currentFileId){
        exportMethod = defaultExportMethod;
        if (Platform.Instance is PlatformSteam)
            fileSourceContainer.SetActive(true);
        else {
            fileSourceContainer.SetActive(false);
        }
        ConfigureForExportMode();
        Clear();
        displayedMode = mode;
        externalFileId = currentFileId;

        Refresh();
        Show();
        if (!string.IsNullOrEmpty(externalFileId) && !Platform.Instance.HasLoadedExternalFile(externalFileId)) {
            if (Platform.Instance is PlatformSteam steamPlatform) {
                Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
                steamPlatform.DownloadFileInfo(externalFileId, OnFileInfoDownloaded);

            }
        }
    }

    void RefreshVisibility () {
        visibilityValueLabel.text = TextDisplay.LabelForWorkshopVisibility(currentVisibility);
    }

    void RefreshFileType () {
        fileTypeValueLabel.text = TextDisplay.LabelForFileType(displayedMode);
    }

    void RefreshViewButton () {
        viewButton.interactable = externalFileId != null && !string.IsNullOrEmpty(Platform.Instance.GetExternalFileUrl(externalFileId));
    }

    void RefreshFileId () {
        if (externalFileId == null) {
            fileIdValueLabel.text = TextDisplay.Text("NewFile");
        }
        else {
            fileIdValueLabel.text = externalFileId;
        }
    }

    void OnFileInfoDownloaded () {
        Menu.Instance.modalMessagePanel.Hide();
        Refresh();
    }

    void ConfigureForMode (FileType mode) {
        displayedMode = mode;
        scrollViewContainer.SetActive(false);
        if (mode == FileType.SaveFile || mode == FileType.StartingMap){
            fileTypeButton.interactable = true;
        }
        else {
            fileTypeButton.interactable = false;
        }
    }

    ExportMethod exportMethod;

    void ConfigureForLocal(){
        exportMethod = ExportMethod.LocalFiles;
        viewButton.gameObject.SetActive(false);
        fileIdContainer.SetActive(false);
        visibilityContainer.SetActive(false);
        thumbnailContainer.SetActive(false);
        fileSourceValueLabel.text = TextDisplay.LabelForExportMethod(exportMethod);
    }
    void ConfigureForText(){
        exportMethod = ExportMethod.TextFile;
        viewButton.gameObject.SetActive(false);
        fileIdContainer.SetActive(false);
        visibilityContainer.SetActive(false);
        thumbnailContainer.SetActive(false);
        fileSourceValueLabel.text = TextDisplay.LabelForExportMethod(exportMethod);
    }
    void ConfigureForWorkshop(){
        exportMethod = ExportMethod.Workshop;
        viewButton.gameObject.SetActive(true);
        fileIdContainer.SetActive(true);
        visibilityContainer.SetActive(true);
        thumbnailContainer.SetActive(true);
        fileSourceValueLabel.text = TextDisplay.LabelForExportMethod(exportMethod);
    }

    void ConfigureForExportMode(){
        if (exportMethod == ExportMethod.TextFile){
            ConfigureForText();
        }
        if (exportMethod == ExportMethod.LocalFiles)
            ConfigureForLocal();
        else if (exportMethod == ExportMethod.Workshop){
            ConfigureForWorkshop();
        }
    }

    void Clear () {
        fileIdValueLabel.text = TextDisplay.Text("NewFile");
        titleInput.text = string.Empty;
        descriptionInput.text = string.Empty;
        currentVisibility = WorkshopVisibility.Public;
        RefreshVisibility();
        RefreshViewButton();
    }

    void Refresh(){
        ConfigureForMode(displayedMode);

        if (exportMethod == ExportMethod.LocalFiles) {
            RefreshFileType();
        }
        else if (exportMethod == ExportMethod.Workshop) {
            if (string.IsNullOrEmpty(externalFileId)) {
                Texture2D tex = CameraManager.Instance.TakeThumbnail();
                Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f));
                thumbnailImage.sprite = sprite;
            }
            else {
                fileIdValueLabel.text = externalFileId;
                titleInput.text = Platform.Instance.GetExternalFileTitle(externalFileId);
                descriptionInput.text = Platform.Instance.GetExternalFileDescription(externalFileId);
                currentVisibility = Platform.Instance.GetExternalFileVisibility(externalFileId);

                if (string.IsNullOrEmpty(Platform.Instance.GetThumbnail(externalFileId))){
                    Texture2D tex = CameraManager.Instance.TakeThumbnail();
                    Sprite sprite = Sprite.Create(
                        tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f));
                    thumbnailImage.sprite = sprite;
                }
            }

            RefreshVisibility();
            RefreshViewButton();
            RefreshFileId();
            RefreshFileType();
        }
    }

    public void OnViewFilePressed () {
        Application.OpenURL(Platform.Instance.GetExternalFileUrl(externalFileId));
    }

    public void OnExportPressed () {
        ExportCurrentFile();
    }

    public void OnFileTypePressed () {
        PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
        popupMenu.rootTransform.position = Input.mousePosition;

        LabelButton saveFileButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileType(FileType.SaveFile));
        saveFileButton.loadedObject = FileType.SaveFile;
        saveFileButton.onSelectedDelegate += OnFileTypeChanged;

        LabelButton startingMapButton = popupMenu.AddLabelButton(TextDisplay.LabelForFileType(FileType.StartingMap));
        startingMapButton.loadedObject = FileType.StartingMap;
        startingMapButton.onSelectedDelegate += OnFileTypeChanged;
    }

    void OnFileTypeChanged(InteractiveMenuElement sender) {
        Menu.Instance.HidePopupMenu();

        if (sender is LabelButton labelButton) {
            if (labelButton.loadedObject is FileType selectedType) {
                displayedMode = selectedType;
                RefreshFileType();
            }
        }
    }

    public void OnFileSourcePressed () {
        PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
        popupMenu.rootTransform.position = Input.mousePosition;

        if (Platform.Instance is PlatformSteam){
            LabelButton workshopButton = popupMenu.AddLabelButton(
                TextDisplay.LabelForExportMethod(ExportMethod.Workshop));
            workshopButton.loadedObject = ExportMethod.Workshop;
            workshopButton.onSelectedDelegate += OnFileSourceChanged;
        }

        LabelButton textButton = popupMenu.AddLabelButton(TextDisplay.LabelForExportMethod(ExportMethod.TextFile));
        textButton.loadedObject = ExportMethod.TextFile;
        textButton.onSelectedDelegate += OnFileSourceChanged;
    }

    void OnFileSourceChanged (InteractiveMenuElement sender) {
        Menu.Instance.HidePopupMenu();

        if (sender is LabelButton labelButton) {
            if (labelButton.loadedObject is ExportMethod selectedType) {
                exportMethod = selectedType;
                ConfigureForExportMode();
            }
        }
    }

    public void OnFileIdPressed () {
        PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
        popupMenu.rootTransform.position = Input.mousePosition;

        LabelButton newFileButton = popupMenu.AddLabelButton(TextDisplay.Text("NewFile"));
        newFileButton.loadedObject = "NewFile";
        newFileButton.onSelectedDelegate += OnFileIdChanged;

        foreach (string id in GameManager.Instance.associatedFileIds) {
            string label = id + ":" + Platform.Instance.GetExternalFileTitle(id);
            LabelButton fileIdButton = popupMenu.AddLabelButton(label);
            fileIdButton.loadedObject = id;
            fileIdButton.onSelectedDelegate += OnFileIdChanged;
        }

    }

    void OnFileIdChanged (InteractiveMenuElement sender) {
        Menu.Instance.HidePopupMenu();

        if (sender is LabelButton labelButton) {
            if (labelButton.loadedObject is string id) {
                if (id == "NewFile") {
                    externalFileId = null;
                    Clear();
                }
                else {
                    externalFileId = id;
                }
            }

            Refresh();
        }
    }

    public void OnVisibilityPressed () {
        PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
        popupMenu.rootTransform.position = Input.mousePosition;

        LabelButton publicButton = popupMenu.AddLabelButton(TextDisplay.LabelForWorkshopVisibility(WorkshopVisibility.Public));
        publicButton.loadedObject = WorkshopVisibility.Public;
        publicButton.onSelectedDelegate += OnVisibilityChanged;

        LabelButton friendsOnlyButton = popupMenu.AddLabelButton(TextDisplay.LabelForWorkshopVisibility(WorkshopVisibility.FriendsOnly));
        friendsOnlyButton.loadedObject = WorkshopVisibility.FriendsOnly;
        friendsOnlyButton.onSelectedDelegate += OnVisibilityChanged;

        LabelButton privateButton = popupMenu.AddLabelButton(TextDisplay.LabelForWorkshopVisibility(WorkshopVisibility.Private));
        privateButton.loadedObject = WorkshopVisibility.Private;
        privateButton.onSelectedDelegate += OnVisibilityChanged;
    }

    void OnVisibilityChanged (InteractiveMenuElement sender) {
        Menu.Instance.HidePopupMenu();

        if (sender is LabelButton labelButton){
            if (labelButton.loadedObject is WorkshopVisibility selectedVisibility){
                currentVisibility = selectedVisibility;
                RefreshVisibility();
            }
        }
    }

    void ExportCurrentFile () {
        string fileString = null;
        if (displayedMode == FileType.SaveFile || displayedMode == FileType.Scenario || displayedMode == FileType.StartingMap) {
            fileString = GameSaveFileJson.GameStateAsString(false);
        }
        else if (displayedMode == FileType.RuleSet) {
            fileString = FileManager.AsFileContents(gm.ruleSet);
        }

        if (fileString == null) {
            Debug.LogError("NO export string for file type " + displayedMode);
            return;
        }

        string ext = FileManager.ExtensionForType(displayedMode);
        string fileName = Path.GetFileName(titleInput.text + ext);
        if (exportMethod == ExportMethod.LocalFiles) {
            Platform.Instance.WriteToPlatformFiles(fileName, displayedMode, fileString);

            string saveMessage = TextDisplay.FormattedString("FormattedSaveMessage", new string[]{fileName});
            Menu.Instance.modalMessagePanel.ShowOKMessage(saveMessage, null);
        }
        else if (exportMethod == ExportMethod.Workshop) {
            if (Platform.Instance is PlatformSteam steamPlatform) {
                string workshopFolder = steamPlatform.DynamicContentFolder();
                string thumbnailFolder = steamPlatform.DynamicThumbnailFolder();

                string path = Path.Combine(workshopFolder, fileName);
                StreamWriter sw = new StreamWriter(path, false);
                sw.Write(fileString);
                sw.Close();

                string thumbnailFile = Path.GetFileNameWithoutExtension(path) + ".png";
                string thumbnailTarget = Path.Combine(thumbnailFolder, thumbnailFile);
                CameraManager.Instance.SaveThumbnail(thumbnailTarget);

                if (externalFileId != null) {
                    Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Uploading"));
                    steamPlatform.UpdateFile(externalFileId, path, thumbnailTarget,
                        titleInput.text, descriptionInput.text, currentVisibility,
                        OnExportCompleted);
                }
                else {
                    Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Uploading"));
                    steamPlatform.SubmitToWorkshop(path, thumbnailTarget,
                        titleInput.text, descriptionInput.text, currentVisibility, displayedMode,
                        OnExportCompleted);
                }
            }
        }
        else if (exportMethod == ExportMethod.TextFile) {
            string fileFolder = Platform.TextFileExportFolder();
            string path = Path.Combine(fileFolder, fileName);
            StreamWriter sw = new StreamWriter(path, false);
            sw.Write(fileString);
            sw.Close();
            Application.OpenURL(fileFolder);
        }
    }

    void OnExportCompleted (string fileId) {
        Menu.Instance.modalMessagePanel.Hide();

        fileIdValueLabel.text = fileId;
        externalFileId = fileId;

        GameManager.Instance.primaryAssociatedFileId = fileId;
        if (!GameManager.Instance.associatedFileIds.Contains(fileId))
            GameManager.Instance.associatedFileIds.Add(fileId);

        GameManager.Instance.isSaveFileStale = true;

        if (string.IsNullOrEmpty(Platform.Instance.GetExternalFileUrl(externalFileId))) {
            if (Platform.Instance is PlatformSteam steamPlatform) {
                steamPlatform.DownloadFileInfo(externalFileId, OnUrlLoaded);
            }
        }
        else {
            RefreshViewButton();
        }
    }

    public void OnUrlLoaded () {
        RefreshViewButton();
    }

    public void OnBackPressed () {
        Hide();

        if (displayedMode == FileType.SaveFile) {
            Menu.Instance.fileMenu.Show();
        }
    }
}
