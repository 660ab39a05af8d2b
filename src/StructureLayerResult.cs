/// <summary>
/// Layer-check outcomes; DefaultValid, not a None member, is the zero default value.
/// </summary>
public enum StructureLayerResult
{
	DefaultValid,
	Block,
	Ignore,
	Replace,
	Append,
	Update
}
