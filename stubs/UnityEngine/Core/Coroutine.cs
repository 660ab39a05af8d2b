// Stand-in for the engine's coroutine types: Coroutine (a running routine, stepped by EngineLoop) and YieldInstruction.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait
		{
			NextFrame,
			Routine
		}

		internal readonly MonoBehaviour owner;
		internal readonly string methodName;
		// The running enumerator on top; a yielded IEnumerator is pushed and runs to its end first.
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal Wait wait;
		internal Coroutine awaited;
		internal int lastStepFrame = -1;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.methodName = methodName;
			stack.Push(routine);
		}
	}
}
