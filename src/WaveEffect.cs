/*
 * Bobs the target transform up and down by height on a sine wave, and tilts it up to five degrees
 * half a cycle out of phase. One cycle takes four game seconds.
 */
using UnityEngine;

public class WaveEffect : MonoBehaviour 
{
	public Transform targetTransform;

	float animationProgress;

	public float height;

	void Awake()
	{
		height = 0.05f;
	}

	void Update () 
	{
		animationProgress += TimeManager.deltaGameTime * 0.25f;

		if (animationProgress >= 1) animationProgress -= 1;

		float forward = Mathf.Sin(animationProgress * Mathf.PI * 2);

		targetTransform.localPosition = new Vector3(0, forward * height, 0);


		float tilt = Mathf.Sin((animationProgress + 0.5f) * Mathf.PI * 2);

		targetTransform.localRotation = Quaternion.Euler(tilt * 5, 0, 0);

	}
}
