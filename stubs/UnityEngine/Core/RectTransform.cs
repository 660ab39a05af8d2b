// Stand-in for the engine's RectTransform: a Transform with anchors, pivot, size and anchored position; its rect and local position are computed from them and the parent's rect.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		internal Vector2 anchoredPositionValue;
		internal Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
		internal Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
		internal Vector2 pivotValue = new Vector2(0.5f, 0.5f);
		internal Vector2 sizeDeltaValue = new Vector2(100f, 100f);

		internal RectTransform()
		{
		}

		// The pivot's position relative to the anchors, which sit in the parent's rect.
		public Vector2 anchoredPosition
		{
			get { return anchoredPositionValue; }
			set { anchoredPositionValue = value; }
		}

		public Vector2 sizeDelta
		{
			get { return sizeDeltaValue; }
			set { sizeDeltaValue = value; }
		}

		public Vector2 anchorMin
		{
			get { return anchorMinValue; }
			set { anchorMinValue = value; }
		}

		public Vector2 anchorMax
		{
			get { return anchorMaxValue; }
			set { anchorMaxValue = value; }
		}

		public Vector2 pivot
		{
			get { return pivotValue; }
			set { pivotValue = value; }
		}

		// In local space around the pivot: size = parent size * (anchorMax - anchorMin) + sizeDelta.
		public Rect rect
		{
			get
			{
				Vector2 parentSize = Vector2.zero;
				RectTransform p = parentTransform as RectTransform;
				if (p != null)
				{
					Rect pr = p.rect;
					parentSize = new Vector2(pr.width, pr.height);
				}
				float w = parentSize.x * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x;
				float h = parentSize.y * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y;
				return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
			}
		}

		// Rect and local position are computed from the stored values when read, so nothing is pending.
		public void ForceUpdateRectTransforms()
		{
		}

		// The anchor point matching the pivot, in the parent's local space (origin without a rect parent).
		private Vector2 AnchorReference()
		{
			RectTransform p = parentTransform as RectTransform;
			if (p == null)
			{
				return Vector2.zero;
			}
			Rect pr = p.rect;
			float ax = anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x;
			float ay = anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y;
			return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
		}

		internal override Vector3 GetLocalPosition()
		{
			Vector2 r = AnchorReference();
			return new Vector3(r.x + anchoredPositionValue.x, r.y + anchoredPositionValue.y, localPositionValue.z);
		}

		internal override void SetLocalPosition(Vector3 value)
		{
			Vector2 r = AnchorReference();
			anchoredPositionValue = new Vector2(value.x - r.x, value.y - r.y);
			localPositionValue.z = value.z;
		}
	}
}
