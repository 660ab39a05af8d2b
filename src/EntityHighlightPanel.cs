/*
 * A screen-space panel that follows a hovered or selected world entity and shows its title and a
 * row of item icons. Show resolves a cursor target to one entity by priority. ShowObject then
 * fills the label and icons and records which transform and offset to track. Update recomputes the
 * panel's size and position from that transform every frame. Clear and Hide drop the tracked
 * entity so positioning stops, and IsShowingTarget lets callers ask what is currently displayed.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityHighlightPanel : MonoBehaviour {

	CustomCursor cursor { get { return CustomCursor.Instance; } }
	/// <summary>
	/// Runtime-only reference, excluded from Unity serialization along with the two fields below.
	/// </summary>
	[System.NonSerialized]
	public WorldEntity displayedObject = null;
	[System.NonSerialized]
	public Transform trackedTransform = null;
	[System.NonSerialized]
	public Vector3 originVector;

	public RectTransform rectTransform;
	public LayoutGroup headerIconGroup;
	public LayoutGroup centerIconGroup;
	public Text headerLabel;
	/// <summary>
	/// x is a world size turned into a screen width, y lifts the anchor point, and z is the
	/// height-to-width ratio; see CalcScreenPosition.
	/// </summary>
	public Vector3 highlightOffset;

	void Awake() {
		Clear ();
	}

	void Update() {
		CalcScreenPosition ();
	}
		
	public void Hide() {
		gameObject.SetActive (false);
		Clear ();
	}

	/// <summary>
	/// Rebuilds the label and icons for the same entity, for example after its inventory or recipes
	/// change. It does nothing when no entity is shown.
	/// </summary>
	public void Refresh() {
		if (null == displayedObject) {
			return;
		}
		ShowObject (displayedObject);
	}

	/// <summary>
	/// The priority order is behavior target, then overlay structure, then path structure, then
	/// structure. Clear runs first so a target that matches nothing leaves nothing tracked.
	/// </summary>
	public void Show(CursorTarget t) {
		if (t == null || t.isAssigned == false) {
			Hide ();
			return;
		}

		Clear ();

		if (null != t.behaviorTarget) {
			ShowObject (t.behaviorTarget);
		} else if (null != t.overlayStructure) {
			ShowObject (t.overlayStructure);
		} else if (null != t.pathStructure) {
			ShowObject (t.pathStructure);
		} else if (null != t.structure) {
			ShowObject (t.structure);
		} else {
			Hide ();
		}
	}

	public void ShowObject(WorldEntity obj) {
		// Assigned before the null check, and Hide then clears it again, so a null argument leaves
		// the panel empty.
		displayedObject = obj;
		if (null == obj) {
			Hide ();
			return;
		}

		if (obj is BehaviorTarget) {
			BehaviorTarget b = (BehaviorTarget)obj;
			// The title appears only while the target is highlighted or selected, and icons are
			// still loaded either way.
			if (b.isHighlighted || b.isSelected) {
				headerLabel.text = b.Title ();
			} else {
				headerLabel.text = string.Empty;
			}
			highlightOffset = b.HighlightOffset ();
			trackedTransform = b.transform;
			gameObject.SetActive (true);

			ClearHeaderIcons ();
			if (obj is ItemAgent) {
				LoadAgentIcons ((ItemAgent)obj);
			} else if (obj is Building) {
				LoadBuildingIcons ((Building)obj);
			} else if (obj is ItemSource) {
				ItemSource source = (ItemSource)obj;
				AddIcon (IconManager.SpriteForItem (source.singleItemInventory.singleItemType), headerIconGroup);
			}

			CalcScreenPosition ();
		} else if (obj is Structure) {
			Structure structure = (Structure)obj;
			headerLabel.text = structure.Title ();
			highlightOffset = structure.HighlightOffset ();
			trackedTransform = structure.transform;


			ClearHeaderIcons ();

			gameObject.SetActive (true);
			CalcScreenPosition ();
		} else {
			Hide ();
		}
	}

	/// <summary>
	/// A zero offset anchors the panel at the entity's position with no vertical lift or height
	/// ratio.
	/// </summary>
	public void ShowLabelOverlay(WorldEntity e, string text) {
		displayedObject = e;
		trackedTransform = e.transform;
		headerLabel.text = string.Empty;
		ClearHeaderIcons ();
		headerLabel.text = text;
		gameObject.SetActive (true);
		highlightOffset = Vector3.zero;
		CalcScreenPosition ();
	}

	/// <summary>
	/// Clears both icon groups, not only the header.
	/// </summary>
	void ClearHeaderIcons() {
		Menu.ClearGrid (headerIconGroup);
		Menu.ClearGrid (centerIconGroup);
	}

	void ClearCenterIcons() {
		Menu.ClearGrid (centerIconGroup);
	}

	// Building UI
	void LoadBuildingIcons(Building b) {
		// Base and Lodge buildings never show icons. Storage shows one icon per distinct owned
		// item type, or the filter item when the storage is empty. Other buildings show the first
		// output of each assigned recipe.
		if (b.type == BuildingType.Base || b.type == BuildingType.Lodge) {
			return;
		}
		if (b.inventory.isStorage) {
			// load storage icons
			if (b.inventory.totalItemCount > 0) {
				foreach (ItemType type in b.uniqueOwnedItems) {
					AddIcon (IconManager.SpriteForItem (type), headerIconGroup);
				}
			} else if (b.itemFilter != null && b.itemFilter.value != ItemType.None) {
				AddIcon (IconManager.SpriteForItem (b.itemFilter.value), headerIconGroup);
			}
		} else {
			// load recipe icons
			foreach (RecipeInstance assignedRecipe in b.currentlyAssignedRecipes) {
				if (assignedRecipe.outputs.Count > 0) {
					AddIcon (IconManager.SpriteForItem (assignedRecipe.outputs [0].itemType), headerIconGroup);
				}
			}
		}
	}

	void LoadAgentIcons(ItemAgent agent) {
		// Only MoveItem behaviors add icons. Their explicit valid types are used when there are
		// any; otherwise, if the behavior is also a PickUpItem with a drop-off target, that
		// target's accepted types are used.
		if (null != agent.currentBehavior) {
			if (agent.currentBehavior is MoveItem) {
				MoveItem m = (MoveItem)agent.currentBehavior;
				if (m.validItemTypes.Count > 0) {
					foreach (ItemType type in m.validItemTypes) {
						AddIcon (IconManager.SpriteForItem (type), headerIconGroup);
					}
				} else {
					PickUpItem p = agent.currentBehavior as PickUpItem;
					if (p != null && p.dropOffTarget != null) {
						foreach (ItemType type in p.dropOffTarget.ItemsAccepted ()) {
							AddIcon (IconManager.SpriteForItem (type), headerIconGroup);
						}
					}
				} 
			}
		}

	}

	static void AddIcon(Sprite s, LayoutGroup targetGroup) {
		// Items without a sprite add no empty slot.
		if (null == s) {
			return;
		}

		GameObject icon = (GameObject)Instantiate (Menu.Instance.entityHighlightIconPrefab, targetGroup.transform);
		// Forces unit scale on the new child under the layout group.
		icon.transform.localScale = Vector3.one;

		EntityHighlightIcon entityIcon = icon.GetComponent<EntityHighlightIcon>();
		entityIcon.icon.sprite = s;
	}


	/// <summary>
	/// Only stops tracking; the GameObject, label and icons stay as they were.
	/// </summary>
	public void Clear() {
		trackedTransform = null;
		displayedObject = null;
	}

	/// <summary>
	/// Example: an offset of (2, 1.5, 0.5) gives width = GetScreenSize(origin, 2) and height =
	/// width × 0.5, and the panel sits at the screen point 1.5 units above the entity.
	/// </summary>
	public void CalcScreenPosition() {
		if (null == displayedObject || null == trackedTransform) {
			return;
		}

		originVector = trackedTransform.position;
		float width = Menu.GetScreenSize (originVector, highlightOffset.x);
		rectTransform.sizeDelta = new Vector2 (width, width * highlightOffset.z);
		transform.localPosition = Menu.GetScreenPosition (originVector + new Vector3 (0, highlightOffset.y, 0));
	}
		
	public bool IsShowingTarget(WorldEntity testEntity) {
		// Also requires the panel to be active, unlike the CursorTarget overload below.
		if (displayedObject == null || gameObject.activeInHierarchy == false) {return false;}

		return (displayedObject == testEntity);
	}

	public bool IsShowingTarget(CursorTarget testTarget) {
		// Compares only the behavior target, structure and overlay structure fields of the cursor
		// target.
		if (displayedObject == null) {return false;}
		if (displayedObject is BehaviorTarget && (BehaviorTarget)displayedObject == testTarget.behaviorTarget) {
			return true;
		}
		if (displayedObject is Structure && (Structure)displayedObject == testTarget.structure) {
			return true;
		}
		if (displayedObject is Structure && (Structure)displayedObject == testTarget.overlayStructure) {
			return true;
		}
		return false;
	}

	public void OnHoverPanel() {
	}


	public void OnHoverOutPanel() {
	}
}
