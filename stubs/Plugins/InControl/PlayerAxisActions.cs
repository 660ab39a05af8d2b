// Stand-in for InControl's PlayerOneAxisAction and PlayerTwoAxisAction: axes computed from their actions' values.
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// Values are computed from the actions each time they are read, while InControl updates its
	/// axis actions with the set every frame and applies dead zones.
	/// </summary>
	public class PlayerOneAxisAction
	{
		readonly PlayerAction negativeAction;
		readonly PlayerAction positiveAction;

		internal PlayerOneAxisAction(PlayerAction negativeAction, PlayerAction positiveAction)
		{
			this.negativeAction = negativeAction;
			this.positiveAction = positiveAction;
		}

		public float Value
		{
			get { return positiveAction.Value - negativeAction.Value; }
		}

		public bool HasChanged
		{
			get { return Value != positiveAction.LastValue - negativeAction.LastValue; }
		}
	}

	public class PlayerTwoAxisAction
	{
		readonly PlayerAction negativeXAction;
		readonly PlayerAction positiveXAction;
		readonly PlayerAction negativeYAction;
		readonly PlayerAction positiveYAction;

		internal PlayerTwoAxisAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
		{
			this.negativeXAction = negativeXAction;
			this.positiveXAction = positiveXAction;
			this.negativeYAction = negativeYAction;
			this.positiveYAction = positiveYAction;
		}

		public Vector2 Value
		{
			get { return new Vector2(positiveXAction.Value - negativeXAction.Value, positiveYAction.Value - negativeYAction.Value); }
		}
	}
}
