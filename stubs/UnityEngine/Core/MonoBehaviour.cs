// Stand-in for the engine's MonoBehaviour: the base of game scripts, with coroutines and delayed Invoke run by EngineLoop.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineLoop.StartCoroutine(this, routine, null);
		}

		// Starts the IEnumerator-returning method of that name (private ones too); StopCoroutine(name) stops it.
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = EngineLoop.FindMessage(GetType(), methodName);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine;
			try
			{
				routine = (IEnumerator)m.Invoke(this, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
			return EngineLoop.StartCoroutine(this, routine, methodName);
		}

		// Stops the coroutines of this script that were started by that method name.
		public void StopCoroutine(string methodName)
		{
			EngineLoop.StopCoroutines(this, methodName);
		}

		// Calls the method of that name (private ones too) once time seconds of game time have passed.
		public void Invoke(string methodName, float time)
		{
			EngineLoop.ScheduleInvoke(this, methodName, time);
		}
	}
}
