// Stand-in for the engine's LineRenderer: the line's points, colours and widths; nothing is drawn.
using System;

namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		// A new line has two points, one unit apart along z, as in the engine.
		private Vector3[] points = new Vector3[] { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f) };
		private Color startTint = new Color(1f, 1f, 1f, 1f);
		private Color endTint = new Color(1f, 1f, 1f, 1f);
		private float startLineWidth = 1f;
		private float endLineWidth = 1f;
		private float lineWidthMultiplier = 1f;

		/// <summary>Resizing keeps the first points and adds new ones at the origin.</summary>
		public int positionCount
		{
			get { return points.Length; }
			set
			{
				Vector3[] resized = new Vector3[Math.Max(0, value)];
				Array.Copy(points, resized, Math.Min(points.Length, resized.Length));
				points = resized;
			}
		}

		public void SetPosition(int index, Vector3 position)
		{
			CheckIndex(index);
			points[index] = position;
		}

		public Vector3 GetPosition(int index)
		{
			CheckIndex(index);
			return points[index];
		}

		public Color startColor
		{
			get { return startTint; }
			set { startTint = value; }
		}

		public Color endColor
		{
			get { return endTint; }
			set { endTint = value; }
		}

		public float startWidth
		{
			get { return startLineWidth; }
			set { startLineWidth = value; }
		}

		public float endWidth
		{
			get { return endLineWidth; }
			set { endLineWidth = value; }
		}

		public float widthMultiplier
		{
			get { return lineWidthMultiplier; }
			set { lineWidthMultiplier = value; }
		}

		/// <summary>How many vertices round each end of the line.</summary>
		public int numCapVertices { get; set; }

		private void CheckIndex(int index)
		{
			if (index < 0 || index >= points.Length)
			{
				throw new IndexOutOfRangeException("LineRenderer: index " + index + " is out of bounds for " + points.Length + " positions.");
			}
		}
	}
}
