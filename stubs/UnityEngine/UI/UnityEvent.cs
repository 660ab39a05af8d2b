// Stand-in for the engine's UnityEvent and UnityAction: listeners kept in order and called on Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	/// <summary>
	/// No AddListener here, so Invoke calls nothing; Unity's UnityEvent offers AddListener.
	/// </summary>
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	[System.Serializable]
	public class UnityEvent
	{
		private readonly List<UnityAction> listeners = new List<UnityAction>();

		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToArray())
			{
				call();
			}
		}
	}

	[System.Serializable]
	public class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			listeners.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in listeners.ToArray())
			{
				call(arg0);
			}
		}
	}
}
