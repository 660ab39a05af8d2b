using UnityEngine;

/// <summary>
/// Attached as a Unity component; Start and Update hold no behaviour.
/// </summary>
public class CustomMesh : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
