// Stand-in for the scene and prefab data that are not written: the placeholder rule (DESIGN.md, "The start", point 2) that gives blank placeholders to the still-null serialized fields of a placeholder's component.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;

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
		// each still-null serialized field declared on the game's classes gets a blank placeholder,
		// and so does each [SerializeField] part of a toolkit control (an InputField's Text).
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
			for (Type t = c.GetType(); t != null; t = t.BaseType)
			{
				bool engine = t.Assembly == EngineAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(f) || f.GetValue(c) != null || (engine && !f.IsDefined(typeof(SerializeField), false)))
					{
						continue;
					}
					// A list that the code fills itself is there all the same, empty, as the
					// engine's serializer leaves a list without data.
					object value = !engine && AssignedByCode(f) ? EmptyList(f.FieldType) : Make(f.FieldType, f.Name, owner);
					if (value != null)
					{
						f.SetValue(c, value);
					}
				}
			}
		}

		// A placeholder part that the game shows itself comes alive (Awake, OnEnable) and is then
		// left inactive, as a scene's panels sit there until the code shows them; what it
		// initialises in Awake is ready when the game calls into it.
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
		// after its call, maybe after a dup or after storing it in a local and loading it again) to a
		// concrete subclass of the asked type, the placeholder gets that subclass.
		internal static Type TypeTakenByCaller(Type asked)
		{
			StackFrame[] frames = new StackTrace(2, false).GetFrames();
			for (int i = 1; i < frames.Length && i < 6; i++)
			{
				MethodBase method = frames[i].GetMethod();
				MethodBase callee = frames[i - 1].GetMethod();
				int offset = frames[i].GetILOffset();
				if (method == null || callee == null || method.Module.Assembly == EngineAssembly || offset == StackFrame.OFFSET_UNKNOWN)
				{
					continue;
				}
				byte[] il = method.GetMethodBody()?.GetILAsByteArray();
				// The frame's offset is that of its statement: the call to the callee is found from there.
				int at = il == null ? -1 : AfterCallTo(method, il, offset, callee.Name);
				if (at < 0)
				{
					continue;
				}
				bool stored = false;
				if (at < il.Length && il[at] == 0x25)
				{
					at++;
				}
				else if (at + 1 < il.Length && il[at] >= 0x0A && il[at] <= 0x0D && il[at + 1] == il[at] - 4)
				{
					at += 2;
					stored = true;
				}
				else if (at + 3 < il.Length && il[at] == 0x13 && il[at + 2] == 0x11 && il[at + 1] == il[at + 3])
				{
					at += 4;
					stored = true;
				}
				// After a store and load of a local only a castclass counts: an isinst there is an
				// "is" test of what the variable holds.
				if (at + 4 >= il.Length || (il[at] != 0x74 && (il[at] != 0x75 || stored)))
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
			return asked;
		}

		// The offset just past the first call (call, callvirt) from offset on to a method of that
		// name, or -1.
		private static int AfterCallTo(MethodBase method, byte[] il, int offset, string name)
		{
			int at = offset;
			while (at >= 0 && at < il.Length)
			{
				short value = il[at] == 0xFE && at + 1 < il.Length ? (short)(0xFE00 | il[at + 1]) : il[at];
				OpCode code;
				if (!OpCodeTable().TryGetValue(value, out code))
				{
					return -1;
				}
				at += code.Size;
				if ((code == OpCodes.Call || code == OpCodes.Callvirt) && at + 4 <= il.Length)
				{
					try
					{
						MethodBase target = method.Module.ResolveMethod(BitConverter.ToInt32(il, at), method.DeclaringType?.GetGenericArguments(), method.IsGenericMethod ? method.GetGenericArguments() : null);
						if (target.Name == name)
						{
							return at + 4;
						}
					}
					catch (ArgumentException)
					{
					}
				}
				at += OperandSize(code, il, at);
			}
			return -1;
		}

		// A field that the game's code assigns somewhere holds what the code puts there, not scene
		// data, so it gets no placeholder. Found by reading the stfld operands of every method of
		// the field's assembly once.
		private static readonly Dictionary<Assembly, HashSet<FieldInfo>> assignedFields = new Dictionary<Assembly, HashSet<FieldInfo>>();
		private static readonly Dictionary<short, OpCode> opCodes = new Dictionary<short, OpCode>();

		private static bool AssignedByCode(FieldInfo field)
		{
			Assembly assembly = field.DeclaringType.Assembly;
			HashSet<FieldInfo> assigned;
			if (!assignedFields.TryGetValue(assembly, out assigned))
			{
				assigned = new HashSet<FieldInfo>();
				foreach (Type type in assembly.GetTypes())
				{
					foreach (MethodBase method in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						CollectStores(method, assigned);
					}
					foreach (MethodBase method in type.GetConstructors(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					{
						CollectStores(method, assigned);
					}
				}
				assignedFields[assembly] = assigned;
			}
			return assigned.Contains(Definition(field));
		}

		private static FieldInfo Definition(FieldInfo field)
		{
			Type declaring = field.DeclaringType;
			return declaring.IsGenericType && !declaring.IsGenericTypeDefinition
				? declaring.GetGenericTypeDefinition().GetField(field.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				: field;
		}

		private static void CollectStores(MethodBase method, HashSet<FieldInfo> assigned)
		{
			byte[] il = method.GetMethodBody()?.GetILAsByteArray();
			if (il == null)
			{
				return;
			}
			int at = 0;
			while (at < il.Length)
			{
				short value = il[at] == 0xFE && at + 1 < il.Length ? (short)(0xFE00 | il[at + 1]) : il[at];
				OpCode code;
				if (!OpCodeTable().TryGetValue(value, out code))
				{
					return;
				}
				at += code.Size;
				if (code == OpCodes.Stfld && at + 4 <= il.Length)
				{
					try
					{
						FieldInfo stored = method.Module.ResolveField(BitConverter.ToInt32(il, at), method.DeclaringType?.GetGenericArguments(), method.IsGenericMethod ? method.GetGenericArguments() : null);
						assigned.Add(Definition(stored));
					}
					catch (ArgumentException)
					{
					}
				}
				at += OperandSize(code, il, at);
			}
		}

		private static Dictionary<short, OpCode> OpCodeTable()
		{
			if (opCodes.Count == 0)
			{
				foreach (FieldInfo f in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					OpCode code = (OpCode)f.GetValue(null);
					opCodes[code.Value] = code;
				}
			}
			return opCodes;
		}

		private static int OperandSize(OpCode code, byte[] il, int at)
		{
			switch (code.OperandType)
			{
				case OperandType.InlineNone:
					return 0;
				case OperandType.ShortInlineBrTarget:
				case OperandType.ShortInlineI:
				case OperandType.ShortInlineVar:
					return 1;
				case OperandType.InlineVar:
					return 2;
				case OperandType.InlineI8:
				case OperandType.InlineR:
					return 8;
				case OperandType.InlineSwitch:
					return 4 + 4 * BitConverter.ToInt32(il, at);
				default:
					return 4;
			}
		}

		// The prefab data that is not written would hold the component that the prefab is named
		// after: a concrete subclass of the asked type whose name is a run of the words of the
		// placeholder's name (housePrefab carries a House, baseBuilding a Base, railDepot a Depot),
		// the longest run first; null when none is.
		private static readonly Dictionary<(string, Type), Type> namedSubclasses = new Dictionary<(string, Type), Type>();

		internal static Type TypeNamedBy(string name, Type asked)
		{
			name = name.Replace("(Clone)", "").Trim();
			Type result;
			if (namedSubclasses.TryGetValue((name, asked), out result))
			{
				return result;
			}
			string[] words = Regex.Matches(name, "[A-Z]?[a-z0-9]+|[A-Z]+(?![a-z])").Select(m => char.ToUpperInvariant(m.Value[0]) + m.Value.Substring(1)).ToArray();
			for (int length = words.Length; length > 0 && result == null; length--)
			{
				for (int start = 0; start + length <= words.Length && result == null; start++)
				{
					Type named = ComponentNamed(string.Concat(words.Skip(start).Take(length)));
					if (named != null && named != asked && asked.IsAssignableFrom(named))
					{
						result = named;
					}
				}
			}
			namedSubclasses[(name, asked)] = result;
			return result;
		}

		// The concrete component class of that name in the loaded assemblies, if there is one.
		internal static Type ComponentNamed(string name)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(name, false);
				if (type != null && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
				{
					return type;
				}
			}
			return null;
		}

		// A list of a scene's parts (components) holds a few blank parts, as the code may index the
		// first of them (four cursor icons); lists of prefabs and art stay empty.
		private const int PartsInList = 4;

		private static List<object> Parts(Type element, string name, GameObject owner)
		{
			List<object> parts = new List<object>();
			if (typeof(Component).IsAssignableFrom(element) && !element.IsAbstract && !element.IsInterface)
			{
				for (int i = 0; i < PartsInList; i++)
				{
					parts.Add(Make(element, name + " " + i, owner));
				}
			}
			return parts;
		}

		// An empty list or array of engine objects; null for any other type.
		private static object EmptyList(Type type)
		{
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

		// A blank placeholder part below the owner, one level deeper.
		internal static GameObject Part(GameObject owner, string name, bool asset)
		{
			GameObject child = new GameObject(name, asset);
			child.isPlaceholder = true;
			child.placeholderDepth = owner.placeholderDepth + 1;
			child.transform.SetParent(owner.transform, false);
			return child;
		}

		// GameObject: a component-less prefab placeholder. Concrete component: a live child carrying it.
		// Other concrete engine object (Material, Sprite, ...): a blank one. List or array of those:
		// a few blank parts for components, else empty.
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
				GameObject child = Part(owner, name, false);
				// Once alive, a part that the game shows itself (it has a Show()) is hidden until
				// the game shows it (see HideIfAwaited); other parts stay shown.
				child.hiddenWhenAwake = type.GetMethod("Show", Type.EmptyTypes) != null;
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
				List<object> parts = Parts(type.GetElementType(), name, owner);
				Array array = Array.CreateInstance(type.GetElementType(), parts.Count);
				for (int i = 0; i < parts.Count; i++)
				{
					array.SetValue(parts[i], i);
				}
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(type.GetGenericArguments()[0]))
			{
				System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(type);
				foreach (object part in Parts(type.GetGenericArguments()[0], name, owner))
				{
					list.Add(part);
				}
				return list;
			}
			return null;
		}
	}
}
