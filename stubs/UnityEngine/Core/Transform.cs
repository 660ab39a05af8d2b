// Stand-in for the engine's Transform: a real hierarchy (parent, ordered children) with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 localPositionValue;
		internal Quaternion localRotationValue = Quaternion.identity;
		internal Vector3 localScaleValue = Vector3.one;
		// The hierarchy is rebuilt structurally by Instantiate, never copied field by field.
		[NonSerialized] internal Transform parentTransform;
		[NonSerialized] internal List<Transform> children = new List<Transform>();

		internal Transform()
		{
		}

		internal virtual Vector3 GetLocalPosition()
		{
			return localPositionValue;
		}

		internal virtual void SetLocalPosition(Vector3 value)
		{
			localPositionValue = value;
		}

		public Vector3 localPosition
		{
			get { return GetLocalPosition(); }
			set { SetLocalPosition(value); }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = value; }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue; }
			set { localRotationValue = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		// The product of the scales up the hierarchy (as the engine's, exact without rotated non-uniform scale).
		internal Vector3 lossyScale
		{
			// Unity makes lossyScale public, but here it is internal, so game code cannot read it
			// from this stub.
			get
			{
				Vector3 s = localScaleValue;
				for (Transform p = parentTransform; p != null; p = p.parentTransform)
				{
					s = Vector3.Scale(s, p.localScaleValue);
				}
				return s;
			}
		}

		/// <summary>
		/// Here parent can only be read, while Unity's parent also has a setter; to reparent in
		/// this stub, call SetParent.
		/// </summary>
		public Transform parent
		{
			get { return parentTransform; }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		// worldPositionStays keeps the world position, rotation and scale; otherwise the local values stay.
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, parentTransform))
			{
				return;
			}
			if (parent != null && parent.IsChildOf(this))
			{
				Debug.LogError("SetParent: '" + name + "' cannot become a child of itself or of its own descendant.");
				return;
			}
			bool wasAlive = gameObject.IsAlive;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			Detach();
			if (parent != null)
			{
				Attach(parent);
			}
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				localScaleValue = parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
			}
			bool nowAlive = gameObject.IsAlive;
			if (!wasAlive && nowAlive)
			{
				EngineLoop.BringAlive(gameObject);
			}
			else if (wasAlive && !nowAlive)
			{
				EngineLoop.PutToSleep(gameObject);
			}
		}

		// Appends this as the parent's last child, keeping the local values.
		internal void Attach(Transform parent)
		{
			parentTransform = parent;
			parent.children.Add(this);
		}

		private void Detach()
		{
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
				parentTransform = null;
			}
		}

		internal bool IsChildOf(Transform ancestor)
		{
			for (Transform t = this; t != null; t = t.parentTransform)
			{
				if (ReferenceEquals(t, ancestor))
				{
					return true;
				}
			}
			return false;
		}

		public void SetAsFirstSibling()
		{
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
				parentTransform.children.Insert(0, this);
			}
		}

		public void SetAsLastSibling()
		{
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
				parentTransform.children.Add(this);
			}
		}

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		// Turns the forward axis toward the world point, keeping the world up direction up.
		public void LookAt(Vector3 worldPosition)
		{
			Vector3 direction = worldPosition - position;
			if (direction.sqrMagnitude > 1e-10f)
			{
				rotation = Quaternion.LookRotation(direction, Vector3.up);
			}
		}

		/// <summary>
		/// Unity also has Rotate(eulers) and Rotate(axis, angle), which default to Space.Self; this
		/// stub has neither, so every call must pass relativeTo.
		/// </summary>
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self)
			{
				localRotationValue = localRotationValue * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self)
			{
				localRotationValue = localRotationValue * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		// A point in this transform's local space to world space.
		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = localPosition + localRotationValue * Vector3.Scale(localScaleValue, point);
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = parentTransform == null ? position : parentTransform.InverseTransformPoint(position);
			p = Quaternion.Inverse(localRotationValue) * (p - localPosition);
			return Divide(p, localScaleValue);
		}

		private static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}

		// Iterates over a copy of the children, in sibling order.
		public IEnumerator GetEnumerator()
		{
			// Unity's enumerator reads the live children by index, so reparenting or reordering
			// inside a loop can skip or repeat children there. Here the loop walks the snapshot
			// taken when it starts.
			return children.ToArray().GetEnumerator();
		}
	}
}
