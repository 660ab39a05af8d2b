/*
 * Base menu panel that shows and hides itself through the shared Menu instance and reports its
 * modality, which defaults to a background overlay.
 */
using UnityEngine;

/// <summary>
/// Base implementation for all menu subcontrollers.
/// </summary>
public class MenuPanel : MonoBehaviour
{
	public string headerLocalizationKey;

	protected static CustomCursor c => CustomCursor.Instance;
	protected static GameManager gm => GameManager.Instance;

	[System.NonSerialized]
	public bool isPinned;

	[System.NonSerialized]
	public bool blocksWorldCursor;

	[System.NonSerialized]
	public Vector3 localWakePosition;

	public virtual void Show()
	{
		Menu.Instance.ShowMenu( this );
	}

	public virtual void Hide()
	{
		Menu.Instance.HideMenu( this );
	}

	public virtual void Toggle()
	{
		// Visibility is the GameObject's active-in-hierarchy state, so a panel under an inactive
		// parent counts as hidden.
		if (IsVisible()) {
			this.Hide();
		} else {
			this.Show();
		}
	}

	public bool IsVisible()
	{
		return this.gameObject.activeInHierarchy;
	}

	public virtual MenuClassification IsModal()
	{
		return MenuClassification.BackgroundOverlay;
	}
}
