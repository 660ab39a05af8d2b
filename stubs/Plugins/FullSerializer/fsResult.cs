// Stand-in for FullSerializer's fsResult: success or failure of a (de)serialization step, with its messages.
using System.Collections.Generic;

namespace FullSerializer
{
	public struct fsResult
	{
		// default(fsResult) is a success with no messages.
		private bool _failed;
		private List<string> _messages;

		public static readonly fsResult Success = new fsResult();

		public static fsResult Warn(string warning)
		{
			fsResult result = new fsResult();
			result._messages = new List<string> { warning };
			return result;
		}

		public static fsResult Fail(string errorMessage)
		{
			fsResult result = new fsResult();
			result._failed = true;
			result._messages = new List<string> { errorMessage };
			return result;
		}

		public bool Failed { get { return _failed; } }

		public bool Succeeded { get { return !_failed; } }

		public string FormattedMessages
		{
			get { return _messages == null ? "" : string.Join(",\n", _messages); }
		}

		/// <summary>Failed when either side failed; the messages of both are kept, in order.</summary>
		public static fsResult operator +(fsResult a, fsResult b)
		{
			fsResult merged = new fsResult();
			merged._failed = a._failed || b._failed;
			if (a._messages != null || b._messages != null)
			{
				merged._messages = new List<string>();
				if (a._messages != null) merged._messages.AddRange(a._messages);
				if (b._messages != null) merged._messages.AddRange(b._messages);
			}
			return merged;
		}
	}
}
