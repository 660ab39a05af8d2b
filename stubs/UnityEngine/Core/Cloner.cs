// Stand-in for the engine's object cloning behind Instantiate: copies a GameObject with its children and components, re-pointing references into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// What a clone copies, field by field:
	// - Fields declared by game classes: the serialized ones (public or [SerializeField], not
	//   [NonSerialized], not static/const/readonly) whose type the engine serializes: primitives,
	//   enums, strings, engine objects, engine structs, [Serializable] classes and structs (such as
	//   UnityEvent), and one-dimensional arrays / List<T> of those. Other fields keep the values that
	//   the field initialisers and constructor gave the new instance.
	// - Fields declared by engine stand-in classes (this assembly): every instance field that is not
	//   [NonSerialized], not a delegate and not a running coroutine, since they hold the engine-side
	//   state (transform values, UI values); there engine classes, Dictionary<K,V>, HashSet<T> and
	//   multi-dimensional arrays of values are copied as well.
	// Containers and plain objects are deep-copied; a reference to a GameObject or Component inside
	// the original hierarchy points to its counterpart in the copy, any other engine object stays.
	internal static class Cloner
	{
		private sealed class FieldPlan
		{
			public FieldInfo field;
		}

		private static readonly Dictionary<Type, FieldPlan[]> plans = new Dictionary<Type, FieldPlan[]>();

		internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if (Object.IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			Component originalComponent = original as Component;
			GameObject sourceRoot = original as GameObject ?? (originalComponent != null ? originalComponent.gameObject : null);
			if (sourceRoot == null)
			{
				Object copy = (Object)EngineLoop.CreateBlank(original.GetType());
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject)
				{
					EngineLoop.Send(copy, "Awake");
					EngineLoop.Send(copy, "OnEnable");
				}
				return copy;
			}
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(sourceRoot, map, pairs);
			foreach (KeyValuePair<Component, Component> pair in pairs)
			{
				CopyFields(pair.Key, pair.Value, map);
				Behaviour from = pair.Key as Behaviour;
				if (from != null)
				{
					((Behaviour)pair.Value).enabledFlag = from.enabledFlag;
				}
			}
			root.name = sourceRoot.name + "(Clone)";
			Transform rootTransform = root.transform;
			if (parent != null)
			{
				rootTransform.Attach(parent);
			}
			else if (!placed)
			{
				rootTransform.position = sourceRoot.transform.position;
				rootTransform.rotation = sourceRoot.transform.rotation;
			}
			if (placed)
			{
				rootTransform.position = position;
				rootTransform.rotation = rotation;
			}
			if (root.IsAlive)
			{
				EngineLoop.BringAlive(root);
			}
			else
			{
				// Prefab and scene data is there before the clone comes alive.
				foreach (KeyValuePair<Component, Component> pair in pairs)
				{
					if (pair.Value.owner.isPlaceholder)
					{
						Placeholders.Fill(pair.Value);
					}
				}
			}
			return (Object)map[original];
		}

		// New GameObjects and blank components mirroring the source tree, not alive yet.
		private static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject copy = new GameObject(source.name, false);
			copy.layer = source.layer;
			copy.tag = source.tag;
			copy.hideFlags = source.hideFlags;
			copy.activeSelfFlag = source.activeSelfFlag;
			if (source.isPlaceholder)
			{
				copy.isPlaceholder = true;
				copy.placeholderDepth = source.placeholderDepth;
				copy.hiddenWhenAwake = source.hiddenWhenAwake;
			}
			map[source] = copy;
			map[source.transform] = copy.transform;
			pairs.Add(new KeyValuePair<Component, Component>(source.transform, copy.transform));
			foreach (Component c in source.components)
			{
				if (c.destroyed || ReferenceEquals(c, source.transform))
				{
					continue;
				}
				Component n = EngineLoop.CreateComponent(c.GetType(), copy);
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform child in source.transform.children)
			{
				if (child.gameObject.destroyed)
				{
					continue;
				}
				GameObject childCopy = CloneTree(child.gameObject, map, pairs);
				childCopy.transform.Attach(copy.transform);
			}
			return copy;
		}

		private static FieldPlan[] Plan(Type type)
		{
			FieldPlan[] plan;
			if (plans.TryGetValue(type, out plan))
			{
				return plan;
			}
			List<FieldPlan> list = new List<FieldPlan>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				bool engine = t.Assembly == Placeholders.EngineAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool take = engine
						? !f.IsDefined(typeof(NonSerializedAttribute), false) && Copyable(f.FieldType, true)
						: Placeholders.IsSerialized(f) && Copyable(f.FieldType, false);
					if (take)
					{
						list.Add(new FieldPlan { field = f });
					}
				}
			}
			plan = list.ToArray();
			plans[type] = plan;
			return plan;
		}

		private static bool IsList(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		private static bool IsDictionary(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>);
		}

		private static bool IsHashSet(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(HashSet<>);
		}

		private static bool Copyable(Type t, bool engine)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (typeof(Delegate).IsAssignableFrom(t) || typeof(YieldInstruction).IsAssignableFrom(t) || t.IsPointer || t.IsInterface || t == typeof(object))
			{
				return false;
			}
			bool engineType = t.Assembly == Placeholders.EngineAssembly;
			bool serializable = t.IsDefined(typeof(SerializableAttribute), false);
			if (t.IsArray)
			{
				Type e = t.GetElementType();
				if (t.GetArrayRank() > 1)
				{
					return engine && e.IsValueType;
				}
				return Copyable(e, engine) && (engine || !(e.IsArray || IsList(e)));
			}
			if (IsList(t))
			{
				Type e = t.GetGenericArguments()[0];
				return Copyable(e, engine) && (engine || !(e.IsArray || IsList(e)));
			}
			if (IsDictionary(t))
			{
				Type[] a = t.GetGenericArguments();
				return engine && Copyable(a[0], true) && Copyable(a[1], true);
			}
			if (IsHashSet(t))
			{
				return engine && Copyable(t.GetGenericArguments()[0], true);
			}
			// Runtime library types (Nullable, KeyValuePair, ...) other than the containers above are not serialized.
			bool serializableType = serializable && t.Assembly != typeof(object).Assembly;
			if (t.IsValueType)
			{
				return engine || engineType || serializableType;
			}
			return !t.IsAbstract && ((engine && engineType) || serializableType);
		}

		private static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			foreach (FieldPlan p in Plan(source.GetType()))
			{
				p.field.SetValue(target, CopyValue(p.field.GetValue(source), map));
			}
		}

		private static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null)
			{
				return null;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
			{
				return value;
			}
			object done;
			if (map.TryGetValue(value, out done))
			{
				return done;
			}
			if (value is Object)
			{
				return value;
			}
			if (t.IsArray && t.GetArrayRank() > 1)
			{
				object grid = ((Array)value).Clone();
				map[value] = grid;
				return grid;
			}
			if (t.IsArray)
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance(t.GetElementType(), source.Length);
				map[value] = copy;
				for (int i = 0; i < source.Length; i++)
				{
					copy.SetValue(CopyValue(source.GetValue(i), map), i);
				}
				return copy;
			}
			if (IsList(t))
			{
				IList source = (IList)value;
				IList copy = (IList)Activator.CreateInstance(t, source.Count);
				map[value] = copy;
				foreach (object item in source)
				{
					copy.Add(CopyValue(item, map));
				}
				return copy;
			}
			if (IsDictionary(t))
			{
				IDictionary source = (IDictionary)value;
				IDictionary copy = (IDictionary)Activator.CreateInstance(t);
				map[value] = copy;
				foreach (DictionaryEntry e in source)
				{
					copy.Add(CopyValue(e.Key, map), CopyValue(e.Value, map));
				}
				return copy;
			}
			if (IsHashSet(t))
			{
				object copy = Activator.CreateInstance(t);
				map[value] = copy;
				MethodInfo add = t.GetMethod("Add");
				foreach (object item in (IEnumerable)value)
				{
					add.Invoke(copy, new object[] { CopyValue(item, map) });
				}
				return copy;
			}
			if (t.IsValueType)
			{
				// A [Serializable] game struct is copied field by field (its containers deep); others as they are.
				if (t.Assembly == Placeholders.EngineAssembly || !t.IsDefined(typeof(SerializableAttribute), false))
				{
					return value;
				}
				object boxed = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				CopyFields(value, boxed, map);
				return boxed;
			}
			object plain = EngineLoop.CreateBlank(t);
			map[value] = plain;
			CopyFields(value, plain, map);
			return plain;
		}
	}
}
