/*
 * Passes its value label to the base class label rebalancing.
 */
using UnityEngine.UI;

public class CreateGameCategoryItem : ListButton
{
	public Text valueLabel;

	public void RebalanceLabels()
	{
		RebalanceLabels(valueLabel);
	}
}
