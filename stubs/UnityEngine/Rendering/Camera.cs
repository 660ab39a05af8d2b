// Stand-in for the engine's Camera: its projection settings and the real perspective/orthographic conversions from world to viewport and screen, and between screen and viewport; nothing is rendered.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// The engine's defaults: a 60 degree vertical field of view, and a half height of 5 when orthographic.
		private const float VerticalFieldOfView = 60f;
		private const float OrthographicHalfHeight = 5f;
		private float near = 0.3f;
		private float far = 1000f;

		public bool orthographic { get; set; }

		public float nearClipPlane
		{
			get { return near; }
			set { near = value; }
		}

		public float farClipPlane
		{
			get { return far; }
			set { far = value; }
		}

		/// <summary>The camera draws to the whole screen.</summary>
		public int pixelWidth
		{
			get { return Screen.width; }
		}

		public int pixelHeight
		{
			get { return Screen.height; }
		}

		/// <summary>Width over height of the screen.</summary>
		public float aspect
		{
			get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; }
		}

		/// <summary>Viewport x and y (0 to 1 from the bottom left) and z, the depth in world units along the camera's forward axis.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight;
			if (orthographic)
			{
				halfHeight = OrthographicHalfHeight;
			}
			else
			{
				// A point at depth z sees a view half as tall as z * tan(fov / 2); behind the camera
				// z is negative and the point comes out mirrored, as with the engine's projection.
				halfHeight = local.z * (float)Math.Tan(VerticalFieldOfView * 0.5f * Math.PI / 180.0);
			}
			float halfWidth = halfHeight * aspect;
			return new Vector3(0.5f + 0.5f * local.x / halfWidth, 0.5f + 0.5f * local.y / halfHeight, local.z);
		}

		/// <summary>Screen pixels from the bottom left, and z as the depth in world units.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
		}
	}
}
