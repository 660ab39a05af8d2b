using UnityEngine;

/// <summary>
/// One drawn copy in a MeshInstancer, and optionally a second copy in a detail instancer (fruit,
/// blossoms...) at the same place. The instancers keep the slot indices current.
/// </summary>
public class InstanceHandle
{
	public int instanceIndex = -1;
	public int detailIndex = -1;
	public Vector3 positionData;
	/// <summary>
	/// Position in xyz and the rotation about the vertical axis, in radians, in w.
	/// </summary>
	public Vector4 positionAndRotationData;
	public MeshInstancer renderInstanceGroup;
	public MeshInstancer detailInstanceGroup;

	/// <summary>
	/// Adds the copy to the instancer; a null instancer (instancing off) draws nothing.
	/// </summary>
	public void AddData(MeshInstancer instancer, Vector3 position, float rotationRadians) {
		SetData(position, rotationRadians);
		if (null == instancer) {
			return;
		}
		instanceIndex = instancer.AddInstanceData(this, false);
	}

	/// <summary>
	/// Adds the detail copy at the handle's current position and rotation.
	/// </summary>
	public void AddDetailData(MeshInstancer detailInstancer) {
		if (null == detailInstancer) {
			return;
		}
		detailIndex = detailInstancer.AddInstanceData(this, true);
	}

	public void UpdatePosition(Vector3 position) {
		UpdatePositionAndRotation(position, positionAndRotationData.w);
	}

	public void UpdatePositionAndRotation(Vector3 position, float rotationRadians) {
		SetData(position, rotationRadians);
		if (null != renderInstanceGroup) {
			renderInstanceGroup.UpdateInstance(this, instanceIndex);
		}
		if (null != detailInstanceGroup) {
			detailInstanceGroup.UpdateInstance(this, detailIndex);
		}
	}

	/// <summary>
	/// Takes both copies out of their instancers.
	/// </summary>
	public void Remove() {
		if (null != renderInstanceGroup) {
			renderInstanceGroup.RemoveInstance(this, false);
			renderInstanceGroup = null;
		}
		if (null != detailInstanceGroup) {
			detailInstanceGroup.RemoveInstance(this, true);
			detailInstanceGroup = null;
		}
		instanceIndex = -1;
		detailIndex = -1;
	}

	void SetData(Vector3 position, float rotationRadians) {
		positionData = position;
		positionAndRotationData = new Vector4(position.x, position.y, position.z, rotationRadians);
	}
}
