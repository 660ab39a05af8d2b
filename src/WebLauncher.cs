/*
 * Opens the address field through Application.OpenURL when Launch is called.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class WebLauncher : MonoBehaviour
{
    public string address;

    public void Launch()
    {
        Application.OpenURL( address );
    }
}
