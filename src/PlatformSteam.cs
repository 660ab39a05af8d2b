using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Steamworks;
using UnityEngine;

/// <summary>
/// The store platform: files saved by the game go to a folder that the store's cloud keeps in
/// step; shared (workshop) files are not handled (see the Workshop region). Init fails when the
/// client does not start, and StartupManager then falls back to PlatformStandalone.
/// </summary>
public class PlatformSteam : Platform
{
	public override bool Init()
	{
		IsReady = SteamAPI.Init();
		return IsReady;
	}

	public override FileSource GetFileSource()
	{
		return FileSource.PlatformStorage;
	}

	#region Cloud files

	/// <summary>
	/// The cloud-kept folder of the type, made on first use.
	/// </summary>
	private static string CloudDirectory(FileType fileType)
	{
		string path = Path.Combine(Path.Combine(Application.persistentDataPath, "Cloud"), FileManager.FolderForType(fileType));
		FileManager.ConfirmDirectory(path);
		return path;
	}

	private static FileMetadata CloudFileMetadata(FileInfo f, FileType fileType)
	{
		FileMetadata metadata = new FileMetadata(f.Name, FileSource.PlatformStorage, fileType);
		metadata.fullName = f.FullName;
		metadata.dateLastWritten = f.LastWriteTime;
		return metadata;
	}

	public List<FileMetadata> CloudFiles(FileType fileType)
	{
		List<FileMetadata> result = new List<FileMetadata>();
		if (FileManager.FolderForType(fileType) == null)
		{
			return result;
		}
		foreach (FileInfo f in new DirectoryInfo(CloudDirectory(fileType)).GetFiles("*" + FileManager.ExtensionForType(fileType)))
		{
			if (f.Name != FileManager.TempFileName)
			{
				result.Add(CloudFileMetadata(f, fileType));
			}
		}
		return result;
	}

	public override void WriteToPlatformFiles(string fileName, FileType fileType, string contents)
	{
		WriteToDirectory(fileName, CloudDirectory(fileType), contents);
	}

	/// <summary>
	/// Cloud files are read from the cloud folder by name.
	/// </summary>
	public override LoadResultStatus TryLoadSaveFileFromPlatformStorage(FileMetadata file, LoadFlags loadFlags)
	{
		string path = Path.Combine(CloudDirectory(file.fileType), file.name);
		if (!File.Exists(path))
		{
			Debug.LogWarning("No cloud file found at " + path);
			return LoadResultStatus.NoSaveFileFound;
		}
		return TryPushContents(file, File.ReadAllText(path), loadFlags);
	}

	public override void DeleteFile(FileMetadata fileMetadata)
	{
		if (fileMetadata.fileSource == FileSource.PlatformStorage)
		{
			string path = Path.Combine(CloudDirectory(fileMetadata.fileType), fileMetadata.name);
			if (File.Exists(path))
			{
				File.Delete(path);
			}
			return;
		}
		base.DeleteFile(fileMetadata);
	}

	#endregion

	#region Workshop

	// The store's workshop service is not rebuilt here: nothing is listed, downloaded or uploaded,
	// and each call below logs a warning that its action is unavailable.

	/// <summary>
	/// Where files are put together before they are uploaded.
	/// </summary>
	public string DynamicContentFolder()
	{
		string path = Path.Combine(Application.persistentDataPath, "Workshop Content");
		FileManager.ConfirmDirectory(path);
		return path;
	}

	/// <summary>
	/// Where the preview images of uploads are put.
	/// </summary>
	public string DynamicThumbnailFolder()
	{
		string path = Path.Combine(Application.persistentDataPath, "Workshop Thumbnails");
		FileManager.ConfirmDirectory(path);
		return path;
	}

	/// <summary>
	/// Logs a warning that the workshop action is unavailable.
	/// </summary>
	private void LogWorkshopUnavailable(string action)
	{
		Debug.LogWarning("Workshop " + action + " unavailable");
	}

	/// <summary>
	/// Lists no subscribed shared files: leaves targetList as it is and calls del.
	/// </summary>
	public void GetSubscribedFiles(List<FileMetadata> targetList, FileType fileType, FileManager.OnCompleted del)
	{
		LogWorkshopUnavailable("listing");
		del?.Invoke();
	}

	/// <summary>
	/// Lists none of this user's shared files: leaves targetList as it is and calls del.
	/// </summary>
	public void GetMyFiles(List<FileMetadata> targetList, FileType fileType, FileManager.OnCompleted del)
	{
		LogWorkshopUnavailable("listing");
		del?.Invoke();
	}

	/// <summary>
	/// Downloads nothing and answers false: the shared file could not be had.
	/// </summary>
	public async Task<bool> SubscribeDownloadAsync(FileMetadata file, Action<float> onProgress, int timeoutSeconds)
	{
		await Task.Yield();
		LogWorkshopUnavailable("download");
		return false;
	}

	/// <summary>
	/// Fetches nothing about the shared file, so the GetExternalFile* answers stay Platform's (no
	/// file known); calls onDownloaded.
	/// </summary>
	public void DownloadFileInfo(string fileId, FileManager.OnCompleted onDownloaded = null)
	{
		LogWorkshopUnavailable("file info");
		onDownloaded?.Invoke();
	}

	/// <summary>
	/// Uploads nothing: closes the upload message, and onCompleted is not called.
	/// </summary>
	public void UpdateFile(string fileId, string contentPath, string thumbnailPath, string title, string description, WorkshopVisibility visibility, Action<string> onCompleted)
	{
		LogWorkshopUnavailable("upload");
		Menu.Instance.modalMessagePanel.Hide();
	}

	/// <summary>
	/// Creates and uploads nothing: closes the upload message, and onCompleted is not called.
	/// </summary>
	public void SubmitToWorkshop(string contentPath, string thumbnailPath, string title, string description, WorkshopVisibility visibility, FileType fileType, Action<string> onCompleted)
	{
		LogWorkshopUnavailable("upload");
		Menu.Instance.modalMessagePanel.Hide();
	}

	#endregion
}
