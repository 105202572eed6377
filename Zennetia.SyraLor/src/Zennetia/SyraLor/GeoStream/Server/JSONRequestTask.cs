using System;
using System.Web;
using Zennetia.SyraLor.Diagnostics;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// A JSON-RPC call waiting in the worker pool: the job runs the call in the request's HTTP
	/// context, and a failure is handed to onFail.
	/// </summary>
	internal class JSONRequestTask : WorkerPoolTask
	{
		private static readonly TimeSpan MaxQueueTime = TimeSpan.FromSeconds(60);
		private readonly string _description;
		private readonly string _requestKey;
		private readonly HttpContext _context;
		private readonly Action _job;
		private readonly Action<string> _onFail;

		internal JSONRequestTask(string description, HttpContext context, ILogger logger, Action job, Action<string> onFail)
			: base(WorkerPoolType.WaitIntensive, logger, MaxQueueTime)
		{
			_description = description;
			_context = context;
			_job = job;
			_onFail = onFail;
			_requestKey = string.Format("JSONRequest_{0}", Guid.NewGuid());
		}

		public override string RequestKey
		{
			get { return _requestKey; }
		}

		public override void DoJob()
		{
			var previous = HttpContext.Current;
			HttpContext.Current = _context;
			try
			{
				_job();
			}
			finally
			{
				HttpContext.Current = previous;
			}
		}

		public override void Fail(string message)
		{
			base.Fail(string.Format("{0}: {1}", _description, message));
			_onFail(message);
		}

		public override string ToString()
		{
			return _description;
		}
	}
}
