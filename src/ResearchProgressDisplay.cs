/*
 * A progress bar for one research item that listens to research change events from the game while
 * it is enabled. It redraws only when the changed item matches its own. LoadResearch sets the item
 * and snaps the slider, and Update then eases the slider toward each new target.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResearchProgressDisplay : MonoBehaviour
{
    public Text researchLabel;
    public Text counter;
    public Slider progressSlider;

    public ItemType researchItem;

    private float displayedProgress;
    private float targetProgress;
    
    void OnEnable()
    {
        // Paired with the removal in OnDisable. GameManager.Instance must exist whenever this
        // component is enabled.
        GameManager.Instance.onResearchChangedDelegate += OnResearchChanged;
    }

    void Update()
    {
        // Eases at half the rate of ProgressDisplay: at 0.02 s per frame it closes 20% of the gap,
        // and within 0.01 it snaps.
        displayedProgress = Mathf.Lerp(displayedProgress, targetProgress, TimeManager.deltaMenuTime * 10f);
        if (Mathf.Abs(displayedProgress - targetProgress) < 0.01f)
        {
            displayedProgress = targetProgress;
        }
        progressSlider.value = displayedProgress;
    }

    public void OnResearchChanged(ItemType modifiedResearchitem)
    {
        if(modifiedResearchitem == researchItem)
        {
            UpdateDisplay();
        }
    }

    public void LoadResearch(ItemType researchItemToLoad)
    {
        researchItem = researchItemToLoad;
        UpdateDisplay();
        // The slider is snapped so a newly loaded item does not animate from the previous item's
        // progress.
        displayedProgress = targetProgress;
        progressSlider.value = displayedProgress;
    }

    public void UpdateDisplay()
    {
        researchLabel.text = TextDisplay.GetLabel(researchItem);
        // Completed research shows the complete text and fills the slider at once, without easing.
        if(Research.IsCompleted(researchItem))
        {
            counter.text = TextDisplay.Text("ResearchComplete");
            targetProgress = 1f;
            progressSlider.value = 1f;
        } else
        {
            int current = GameManager.Instance.researchInventory.Count(researchItem);
            int max = Research.MaxCountForResearchType(researchItem);
            // A maximum of 0 is treated as 1 so the division cannot fail; a count of 0 then shows
            // "0/1" with no progress.
            if(max == 0)
            {
                max = 1;
            }
            counter.text = string.Format("{0}/{1}", current, max);
            targetProgress = (float)current / (float)max;
        }
    }

    void OnDisable()
    {
        GameManager.Instance.onResearchChangedDelegate -= OnResearchChanged;
    }
}
