using UnityEngine;

/// <summary>
/// This component does nothing in Start or Update.
/// </summary>
public class Water : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
