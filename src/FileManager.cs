/*
 * Saves and loads game files as JSON through one shared FullSerializer instance, which
 * ConfigureProcessor sets up once and each serializing method here calls first. SaveGameFileAs
 * turns the game state into a string and hands it to SaveFileContentsAs, which writes it either to
 * platform storage or to a per-type folder under the persistent data path. It then updates
 * GameManager and PlayerPrefs, and it holds isSaving true while it works. Loading goes through
 * ClearAndLoadCurrent, then either LoadOrDownloadWorkshopFile or TryLoad, then
 * TryLoadSaveFileAsync, which picks a platform loader by file source and passes a LoadResult to
 * the caller's callback. The FolderForType and ExtensionForType helpers build every local path.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

using System.IO;
using FullSerializer;
using System.Threading.Tasks;
using Steamworks;

public static class FileManager
{
    /// <summary>
    /// Callback type that FileNames invokes once it has filled the target list.
    /// </summary>
    public delegate void OnCompleted();
    /// <summary>
    /// Callback type that receives the outcome of a load started by TryLoad,
    /// LoadOrDownloadWorkshopFile or ClearAndLoadCurrent.
    /// </summary>
    public delegate void OnResult(LoadResult loadResult);

    /// <summary>
    /// Set true for the duration of SaveGameFileAs and reset both on its early return and at its
    /// normal end, with Menu.Instance.AssessMenuPauseState called after each change.
    /// </summary>
    public static bool isSaving = false;
    public static bool useJsonSaving = true;
    public static bool useBinarySaving = false;
    /// <summary>
    /// Save files, starting maps and scenarios all share this extension; see ExtensionForType.
    /// </summary>
    public const string SaveFileExtension = ".sav";
    public const string ResourceConfigExtension = ".json";
    public const string RuleSetExtension = ".json";
    public const string BiomeExtension = ".json";
    public const string JsonExtension = ".json";
    public static string TempFileName = "_temp.sav";
    /// <summary>
    /// Null until ConfigureProcessor runs.
    /// </summary>
    public static fsSerializer serializer;

    /// <summary>
    /// Builds the serializer with the custom converters and the block data processor; later calls
    /// return at once because the field is no longer null.
    /// </summary>
    public static void ConfigureProcessor()
    {
        if (serializer != null)
            return;
        serializer = new fsSerializer();
        serializer.AddConverter(new ResourceGenDefConverter());
        serializer.AddConverter(new GameSaveFileJson.CustomBlockDataConverter());
        serializer.AddConverter(new GameSaveFileJson.ItemSourceConverter());
        serializer.AddConverter(new GameSaveFileJson.ItemCountConverter());
        serializer.AddConverter(new GameSaveFileJson.AgentDataConverter());
        serializer.AddConverter(new GameSaveFileJson.StructureDataConverter());
        serializer.AddProcessor(new GameSaveFileJson.BlockDataPreProcessor());
        serializer.AddConverter(new GameSaveFileJson.ItemSlotConverter());
        serializer.AddConverter(new GameSaveFileJson.ItemListConverter());
        serializer.AddConverter(new RuleSetConverter());
        serializer.AddConverter(new EntityOverrideConverter());
        serializer.AddConverter(new RecipeInstanceConverter());
    }

    /// <summary>
    /// Appends entries to targetList without clearing it. For local files it adds the Steam cloud
    /// files first, then the persistent local files, and invokes del synchronously. For workshop
    /// sources the list and del go to the Steam platform, so on any other platform del is not
    /// invoked here. Any other source adds nothing.
    /// </summary>
    public static void FileNames(FileSource source, FileType fileType, List<FileMetadata> targetList, OnCompleted del)
    {
        if (source == FileSource.LocalFiles)
        {
            if (Platform.Instance is PlatformSteam steam)
            {
                foreach (var f in steam.CloudFiles(fileType))
                {
                    targetList.Add(f);
                }
            }
            foreach (var f in Platform.PersistentLocalFiles(fileType))
            {
                targetList.Add(f);
            }
            del?.Invoke();
        }
        else if (source == FileSource.WorkshopSubscribed)
        {
            if (Platform.Instance is PlatformSteam steam)
            {
                steam.GetSubscribedFiles(targetList, fileType, del);
            }
        }
        else if (source == FileSource.UserCreatedWorkshopFiles)
        {
            if (Platform.Instance is PlatformSteam)
            {
                ((PlatformSteam)Platform.Instance).GetMyFiles(targetList, fileType, del);
            }
        }
    }

    /// <summary>
    /// Returns the backup folder under the persistent data path and creates it on first use.
    /// </summary>
    public static string BackupDirectory()
    {
        string fullBackupPath = Path.Combine(Application.persistentDataPath, "Backup Saved Games");
        DirectoryInfo worldDirectory = new DirectoryInfo(fullBackupPath);
        if (!worldDirectory.Exists)
        {
            Debug.Log("Creating save game directory: " + fullBackupPath);
            Directory.CreateDirectory(fullBackupPath);
        }

        return fullBackupPath;
    }

    /// <summary>
    /// Combines the persistent data path with the folder from FolderForType and makes sure that
    /// folder exists; for example, SaveFile gives persistentDataPath/Saved Games.
    /// </summary>
    public static string GetPersistentLocalDirectory(FileType fileType)
    {
        string folderName = FolderForType(fileType);

        string fullPath = Path.Combine(Application.persistentDataPath, folderName);
        ConfirmDirectory(fullPath);
        return fullPath;
    }

    /// <summary>
    /// Directory.CreateDirectory also creates any missing parent folders.
    /// </summary>
    public static void ConfirmDirectory(string path)
    {
        DirectoryInfo directoryData = new DirectoryInfo(path);
        if (!directoryData.Exists)
        {
            Debug.Log("Creating directory: " + path);
            Directory.CreateDirectory(path);
        }
    }

    /// <summary>
    /// Moves the files that carry this type's extension from oldPath into the current per-type
    /// directory.
    /// </summary>
    public static void MigratePersistentLocalFiles(string oldPath, FileType fileType)
    {
        string newPath = GetPersistentLocalDirectory(fileType);
        string extensionToMove = ExtensionForType(fileType);

        MigratePersistentLocalFiles(oldPath, newPath, extensionToMove);
    }

    /// <summary>
    /// Does nothing when oldPath does not exist. File.Move throws if newPath already holds a file
    /// of the same name. DirectoryInfo.Delete with no argument throws if anything is still left in
    /// the old folder.
    /// </summary>
    public static void MigratePersistentLocalFiles(string oldPath, string newPath, string extensionToMove)
    {
        DirectoryInfo oldDir = new DirectoryInfo(oldPath);
        if (!oldDir.Exists)
            return;
        // For example, a SaveFile extension gives the pattern "*.sav".
        FileInfo[] filesToMove = oldDir.GetFiles("*" + extensionToMove);
        Debug.Log("Files to move: " + filesToMove.Length);
        foreach (var f in filesToMove)
        {
            Debug.Log(" -moving file: " + f.Name + " to " + newPath);
            File.Move(f.FullName, Path.Combine(newPath, f.Name));
        }
        oldDir.Delete();
    }

    /// <summary>
    /// Moves legacy .xml files into the save directory. The legacy folder is found by climbing
    /// three parents above the save directory and going into DefaultCompany/Tower; saves at
    /// X/Y/Z/Saved Games give X/DefaultCompany/Tower. Unlike the migration above, this one leaves
    /// the legacy folder in place.
    /// </summary>
    static public void MigrateOldFiles()
    {
        string loadPath = GetPersistentLocalDirectory(FileType.SaveFile);
        DirectoryInfo loadDirectoryInfo = new DirectoryInfo(loadPath);
        if (loadDirectoryInfo == null)
        {
            Debug.LogWarning("No directory info at current path " + loadPath);
            return;
        }

        DirectoryInfo legacyDirectoryInfo = new DirectoryInfo(Path.Combine(Path.Combine(loadDirectoryInfo.Parent.Parent.Parent.FullName, "DefaultCompany"), "Tower"));
        if (!legacyDirectoryInfo.Exists)
            return;
        FileInfo[] filesToMove = legacyDirectoryInfo.GetFiles("*.xml");
        Debug.Log("Legacy files to move: " + filesToMove.Length);
        foreach (var f in filesToMove)
        {
            Debug.Log(" moving legacy file: " + f.Name);
            File.Move(f.FullName, Path.Combine(loadPath, f.Name));
        }
    }
    /// <summary>
    /// Saves over the current file name and type. With no current name it logs an error and writes
    /// nothing.
    /// </summary>
    static public void QuickSave()
    {
        if(GameManager.Instance.currentFileName == null)
        {
            Debug.LogError("Should pop up save menu");
            return;
        }
        SaveGameFileAs(GameManager.Instance.currentFileName, 
            GameManager.Instance.currentFileType,
            false);
    }

    /// <summary>
    /// Writes under the fixed autosave name through the autosave process, which leaves
    /// currentFileName and the stale flag untouched.
    /// </summary>
    static public void AutoSave()
    {
        Debug.Log("AUTOSAVING");
        SaveGameFileAs(Data.AutosaveName,
            GameManager.Instance.currentFileType,
            true);
    }
    
    /// <summary>
    /// Steps in order: mark saving and reassess pause, record the name unless autosaving, and build
    /// the JSON string. A null string returns false with no message. The string is then written to
    /// the platform's file source. On success the method stores the last save in PlayerPrefs,
    /// updates GameManager's source and type, resets the autosave timer and shows a message. It
    /// returns whether the write succeeded.
    /// </summary>
    static public bool SaveGameFileAs(string fileName, FileType fileType, bool useAutosaveProcess)
    {
        isSaving = true;
        Menu.Instance.AssessMenuPauseState();
        Debug.Log("Saving as: " + fileName);
        Menu.ShowPlayerMessage("Saving as " + fileName);
        if (!useAutosaveProcess)
        {
            // This runs before serialization, so the new name is kept even if the write then
            // fails.
            GameManager.Instance.currentFileName = fileName;
        }
        
        FileSource platformSource = Platform.Instance.GetFileSource();

        string gameFileString = GameSaveFileJson.GameStateAsString(useAutosaveProcess);
        if(gameFileString == null)
        {
            isSaving = false;
            Menu.Instance.AssessMenuPauseState();
            return false;
        }
        bool saveSuccess = SaveFileContentsAs(fileName,
            fileType,
            platformSource,
            gameFileString);

        if(saveSuccess)
        {
            PlayerPrefs.SetString("LastSavedGame", fileName);
            // The file type is stored as its enum name.
            PlayerPrefs.SetString("LastSavedFileType", fileType.ToString());
            GameManager.Instance.currentFileSource = platformSource;
            GameManager.Instance.currentFileType = fileType;
            if (!useAutosaveProcess)
            {
                // Only manual saves clear the stale flag.
                GameManager.Instance.isSaveFileStale = false;
            }

            // Every successful save, autosaves included, restarts the autosave timer.
            TimeManager.timeSinceAutosave = 0;
            Menu.ShowTimedMessage(TextDisplay.FormattedString("FormattedSaveMessage", fileName));
        }
        else
        {
            Menu.ShowTimedMessage(TextDisplay.FormattedString("SaveMessageError"));
        }
        isSaving = false;
        Menu.Instance.AssessMenuPauseState();

        return saveSuccess;
    }

    /// <summary>
    /// Appends the type's extension to the name, so "Castle" as a SaveFile becomes "Castle.sav".
    /// Writes through the platform when the destination is PlatformStorage and to the per-type
    /// local directory for every other source. Any exception from directory creation or the write
    /// is logged and returned as false.
    /// </summary>
    public static bool SaveFileContentsAs(string fileName, FileType fileType, FileSource destinationFileSource, string fileContents)
    {
        try
        {
            string extension = ExtensionForType(fileType);
            string escapedFileName = fileName + extension;
            if (destinationFileSource == FileSource.PlatformStorage)
            {
                Platform.Instance.WriteToPlatformFiles(escapedFileName, fileType, fileContents);
            }
            else
            {
                string path = GetPersistentLocalDirectory(fileType);
                Platform.Instance.WriteToDirectory(escapedFileName, path, fileContents);
            }

            return true;

        }
        catch (Exception e)
        {
            Debug.Log("Save Failure " + e);
            return false;
        }
    }

    /// <summary>
    /// Reads the file's text through the platform, parses it as JSON and deserializes it as T.
    /// </summary>
    public static System.Object TryLoadObject<T>(FileMetadata fileMetadata)
    {
        ConfigureProcessor();
        fsData data = fsJsonParser.Parse(Platform.ReadFromFileMetadata(fileMetadata));
        System.Object deserializedObject = null;
        serializer.TryDeserialize(data, typeof(T), ref deserializedObject);
        return (T)deserializedObject;
    }

    /// <summary>
    /// Copies by serializing to fsData and deserializing into a new object, so only what the
    /// serializer and its converters write survives. Null input gives default(T). A failure in
    /// either step is logged and also gives default(T).
    /// </summary>
    public static T DeepCopy<T>(T objectToCopy)
    {
        if (objectToCopy == null)
            return default(T);
        ConfigureProcessor();
        fsData serializedData;
        fsResult result = serializer.TrySerialize(typeof(T), objectToCopy, out serializedData);
        if (result.Failed)
        {
            Debug.LogError("Could not deep copy " + objectToCopy);
            return default(T);
        }
        System.Object deserializedObject = null;
        fsResult deserializeResult = serializer.TryDeserialize(serializedData, typeof(T), ref deserializedObject);
        
        if (deserializeResult.Failed)
        {
            Debug.LogError("Could not deep copy deserialize " + objectToCopy);
            return default(T);
        }
        return (T)deserializedObject;
    }

    /// <summary>
    /// The short delay hands control back to the caller before any loading starts. The load error
    /// message is cleared before each attempt. BuiltIn sources report OK without loading anything,
    /// and any unlisted source reports Error.
    /// </summary>
    static async Task<LoadResult> TryLoadSaveFileAsync(FileMetadata file, LoadFlags loadFlags)
    {
        await Task.Delay(20);
        GameManager.Instance.loadErrorMessage = null;
        LoadResultStatus success = LoadResultStatus.OK;
        if (file.fileSource == FileSource.LegacyTowerFolder)
        {
            success = GameSaveFileXml.Load(file.name);
        }
        else if (file.fileSource == FileSource.ApplicationPersistentData)
        {
            success = Platform.Instance.TryLoadSaveFileFromPersistentLocalData(file, loadFlags);
        }
        else if (file.fileSource == FileSource.PlatformStorage)
        {
            success = Platform.Instance.TryLoadSaveFileFromPlatformStorage(file, loadFlags);
        }
        else if(file.fileSource == FileSource.UserCreatedWorkshopFiles || file.fileSource == FileSource.WorkshopSubscribed)
        {
            success = Platform.Instance.TryLoadSaveFileFromPath(file, loadFlags);
        }
        else if(file.fileSource == FileSource.BuiltIn)
        {
            //pass
        }
        else
        {
            Debug.LogError("Invalid file source: " + file.fileSource);
            success = LoadResultStatus.Error;
        }

        return new LoadResult(success, file.displayName, file.fileSource, file.fileType);
    }


    /// <summary>
    /// Because downloadIfUnavailable is true, the Steam subscribe-and-download step (with 60 as its
    /// last argument) runs even when a workshop directory is already known. If the download fails,
    /// the modal is hidden and resultDelegate is not called. Otherwise the full path is built from
    /// the workshop directory, the name and the extension of the linked remote file's type.
    /// </summary>
    public static async void LoadOrDownloadWorkshopFile(FileMetadata f, OnResult resultDelegate, LoadFlags loadFlags)
    {
        bool downloadIfUnavailable = true;
        if (String.IsNullOrEmpty(f.workshopDirectory) || downloadIfUnavailable)
        {
            if (Platform.Instance is PlatformSteam steam)
            {
                Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Downloading"));
                bool success = await steam.SubscribeDownloadAsync(f, null, 60);
                if (!success)
                {
                    Menu.Instance.modalMessagePanel.Hide();
                    return;
                }
            }
        }

        var fileType = Platform.Instance.GetExternalFileType(f.linkedRemoteFile);
        string className = f.name + FileManager.ExtensionForType(fileType);
        f.fullName = Path.Combine(f.workshopDirectory, className);
        Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Text("Loading"));
        // TryLoad hides the modal panel once the load finishes.
        TryLoad(f, resultDelegate, loadFlags);
    }

    /// <summary>
    /// As an async void method it returns to the caller at its first await, and the caller cannot
    /// observe its exceptions.
    /// </summary>
    public static async void TryLoad(FileMetadata file, OnResult resultDelegate, LoadFlags loadFlags)
    {
        var loadResult = await TryLoadSaveFileAsync(file, loadFlags);
        Menu.Instance.modalMessagePanel.Hide();
        resultDelegate?.Invoke(loadResult);
    }

    /// <summary>
    /// Logs the outer exception and, if present, one level of inner exception.
    /// </summary>
    public static void DumpException(Exception ex)
    {
        Debug.Log("---- ERROR WRITING BINARY ----");
        Debug.Log("Outer Exception Data:");
        WriteExceptionInfo(ex);
        Exception inner = ex.InnerException;
        if (inner != null)
        {
            Debug.Log("Inner Exception Data:");
            WriteExceptionInfo(inner);
        }
        Debug.Log("---- END XML ERROR OUTPUT ----");
    }

    public static void WriteExceptionInfo(Exception ex)
    {
        Debug.Log("Message: " + ex.Message);
        Debug.Log("Exception Type: " + ex.GetType().FullName);
        Debug.Log("Source: " + ex.Source);
        Debug.Log("StrackTrace: " + ex.StackTrace);
        Debug.Log("TargetSite: " + ex.TargetSite);
    }

    /// <summary>
    /// After a 100 ms delay, clears the terrain generator properties and the map, but only for
    /// scenarios, starting maps and save files, so other types load over the current world.
    /// Workshop sources then go through the download path and the rest go straight to TryLoad.
    /// </summary>
    public static async void ClearAndLoadCurrent(FileMetadata f, OnResult resultDelegate, LoadFlags loadFlags)
    {
        await Task.Delay(100);
        if(f.fileType == FileType.Scenario || f.fileType == FileType.StartingMap || f.fileType == FileType.SaveFile)
        {
            BlockManager.Instance.ClearTerrainGeneratorProperties();
            GameManager.ClearMap();
        }

        if(f.fileSource == FileSource.WorkshopSubscribed || f.fileSource == FileSource.UserCreatedWorkshopFiles)
        {
            LoadOrDownloadWorkshopFile(f, resultDelegate, loadFlags);
        }
        else
        {
            TryLoad(f, resultDelegate, loadFlags);
        }
        

    }

    /// <summary>
    /// Unlisted types log an error and return null; Path.Combine in GetPersistentLocalDirectory
    /// throws on that null.
    /// </summary>
    public static string FolderForType(FileType fileType)
    {
        switch (fileType)
        {
            case FileType.SaveFile:
                return "Saved Games";
            case FileType.StartingMap:
                return "Starting Maps";
            case FileType.ResourceConfig:
                return "Resource Configs";
            case FileType.Scenario:
                return "Scenarios";
            case FileType.Biome:
                return "Biomes";
            case FileType.RuleSet:
                return "Rule Sets";
            case FileType.Blueprint:
                return "Blueprints";
            default:
                Debug.LogError("No folder specified for file type: " + fileType);
                return null;
        }
    }

    /// <summary>
    /// Returns a readable label for each type, with the same null-and-log result for unlisted
    /// types.
    /// </summary>
    public static string TagForType(FileType fileType)
    {
        switch (fileType)
        {
            case FileType.SaveFile:
                return "Save File";
            case FileType.StartingMap:
                return "Starting Map";
            case FileType.ResourceConfig:
                return "Resource Config";
            case FileType.Scenario:
                return "Scenario";
            case FileType.Biome:
                return "Biome";
            case FileType.RuleSet:
                return "Rule Set";
            case FileType.Blueprint:
                return "Blueprint";
            default:
                Debug.LogError("No tag specified for file type: " + fileType);
                return null;
        }
    }

    /// <summary>
    /// Unlike the folder and tag maps, every type gets an extension; unlisted ones such as
    /// Blueprint fall back to .json.
    /// </summary>
    public static string ExtensionForType(FileType fileType)
    {
        switch (fileType)
        {
            case FileType.SaveFile:
            case FileType.StartingMap:
            case FileType.Scenario:
                return SaveFileExtension;
            case FileType.ResourceConfig:
                return ResourceConfigExtension;
            case FileType.RuleSet:
                return RuleSetExtension;
            case FileType.Biome:
                return BiomeExtension;
            default:
                return JsonExtension;
        }
    }

    public static void WriteDataFile(string fileNameAndExtension, string parentFolder, string fileString)
    {
        
    }

    /// <summary>
    /// Scenario, starting map and save data are deserialized as GameSaveFileJson and pushed into
    /// the game state with the load flags. A rule set is copied into GameManager's existing rule
    /// set through LoadFromData. A failed or null deserialization, or any other type, logs an error
    /// and returns Error.
    /// </summary>
    public static LoadResultStatus TryPushToGameState(FileType fileType, string fileContents, LoadFlags loadFlags)
    {
        var gm = GameManager.Instance;
        ConfigureProcessor();
        fsData parsedData = fsJsonParser.Parse(fileContents);
        System.Object deserializedObject = null;
        if(fileType == FileType.Scenario
            || fileType == FileType.StartingMap
            || fileType == FileType.SaveFile)
        {
            fsResult saveResult = serializer.TryDeserialize(parsedData, typeof(GameSaveFileJson), ref deserializedObject);
            if (saveResult.Failed || deserializedObject == null)
            {
                Debug.LogError("Could not deserialize " + fileType + ": " + saveResult.FormattedMessages);
                return LoadResultStatus.Error;
            }
            ((GameSaveFileJson)deserializedObject).PushToGameState(loadFlags);
            return LoadResultStatus.OK;
        }
        else if(fileType == FileType.RuleSet)
        {
            fsResult ruleSetResult = serializer.TryDeserialize(parsedData, typeof(RuleSet), ref deserializedObject);
            if (ruleSetResult.Failed || deserializedObject == null)
            {
                Debug.LogError("Could not deserialize " + fileType + ": " + ruleSetResult.FormattedMessages);
                return LoadResultStatus.Error;
            }
            RuleSet r = (RuleSet)deserializedObject;
            gm.ruleSet.LoadFromData(r);
            return LoadResultStatus.OK;
        }
        else
        {
            Debug.LogError("No load behavior specified for " + fileType);
            return LoadResultStatus.Error;
        }
    }

    /// <summary>
    /// Deletes every file, then each subfolder, then the folder itself, and does nothing if the
    /// folder is absent. DirectoryInfo.Delete with no argument removes only empty subfolders and
    /// throws on any that hold content.
    /// </summary>
    public static void CleanUp(String folderName)
    {
        DirectoryInfo d = new DirectoryInfo(folderName);
        if(d.Exists)
        {
            foreach (var f in d.GetFiles())
            {
                f.Delete();
            }
            foreach (var f in d.GetDirectories())
            {
                f.Delete();
            }
            d.Delete();
        }
    }

    /// <summary>
    /// Serializes with the object's runtime type and returns indented JSON, or logs an error and
    /// returns null on failure.
    /// </summary>
    public static string AsFileContents(System.Object obj)
    {
        ConfigureProcessor();
        // serialize the data
        fsData data;
        fsResult r = serializer.TrySerialize(obj.GetType(), obj, out data);
        if (r.Failed)
        {
            Debug.LogError("ERROR SAVING FILE: " + obj + ":" +r.FormattedMessages);
            return null;
        }

        string json = fsJsonPrinter.PrettyJson(data);

        return json;
    }
}
