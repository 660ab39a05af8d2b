/*
 * Option sets for impostor generation: how cuts are made, where output folders are resolved, and
 * how LOD levels are replaced.
 */
namespace AmplifyImpostors
{
	public enum CutMode
	{
		Automatic,
		Manual
	}

	public enum FolderMode
	{
		RelativeToPrefab,
		Global
	}

	public enum LODReplacement
	{
		DoNothing,
		ReplaceCulled,
		ReplaceLast,
		ReplaceAllExceptFirst,
		ReplaceSpecific,
		ReplaceAfterSpecific,
		InsertAfter
	}
}
