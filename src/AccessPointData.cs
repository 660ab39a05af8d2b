/// <summary>
/// Saved representation of an access point
/// </summary>
public class AccessPointData
{
    public int index;
    public AccessType accessType;

    public AccessPointData()
    {
    }

    /// <summary>
    /// Copies only the index and access type; nothing else about the access point is saved.
    /// </summary>
    public AccessPointData(AccessPoint a)
    {
        index = a.index;
        accessType = a.accessType;
    }
}
