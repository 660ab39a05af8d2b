/*
 * Holds a farming action's type, an enabled flag that starts true, and a readonly cost list.
 */
using UnityEngine;

public class FarmingActionDef
{
    public FarmingActionDef(FarmingAction type)
    {
        this.type = type;
        this.enabled = true;
        this.cost = new ItemList();
    }
    
    public FarmingAction type;
    public bool enabled;
    public readonly ItemList cost;
}
