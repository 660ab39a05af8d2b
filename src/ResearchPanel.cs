/*
 * The research menu has three groups: rows for pending research, and icons for completed and for
 * locked research. Show clears all three grids and rebuilds them from every enabled research
 * recipe, then runs the base Show. Only pending rows are kept in listItems. Refresh updates those
 * rows in place, so research that becomes unlocked or completed changes group only on the next
 * Show.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResearchPanel : MenuPanel
{
    public Text completedResearchHeader;
    public Text lockedResearchHeader;

    public LayoutGroup pendingResearchGroup;
    public LayoutGroup completedResearchGroup;
    public LayoutGroup lockedResearchGroup;

    public GameObject researchListItemPrefab;
    public GameObject completedResearchIconPrefab;

    /// <summary>
    /// Not serialized, so the list exists only at runtime; it is created in Awake.
    /// </summary>
    [System.NonSerialized]
    public List<ResearchListItem> listItems;

    public void Awake()
    {
        listItems = new List<ResearchListItem>();
    }


    public override void Show()
    {
        Menu.ClearGrid(pendingResearchGroup);
        Menu.ClearGrid(lockedResearchGroup);
        Menu.ClearGrid(completedResearchGroup);
        
        DisplayResearchList();
        base.Show();
    }

    public void DisplayResearchList()
    {
        gameObject.SetActive(true);
        // Only the tracking list is cleared here; the grid objects are cleared by Show before this
        // runs.
        listItems.Clear();
        foreach (RecipeType researchType in Data.Instance.researchRecipes)
        {
            if (Data.IsResearchEnabled(researchType))
            {
                TryDisplayResearch(researchType);
            }
        }
        SelectActiveResearch();

    }

    public void Refresh()
    {
        foreach(ResearchListItem r in listItems)
        {
            r.Refresh();
        }
        SelectActiveResearch();
    }

    /// <summary>
    /// Locked research becomes an icon in the locked group. Unlocked, completed research becomes an
    /// icon in the completed group, and unlocked research still pending becomes a tracked list row.
    /// </summary>
    void TryDisplayResearch(RecipeType researchRecipe)
    {
        if(Research.IsRecipeUnlocked(researchRecipe))
        {
            if (Research.IsCompleted(researchRecipe))
            {
                GameObject completedResearchIcon = Instantiate<GameObject>(completedResearchIconPrefab, completedResearchGroup.transform);
                ResearchItemIcon item = completedResearchIcon.GetComponent<ResearchItemIcon>();
                item.LoadItem(Research.ResearchResultFromRecipe(researchRecipe));
            } else
            {
                GameObject listItem = Instantiate<GameObject>(researchListItemPrefab);
                listItem.transform.SetParent(pendingResearchGroup.transform);
                // SetParent keeps the world transform by default, so the scale is reset to one to
                // match the other rows in the group.
                listItem.transform.localScale = Vector3.one;

                ResearchListItem researchOption = listItem.GetComponent<ResearchListItem>();
                researchOption.LoadResearch(researchRecipe);
                listItems.Add(researchOption);
            }
        } else
        {
            // Locked research reuses the completed icon prefab; only the parent group differs.
            GameObject completedResearchIcon = Instantiate<GameObject>(completedResearchIconPrefab, lockedResearchGroup.transform);
            ResearchItemIcon item = completedResearchIcon.GetComponent<ResearchItemIcon>();
            item.LoadItem(Research.ResearchResultFromRecipe(researchRecipe));
        }
    }

    public void OnSelectedResearch(RecipeType selectedResearch)
    {
      
    }

    void  SelectActiveResearch()
    {
    }


    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusiveDismissable;
    }
}
