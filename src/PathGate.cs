/*
 * Gate whose arm follows a logic bool. Each logic tick moves stateAnimationProgress toward 1 when
 * the bool is true and toward 0 when false, rotating the arm by progress times -90 degrees about
 * x. The nav node's block and sub-node attributes are recalculated when a value change marks the
 * node stale, or when the bool differs from the state used in the last calculation.
 */
using UnityEngine;

public class PathGate : Structure
{
	public Transform gateArm;

	public float stateAnimationProgress;

	public bool isNodeStale;

	public bool lastCalcNodeState;

	protected override void Awake()
	{
		base.Awake();
		// Starts stale so the first tick calculates the node attributes.
		isNodeStale = true;
		logicStructure = new LogicStructure(this);
		logicStructure.valueChangeDelegate = OnValueChanged;
		logicStructure.defaultMessageType = LogicMessageType.NumberValue;
		logicStructure.AddPropertyBool();
	}

	protected override void LoadFromData(StructureData data)
	{
		// Restored before the base load so the arm resumes mid-swing.
		stateAnimationProgress = data.FloatProperty("anim");
		base.LoadFromData(data);
	}

	public override void GetData(StructureData d)
	{
		base.GetData(d);
		d.AddFloat("anim", stateAnimationProgress);
	}

	public override void UpdateLogicSimulation()
	{
		if (logicStructure.currentBoolValue)
		{
			if (stateAnimationProgress < 1f)
			{
				// Moves 3 per unit of deltaMenuTime, clamped to 1; for example a deltaMenuTime of
				// 0.1 adds 0.3, so a full swing takes four ticks of that size.
				stateAnimationProgress += TimeManager.deltaMenuTime * 3f;
				if (stateAnimationProgress >= 1f)
				{
					stateAnimationProgress = 1f;
				}
			}
		}
		else if (stateAnimationProgress > 0f)
		{
			stateAnimationProgress -= TimeManager.deltaMenuTime * 3f;
			if (stateAnimationProgress <= 0f)
			{
				stateAnimationProgress = 0f;
			}
		}
		// The redraw is driven by animation progress rather than the logic value, since
		// UpdateDisplay stores progress as the displayed value.
		if (stateAnimationProgress != logicStructure.currentDisplayedValue)
		{
			UpdateDisplay();
		}
		// Recalculates when the bool flips relative to the last calculation, even while the arm is
		// still moving.
		if (logicStructure.currentBoolValue != lastCalcNodeState || isNodeStale)
		{
			CalcNodeState();
		}
	}

	public override void UpdateDisplay()
	{
		logicStructure.currentDisplayedValue = stateAnimationProgress;
		gateArm.transform.localRotation = Quaternion.Euler(stateAnimationProgress * -90f, 0f, 0f);
	}

	private NavData ArmNode()
	{
		return cachedNavNode;
	}

	private void CalcNodeState()
	{
		NavData navData = ArmNode();
		if (navData != null)
		{
			navData.CalcLocalBlockAttributes();
			navData.CalcLocalSubNodeAttributes();
		}
		isNodeStale = false;
		lastCalcNodeState = logicStructure.currentBoolValue;
	}

	private void OnValueChanged()
	{
		isNodeStale = true;
	}
}
