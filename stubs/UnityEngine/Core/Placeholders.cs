// Stand-in for the scene and prefab data that are not written: the placeholder rule (DESIGN.md, "The start", point 2) that gives blank placeholders to the still-null serialized fields of a placeholder's component.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
	internal static class Placeholders
	{
		// A placeholder made at this depth gets no further placeholders, so cycles end.
		private const int MaxDepth = 6;

		internal static readonly Assembly EngineAssembly = typeof(Object).Assembly;

		// Serialized as the engine does: public or [SerializeField], not [NonSerialized], not static, const or readonly.
		internal static bool IsSerialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsLiteral && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
				&& (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
		}

		// Runs once per component, just before its Awake, when it sits on a placeholder GameObject:
		// each still-null serialized field declared on the game's classes gets a blank placeholder.
		internal static void Fill(Component c)
		{
			if (c.placeholderFilled)
			{
				return;
			}
			c.placeholderFilled = true;
			GameObject owner = c.owner;
			if (owner == null || !owner.isPlaceholder || owner.placeholderDepth >= MaxDepth)
			{
				return;
			}
			for (Type t = c.GetType(); t != null && t.Assembly != EngineAssembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(f) || f.GetValue(c) != null)
					{
						continue;
					}
					object value = Make(f.FieldType, f.Name, owner);
					if (value != null)
					{
						f.SetValue(c, value);
					}
				}
			}
		}

		// A placeholder part of the game's own comes alive (Awake, OnEnable) and is then left
		// inactive, as the game's parts of a scene (panels, markers, effects) sit there until its
		// code shows them; what it initialises in Awake is ready when the game calls into it.
		internal static void HideIfAwaited(GameObject go)
		{
			if (go.hiddenWhenAwake && go.IsAlive)
			{
				go.hiddenWhenAwake = false;
				go.SetActive(false);
			}
		}

		// The prefab data that is not written would hold the component that the game's code takes
		// the result as: when a caller a few frames up casts what it gets (castclass or isinst right
		// after its call) to a concrete subclass of the asked type, the placeholder gets that subclass.
		internal static Type TypeTakenByCaller(Type asked)
		{
			StackFrame[] frames = new StackTrace(2, false).GetFrames();
			for (int i = 0; i < frames.Length && i < 6; i++)
			{
				MethodBase method = frames[i].GetMethod();
				int offset = frames[i].GetILOffset();
				if (method == null || method.Module.Assembly == EngineAssembly || offset == StackFrame.OFFSET_UNKNOWN)
				{
					continue;
				}
				byte[] il = method.GetMethodBody()?.GetILAsByteArray();
				// The call at offset takes 5 bytes; a cast of its result follows, maybe after a dup.
				for (int at = offset + 5; il != null && at < il.Length - 4 && at <= offset + 6; at++)
				{
					if (il[at] != 0x74 && il[at] != 0x75)
					{
						continue;
					}
					try
					{
						Type cast = method.Module.ResolveType(BitConverter.ToInt32(il, at + 1), method.DeclaringType?.GetGenericArguments(), method.IsGenericMethod ? method.GetGenericArguments() : null);
						if (cast != asked && asked.IsAssignableFrom(cast) && !cast.IsAbstract)
						{
							return cast;
						}
					}
					catch (ArgumentException)
					{
					}
				}
			}
			return asked;
		}

		// GameObject: a component-less prefab placeholder. Concrete component: a live child carrying it.
		// Other concrete engine object (Material, Sprite, ...): a blank one. List or array of those: empty.
		private static object Make(Type type, string name, GameObject owner)
		{
			int depth = owner.placeholderDepth + 1;
			if (type == typeof(GameObject))
			{
				GameObject asset = new GameObject(name, true);
				asset.isPlaceholder = true;
				asset.placeholderDepth = depth;
				return asset;
			}
			if (type.IsAbstract || type.IsInterface)
			{
				return null;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject child = new GameObject(name, false);
				child.isPlaceholder = true;
				child.placeholderDepth = depth;
				child.transform.SetParent(owner.transform, false);
				// Once alive, a part of the game's own is hidden until the game shows it (see
				// HideIfAwaited); engine parts (texts, images, layout groups) stay shown.
				child.hiddenWhenAwake = type.Assembly != EngineAssembly;
				Component part = child.AddComponent(type);
				HideIfAwaited(child);
				return part;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				ScriptableObject so = ScriptableObject.CreateBlankInstance(type);
				so.name = name;
				return so;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				{
					return null;
				}
				Object blank = (Object)Activator.CreateInstance(type, true);
				blank.name = name;
				return blank;
			}
			if (type.IsArray && type.GetArrayRank() == 1 && typeof(Object).IsAssignableFrom(type.GetElementType()))
			{
				return Array.CreateInstance(type.GetElementType(), 0);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(type.GetGenericArguments()[0]))
			{
				return Activator.CreateInstance(type);
			}
			return null;
		}
	}
}
