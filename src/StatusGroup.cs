/*
 * Panel section that creates grid item rows from prefabs under its own transform and keeps them in
 * a list, so that when the section is disabled every created item's highlights can be reset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class StatusGroup : MonoBehaviour
{
    public Text headerText;
    public GameObject headerSection;
    public LayoutGroup layoutGroup;
    public List<GridItem> childGridItems;
    protected void Awake()
    {
        childGridItems = new List<GridItem>();
    }
    public GridItem AddGridItem(GameObject prefab)
    {
        GameObject row = Instantiate(prefab, transform);
        row.transform.localScale = Vector3.one;
        GridItem item = row.GetComponent<GridItem>();
        childGridItems.Add(item);
        // Rows without their own layout element get one with a minimum height of 24, so the layout
        // group does not collapse them.
        if (null == row.GetComponent<LayoutElement>())
        {
            LayoutElement element = row.AddComponent<LayoutElement>();
            element.minHeight = 24;
        }
        return item;
    }
    protected void OnDisable()
    {
        foreach (GridItem item in childGridItems)
        {
            item.ResetHighlights();
        }
    }
}
