/*
 * Wraps a particle system that can play, play after setting a new start color, or stop emitting
 * while existing particles finish.
 */
using UnityEngine;

public class EnvironmentalHighlight : MonoBehaviour {

	public ParticleSystem particles;

	public void Play () {
		particles.Play();
	}

	public void Play (Color startColor) {
		ParticleSystem.MainModule main = particles.main;
		main.startColor = startColor;
		particles.Play();
	}

	public void Stop () {
		particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
	}
}
