// Stand-in for the engine's GameObject: a named, layered object holding components (a RectTransform first), active state with lifecycle messages, and component lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformComponent;
		internal bool activeSelfFlag = true;
		// A prefab asset: never alive, not found by FindObjectsOfType; its clones are scene objects.
		internal bool isAsset;
		// Built between EngineLoop.BeginScene and EndScene: its components wait for EndScene.
		internal bool pendingScene;
		// Made by the start scene, CreatePrefab or the placeholder rule (or cloned from one of those).
		internal bool isPlaceholder;
		internal bool hiddenWhenAwake;
		internal int placeholderDepth;

		public GameObject() : this("New Game Object", false)
		{
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			// Every object's transform is a RectTransform (RectTransform : Transform), so UI and 3D
			// objects share one kind of hierarchy node and GetComponent<RectTransform>() always answers.
			RectTransform t = new RectTransform();
			t.gameObject = this;
			transformComponent = t;
			components.Add(t);
			EngineLoop.Register(this);
		}

		public Transform transform
		{
			get { return transformComponent; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public int layer { get; set; }

		public string tag { get; set; } = "Untagged";

		public bool activeSelf
		{
			get { return activeSelfFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transformComponent; t != null; t = t.parentTransform)
				{
					if (!t.gameObject.activeSelfFlag)
					{
						return false;
					}
				}
				return true;
			}
		}

		// Alive: in the running scene (not an asset, not waiting for EndScene) and active in the hierarchy.
		internal bool IsAlive
		{
			get { return !isAsset && !pendingScene && !destroyed && activeInHierarchy; }
		}

		public void SetActive(bool value)
		{
			// Shown or hidden by the game's code: a placeholder part keeps that state.
			hiddenWhenAwake = false;
			if (activeSelfFlag == value)
			{
				return;
			}
			bool wasAlive = IsAlive;
			activeSelfFlag = value;
			bool nowAlive = IsAlive;
			if (!wasAlive && nowAlive)
			{
				EngineLoop.BringAlive(this);
			}
			else if (wasAlive && !nowAlive)
			{
				EngineLoop.PutToSleep(this);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				return transformComponent;
			}
			if (componentType.IsAbstract || componentType.IsInterface || !typeof(Component).IsAssignableFrom(componentType))
			{
				Debug.LogError("AddComponent: cannot add a component of type " + componentType.FullName + " to " + name);
				return null;
			}
			Component c = EngineLoop.CreateComponent(componentType, this);
			if (IsAlive)
			{
				EngineLoop.Activate(c);
			}
			else if (isPlaceholder && !pendingScene)
			{
				// Prefab and scene data is there before the object comes alive.
				Placeholders.Fill(c);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			Component c = FindOwn(type);
			if (c == null && isPlaceholder)
			{
				c = AddForPlaceholder(type);
			}
			return c;
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			Component c = FindInChildren(transformComponent, typeof(T), includeInactive);
			if (c == null && isPlaceholder)
			{
				c = AddForPlaceholder(typeof(T), true);
			}
			return (T)(object)c;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(transformComponent, includeInactive, found);
			return found.ToArray();
		}

		internal Component FindOwn(Type type)
		{
			foreach (Component c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		// The placeholder rule: a placeholder asked for a concrete component it lacks gets one, of the
		// subclass that the caller casts it to, else of the one that the placeholder is named after.
		// Asked among its children, it gets the component on a new blank child part, as prefabs keep
		// their visuals (meshes, lights, the part that previews copy) below their root.
		private Component AddForPlaceholder(Type type, bool inChild = false)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
			{
				return null;
			}
			Type taken = Placeholders.TypeTakenByCaller(type);
			GameObject holder = inChild ? Placeholders.Part(this, type.Name, isAsset) : this;
			return holder.AddComponent(taken != type ? taken : Placeholders.TypeNamedBy(name, type) ?? type);
		}

		private static Component FindInChildren(Transform t, Type type, bool includeInactive)
		{
			GameObject go = t.gameObject;
			if (!includeInactive && !go.activeInHierarchy)
			{
				return null;
			}
			Component own = go.FindOwn(type);
			if (own != null)
			{
				return own;
			}
			foreach (Transform child in t.children)
			{
				Component c = FindInChildren(child, type, includeInactive);
				if (c != null)
				{
					return c;
				}
			}
			return null;
		}

		private static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> found)
		{
			GameObject go = t.gameObject;
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.components)
			{
				if (!c.destroyed && c is T)
				{
					found.Add((T)(object)c);
				}
			}
			foreach (Transform child in t.children)
			{
				CollectInChildren(child, includeInactive, found);
			}
		}
	}
}
