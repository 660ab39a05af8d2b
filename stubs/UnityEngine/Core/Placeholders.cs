// Stand-in for the scene and prefab data that are not written: the placeholder rule (DESIGN.md, "The start", point 2) that gives blank placeholders to the still-null serialized fields of a placeholder's component.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Placeholders
	{
		// A placeholder made at this depth gets no further placeholders, so cycles end.
		private const int MaxDepth = 3;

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
				return child.AddComponent(type);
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
