using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The game camera orbits a pivot on the ground: this object's position is the pivot and its yaw
/// is playerRotation; the camera sits behind it at the zoom distance, tilted down by the pitch. The
/// player's camera inputs (UserInput) move, turn and zoom it within the shown terrain. The welcome
/// animation blends toward the distant view behind the main menu.
/// </summary>
public class CameraManager : MonoBehaviour
{
	public Camera gameCamera;

	public Behaviour tiltShift;

	public Behaviour antialiasing;

	public Behaviour ambientOcclusion;

	public float moveSpeed = 1.5f;

	public float rotateSpeed = 90f;

	public float pitchSpeed = 60f;

	public float zoomSpeed = 4f;

	public float mouseRotateSpeed = 0.25f;

	public float minZoomDistance = 8f;

	public float maxZoomDistance = 120f;

	public float minPitch = 20f;

	public float maxPitch = 85f;

	public float defaultZoomDistance = 30f;

	public float defaultPitch = 50f;

	/// <summary>
	/// Zoom distance of the overview while a new map is set up.
	/// </summary>
	public float createZoomDistance = 90f;

	/// <summary>
	/// How much farther and flatter the camera looks from behind the main menu.
	/// </summary>
	public float welcomeZoomFactor = 2.5f;

	public float welcomePitch = 25f;

	public float welcomeTurnSpeed = 3f;

	/// <summary>
	/// Zoom approaches its target at this rate per second of menu time.
	/// </summary>
	public float zoomSmoothing = 4f;

	/// <summary>
	/// Yaw of the view in degrees, 0 to 360.
	/// </summary>
	[NonSerialized]
	public float playerRotation;

	/// <summary>
	/// 1 shows the main menu's view, 0 the game's.
	/// </summary>
	[NonSerialized]
	public ProgressAnimator welcomeAnimation = new ProgressAnimator(0.5f, 0.5f);

	/// <summary>
	/// Set when the view's projection has to follow a change of zoom or of the overhead overlay.
	/// </summary>
	[NonSerialized]
	public bool isProjectionMatrixStale;

	private static CameraManager instance;

	private float pitch;

	private float zoomDistance;

	private float targetZoomDistance;

	private Vector3 boundsMin = new Vector3(float.MinValue, 0f, float.MinValue);

	private Vector3 boundsMax = new Vector3(float.MaxValue, 0f, float.MaxValue);

	private ItemConveyor attachedConveyor;

	private Vector3 centerStart;

	private Vector3 centerTarget;

	private float centerDuration;

	private float centerElapsed;

	private bool isCentering;

	private TransformData tempState;

	private float tempZoomDistance;

	private float tempPitch;

	public static CameraManager Instance => instance;

	private void Awake()
	{
		instance = this;
		pitch = defaultPitch;
		zoomDistance = defaultZoomDistance;
		targetZoomDistance = defaultZoomDistance;
		welcomeAnimation.JumpToState(true);
		ApplyPose();
	}

	private void Update()
	{
		float deltaTime = TimeManager.deltaMenuTime;
		welcomeAnimation.UpdateWithTime(deltaTime);
		if (welcomeAnimation.progress > 0f)
		{
			// Behind the menu the view slowly circles the pivot.
			SetRotation(playerRotation + welcomeTurnSpeed * deltaTime * welcomeAnimation.progress);
		}
		if (welcomeAnimation.progress < 1f && CustomCursor.Instance != null && CustomCursor.Instance.userInput != null)
		{
			ApplyUserInput(CustomCursor.Instance.userInput, deltaTime);
		}

		if (null != attachedConveyor)
		{
			transform.position = new Vector3(attachedConveyor.transform.position.x, 0f, attachedConveyor.transform.position.z);
		}
		else if (isCentering)
		{
			centerElapsed += deltaTime;
			float t = centerDuration <= 0f ? 1f : Mathf.Clamp01(centerElapsed / centerDuration);
			transform.position = Vector3.Lerp(centerStart, centerTarget, Mathf.SmoothStep(0f, 1f, t));
			isCentering = t < 1f;
		}

		zoomDistance = Mathf.Lerp(zoomDistance, targetZoomDistance, Mathf.Clamp01(deltaTime * zoomSmoothing));
		ClampToBounds();
		ApplyPose();
	}

	private void ApplyUserInput(UserInput input, float deltaTime)
	{
		// Moves are scaled by the zoom so the ground passes at the same screen speed at any zoom.
		Vector2 move = input.cameraMoveInput + input.cameraPanDelta;
		if (input.allowScreenEdgeScrolling)
		{
			move += input.ScreenEdgeMove();
		}
		if (input.isInCameraPanMode)
		{
			move -= input.mouseDelta * 0.05f;
		}
		if (move != Vector2.zero)
		{
			isCentering = false;
			Vector3 right = transform.rotation * Vector3.right;
			Vector3 forward = transform.rotation * Vector3.forward;
			transform.position += (right * move.x + forward * move.y) * (moveSpeed * zoomDistance * deltaTime);
		}

		float turn = input.cameraRotateDirection * rotateSpeed * deltaTime;
		float tilt = input.cameraRotateDirectionVertical * pitchSpeed * deltaTime;
		if (input.isInCameraLookMode)
		{
			turn += input.mouseDelta.x * mouseRotateSpeed;
			tilt -= input.mouseDelta.y * mouseRotateSpeed;
		}
		if (turn != 0f)
		{
			SetRotation(playerRotation + turn);
		}
		pitch = Mathf.Clamp(pitch + tilt, minPitch, maxPitch);

		if (input.zoomInput != 0f)
		{
			targetZoomDistance = Mathf.Clamp(targetZoomDistance * (1f - input.zoomInput * zoomSpeed * deltaTime), minZoomDistance, maxZoomDistance);
		}
	}

	private void SetRotation(float degrees)
	{
		playerRotation = degrees % 360f;
		if (playerRotation < 0f)
		{
			playerRotation += 360f;
		}
		transform.rotation = Quaternion.Euler(0f, playerRotation, 0f);
	}

	/// <summary>
	/// Places the camera behind the pivot; the overhead overlay tilts it straight down.
	/// </summary>
	private void ApplyPose()
	{
		if (null == gameCamera)
		{
			return;
		}
		float overhead = null != Menu.Instance ? Menu.Instance.overheadCameraTransition : 0f;
		float viewPitch = Mathf.Lerp(pitch, 90f, overhead);
		float viewDistance = zoomDistance;
		float welcome = Mathf.SmoothStep(0f, 1f, welcomeAnimation.progress);
		viewPitch = Mathf.Lerp(viewPitch, welcomePitch, welcome);
		viewDistance = Mathf.Lerp(viewDistance, zoomDistance * welcomeZoomFactor, welcome);

		Quaternion viewRotation = Quaternion.Euler(viewPitch, playerRotation, 0f);
		gameCamera.transform.position = transform.position + viewRotation * new Vector3(0f, 0f, -viewDistance);
		gameCamera.transform.rotation = viewRotation;

		if (isProjectionMatrixStale)
		{
			gameCamera.orthographic = overhead >= 1f;
			isProjectionMatrixStale = false;
		}
	}

	/// <summary>
	/// Limits the pivot to the chunks that are shown (purchased or offered).
	/// </summary>
	public void CalculateCameraBounds()
	{
		bool hasAny = false;
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		foreach (KeyValuePair<Coord, TerrainContainer> kvp in TerrainManager.Instance.terrainDictionary)
		{
			TerrainContainer container = kvp.Value;
			if (container.containerState == TerrainDisplayType.Hidden || container.containerState == TerrainDisplayType.None)
			{
				continue;
			}
			Vector3 chunkMin = new Vector3(container.minGridPosCoord.x, 0f, container.minGridPosCoord.z);
			Vector3 chunkMax = new Vector3(container.maxGridPosCoord.x, 0f, container.maxGridPosCoord.z);
			min = hasAny ? Vector3.Min(min, chunkMin) : chunkMin;
			max = hasAny ? Vector3.Max(max, chunkMax) : chunkMax;
			hasAny = true;
		}
		if (hasAny)
		{
			boundsMin = min;
			boundsMax = max;
		}
	}

	private void ClampToBounds()
	{
		Vector3 p = transform.position;
		transform.position = new Vector3(Mathf.Clamp(p.x, boundsMin.x, boundsMax.x), p.y, Mathf.Clamp(p.z, boundsMin.z, boundsMax.z));
	}

	/// <summary>
	/// Back to the starting view over the origin.
	/// </summary>
	public void ResetView()
	{
		attachedConveyor = null;
		isCentering = false;
		transform.position = Vector3.zero;
		SetRotation(0f);
		pitch = defaultPitch;
		zoomDistance = defaultZoomDistance;
		targetZoomDistance = defaultZoomDistance;
		isProjectionMatrixStale = true;
	}

	/// <summary>
	/// Moves the view over the object in the given seconds.
	/// </summary>
	public void CenterOn(GameObject target, float duration)
	{
		attachedConveyor = null;
		centerStart = transform.position;
		centerTarget = new Vector3(target.transform.position.x, 0f, target.transform.position.z);
		centerDuration = duration;
		centerElapsed = 0f;
		isCentering = true;
	}

	/// <summary>
	/// Follows the conveyor, or lets go of it when it is already followed.
	/// </summary>
	public void ToggleAttatch(ItemConveyor conveyor)
	{
		attachedConveyor = attachedConveyor == conveyor ? null : conveyor;
		isCentering = false;
	}

	/// <summary>
	/// The overview of the whole map while a new game is set up, turning away from the menu's view.
	/// </summary>
	public void ShowInitialCreate()
	{
		ResetView();
		zoomDistance = createZoomDistance;
		targetZoomDistance = createZoomDistance;
		welcomeAnimation.targetState = false;
	}

	/// <summary>
	/// Zooms from the overview down to the game's view of the new map.
	/// </summary>
	public void AnimateNewMap()
	{
		welcomeAnimation.targetState = false;
		targetZoomDistance = defaultZoomDistance;
		isProjectionMatrixStale = true;
	}

	/// <summary>
	/// Shows the game's view of the new map at once.
	/// </summary>
	public void AnimateInstantMap()
	{
		ResetView();
		welcomeAnimation.JumpToState(false);
		ApplyPose();
	}

	public void SaveCameraState(GameSaveFile saveFile)
	{
		saveFile.cameraTransform = new TransformData(transform);
	}

	/// <summary>
	/// Saves without a camera keep the current view.
	/// </summary>
	public void RestoreCameraState(GameSaveFile saveFile)
	{
		if (null != saveFile.cameraTransform)
		{
			ApplyTransformData(saveFile.cameraTransform);
		}
	}

	/// <summary>
	/// Remembers the view, e.g. to come back to it after loading.
	/// </summary>
	public void SaveTempCameraState()
	{
		tempState = new TransformData(transform);
		tempZoomDistance = targetZoomDistance;
		tempPitch = pitch;
	}

	public void RestoreTempCameraState()
	{
		if (null == tempState)
		{
			return;
		}
		ApplyTransformData(tempState);
		targetZoomDistance = tempZoomDistance;
		pitch = tempPitch;
	}

	private void ApplyTransformData(TransformData data)
	{
		attachedConveyor = null;
		isCentering = false;
		transform.position = data.GetPosition();
		Vector3 forward = data.GetRotation() * Vector3.forward;
		SetRotation((float)(Math.Atan2(forward.x, forward.z) * 180.0 / Math.PI));
		isProjectionMatrixStale = true;
	}

	/// <summary>
	/// What the game camera shows now.
	/// </summary>
	public Texture2D TakeThumbnail()
	{
		return ScreenCapture.CaptureScreenshotAsTexture();
	}

	public void SaveThumbnail(string path)
	{
		File.WriteAllBytes(path, TakeThumbnail().EncodeToPNG());
	}
}
