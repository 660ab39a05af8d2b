// Stand-in for the engine's player loop (stand-in only API): the frame loop, lifecycle messages by method name, coroutines, end-of-frame destruction, and start-scene building.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		private static readonly List<GameObject> gameObjects = new List<GameObject>();
		// Awoken scripts in the order they came alive: the order of Start, Update and LateUpdate.
		private static readonly List<Component> scripts = new List<Component>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<Object> destroys = new List<Object>();
		private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
		private static bool buildingScene;
		private static List<GameObject> sceneObjects = new List<GameObject>();
		internal static bool quitRequested;
		// Awaits in the game's code continue on the frame loop, as on the engine's main thread.
		private static readonly FrameSynchronizationContext mainContext = new FrameSynchronizationContext();

		// One frame: Start for new scripts, Update, work posted by awaits, coroutines, LateUpdate,
		// end-of-frame destruction; then Time advances one step.
		public static void RunFrame()
		{
			if (!(System.Threading.SynchronizationContext.Current is FrameSynchronizationContext))
			{
				System.Threading.SynchronizationContext.SetSynchronizationContext(mainContext);
			}
			RunStarts();
			foreach (Component c in scripts.ToArray())
			{
				if (c.started && Ready(c))
				{
					Send(c, "Update");
				}
			}
			mainContext.RunPosted();
			StepCoroutines();
			foreach (Component c in scripts.ToArray())
			{
				if (c.started && Ready(c))
				{
					Send(c, "LateUpdate");
				}
			}
			ProcessDestroys();
			gameObjects.RemoveAll(g => g.destroyed);
			scripts.RemoveAll(c => c.destroyed);
			Time.Advance();
		}

		// Runs frames until Application.Quit is called or maxFrames have run; returns the frames run.
		public static int Run(int maxFrames)
		{
			int frames = 0;
			while (frames < maxFrames && !quitRequested)
			{
				RunFrame();
				frames++;
			}
			return frames;
		}

		// Destroys every object and resets Time, the quit flag and scene building (for tests).
		public static void Reset()
		{
			foreach (GameObject go in gameObjects.ToArray())
			{
				if (!go.destroyed && go.transform.parentTransform == null)
				{
					DestroyGameObject(go);
				}
			}
			gameObjects.Clear();
			scripts.Clear();
			coroutines.Clear();
			destroys.Clear();
			buildingScene = false;
			sceneObjects = new List<GameObject>();
			quitRequested = false;
			Time.Reset();
		}

		// GameObjects created from here until EndScene form the start scene.
		public static void BeginScene()
		{
			buildingScene = true;
			sceneObjects = new List<GameObject>();
		}

		// Loads the start scene: applies the placeholder rule to its active objects, then runs Awake
		// for all of them, then OnEnable, in creation order.
		public static void EndScene()
		{
			for (int i = 0; i < sceneObjects.Count; i++)
			{
				GameObject go = sceneObjects[i];
				if (go.destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.components.ToArray())
				{
					Placeholders.Fill(c);
				}
			}
			buildingScene = false;
			List<GameObject> scene = sceneObjects;
			sceneObjects = new List<GameObject>();
			foreach (GameObject go in scene)
			{
				go.pendingScene = false;
			}
			foreach (GameObject go in scene)
			{
				foreach (Component c in go.components.ToArray())
				{
					if (!c.awoken && !c.destroyed && go.IsAlive)
					{
						c.awoken = true;
						if (c is MonoBehaviour)
						{
							scripts.Add(c);
							Send(c, "Awake");
						}
					}
				}
			}
			foreach (GameObject go in scene)
			{
				foreach (Component c in go.components.ToArray())
				{
					Behaviour b = c as Behaviour;
					if (b != null && c.awoken && !c.enableCalled && b.enabledFlag && !c.destroyed && go.IsAlive)
					{
						c.enableCalled = true;
						if (c is MonoBehaviour)
						{
							Send(c, "OnEnable");
						}
					}
				}
			}
			foreach (GameObject go in scene)
			{
				Placeholders.HideIfAwaited(go);
			}
		}

		// A prefab asset carrying those components: never alive itself; Instantiate makes live clones.
		public static GameObject CreatePrefab(string name, params Type[] components)
		{
			GameObject go = new GameObject(name, true);
			go.isPlaceholder = true;
			go.placeholderDepth = 0;
			foreach (Type t in components)
			{
				go.AddComponent(t);
			}
			return go;
		}

		internal static void Register(GameObject go)
		{
			gameObjects.Add(go);
			if (buildingScene && !go.isAsset)
			{
				go.pendingScene = true;
				go.isPlaceholder = true;
				go.placeholderDepth = 0;
				sceneObjects.Add(go);
			}
		}

		internal static List<GameObject> AllGameObjects()
		{
			return gameObjects;
		}

		// An instance of the type made by its parameterless constructor (private ones too), or uninitialised when it has none.
		internal static object CreateBlank(Type type)
		{
			try
			{
				return Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			}
		}

		internal static Component CreateComponent(Type type, GameObject go)
		{
			Component c = (Component)CreateBlank(type);
			c.owner = go;
			go.components.Add(c);
			return c;
		}

		private static bool Ready(Component c)
		{
			return !c.destroyed && ((Behaviour)c).enabledFlag && c.owner.IsAlive;
		}

		// ---- messages ----

		// The parameterless instance method of that name on the class or its bases below MonoBehaviour/ScriptableObject, private ones too.
		internal static MethodInfo FindMessage(Type type, string name)
		{
			MethodInfo found;
			if (messageCache.TryGetValue((type, name), out found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (found != null)
				{
					break;
				}
			}
			messageCache[(type, name)] = found;
			return found;
		}

		// Calls the message if the script has it; an exception is logged and the loop goes on.
		internal static object Send(object target, string message)
		{
			MethodInfo m = FindMessage(target.GetType(), message);
			if (m == null)
			{
				return null;
			}
			try
			{
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		// ---- lifecycle ----

		// The component comes alive (placeholder rule, Awake once) and, if enabled, gets OnEnable.
		internal static void Activate(Component c)
		{
			GameObject go = c.owner;
			if (c.destroyed || go == null || !go.IsAlive)
			{
				return;
			}
			if (!c.awoken)
			{
				Placeholders.Fill(c);
				if (c.destroyed || c.awoken || !go.IsAlive)
				{
					return;
				}
				c.awoken = true;
				if (c is MonoBehaviour)
				{
					scripts.Add(c);
					Send(c, "Awake");
				}
			}
			Behaviour b = c as Behaviour;
			if (b != null && b.enabledFlag && !c.enableCalled && !c.destroyed && go.IsAlive)
			{
				c.enableCalled = true;
				if (c is MonoBehaviour)
				{
					Send(c, "OnEnable");
				}
			}
			Placeholders.HideIfAwaited(go);
		}

		internal static void Deactivate(Component c, bool stopCoroutines)
		{
			if (c.enableCalled)
			{
				c.enableCalled = false;
				if (c is MonoBehaviour)
				{
					Send(c, "OnDisable");
				}
			}
			MonoBehaviour m = c as MonoBehaviour;
			if (stopCoroutines && m != null)
			{
				StopCoroutines(m, null);
			}
		}

		// The object just became active in the scene: its components and its active children come alive.
		internal static void BringAlive(GameObject go)
		{
			if (!go.IsAlive)
			{
				return;
			}
			foreach (Component c in go.components.ToArray())
			{
				Activate(c);
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				BringAlive(child.gameObject);
			}
		}

		// The object just stopped being active: OnDisable down the tree, and its coroutines stop.
		internal static void PutToSleep(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				Deactivate(c, true);
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				if (child.gameObject.activeSelfFlag)
				{
					PutToSleep(child.gameObject);
				}
			}
		}

		private static void RunStarts()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (Component c in scripts.ToArray())
				{
					if (!c.started && Ready(c))
					{
						c.started = true;
						any = true;
						Send(c, "Start");
					}
				}
			}
		}

		// ---- destruction ----

		internal static void ScheduleDestroy(Object target)
		{
			if (Object.IsNull(target))
			{
				return;
			}
			if (target is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + target.name + "'. Destroy the GameObject instead.");
				return;
			}
			destroys.Add(target);
		}

		// Destroys what was marked this frame, and what OnDestroy marks meanwhile.
		private static void ProcessDestroys()
		{
			while (destroys.Count > 0)
			{
				Object[] due = destroys.ToArray();
				destroys.Clear();
				foreach (Object target in due)
				{
					DestroyNow(target);
				}
			}
		}

		private static void DestroyNow(Object target)
		{
			if (Object.IsNull(target))
			{
				return;
			}
			GameObject go = target as GameObject;
			Component c = target as Component;
			if (go != null)
			{
				DestroyGameObject(go);
			}
			else if (c != null)
			{
				Deactivate(c, true);
				if (c.awoken && c is MonoBehaviour)
				{
					Send(c, "OnDestroy");
				}
				c.destroyed = true;
				if (c.owner != null)
				{
					c.owner.components.Remove(c);
				}
			}
			else
			{
				if (target is ScriptableObject)
				{
					Send(target, "OnDisable");
					Send(target, "OnDestroy");
				}
				target.destroyed = true;
			}
		}

		private static void DestroyGameObject(GameObject go)
		{
			if (go.IsAlive)
			{
				PutToSleep(go);
			}
			SendOnDestroy(go);
			Transform t = go.transform;
			if (t.parentTransform != null)
			{
				t.parentTransform.children.Remove(t);
				t.parentTransform = null;
			}
			MarkDestroyed(go);
		}

		private static void SendOnDestroy(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour m = c as MonoBehaviour;
				if (m != null && c.awoken && !c.destroyed)
				{
					StopCoroutines(m, null);
					Send(c, "OnDestroy");
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				SendOnDestroy(child.gameObject);
			}
		}

		private static void MarkDestroyed(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToArray())
			{
				MarkDestroyed(child.gameObject);
			}
			foreach (Component c in go.components)
			{
				c.destroyed = true;
			}
			go.destroyed = true;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: the routine is null");
				return null;
			}
			if (owner.destroyed || owner.owner == null || !owner.owner.IsAlive)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(owner, routine, methodName);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		// Stops the owner's coroutines started by that method name, or all of them when the name is null.
		internal static void StopCoroutines(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in coroutines)
			{
				if (co.owner == owner && (methodName == null || co.methodName == methodName))
				{
					co.done = true;
				}
			}
		}

		// Resumes waiting coroutines.
		private static void StepCoroutines()
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done)
				{
					continue;
				}
				if (co.owner.destroyed)
				{
					co.done = true;
					continue;
				}
				if (co.lastStepFrame == Time.frameCount)
				{
					continue;
				}
				if (co.wait == Coroutine.Wait.NextFrame || (co.wait == Coroutine.Wait.Routine && co.awaited.done))
				{
					Step(co);
				}
			}
			coroutines.RemoveAll(co => co.done);
		}

		// Runs the coroutine to its next yield; a yielded IEnumerator runs first, to its end.
		private static void Step(Coroutine co)
		{
			co.lastStepFrame = Time.frameCount;
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					co.done = true;
					return;
				}
				if (co.done)
				{
					return;
				}
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0)
					{
						co.done = true;
					}
					continue;
				}
				object yielded = top.Current;
				Coroutine other = yielded as Coroutine;
				IEnumerator nested = yielded as IEnumerator;
				if (other != null)
				{
					if (other.done)
					{
						continue;
					}
					co.wait = Coroutine.Wait.Routine;
					co.awaited = other;
					return;
				}
				if (nested != null)
				{
					co.stack.Push(nested);
					continue;
				}
				co.wait = Coroutine.Wait.NextFrame;
				return;
			}
		}
	}
}
