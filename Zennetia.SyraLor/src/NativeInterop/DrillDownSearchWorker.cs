using System;
using System.Collections.Generic;
using System.Threading;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Repositories;


namespace NativeInterop
{
	/// <summary>
	/// This class manages asynchronous searches using a resolver thread.
	/// </summary>
	/// <typeparam name="Result">Type of search results</typeparam>
	internal class DrillDownSearchWorker<Result> where Result : IComparable
	{
		/// <summary>
		/// This value is passed as the level argument to every drilldown call.
		/// </summary>
		public int Level;

		/// <summary>
		/// Represents a search method which adds to a results list, and returns a flag indicating whether to continue searching.
		/// </summary>
		public delegate SearchResult SearchHandler(string searchString, List<Result> results, int level);

		// The thread that performs the searching and filtering
		private readonly Thread searchThread;
		// The async search that the next search will be applied to
		public AsyncSearch<Result> currentSearch;
		// An empty search to indicate that the thread is blank
		public readonly AsyncSearch<Result> idleSearch = new AsyncSearch<Result>();
		// The delegate that reprsents the search
		private readonly SearchHandler drilldown;
		// The geocoder that owns the thread
		private readonly DrillDownGeoCoder geocoder;
		public readonly AsyncSearch<Result> spareSearch = new AsyncSearch<Result>();
		// The last search string worked on, used as and id
		public string currentSearchString = string.Empty;
		// Flags whether to move onto the next search or continue working on the current one
		public readonly AutoResetEvent workAvailableEvent = new AutoResetEvent(false);
		// Flags whether we've finished searching
		public readonly ManualResetEvent idleEvent = new ManualResetEvent(false);
		// Mutex around replacing the next goto search field
		public readonly object syncLock = new object();
		public readonly GeocodingCancellation searchState = new GeocodingCancellation();

		public DrillDownSearchWorker(DrillDownGeoCoder geocoder, SearchHandler drilldown)
		{
			this.drilldown = drilldown;
			currentSearch = idleSearch;
			this.geocoder = geocoder;
			
			// The thread is only created here. It runs once Start is called.
			searchThread = GBThread.CreateThread(RunSearchLoop, Repository.CurrentThreadRepository, "Drilldown Geocoder " + typeof(Result).Name + " Search Thread", ThreadPriority.Normal);
		}

		public void Start()
		{
			searchThread.Start();
		}

		void RunSearchLoop()
		{
			var lastSearchString = string.Empty;
			while (geocoder.disposed)
			{
				if (currentSearch != idleSearch)
				{
					var handle = (ManualResetEvent)currentSearch.AsyncWaitHandle;
					// If the search string has not changed since the last run, the worker drops
					// back to idle. Otherwise it signals itself to run again. Either way, the
					// waiter on the old handle is released.
					if (lastSearchString == currentSearchString)
					{
						lock (syncLock)
						{
							currentSearch = idleSearch;
						}
					}
					else
					{
						workAvailableEvent.Set();
					}
					handle.Set();
				}

				// idleEvent stays set while the thread waits for work and is reset as soon as it
				// wakes.
				idleEvent.Set();

				workAvailableEvent.WaitOne();
				idleEvent.Reset();
				if (geocoder.Disposing)
					break;

				if (currentSearch != idleSearch)
				{
					// Each run gets a new list, so results from an earlier run are not mixed in.
					currentSearch.ResultsFound = new List<Result>();

					if (currentSearch != idleSearch)
					{
						lastSearchString = currentSearchString;
						currentSearch.IsCompleted = false;
						var result = drilldown(currentSearchString, currentSearch.ResultsFound, Level);
						currentSearch.Result = result;

						// Don't waste time filtering if the search term has changed
						if (currentSearchString != lastSearchString)
						{
							workAvailableEvent.Set();
						}

						// Not cancelling
						if (result != SearchResult.SearchCancelled)
						{
							result = SearchResult.FilteringComplete;

							// Only sort if valid results
							if (currentSearch == idleSearch)
								continue;
								
							// The sort order comes from Result's IComparable implementation.
							currentSearch.ResultsFound.Sort();
						}

						if ((result != SearchResult.SearchCancelled &&
								(currentSearch == idleSearch || currentSearch.IsCompleted)) ||
						    result != SearchResult.FilteringComplete ||
						    currentSearch.IsCompleted)
						{
							continue;
						}
						
						MarkCompleted();

						// Only callback if valid search and it is still the current search.
						if (currentSearch == idleSearch || currentSearchString != lastSearchString)
							continue;
						
						((ManualResetEvent) currentSearch.AsyncWaitHandle).Set();
						// The callback is read once into a local, and the same value is both
						// checked for null and invoked.
						var callback = currentSearch.AsyncCallback;
						if (callback != null)
							callback(currentSearch);
					}
				}
			}
		}

		public void MarkCompleted()
		{
			if (currentSearch != idleSearch)
				currentSearch.IsCompleted = true;
		}

		public void WaitForCompletion(TimeSpan timeout)
		{
			// This waits for the thread to exit, not for a single search to finish. The timeout is
			// truncated to whole milliseconds.
			searchThread.Join((int) timeout.TotalMilliseconds);
		}
	}
}
