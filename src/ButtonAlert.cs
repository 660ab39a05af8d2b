using UnityEngine;

/// <summary>
/// The alert badge that ListButton.SetAlertState adds to a button and removes again; the prefab
/// carries its look.
/// </summary>
public class ButtonAlert : MonoBehaviour
{
}
