/// <summary>
/// The outcome of loading a file, with the file's display name, source and type.
/// </summary>
public class LoadResult
{
	/// <summary>
	/// Named statuses to compare LoadResult.status with.
	/// </summary>
	public static class Status
	{
		public const LoadResultStatus success = LoadResultStatus.OK;
	}

	public LoadResultStatus status;

	public string displayName;

	public FileSource fileSource;

	public FileType fileType;

	public LoadResult(LoadResultStatus status, string displayName, FileSource fileSource, FileType fileType)
	{
		this.status = status;
		this.displayName = displayName;
		this.fileSource = fileSource;
		this.fileType = fileType;
	}
}
