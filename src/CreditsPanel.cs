/*
 * Fills the credits text on Awake; closing hides this panel and shows the menu's welcome screen.
 */
using UnityEngine.UI;

public class CreditsPanel : MenuPanel 
{
    // --- Inspector Variables --- //
    public Text specialThanksText;

    // --- Built-in --- //
    void Awake()
    {
        // Overwrites whatever text the component held in the editor.
        specialThanksText.text = "Special Thanks To: Jordan Example, Velvet Otter, Moxel, LowTide, Pixel Fern, Quillan, CrumbOfBread, Tobbs, Harlin, Vexmoor, Acar, Bcar, Spindle, WandererOfHills, The Sample Guild, TrixZ, Norvane, QRBlizzard, Hydra2048, Drexel, lunariplanet, and all of the beta testers!";
    }

    // --- UI --- //
    public void OnClosePressed()
    {
        Hide();
        Menu.Instance.ShowWelcome();
    }
}
