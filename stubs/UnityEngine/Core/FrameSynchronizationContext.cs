// Stand-in for the engine's main-thread synchronization context: work posted from awaits runs on the frame loop, once a frame after Update.
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	internal sealed class FrameSynchronizationContext : SynchronizationContext
	{
		private readonly Queue<KeyValuePair<SendOrPostCallback, object>> posted = new Queue<KeyValuePair<SendOrPostCallback, object>>();

		public override void Post(SendOrPostCallback callback, object state)
		{
			lock (posted)
			{
				posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(callback, state));
			}
		}

		public override void Send(SendOrPostCallback callback, object state)
		{
			callback(state);
		}

		// Runs what was posted before this call; what those post in turn waits for the next frame.
		internal void RunPosted()
		{
			int count;
			lock (posted)
			{
				count = posted.Count;
			}
			for (int i = 0; i < count; i++)
			{
				KeyValuePair<SendOrPostCallback, object> work;
				lock (posted)
				{
					work = posted.Dequeue();
				}
				try
				{
					work.Key(work.Value);
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
