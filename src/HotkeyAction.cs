/*
 * Pairs a key code with an action value of any type, both set together at construction.
 */
using UnityEngine;
using UnityEngine.UI;

public class HotkeyAction<T>
{
    public KeyCode key;
    public T action;

    public HotkeyAction(KeyCode key, T action)
    {
        this.key = key;
        this.action = action;
    }
}
