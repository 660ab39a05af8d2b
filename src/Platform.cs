using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The platform the game runs on: where files are read and written, the user's language and the
/// stats reported to the platform. This base works on the local folders under
/// persistentDataPath; PlatformSteam adds the store's cloud and workshop.
/// </summary>
public class Platform : MonoBehaviour
{
	public static Platform Instance;

	/// <summary>
	/// Set by StartupManager when the chosen platform failed to start and the standalone one
	/// took its place.
	/// </summary>
	public static bool isOfflineMode;

	public LocalizationManager localizationManager;

	/// <summary>
	/// Stats sent to the platform, by type.
	/// </summary>
	protected Dictionary<StatType, int> stats = new Dictionary<StatType, int>();

	public bool IsReady { get; protected set; }

	protected virtual void Awake()
	{
		Instance = this;
	}

	protected virtual void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Starts the platform; false when it could not start. The local platform is ready at once.
	/// </summary>
	public virtual bool Init()
	{
		IsReady = true;
		return true;
	}

	/// <summary>
	/// Where files saved by the game go on this platform.
	/// </summary>
	public virtual FileSource GetFileSource()
	{
		return FileSource.ApplicationPersistentData;
	}

	/// <summary>
	/// The language of the user's system, None when the game has no translation for it.
	/// </summary>
	public virtual UserLanguage GetUserLanguage()
	{
		return LanguageForCulture(CultureInfo.CurrentUICulture);
	}

	protected static UserLanguage LanguageForCulture(CultureInfo culture)
	{
		switch (culture.TwoLetterISOLanguageName)
		{
			case "en":
				return UserLanguage.DefaultEnglish;
			case "fr":
				return UserLanguage.French;
			case "it":
				return UserLanguage.Italian;
			case "de":
				return UserLanguage.German;
			case "es":
				return UserLanguage.Spanish;
			case "zh":
				return UserLanguage.SimplifiedChinese;
			case "ru":
				return UserLanguage.Russian;
			case "pl":
				return UserLanguage.Polish;
			case "pt":
				return culture.Name == "pt-BR" ? UserLanguage.PortugueseBrazil : UserLanguage.PortugueseEuropean;
			case "sv":
				return UserLanguage.Swedish;
			case "nl":
				return UserLanguage.Dutch;
			default:
				// The invariant culture (no system language) reads as English.
				return culture.TwoLetterISOLanguageName == "iv" ? UserLanguage.DefaultEnglish : UserLanguage.None;
		}
	}

	#region Stats

	public virtual void AddStat(StatType statType, int amount)
	{
		int current;
		stats.TryGetValue(statType, out current);
		stats[statType] = current + amount;
	}

	public virtual void SetStat(StatType statType, int value)
	{
		stats[statType] = value;
	}

	/// <summary>
	/// Clears every stat; achievementsToo also clears achievements on platforms that have them.
	/// </summary>
	public virtual void ResetStats(bool achievementsToo)
	{
		stats.Clear();
	}

	#endregion

	#region External (shared) files

	/// <summary>
	/// True when the info of the shared file with this id is held. The local platform shares no
	/// files, so it never holds any.
	/// </summary>
	public virtual bool HasLoadedExternalFile(string fileId)
	{
		return false;
	}

	public virtual string GetExternalFileUrl(string fileId)
	{
		return null;
	}

	public virtual string GetExternalFileTitle(string fileId)
	{
		return null;
	}

	public virtual string GetExternalFileDescription(string fileId)
	{
		return null;
	}

	public virtual WorkshopVisibility GetExternalFileVisibility(string fileId)
	{
		return WorkshopVisibility.Public;
	}

	/// <summary>
	/// The address of the shared file's preview image, null when none is known.
	/// </summary>
	public virtual string GetThumbnail(string fileId)
	{
		return null;
	}

	public virtual FileType GetExternalFileType(string fileId)
	{
		return FileType.None;
	}

	#endregion

	#region Writing and deleting

	/// <summary>
	/// Writes into the platform's own storage for the type; locally that is the type's folder.
	/// </summary>
	public virtual void WriteToPlatformFiles(string fileName, FileType fileType, string contents)
	{
		WriteToDirectory(fileName, FileManager.GetPersistentLocalDirectory(fileType), contents);
	}

	/// <summary>
	/// Writes the whole text to a temporary file first and then puts it in place, so a failed
	/// write leaves the earlier file as it was. Exceptions reach the caller.
	/// </summary>
	public virtual void WriteToDirectory(string fileName, string directory, string contents)
	{
		FileManager.ConfirmDirectory(directory);
		string path = Path.Combine(directory, fileName);
		string tempPath = Path.Combine(directory, FileManager.TempFileName);
		File.WriteAllText(tempPath, contents);
		if (File.Exists(path))
		{
			File.Replace(tempPath, path, null);
		}
		else
		{
			File.Move(tempPath, path);
		}
	}

	public virtual void DeleteFile(FileMetadata fileMetadata)
	{
		string path = PathForFile(fileMetadata);
		if (path != null && File.Exists(path))
		{
			File.Delete(path);
		}
		else
		{
			Debug.LogWarning("No file to delete at " + path);
		}
	}

	#endregion

	#region Loading

	public virtual LoadResultStatus TryLoadSaveFileFromPersistentLocalData(FileMetadata file, LoadFlags loadFlags)
	{
		return TryLoadFromDisk(file, PathForFile(file), loadFlags);
	}

	/// <summary>
	/// Locally the platform storage is the local folder.
	/// </summary>
	public virtual LoadResultStatus TryLoadSaveFileFromPlatformStorage(FileMetadata file, LoadFlags loadFlags)
	{
		return TryLoadFromDisk(file, PathForFile(file), loadFlags);
	}

	/// <summary>
	/// Loads the file at its full path (downloaded shared files).
	/// </summary>
	public virtual LoadResultStatus TryLoadSaveFileFromPath(FileMetadata file, LoadFlags loadFlags)
	{
		return TryLoadFromDisk(file, file.fullName, loadFlags);
	}

	/// <summary>
	/// NoSaveFileFound when there is no file; Error, with GameManager.loadErrorMessage set, when
	/// reading or applying it throws.
	/// </summary>
	protected static LoadResultStatus TryLoadFromDisk(FileMetadata file, string path, LoadFlags loadFlags)
	{
		if (path == null || !File.Exists(path))
		{
			Debug.LogWarning("No save file found at " + path);
			return LoadResultStatus.NoSaveFileFound;
		}
		return TryPushContents(file, File.ReadAllText(path), loadFlags);
	}

	protected static LoadResultStatus TryPushContents(FileMetadata file, string contents, LoadFlags loadFlags)
	{
		try
		{
			return FileManager.TryPushToGameState(file.fileType, contents, loadFlags);
		}
		catch (Exception e)
		{
			Debug.LogError("Error loading " + file.name);
			Debug.LogException(e);
			GameManager.Instance.loadErrorMessage = e.Message;
			return LoadResultStatus.Error;
		}
	}

	#endregion

	#region Static file helpers

	/// <summary>
	/// The path of a file on this machine: its folder under persistentDataPath when it has a
	/// local path, else its full name.
	/// </summary>
	protected static string PathForFile(FileMetadata file)
	{
		if (!string.IsNullOrEmpty(file.localFilePath))
		{
			return Path.Combine(Application.persistentDataPath, file.localFilePath);
		}
		return file.fullName;
	}

	/// <summary>
	/// The text of the file that the metadata names, read from this machine.
	/// </summary>
	public static string ReadFromFileMetadata(FileMetadata fileMetadata)
	{
		return File.ReadAllText(PathForFile(fileMetadata));
	}

	/// <summary>
	/// The files of the type in its folder under persistentDataPath. For save files, the .xml
	/// files moved there from the legacy folder come too, marked with the legacy source.
	/// </summary>
	public static List<FileMetadata> PersistentLocalFiles(FileType fileType)
	{
		List<FileMetadata> result = new List<FileMetadata>();
		string folderName = FileManager.FolderForType(fileType);
		if (folderName == null)
		{
			return result;
		}
		DirectoryInfo directory = new DirectoryInfo(FileManager.GetPersistentLocalDirectory(fileType));
		foreach (FileInfo f in directory.GetFiles("*" + FileManager.ExtensionForType(fileType)))
		{
			if (f.Name == FileManager.TempFileName)
			{
				continue;
			}
			result.Add(new FileMetadata(f.Name, FileSource.ApplicationPersistentData, fileType));
		}
		if (fileType == FileType.SaveFile)
		{
			foreach (FileInfo f in directory.GetFiles("*" + GameSaveFileXml.Extension))
			{
				result.Add(new FileMetadata(f.Name, FileSource.LegacyTowerFolder, fileType));
			}
		}
		return result;
	}

	/// <summary>
	/// The folder that text exports go to, made on first use.
	/// </summary>
	public static string TextFileExportFolder()
	{
		string path = Path.Combine(Application.persistentDataPath, "Exported Files");
		FileManager.ConfirmDirectory(path);
		return path;
	}

	/// <summary>
	/// Opens the folder that holds the output log (the player writes it to persistentDataPath).
	/// </summary>
	public static void OpenOutputLogFolder()
	{
		Application.OpenURL("file://" + Application.persistentDataPath);
	}

	/// <summary>
	/// Saves a picture of the game view to the screenshots folder, named by date and time.
	/// </summary>
	public static void TakeScreenshot()
	{
		string folder = Path.Combine(Application.persistentDataPath, "Screenshots");
		FileManager.ConfirmDirectory(folder);
		string path = Path.Combine(folder, "Screenshot " + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss", CultureInfo.InvariantCulture) + ".png");
		CameraManager.Instance.SaveThumbnail(path);
		Menu.ShowTimedMessage(path);
	}

	#endregion
}
