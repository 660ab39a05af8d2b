// Stand-in for the engine's Space and HideFlags enums.
using System;

namespace UnityEngine
{
	public enum Space
	{
		World,
		Self
	}

	[Flags]
	public enum HideFlags
	{
		HideInHierarchy = 1
	}
}
