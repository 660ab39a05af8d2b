using UnityEngine;

/// <summary>
/// Asset holding the target platform type.
/// </summary>
[CreateAssetMenu(fileName = "BuildData", menuName = "BuildData", order = 1)]
public class BuildData : ScriptableObject {

    public PlatformType platformType;
}
