using System.Collections.Generic;
using UnityEngine;
using cakeslice;

/// <summary>
/// Base of everything placed in the world that the cursor can highlight, select and remove:
/// structures and behaviour targets (buildings, item conveyors, natural resources). It keeps the
/// cursor state, the outline that shows it, and the alert bubble over the entity.
/// </summary>
public class WorldEntity : MonoBehaviour
{
	/// <summary>
	/// Renderers on this layer are never outlined, e.g. the physical item renders pooled inside an
	/// entity. Layers 0, 8, 9, 10, 12, 13 and 14 have other meanings.
	/// </summary>
	public const int OutlineExcludeLayer = 11;

	[System.NonSerialized] public bool isHighlighted;
	[System.NonSerialized] public bool isSelected;
	/// <summary>
	/// Set when removal starts; the cursor groups then leave the entity's state alone.
	/// </summary>
	[System.NonSerialized] public bool isBeingDestroyed;
	[System.NonSerialized] public SecondaryHighlightType secondaryHighlightType;

	/// <summary>
	/// Child object drawing the entity when it is not drawn through mesh instancing.
	/// </summary>
	[System.NonSerialized] public GameObject attachedMeshRender;
	/// <summary>
	/// The entity's copy in a MeshInstancer when it is drawn through mesh instancing.
	/// </summary>
	[System.NonSerialized] public InstanceHandle instanceHandle;

	List<Outline> outlines;
	GameObject outlineProxy;
	List<Renderer> hiddenRenderers;

	EntityAlert entityAlert;
	EntityAlertType entityAlertState = EntityAlertType.None;

	protected virtual void Awake() {
	}

	#region Display

	public virtual string Title() {
		return name;
	}

	/// <summary>
	/// The line under the title in the action panel: the current alert, if any.
	/// </summary>
	public virtual string DetailText() {
		if (entityAlertState == EntityAlertType.None) {
			return string.Empty;
		}
		return TextDisplay.LabelForEntityAlert(entityAlertState);
	}

	/// <summary>
	/// Buildings and item conveyors have actions, so selecting one alone opens the action panel.
	/// </summary>
	public virtual bool DisplaysSelectionDetails() {
		return this is Building || this is ItemConveyor;
	}

	/// <summary>
	/// Where logic and behaviour arrows start and end.
	/// </summary>
	public virtual Vector3 ArrowTargetPosition() {
		return transform.position;
	}

	public virtual void UpdateDisplay() {
	}

	/// <summary>
	/// Recomputes what depends on highlight, selection and the data overlay; the base redraws the
	/// outline.
	/// </summary>
	public virtual void CalcOverlayState() {
		CalcOutlineDisplay();
	}

	public void OnHighlightStateChanged() {
		CalcOverlayState();
	}

	public void OnSelectedStateChanged() {
		CalcOverlayState();
	}

	/// <summary>
	/// Hiding turns off the entity's renderers that are on, and its alert bubble; showing turns
	/// those renderers back on, leaving off the ones that were already off.
	/// </summary>
	public virtual void SetVisible(bool visibilityState) {
		if (visibilityState) {
			if (null != hiddenRenderers) {
				foreach (Renderer r in hiddenRenderers) {
					if (null != r) {
						r.enabled = true;
					}
				}
				hiddenRenderers.Clear();
			}
			if (null != entityAlert) {
				entityAlert.UpdateVisibility();
			}
		} else {
			if (null == hiddenRenderers) {
				hiddenRenderers = new List<Renderer>();
			}
			foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) {
				if (r.enabled) {
					r.enabled = false;
					hiddenRenderers.Add(r);
				}
			}
			if (null != entityAlert) {
				entityAlert.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Switches the entity's colliders, so cursor and placement checks skip it while it is moved.
	/// </summary>
	public void SetCollisionState(bool nextState) {
		foreach (Collider c in GetComponentsInChildren<Collider>(true)) {
			c.enabled = nextState;
		}
	}

	#endregion

	#region Outline

	/// <summary>
	/// An entity shows an outline while highlighted, selected, or given a secondary highlight.
	/// </summary>
	public void CalcOutlineDisplay() {
		bool isOutlined = isHighlighted || isSelected || secondaryHighlightType != SecondaryHighlightType.None;
		if (!isOutlined) {
			ClearOutlines();
			return;
		}
		if (null == outlines || outlines.Count == 0) {
			CreateOutlines();
		}
	}

	/// <summary>
	/// Outlines every mesh renderer under the entity except those on OutlineExcludeLayer. An entity
	/// drawn through instancing has no renderer of its own, so a proxy carrying the instanced mesh
	/// is outlined instead.
	/// </summary>
	void CreateOutlines() {
		if (null == outlines) {
			outlines = new List<Outline>();
		}
		if (null != instanceHandle && null != instanceHandle.renderInstanceGroup && null == outlineProxy) {
			outlineProxy = new GameObject();
			outlineProxy.name = "Outline";
			outlineProxy.transform.SetParent(transform, false);
			MeshFilter filter = outlineProxy.AddComponent<MeshFilter>();
			filter.sharedMesh = instanceHandle.renderInstanceGroup.instanceMesh;
			outlineProxy.AddComponent<MeshRenderer>();
			UpdateOutlineRotation();
		}
		foreach (MeshRenderer r in GetComponentsInChildren<MeshRenderer>()) {
			if (r.gameObject.layer == OutlineExcludeLayer) {
				continue;
			}
			outlines.Add(r.gameObject.AddComponent<Outline>());
		}
	}

	/// <summary>
	/// Removes the outlines and the instancing proxy; they are rebuilt from the current render the
	/// next time the entity is outlined.
	/// </summary>
	public void ClearOutlines() {
		if (null != outlines) {
			foreach (Outline o in outlines) {
				if (null != o) {
					Destroy(o);
				}
			}
			outlines.Clear();
		}
		if (null != outlineProxy) {
			Destroy(outlineProxy);
			outlineProxy = null;
		}
	}

	/// <summary>
	/// Places the instancing proxy where the instance handle draws the entity, turned by the
	/// handle's rotation.
	/// </summary>
	public void UpdateOutlineRotation() {
		if (null == outlineProxy || null == instanceHandle) {
			return;
		}
		outlineProxy.transform.position = instanceHandle.positionData;
		outlineProxy.transform.rotation = Quaternion.Euler(0f, instanceHandle.positionAndRotationData.w * Mathf.Rad2Deg, 0f);
	}

	#endregion

	#region Entity alerts

	public void CalcEntityAlertState() {
		SetEntityAlertState(GetCurrentEntityAlertState());
	}

	/// <summary>
	/// The alert the entity should show now; None when nothing needs the player's attention.
	/// </summary>
	protected virtual EntityAlertType GetCurrentEntityAlertState() {
		return EntityAlertType.None;
	}

	/// <summary>
	/// Shows the bubble for the state over the entity, or removes it for None. Panels showing the
	/// entity are refreshed when the state changes.
	/// </summary>
	public void SetEntityAlertState(EntityAlertType nextState) {
		bool isShowing = null != entityAlert;
		if (nextState == entityAlertState && isShowing == (nextState != EntityAlertType.None)) {
			return;
		}
		entityAlertState = nextState;
		if (nextState == EntityAlertType.None) {
			RemoveEntityAlert();
		} else if (null != Menu.Instance) {
			if (!isShowing) {
				entityAlert = Menu.GetAlert<EntityAlert>(Menu.Instance.entityAlertPrefab);
				entityAlert.followTransform = transform;
			}
			entityAlert.LoadState(nextState);
		}
		if (null != Menu.Instance) {
			Menu.Instance.TestForStateDisplayChange(this);
		}
	}

	void RemoveEntityAlert() {
		if (null != entityAlert) {
			Destroy(entityAlert.gameObject);
		}
		entityAlert = null;
	}

	#endregion

	#region Logic

	public virtual LogicStructure GetLogicStructure() {
		return null;
	}

	/// <summary>
	/// Entities without an active state are always active.
	/// </summary>
	public virtual bool IsActive() {
		return true;
	}

	public virtual void UpdateLogicSimulation() {
	}

	/// <summary>
	/// Change callback for the entity's configurable properties: the entity redraws and the save
	/// is marked stale.
	/// </summary>
	public void OnPropertyChanged() {
		UpdateDisplay();
		if (null != GameManager.Instance) {
			GameManager.Instance.isSaveFileStale = true;
		}
	}

	#endregion

	#region Cursor actions

	public virtual bool IsPrimaryHighlightObject() {
		return false;
	}

	public virtual bool IsDeletable() {
		return false;
	}

	public virtual bool IsRotatable() {
		return false;
	}

	/// <summary>
	/// The base turns the object a quarter turn about the vertical axis.
	/// </summary>
	public virtual void Rotate(bool reverse) {
		transform.rotation = GridData.RotationForDir(GridData.Rotate(TargetFacingDirection(), reverse ? -1 : 1));
	}

	/// <summary>
	/// The cardinal direction (0 north to 3 west) the object faces, read from its rotation.
	/// </summary>
	public virtual int TargetFacingDirection() {
		Vector3 forward = transform.rotation * Vector3.forward;
		if (Mathf.Abs(forward.z) >= Mathf.Abs(forward.x)) {
			return forward.z >= 0f ? GridData.dirN : GridData.dirS;
		}
		return forward.x >= 0f ? GridData.dirE : GridData.dirW;
	}

	public virtual void OnDoubleClick() {
	}

	/// <summary>
	/// Subclasses remove themselves first; the cursor then looks again at what is under it.
	/// </summary>
	public virtual void DeleteFromCursor() {
		if (null != CustomCursor.Instance) {
			CustomCursor.Instance.forceTargetRefresh = true;
		}
	}

	#endregion

	#region Links

	/// <summary>
	/// The base entity holds no links; subclasses draw theirs.
	/// </summary>
	public virtual void HighlightAllEntityLinks() {
	}

	/// <summary>
	/// The base entity holds no links; subclasses drop theirs.
	/// </summary>
	public virtual void ClearAllEntityLinks() {
	}

	#endregion

	/// <summary>
	/// Marks the entity as being destroyed, takes it out of the cursor's highlight and selection,
	/// and drops its outline and alert. Subclasses unregister themselves and destroy the object.
	/// </summary>
	public virtual void RemoveFromGame(bool updateMetadata) {
		isBeingDestroyed = true;
		CustomCursor cursor = CustomCursor.Instance;
		if (null != cursor) {
			if (cursor.highlightedWorldEntities.worldEntities.Contains(this)) {
				cursor.highlightedWorldEntities.RemoveEntity(this);
			}
			if (cursor.selectedWorldEntities.worldEntities.Contains(this)) {
				cursor.selectedWorldEntities.RemoveEntity(this);
			}
		}
		ClearOutlines();
		RemoveEntityAlert();
		entityAlertState = EntityAlertType.None;
	}
}
