// Stand-in for FullSerializer's fsObjectProcessor: a hook that an fsSerializer runs around the types it can process.
using System;

namespace FullSerializer
{
	public abstract class fsObjectProcessor
	{
		public abstract bool CanProcess(Type type);

		/// <summary>Called with the parsed data before it is read into an object of storageType; it may edit or replace it.</summary>
		public virtual void OnBeforeDeserialize(Type storageType, ref fsData data)
		{
		}
	}
}
