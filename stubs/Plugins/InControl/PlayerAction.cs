// Stand-in for InControl's PlayerAction: a named action with real default and current bindings, listening state, and no device to press it.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
	public class PlayerAction
	{
		readonly List<BindingSource> defaultBindings = new List<BindingSource>();
		readonly List<BindingSource> bindings = new List<BindingSource>();
		readonly ReadOnlyCollection<BindingSource> bindingsView;
		readonly PlayerActionSet owner;

		// Only device input writes these, and none arrives here, so every action stays at rest.
		float value;
		float lastValue;

		internal PlayerAction(string name, PlayerActionSet owner)
		{
			Name = name;
			this.owner = owner;
			bindingsView = bindings.AsReadOnly();
		}

		public string Name { get; private set; }

		public ReadOnlyCollection<BindingSource> Bindings
		{
			get { return bindingsView; }
		}

		public float Value
		{
			get { return value; }
		}

		internal float LastValue
		{
			get { return lastValue; }
		}

		public bool IsPressed
		{
			get { return value != 0f; }
		}

		public bool WasPressed
		{
			get { return value != 0f && lastValue == 0f; }
		}

		public bool WasReleased
		{
			get { return value == 0f && lastValue != 0f; }
		}

		public void AddDefaultBinding(params Key[] keys)
		{
			AddDefaultBinding(new KeyBindingSource(keys));
		}

		public void AddDefaultBinding(Mouse control)
		{
			AddDefaultBinding(new MouseBindingSource(control));
		}

		void AddDefaultBinding(BindingSource binding)
		{
			if (!defaultBindings.Contains(binding))
			{
				defaultBindings.Add(binding);
				AddBinding(binding);
			}
		}

		public bool AddBinding(BindingSource binding)
		{
			if (binding is null || bindings.Contains(binding))
			{
				return false;
			}
			bindings.Add(binding);
			return true;
		}

		public void ClearBindings()
		{
			bindings.Clear();
		}

		public void ResetBindings()
		{
			bindings.Clear();
			bindings.AddRange(defaultBindings);
		}

		// Listening waits for the next control pressed; none is pressed here, so it lasts until stopped.
		public void ListenForBinding()
		{
			owner.listeningAction = this;
		}

		public void StopListeningForBinding()
		{
			if (IsListeningForBinding)
			{
				owner.listeningAction = null;
			}
		}

		public bool IsListeningForBinding
		{
			get { return owner.listeningAction == this; }
		}
	}
}
