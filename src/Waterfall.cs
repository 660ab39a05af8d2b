/*
 * While active, sets the particles' start lifetime to the free-fall time from height, the square
 * root of 2h/9.81; a height of 4.905 gives one second. When inactive, it stops the particles.
 */
using UnityEngine;

public class Waterfall : MonoBehaviour 
{
	public ParticleSystem particles;

	ParticleSystem.MainModule mainModule;

	public float height;

	public bool active;
	public float t;

	public void Start()
	{
		active = true;
		mainModule = particles.main;
	}

	public void Update()
	{
		if (! active) 
		{
			particles.Stop();
			return;
		}

		if (particles.isStopped) particles.Play();

		t = Mathf.Sqrt((2 * height) / 9.81f);

		ParticleSystem.MinMaxCurve newCurve = new ParticleSystem.MinMaxCurve(t);

		mainModule.startLifetime = newCurve;

	}
}
