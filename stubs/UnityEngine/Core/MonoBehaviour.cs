// Stand-in for the engine's MonoBehaviour: the base of game scripts, with coroutines run by EngineLoop.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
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
	}
}
