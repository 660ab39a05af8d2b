// Stand-in for the engine's Component and Behaviour: a part of a GameObject, forwarding lookups to it; Behaviour adds enabled, with OnEnable/OnDisable.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Forwards lookups to the owning GameObject; changing enabled sends OnEnable or OnDisable only
	/// while that object is alive.
	/// </summary>
	public class Component : Object
	{
		[NonSerialized] internal GameObject owner;
		// Lifecycle bookkeeping kept by EngineLoop.
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool enableCalled;
		[NonSerialized] internal bool started;
		[NonSerialized] internal bool placeholderFilled;

		public GameObject gameObject
		{
			get { return owner; }
			internal set { owner = value; }
		}

		public Transform transform
		{
			get { return owner == null ? null : owner.transform; }
		}

		public override string name
		{
			get { return owner == null ? base.name : owner.name; }
			set
			{
				if (owner == null)
				{
					base.name = value;
				}
				else
				{
					owner.name = value;
				}
			}
		}

		/// <summary>
		/// A placeholder object adds a missing component here, unlike Unity, which returns null.
		/// </summary>
		public T GetComponent<T>()
		{
			return owner.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return owner.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return owner.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return owner.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return owner.GetComponentsInChildren<T>(includeInactive);
		}
	}

	public class Behaviour : Component
	{
		[NonSerialized] internal bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value)
				{
					return;
				}
				enabledFlag = value;
				if (owner != null && owner.IsAlive)
				{
					if (value)
					{
						EngineLoop.Activate(this);
					}
					else
					{
						EngineLoop.Deactivate(this, false);
					}
				}
			}
		}
	}
}
