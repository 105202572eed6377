/*
 * Downloads URLs on a pool of background worker threads and reports each outcome through callbacks
 * on a FetchRequest. EnqueueRequest pushes new requests onto the front of a shared linked list and
 * records them in a URL-keyed dictionary, so the newest request runs first and a URL already
 * waiting or in flight is not added twice. Workers block on a manual-reset event, take from the
 * front under the sync lock, fetch through the GeoStreamClient and raise success, error or
 * completion events. Failed requests may be put back at the end of the list by a timer, and
 * lowering ThreadCount or disposing wakes the workers so that surplus ones exit.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Timers;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Repositories;

using Exception = System.Exception;

namespace NativeInterop
{
	class AsyncWebFetcher: IDisposable
	{
		/// <summary>
		/// Target number of workers; ThreadCount and Dispose5 change it, and workers compare it
		/// with cmNumThreadsTotal to decide whether to exit.
		/// </summary>
		int cmNumThreads;
		/// <summary>
		/// Number of worker threads currently running, raised when a worker starts and lowered when
		/// it exits, always under sync.
		/// </summary>
		int cmNumThreadsTotal;
		int cmRetryDelay;
		int cmMaxQueueLength = int.MaxValue;
		GeoStreamClient httpInterface;
		bool isCaching;
		readonly object sync = new object();
		/// <summary>
		/// Holds every URL from enqueue until it finishes, fails for good or is dropped, including
		/// while it is being fetched or waiting on a retry timer; this is what makes a duplicate
		/// enqueue a no-op.
		/// </summary>
		Dictionary<string, FetchRequest> m_dictRequestsWaiting = new Dictionary<string, FetchRequest>();
		/// <summary>
		/// Pending requests with the newest at the front; workers take from the front, overflow is
		/// trimmed from the back, and retries are appended at the back.
		/// </summary>
		LinkedList<FetchRequest> m_queueRequests = new LinkedList<FetchRequest>();

		/// <summary>
		/// Manual-reset, so one Set wakes every waiting worker; it stays signalled until a worker
		/// finds the queue empty and resets it.
		/// </summary>
		ManualResetEvent thereIsAtLeastOneRequestInMemoryToProcess = new ManualResetEvent(false);
		ManualResetEvent threadShouldRun = new ManualResetEvent(false);
		bool m_cbDisposed;
		const int cmMaxRetries = 3;

		public AsyncWebFetcher(GeoStreamClient clHTTPInterface, int iThreads, bool bCaching) : this(clHTTPInterface, iThreads, 0, bCaching) {}


		public AsyncWebFetcher(GeoStreamClient pHTTPInterface, int iThreads, int iRetryDelay, bool bCaching)
		{
			ThreadCount = iThreads;
			cmRetryDelay = iRetryDelay;
			httpInterface = pHTTPInterface;
			isCaching = bCaching;
		}
		public int ThreadCount
		{
			get
			{
				return cmNumThreads;
			}
			set
			{
				// Only the difference matters: raising the count from 2 to 5 starts 3 new threads,
				// while lowering it just signals the event so that woken workers see
				// cmNumThreadsTotal above the target and exit one by one.
				int dif = value - cmNumThreads;
				cmNumThreads = value;

				if (dif > 0)
				{
					// add threads
					for (int i = 0; i < dif; i++)
					{
						Thread thr = GBThread.CreateThread(new ThreadStart(workerThread), Repository.CurrentThreadRepository, "Async Web Fetcher Thread", ThreadPriority.BelowNormal);
						thr.Start();
					}
				}
				else
				{
					// remove threads
					thereIsAtLeastOneRequestInMemoryToProcess.Set(); //Tell some threads to die.
				}
			}
		}
		public int MaxQueueLength
		{
			get { return cmMaxQueueLength; }
			set { cmMaxQueueLength = value; }
		}
		public void Request(string URL, StatusChangedHandler IfErrorCallback, StatusChangedHandler IfSuccessCallback, Object stateObject, string strFilename)
		{
			// Supplies a filter that always returns false and a handler that does nothing, for
			// callers that only need the error and success callbacks.
			EventFilter filter = delegate(FetchRequest request) { return false; };
			StatusChangedHandler handler = delegate(object sender, FetchRequest request) { };
			EnqueueRequest(URL, IfErrorCallback, IfSuccessCallback, filter, handler, stateObject, strFilename);
		}
		public void EnqueueRequest(string URL, StatusChangedHandler IfErrorCallback, StatusChangedHandler IfSuccessCallback, EventFilter pFilter, StatusChangedHandler pHandler, Object stateObject, string strFilename)
		{
			lock (sync)
			{
				// If URL is already in queue, don't add it again...
				if (m_dictRequestsWaiting.ContainsKey(URL))
					return;

				FetchRequest newRequest = new FetchRequest(URL, IfErrorCallback, IfSuccessCallback, pFilter, pHandler, stateObject, strFilename);
				m_dictRequestsWaiting[URL] = newRequest;
				m_queueRequests.AddFirst(newRequest);

				// If the queue is full, drop the oldest request.
				while (m_queueRequests.Count > MaxQueueLength)
				{
					FetchRequest scrapOldRequest = m_queueRequests.Last.Value;
					m_queueRequests.RemoveLast();
					m_dictRequestsWaiting.Remove(scrapOldRequest.URL);
					scrapOldRequest.ThrowDroppedEvent(this, scrapOldRequest);
				}

				thereIsAtLeastOneRequestInMemoryToProcess.Set();
			}
		}
		void workerThread()
		{
			///////////////////////////////////////////////////////
			// if (run > num threads) break;
			// if (queue has something in it) get it

			// if (something found) try getting URL
			// if (response OK) (OnSuccess)
			// if (error) (onError)
			///////////////////////////////////////////////////////
			lock (sync)
			{
				// Counted before the loop, so a later ThreadCount decrease is compared against the
				// threads that are actually live.
				cmNumThreadsTotal++;
			}


			while (true)
			{
				thereIsAtLeastOneRequestInMemoryToProcess.WaitOne();

				FetchRequest asyncRequest;

				// if there is a request, get it
				lock (sync)
				{
					// Checked before the queue, so surplus threads exit even while work is
					// pending; each exit lowers the total, and exits stop once the total equals
					// the target.
					if (cmNumThreadsTotal > cmNumThreads)
					{
						// we have too many threads, kill this one
						cmNumThreadsTotal--;
						break;
					}
					else if (m_queueRequests.Count == 0)
					{
						// nothing to process, go back to waiting
						thereIsAtLeastOneRequestInMemoryToProcess.Reset();
						continue;
					}

					// there are requests, get a reqest
					asyncRequest = m_queueRequests.First.Value;
					m_queueRequests.RemoveFirst();
				}

				// process request
				try
				{
					// When this returns true, no fetch is made and control falls through to the
					// completion step.
					if (asyncRequest.RequestDetailsChanged(asyncRequest))
					{
						LogDetails("Request details changed, updating and resending {0}", asyncRequest.URL);
					}
					else
					{
						LogDetails("Requesting {0}", asyncRequest.URL);
						HttpWebResponse webresponse = httpInterface.OpenResponse(asyncRequest.URL, isCaching);
						LogDetails("Got {0}", asyncRequest.URL);

						lock (sync)
						{
							// Raised under sync so that success callbacks never run alongside
							// queue changes made by other workers.
							asyncRequest.ThrowSuccessEvent(webresponse);
						}
					}
				}
				// there was an error
				catch (WebException ex)
				{
					lock (sync)
					{
						LogDetails("Error requesting {0} - {1}", asyncRequest.URL, ex.Message);

						HttpWebResponse httpResponse = (HttpWebResponse) ex.Response;
						// A missing response or a status that StatusCodeClassifier puts in Level5
						// is retried; any other status ends the request, and only 400 Bad Request
						// raises the error event.
						if (httpResponse == null || StatusCodeClassifier.Classify(httpResponse.StatusCode) == PriorityLevel.Level5)
							RetryRequest(asyncRequest);
						else
						{
							if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
								asyncRequest.ThrowErrorEvent(this, asyncRequest);
							m_dictRequestsWaiting.Remove(asyncRequest.URL);
						}

						if (httpResponse != null)
							httpResponse.Close();

						// Skips the completion step; a URL awaiting retry stays in the
						// waiting dictionary.
						continue;
					}
				}
				// end of error handling

				try
				{
					lock (sync)
					{
						// Removed before the completion event, so a callback that enqueues the
						// same URL again is accepted.
						m_dictRequestsWaiting.Remove(asyncRequest.URL);
					}

					// Report that the request has been completed
					asyncRequest.ThrowCompletionEvent(this, asyncRequest);
				}
				// and if the finishcallback fails, there's nothing we can do.
				catch (Exception ex)
				{
					LogDetails("{0}", ex.ToString());
				}
			}
		}

		/// <summary>
		/// Called with sync held. A request is put back at most cmMaxRetries times: RetryCount goes
		/// 1, 2, 3, and the fourth failure takes the give-up branch, which frees the URL for future
		/// enqueues.
		/// </summary>
		private void RetryRequest(FetchRequest cpRequest)
		{
			if (cpRequest.RetryCount < AsyncWebFetcher.cmMaxRetries)
			{
				cpRequest.RetryCount++;

				LogDetails("Retrying {0} in {1}ms - retry {2} of {3}", cpRequest.URL, cpRequest.RetryDelay, cpRequest.RetryCount, AsyncWebFetcher.cmMaxRetries);
				// Each retry gets its own timer; the Elapsed handler stops it so it fires once,
				// then appends the request at the back, behind every newer request, and wakes the
				// workers.
				System.Timers.Timer positionTimer = new System.Timers.Timer(cpRequest.RetryDelay);
				positionTimer.Elapsed += delegate(object sender, ElapsedEventArgs e)
				{
					lock (sync)
					{
						m_queueRequests.AddLast(cpRequest);
						positionTimer.Stop();
						thereIsAtLeastOneRequestInMemoryToProcess.Set();
					}
				};

				positionTimer.Start();
			}
			else
			{
				LogDetails("Giving up on request {0}", cpRequest.URL);
				m_dictRequestsWaiting.Remove(cpRequest.URL);
			}
		}
		void LogDetails(string message, params object[] p)
		{
		}
		#region IDisposable Members

		public void Dispose()
		{
			Dispose5(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose5(bool sayDispose)
		{
			// Repeat calls do nothing.
			if (m_cbDisposed)
				return;
			if (sayDispose)
			{
				lock (sync)
				{
					m_queueRequests.Clear();
					// Setting the target to 0 and signalling wakes every worker, and each one sees
					// the total above the target and exits.
					cmNumThreads = 0;
					thereIsAtLeastOneRequestInMemoryToProcess.Set();
				}
			}
			m_cbDisposed = true;
		}
		#endregion
	}
}
