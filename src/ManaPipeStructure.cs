/*
 * Structure sitting on a mana pipe. It gives every child mesh renderer the pipe junction material
 * for its layer and re-runs UpdateEffect after placement and rotation. It can always be deleted.
 */
using UnityEngine;

public class ManaPipeStructure : Structure
{
	protected override void ConfigureDisplay()
	{
		base.ConfigureDisplay();
		MeshRenderer[] componentsInChildren = base.gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer renderer in componentsInChildren)
		{
			MaterialManager.AssignToPipeJunction(renderer, block.isOverlay, pathTypeLayer);
		}
	}

	protected override void OnCreatedFromCursor(StructureType typeToAssign)
	{
		base.OnCreatedFromCursor(typeToAssign);
		UpdateEffect();
	}

	public virtual void UpdateEffect()
	{
		ManaPipe pipeStructure = GetPipeStructure();
		_ = null == pipeStructure;
	}

	public override void Rotate(bool reverse)
	{
		// Direction-agnostic types ignore rotation entirely, including the effect refresh.
		if (!Structure.IsDirectionAgnostic(type))
		{
			base.Rotate(reverse);
			UpdateEffect();
		}
	}

	/// <summary>
	/// Returns the path structure on the cached nav node only when it is a ManaPipe; otherwise, or
	/// with no node, it returns null.
	/// </summary>
	protected ManaPipe GetPipeStructure()
	{
		if (cachedNavNode != null)
		{
			Structure pathStructure = cachedNavNode.GetPathStructure();
			if (null != pathStructure && pathStructure is ManaPipe)
			{
				return (ManaPipe)pathStructure;
			}
		}
		return null;
	}

	public override bool IsDeletable()
	{
		return true;
	}
}
