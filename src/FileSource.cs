/// <summary>
/// File origins numbered implicitly, from None at 0 to BuiltIn at 7.
/// </summary>
public enum FileSource
{
    None,
    ApplicationPersistentData,
    PlatformStorage,
    LegacyTowerFolder,
    LocalFiles,
    UserCreatedWorkshopFiles,
    WorkshopSubscribed,
    BuiltIn
}
