/*
 * An InteractiveMenuElement with a category flag that Unity does not serialize.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GenericButton : InteractiveMenuElement
{
	[NonSerialized]
	public bool isCategoryButton;
}
