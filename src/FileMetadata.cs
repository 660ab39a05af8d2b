using System;
using System.IO;
using UnityEngine;

/// <summary>
/// What the file lists, loads and deletes need to know about one file: its names, where it is
/// kept and what it holds.
/// </summary>
public class FileMetadata
{
	/// <summary>
	/// The file's name; local files carry their extension, shared (workshop) files do not.
	/// </summary>
	public string name;

	/// <summary>
	/// The name shown to the player and kept as the game's file name: without the extension.
	/// </summary>
	public string displayName;

	/// <summary>
	/// The full path on this machine, when the file is on it.
	/// </summary>
	public string fullName;

	/// <summary>
	/// The path under persistentDataPath, when set it is where the file is read from.
	/// </summary>
	public string localFilePath;

	public FileSource fileSource;

	public FileType fileType;

	public DateTime dateLastWritten;

	/// <summary>
	/// The id of the shared (workshop) file this entry stands for.
	/// </summary>
	public string linkedRemoteFile;

	/// <summary>
	/// The folder a shared file was downloaded to.
	/// </summary>
	public string workshopDirectory;

	/// <summary>
	/// Files kept in the local folders (persistent data and the legacy saves moved there) get
	/// their full path and last write time from the type's folder.
	/// </summary>
	public FileMetadata(string name, FileSource fileSource, FileType fileType)
	{
		this.name = name;
		this.displayName = Path.GetFileNameWithoutExtension(name);
		this.fileSource = fileSource;
		this.fileType = fileType;
		if (fileSource == FileSource.ApplicationPersistentData || fileSource == FileSource.LegacyTowerFolder)
		{
			string folderName = FileManager.FolderForType(fileType);
			if (folderName != null)
			{
				fullName = Path.Combine(Path.Combine(Application.persistentDataPath, folderName), name);
				if (File.Exists(fullName))
				{
					dateLastWritten = File.GetLastWriteTime(fullName);
				}
			}
		}
	}
}
