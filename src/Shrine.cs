using UnityEngine;

/// <summary>
/// Shrine has empty lifecycle methods and no behaviour.
/// </summary>
public class Shrine : MonoBehaviour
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
