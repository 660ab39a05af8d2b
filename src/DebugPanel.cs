/*
 * Shows lines of text in a layout group, each Text taken from a pool that Start builds, so
 * AddDebugText and ClearPanel rely on Start having run.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugPanel : MenuPanel
{
    public VerticalLayoutGroup layoutGroup;
    public GameObject textPrefab;
    public DynamicPool<Text> debugTextPool;

    // Start is called before the first frame update
    void Start()
    {
        debugTextPool = new DynamicPool<Text>(textPrefab, 10, layoutGroup.transform, false);
    }

    public void ClearPanel()
    {
        debugTextPool.Reset();
    }

    public void ShowBehavior(Behavior b)
    {
    }

    public void AddDebugText(string text)
    {
        // Null input returns before any pooled Text is taken.
        if (null == text) return;
        Text newText = debugTextPool.PooledObject();
        newText.text = text;
    }
}
