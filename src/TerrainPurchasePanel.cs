/*
 * Floating price tag for an unpurchased terrain chunk. InitializeTrigger binds it to a container
 * and loads the cost for the current number of purchased chunks into the cost grid. Update keeps
 * it on screen above the container's centre every frame. OnClick checks affordability, deducts the
 * cost, records the purchase and redraws the remaining unpurchased terrain.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TerrainPurchasePanel : ListButton
{
	public TerrainContainer parentContainer;

	public RectTransform rectTransform;

	public CostGrid costGrid;

	protected override void Awake ()
	{
		base.Awake ();
		// Clicks on the cost grid are handled by this panel.
		costGrid.clickResponder = this;
	}

	public void Update ()
	{
		UpdatePosition ();
	}

	void UpdatePosition ()
	{
		if (parentContainer == null)
		{
			return ;
		}
		// Places the panel one world unit above the container's centre, converted to menu
		// coordinates.
		rectTransform.localPosition = Menu.GetScreenPosition(parentContainer.WorldVectorAtCenter() + Vector3.up);
	}

	public void UpdateAffordability ()
	{	
		costGrid.UpdatePlayerAffordability ();
	}

	public void InitializeTrigger (TerrainContainer container)
	{
		costGrid.Clear ();

		parentContainer = container;

		// The price depends on how many chunks are already bought, and each purchase below
		// increments that count.
		ItemList cost = Data.CostForTerrainPurchase (TerrainManager.Instance.chunksPurchased);
		costGrid.LoadPlayerCost (cost);
		costGrid.UpdatePlayerAffordability ();
		foreach (CostIcon c in costGrid.dynamicIcons)
		{
			// Cost icons ignore raycasts, so pointer events over them reach the panel.
			c.itemIcon.raycastTarget = false;
		}

		UpdatePosition ();
	}
		
	public override void OnClick ()
	{
		if (!GameManager.CanPlayerAfford (costGrid.displayedCost))
		{
			Menu.ShowTimedMessage(TextDisplay.Text("InvalidReasonCanNotAfford"));
			return ;	
		}

		// The cost is deducted even when no container is bound; the purchase bookkeeping runs only
		// when one is.
		gameObject.SetActive (false);

		GameManager.Instance.SubtractFromShared (costGrid.displayedCost);

		if (null != parentContainer)
		{
			TerrainManager.Instance.chunksPurchased++;
			TerrainManager.Instance.purchasedCoords.Add(parentContainer.coord);
			parentContainer.Purchase ();
            TerrainManager.Instance.DisplayUnpurchasedTerrain();
		}
	}

	public override void OnHoverOut ()
	{
		base.OnHoverOut ();

		parentContainer.OnHighlightStateChanged (false);
	}
}
