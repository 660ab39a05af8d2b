/*
 * Defines a one-shot behavior, built by CreateRestoreStamina, that sends an agent into a building;
 * workers show a sleep icon and all other agents a stamina icon. CalcSleepTarget returns the
 * assigned target building, or null when none is assigned.
 */
using UnityEngine;

public class RestoreStamina : EnterBuilding
{
    public static RestoreStamina CreateRestoreStamina()
    {
        RestoreStamina item = ScriptableObject.CreateInstance<RestoreStamina>();
        item.title = "Restore Stamina";
        item.type = BehaviorType.RestoreStamina;
        item.category = BehaviorCategory.None;
        item.isOneShot = true;
        item.OnCreated();
        return item;
    }

    public override Sprite Icon()
    {
        if (itemAgent.type == ItemType.Worker) { return IconManager.Instance.sleep; }
        return IconManager.Instance.stamina;
    }

    private TargetData CalcSleepTarget()
    {
        if (TargetData.IsAssigned(targetBuilding))
        {
            return targetBuilding;
        }
        return null;
    }
}
