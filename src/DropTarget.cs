/*
 * Logs the loaded item of the menu's dragged inventory item whenever something is dropped here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DropTarget : MonoBehaviour, IDropHandler
{
    public void OnDrop(PointerEventData eventData)
    {
        Debug.Log("On drop " + Menu.Instance.draggedInventoryItem.loadedItem);
    }
}
