// Stand-in for the engine's ScriptableObject: a data object made by CreateInstance, which gets Awake and OnEnable.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateBlankInstance(typeof(T));
		}

		internal static ScriptableObject CreateBlankInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)EngineLoop.CreateBlank(type);
			EngineLoop.Send(so, "Awake");
			EngineLoop.Send(so, "OnEnable");
			return so;
		}
	}
}
