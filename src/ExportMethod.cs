/// <summary>
/// Export options with fixed explicit codes, None 0 through TextFile 3.
/// </summary>
public enum ExportMethod
{
    None = 0,
    LocalFiles = 1,
    Workshop = 2,
    TextFile = 3
}
