/// <summary>
/// What kind of flow looping will be used
/// </summary>
public enum ConnectorType
{
    /// <summary>
    /// Code 0, so an unset connector is neither Forward nor Backward.
    /// </summary>
    None,
    Forward,
    Backward
}
