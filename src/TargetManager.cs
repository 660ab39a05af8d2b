/*
 * A scene-wide registry mapping numeric IDs to behavior targets, reachable through the static
 * instance set in Awake. index is the next candidate ID: Add advances it past taken IDs, and
 * Remove lowers it to a freed ID so that ID is reused. While loading, duplicate warnings and index
 * advancing are skipped, so CalcIndex has to run before new IDs are drawn.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class TargetManager : MonoBehaviour
{
    public Dictionary<uint, BehaviorTarget> targetDictionary;

    static TargetManager instance;

    [SerializeField]
    uint index = 0;

    public static TargetManager Instance
    {
        get { return instance; }
    }

    public static uint Index
    {
        get { return instance.index; }
    }

    public bool isLoading;

    void Awake()
    {
        targetDictionary = new Dictionary<uint, BehaviorTarget>(10000);
        instance = this;
        index = 0;
    }

    /// <summary>
    /// Example: IDs 0 to 3 taken and index 0 gives index 4.
    /// </summary>
    public void CalcIndex()
    {
        while (targetDictionary.ContainsKey(index))
        {
            ++index;
        }
    }

    public void Reset()
    {
        index = 0;
        targetDictionary.Clear();
    }

    public static void Add(BehaviorTarget target, uint specifiedIndex)
    {
        // this should never happen
        if (!instance.isLoading && instance.targetDictionary.ContainsKey(specifiedIndex))
        {
            Menu.ShowTimedMessage("DUPLICATE TARGET ID ON " + target);
            Debug.LogError("DUPLCIATE TARGET ID " + specifiedIndex + " on " + target + " prev: " + instance.targetDictionary[specifiedIndex]);
        }

        // A duplicate ID overwrites the earlier entry even after the warning.
        instance.targetDictionary[specifiedIndex] = target;
        target.targetID = specifiedIndex;

        if (!instance.isLoading)
        {
            instance.CalcIndex();
        }
        
    }

    public static void Remove(uint targetID)
    {
        instance.targetDictionary.Remove(targetID);

        // Example: IDs 0 to 2 taken, index 3; removing 1 makes index 1, and the next Add there
        // advances it to 3.
        if (targetID < instance.index)
        {
            instance.index = targetID;
        }
    }

    public static BehaviorTarget Get(uint index)
    {
        BehaviorTarget value;
        if(instance.targetDictionary.TryGetValue(index, out value))
        {
            return value;
        }

        return null;
    }
}
