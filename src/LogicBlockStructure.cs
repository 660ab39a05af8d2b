using UnityEngine;

/// <summary>
/// Base of the logic blocks: sensors, lamps, rail stops, path logic and the logic functions. It
/// keeps the optional signal tag filter, shows its displayed state on the state renderer, and sets
/// up the logic of the function types that have no class of their own (set, delta, pusher).
/// </summary>
public class LogicBlockStructure : Structure
{
	/// <summary>
	/// Created by LoadDef only for the types that filter by tag; null for all others.
	/// </summary>
	public PropertyItem<string> signalTagFilter;

	public MeshRenderer stateRenderer;

	/// <summary>
	/// Runs once the type is assigned. The set, delta and pusher functions are configured by type
	/// here; every other logic block creates its logic in Awake.
	/// </summary>
	public override void Initialize() {
		base.Initialize();
		if (logicStructure != null) {
			return;
		}
		switch (type) {
			case StructureType.LogicFunctionSet:
				// Forwards each received value onto its children's values without relaying further.
				InitLogic();
				logicStructure.isSetter = true;
				break;
			case StructureType.LogicFunctionPusher:
				// Makes its children send their own value again.
				InitLogic();
				logicStructure.isPusher = true;
				break;
			case StructureType.LogicFunctionDelta:
				// Passes a value on only when it differs from the last one.
				InitLogic(new LogicProcessorDelta(this));
				logicStructure.AddPropertyFloat();
				break;
		}
	}

	/// <summary>
	/// Whether an item may leave this block towards outputDir. The base block lets every item out.
	/// </summary>
	public virtual bool CanSpawnOutputItem(ItemType t, int outputDir) {
		return true;
	}

	/// <summary>
	/// The on/off state the state renderer shows: the active state by default.
	/// </summary>
	protected virtual bool DisplayedState() {
		return IsActive();
	}

	public override void UpdateDisplay() {
		base.UpdateDisplay();
		if (null == stateRenderer) {
			return;
		}
		bool state = DisplayedState();
		StructureOverlayLayer layer = block.CurrentGridLayer();
		switch (layer) {
			case StructureOverlayLayer.Mana:
			case StructureOverlayLayer.Steam:
			case StructureOverlayLayer.Omni:
			case StructureOverlayLayer.Water:
				MaterialManager.AssignToOverlayLogisticState(stateRenderer, layer, state);
				break;
			default:
				stateRenderer.sharedMaterial = state ? MaterialManager.Instance.logicOn : MaterialManager.Instance.logicOff;
				break;
		}
	}

	#region Properties
	/// <summary>
	/// The tag is saved under the same key as a rail cart's tag, and only when it is not empty.
	/// </summary>
	public override void GetData(StructureData d) {
		base.GetData(d);
		if (signalTagFilter != null && !string.IsNullOrEmpty(signalTagFilter.value)) {
			d.AddProperty("tag", signalTagFilter.value);
		}
	}

	/// <summary>
	/// The base load runs LoadDef first, which creates the filter, so the tag is read afterwards.
	/// </summary>
	protected override void LoadFromData(StructureData data) {
		base.LoadFromData(data);
		string tag;
		if (data.TryGetString("tag", out tag)) {
			signalTagFilter?.InitializeValue(tag);
		}
	}

	protected override void PasteData(StructureData data) {
		base.PasteData(data);
		string tag;
		if (data.TryGetString("tag", out tag)) {
			signalTagFilter?.InitializeValue(tag);
		}
	}
	#endregion
}
