/*
 * Gives a parent logger's entries a request id and a request string, and fills in each only where
 * the entry lacks it. The delegate is called once, and an incoming entry for the request is
 * written at construction. Entries reach the parent only while the state equals the enum's default
 * value.
 */
using Zennetia.SyraLor.Diagnostics;

namespace NativeInterop
{
	/// <summary>
	/// Implementation of ILogger which annotates each 
	/// entry with a request id and request string
	/// </summary>
	internal class RequestLogger : AbstractLogger
	{
		private ILogger _parent;
		private string _requestId;
		private string _requestString;
		private RequestLoggerState _state;

		internal RequestLogger(string requestId, RequestStringDelegate req, RequestLoggerState initialState, ILogger parent)
		{
			_parent = parent;
			_requestId = requestId;
			_requestString = req();
			// _state must be set before Incoming, because that call goes through WriteEntry, which
			// reads it.
			_state = initialState;
			Incoming(_requestString);
		}

		public override void WriteEntry(LogEntry entry)
		{
			// An error entry seen in the Backward state switches the logger to Forward before the
			// state is checked.
			if (_state == RequestLoggerState.Backward && (entry.LogType & LogType.Error) != 0)
				_state = RequestLoggerState.Forward;

			if (_state == default(RequestLoggerState))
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
