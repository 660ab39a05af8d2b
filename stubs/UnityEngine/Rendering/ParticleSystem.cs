// Stand-in for the engine's ParticleSystem: play/stop state and the main and shape module settings, stored on the system; no particle is simulated or drawn.
namespace UnityEngine
{
	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1
	}

	public class ParticleSystem : Component
	{
		// A system plays from the start, as with the engine's default play-on-awake.
		private bool stopped;
		private MinMaxGradient mainStartColor = new Color(1f, 1f, 1f, 1f);
		private MinMaxCurve mainStartLifetime = new MinMaxCurve(5f);
		private Vector3 shapePosition;
		private Vector3 shapeScale = new Vector3(1f, 1f, 1f);

		public bool isStopped
		{
			get { return stopped; }
		}

		public MainModule main
		{
			get { return new MainModule(this); }
		}

		public ShapeModule shape
		{
			get { return new ShapeModule(this); }
		}

		/// <summary>Plays this system and the particle systems below it.</summary>
		public void Play()
		{
			foreach (ParticleSystem system in gameObject.GetComponentsInChildren<ParticleSystem>(true))
			{
				system.stopped = false;
			}
		}

		public void Stop()
		{
			Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		}

		/// <summary>
		/// Stops emitting, and with children the systems below too. No particles are alive here, so
		/// a system that only stops emitting is stopped at once, like one that is cleared.
		/// </summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			if (!withChildren)
			{
				stopped = true;
				return;
			}
			foreach (ParticleSystem system in gameObject.GetComponentsInChildren<ParticleSystem>(true))
			{
				system.stopped = true;
			}
		}

		/// <summary>A view of the system's main settings; setting a property writes to the system.</summary>
		public struct MainModule
		{
			private readonly ParticleSystem system;

			internal MainModule(ParticleSystem system)
			{
				this.system = system;
			}

			public MinMaxGradient startColor
			{
				get { return system.mainStartColor; }
				set { system.mainStartColor = value; }
			}

			public MinMaxCurve startLifetime
			{
				get { return system.mainStartLifetime; }
				set { system.mainStartLifetime = value; }
			}
		}

		/// <summary>A view of the emitter shape's placement; setting a property writes to the system.</summary>
		public struct ShapeModule
		{
			private readonly ParticleSystem system;

			internal ShapeModule(ParticleSystem system)
			{
				this.system = system;
			}

			public Vector3 position
			{
				get { return system.shapePosition; }
				set { system.shapePosition = value; }
			}

			public Vector3 scale
			{
				get { return system.shapeScale; }
				set { system.shapeScale = value; }
			}
		}

		/// <summary>A value given as a constant (held; no particle reads it here).</summary>
		public struct MinMaxCurve
		{
			private readonly float constantValue;

			public MinMaxCurve(float constant)
			{
				constantValue = constant;
			}
		}

		/// <summary>A colour given as a constant (held; no particle reads it here).</summary>
		public struct MinMaxGradient
		{
			private readonly Color constantColor;

			public MinMaxGradient(Color color)
			{
				constantColor = color;
			}

			public static implicit operator MinMaxGradient(Color color)
			{
				return new MinMaxGradient(color);
			}
		}
	}
}
