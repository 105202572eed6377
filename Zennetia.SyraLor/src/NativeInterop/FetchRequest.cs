using System;
using System.IO;
using System.Net;

namespace NativeInterop
{
	/// <summary>
	/// One URL waiting in the AsyncWebFetcher, with the callbacks told of its outcome. A
	/// successful response is saved to Filename when one is given.
	/// </summary>
	internal class FetchRequest
	{
		const int DefaultRetryDelayMilliseconds = 1000;

		readonly StatusChangedHandler errorCallback;
		readonly StatusChangedHandler successCallback;
		readonly EventFilter filter;
		readonly StatusChangedHandler statusHandler;

		public FetchRequest(string url, StatusChangedHandler errorCallback, StatusChangedHandler successCallback,
			EventFilter filter, StatusChangedHandler statusHandler, object stateObject, string filename)
		{
			URL = url;
			this.errorCallback = errorCallback;
			this.successCallback = successCallback;
			this.filter = filter;
			this.statusHandler = statusHandler;
			StateObject = stateObject;
			Filename = filename;
			RetryDelay = DefaultRetryDelayMilliseconds;
		}

		public string URL { get; private set; }

		public object StateObject { get; private set; }

		public string Filename { get; private set; }

		public int RetryCount { get; set; }

		/// <summary>
		/// Milliseconds to wait before a retry.
		/// </summary>
		public int RetryDelay { get; set; }

		/// <summary>
		/// The response of a successful fetch that was not saved to a file; the receiver disposes
		/// it.
		/// </summary>
		public HttpWebResponse Response { get; private set; }

		/// <summary>
		/// Asks the filter whether the request changed while it waited, so that it need not be
		/// fetched as it stood.
		/// </summary>
		public bool RequestDetailsChanged(FetchRequest request)
		{
			return filter != null && filter(request);
		}

		public void ThrowSuccessEvent(HttpWebResponse response)
		{
			if (!string.IsNullOrEmpty(Filename))
			{
				using (response)
				using (var source = response.GetResponseStream())
				using (var target = File.Create(Filename))
				{
					source.CopyTo(target);
				}
			}
			else
			{
				Response = response;
			}
			if (successCallback != null) successCallback(this, this);
		}

		public void ThrowErrorEvent(object sender, FetchRequest request)
		{
			if (errorCallback != null) errorCallback(sender, request);
		}

		public void ThrowDroppedEvent(object sender, FetchRequest request)
		{
			if (statusHandler != null) statusHandler(sender, request);
		}

		public void ThrowCompletionEvent(object sender, FetchRequest request)
		{
			if (statusHandler != null) statusHandler(sender, request);
		}
	}
}
