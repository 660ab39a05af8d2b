/*
 * Two file panel modes with fixed codes: Save 0, Load 1.
 */
using UnityEngine;

public enum FilePanelMode
{
	Save = 0,
	Load = 1
}
