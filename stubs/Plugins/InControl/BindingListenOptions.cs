// Stand-in for InControl's BindingListenOptions: what a set does when listening finds a new binding (held; no control is ever found here).
using System;

namespace InControl
{
	public class BindingListenOptions
	{
		public Action<PlayerAction, BindingSource> OnBindingAdded;
	}
}
