// Stand-in for InControl's PlayerActionSet: owns its actions and axes, listens for one binding at a time, and saves/loads bindings as text.
using System;
using System.Collections.Generic;
using System.Text;

namespace InControl
{
	public class PlayerActionSet
	{
		readonly List<PlayerAction> actions = new List<PlayerAction>();
		internal PlayerAction listeningAction;

		public PlayerActionSet()
		{
			ListenOptions = new BindingListenOptions();
		}

		public BindingListenOptions ListenOptions { get; set; }

		public bool IsListeningForBinding
		{
			get { return listeningAction != null; }
		}

		public PlayerAction CreatePlayerAction(string name)
		{
			foreach (PlayerAction existing in actions)
			{
				if (existing.Name == name)
				{
					throw new InvalidOperationException("An action named '" + name + "' already exists in this action set.");
				}
			}
			PlayerAction action = new PlayerAction(name, this);
			actions.Add(action);
			return action;
		}

		public PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction)
		{
			return new PlayerOneAxisAction(negativeAction, positiveAction);
		}

		public PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
		{
			return new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
		}

		public void Reset()
		{
			foreach (PlayerAction action in actions)
			{
				action.ResetBindings();
			}
		}

		// The set no longer listens; no device updates it here, so nothing else stops.
		public void Destroy()
		{
			listeningAction = null;
		}

		// One line per action: its name, then each binding (e.g. "Key:Control+S", "Mouse:LeftButton"), tab-separated.
		public string Save()
		{
			StringBuilder text = new StringBuilder();
			foreach (PlayerAction action in actions)
			{
				text.Append(action.Name);
				foreach (BindingSource binding in action.Bindings)
				{
					text.Append('\t').Append(binding.SaveToken);
				}
				text.Append('\n');
			}
			return text.ToString();
		}

		// Actions named in the data get exactly the saved bindings; others keep theirs.
		public void Load(string data)
		{
			if (string.IsNullOrEmpty(data))
			{
				return;
			}
			foreach (string line in data.Split('\n'))
			{
				string[] fields = line.TrimEnd('\r').Split('\t');
				PlayerAction action = actions.Find(a => a.Name == fields[0]);
				if (action == null)
				{
					continue;
				}
				action.ClearBindings();
				for (int i = 1; i < fields.Length; i++)
				{
					action.AddBinding(BindingSource.FromSaveToken(fields[i]));
				}
			}
		}
	}
}
