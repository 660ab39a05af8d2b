/*
 * Empty MenuListPanel subclass; all its behavior comes from the base class.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;

public class EditObjectPropertiesPanel : MenuListPanel
{
}
