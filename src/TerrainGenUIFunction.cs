/*
 * List row for one terrain generation function, or for a back row, indented by its depth in the
 * function tree; ReloadDisplay picks the label, the icon and which controls stay visible from the
 * row's state.
 */
using UnityEngine;
using UnityEngine.UI;
public class TerrainGenUIFunction : ListItem
{
	public TerrainGenFunction displayedFunction;
	public LayoutElement expanderRegion;
	public Button expansionButton;
	public bool isBackButton = false;
	public bool isExpanded = false;
	public int functionDepth;

	public void LoadFunction(TerrainGenFunction function, int depth)
	{
		displayedFunction = function;
		functionDepth = depth;
		ReloadDisplay();
	}
	public void LoadBackButton()
	{
		// The displayed function is left unchanged; isBackButton takes precedence in
		// ReloadDisplay.
		isBackButton = true;
		ReloadDisplay();
	}
	public void OnExpansionArrowClicked()
	{
		if(isExpanded)
		{
			Collapse();
		}
		else
		{
			Expand();
		}
	}
	public void Collapse()
	{
		isExpanded = false;
	}
	public void Expand()
	{
		isExpanded = false;
	}

	public override void ReloadDisplay()
	{
		base.ReloadDisplay();
		if(isBackButton)
		{
			buttonText.text = TextDisplay.Text("Back");
			iconImage.sprite = IconManager.Instance.backButton;
			expanderRegion.gameObject.SetActive(false);
		}
		else if (displayedFunction != null)
		{
			buttonText.text = displayedFunction.displayName;
			// Stack rows keep the expansion button, noise rows hide it, and rows of any other type
			// lose both the icon and the button.
			if (displayedFunction is TerrainGenFunctionStack)
			{
				iconImage.sprite = IconManager.Instance.terrainGenStack;
			}
			else if (displayedFunction is TerrainGenFunctionNoise)
			{
				iconImage.sprite = IconManager.Instance.terrainGenNoise;
				expansionButton.gameObject.SetActive(false);
			}
			else
			{
				iconImage.enabled = false;
				expansionButton.gameObject.SetActive(false);
			}
			// The indent is 20 units per level, so depth 2 gives 40.
			expanderRegion.preferredWidth = 20f * functionDepth;
		}
	}
}
