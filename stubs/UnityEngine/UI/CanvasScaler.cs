// Stand-in for the UI toolkit's CanvasScaler: sets its canvas's scale factor each frame from its mode.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class CanvasScaler : MonoBehaviour
	{
		public enum ScaleMode
		{
			ConstantPixelSize,
			ScaleWithScreenSize
		}

		private static readonly List<CanvasScaler> enabledScalers = new List<CanvasScaler>();

		// The toolkit's defaults: an 800x600 reference, matched on width.
		[SerializeField]
		private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
		[SerializeField]
		private float m_MatchWidthOrHeight = 0f;

		public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;

		public float scaleFactor { get; set; } = 1f;

		internal static void ApplyAll()
		{
			foreach (CanvasScaler scaler in enabledScalers.ToArray())
			{
				scaler.Apply();
			}
		}

		private void OnEnable()
		{
			enabledScalers.Add(this);
			Apply();
		}

		private void OnDisable()
		{
			enabledScalers.Remove(this);
			Canvas canvas = GetComponent<Canvas>();
			if (canvas != null)
			{
				canvas.scaleFactor = 1f;
			}
		}

		private void Update()
		{
			Apply();
		}

		// Screen size scaling blends the width and height ratios in log space by the match weight.
		private void Apply()
		{
			Canvas canvas = GetComponent<Canvas>();
			if (canvas == null)
			{
				return;
			}
			if (uiScaleMode == ScaleMode.ConstantPixelSize)
			{
				canvas.scaleFactor = scaleFactor;
				return;
			}
			double logWidth = Math.Log(Screen.width / m_ReferenceResolution.x, 2);
			double logHeight = Math.Log(Screen.height / m_ReferenceResolution.y, 2);
			double blended = logWidth + (logHeight - logWidth) * m_MatchWidthOrHeight;
			canvas.scaleFactor = (float)Math.Pow(2, blended);
		}
	}
}
