/*
 * A row for research still in progress, showing its name, icon, a "current / max" counter and a
 * slider. The values come from the research inventory count compared with the type's maximum.
 * Refresh reloads the same research, and a click forwards it to the research panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResearchListItem : ListItem
{
    public Text counter;
    public Slider progressSlider;
    public RecipeType loadedResearch;

   
    public void LoadResearch(RecipeType researchRecipe)
    {
        loadedResearch = researchRecipe;
        ItemType resultItemType = Research.ResearchResultFromRecipe(researchRecipe);
        buttonText.text = TextDisplay.LabelForRecipeType(researchRecipe);

       
        int currentCount = GameManager.Instance.researchInventory.Count(resultItemType);
        int maxCount = Research.MaxCountForResearchType(resultItemType);
        // The clamp keeps the count between 0 and the maximum. With 12 of 10, the count becomes 10
        // and the row shows the complete text with a full slider.
        currentCount = Mathf.Clamp(currentCount, 0, maxCount);

        if(currentCount >= maxCount)
        {
            counter.text = TextDisplay.Text("ResearchComplete");
        } else
        {
            counter.text = currentCount + " / " + maxCount;
        }

       
        iconImage.sprite = IconManager.SpriteForItem(Research.ResearchResultFromRecipe(researchRecipe));
        // The slider shows the clamped fraction; 3 of 8 gives 0.375.
        progressSlider.value = (float)currentCount / (float) maxCount;

    }

    public void Refresh()
    {
        LoadResearch(loadedResearch);
    }

    public override void OnClick()
    {
        Menu.Instance.researchPanel.OnSelectedResearch(loadedResearch);
    }


}
