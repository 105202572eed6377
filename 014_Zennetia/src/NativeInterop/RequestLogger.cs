using Zennetia.SyraLor.Diagnostics;

namespace NativeInterop
{
	/// <summary>
	/// Implementation of ILogger which annotates each 
	/// entry with a request id and request string
	/// </summary>
	internal class RequestLogger2 : AbstractLogger
	{
		private ILogger _parent;
		private string _requestId;
		private string _requestString;
		private Direction2 _state;

		internal RequestLogger2(string requestId, RequestStringDelegate req, Direction2 initialState, ILogger parent)
		{
			_parent = parent;
			_requestId = requestId;
			// req is called only once, here, so the request string is fixed when this logger is
			// made.
			_requestString = req();
			_state = initialState;
			// Goes through WriteEntry, so it is subject to the same state check as any other
			// entry.
			Incoming(_requestString);
		}

		public override void WriteEntry(LogEntry entry)
		{
			// In Backward state entries are held back until the first entry with an Error bit, and
			// from then on everything passes.
			if (_state == Direction2.Backward && (entry.LogType & LogType.Error) != 0)
				_state = Direction2.Forward;

			// Only existing ids and strings are kept, so the innermost request logger wins.
			if (_state == default(Direction2))
			{
				if (entry.RequestId == null)
					entry.RequestId = this._requestId;
				if (entry.RequestString == null)
					entry.RequestString = this._requestString;
				_parent.WriteEntry(entry);
			}
		}
	}
}
