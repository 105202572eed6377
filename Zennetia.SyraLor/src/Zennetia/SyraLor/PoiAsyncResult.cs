using System;
using System.Collections.Generic;
using System.Threading;

using NativeInterop;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// The result but also the queue for a fast poi query.
	/// </summary>
	public class PoiAsyncResult : IAsyncResult
	{
		private AsyncCallback originalCallback;
		private object originalState;
		/// <summary>
		/// Auto-reset, so each Set releases one WaitOne; TakeResults sets it again once finished or
		/// cancelled so later callers do not block.
		/// </summary>
		private AutoResetEvent waitHandle;
		private bool completed;

		private BoundingBox searchBBox;
		private PoiType[] desiredTypes;
		private string nameToFind;

		/// <summary>
		/// Cleared by Cancel from another thread; the query thread and the enqueue path poll it and
		/// stop early.
		/// </summary>
		private bool continueTicking;

		private Thread queryThread;
		private Repository creatingThreadRepository;

		private Poi[] pendingResults;
		private object resultsLockObject;

		internal PoiAsyncResult(AsyncCallback callback, object state)
		{
			this.originalCallback = callback;
			this.originalState = state;
			this.waitHandle = new AutoResetEvent(false);
			this.completed = false;
		}

		/// <summary>
		/// A user-defined object that qualifies or contains information about an asynchronous operation.
		/// </summary>
		public object AsyncState
		{
			get { return originalState; }
		}

		/// <summary>
		///  Gets a WaitHandle that is used to wait for an asynchronous operation to complete. 
		/// </summary>
		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get { return waitHandle; }
		}

		/// <summary>
		/// Gets a value indicating whether the asynchronous operation completed synchronously. 
		/// </summary>
		public bool CompletedSynchronously
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether the asynchronous operation has completed. 
		/// </summary>
		public bool IsCompleted
		{
			get { return completed; }
		}

		/// <summary>
		/// Records the search, then starts the background query thread; the thread reads these
		/// fields, so they must be set before Start is called on it.
		/// </summary>
		internal void Start(BoundingBox bBox, PoiType[] types, string findName)
		{
			this.searchBBox = bBox;
			this.desiredTypes = types;
			this.nameToFind = findName;

			continueTicking = true;
			pendingResults = null;
			resultsLockObject = new object();

			// Captured on the caller's thread so the query thread can adopt the same repository.
			this.creatingThreadRepository = Repository.CurrentThreadRepository;

			queryThread = GBThread.CreateThread(new ThreadStart(QueryThread),
				Repository.CurrentThreadRepository, "AsyncPoiQueryThread", ThreadPriority.BelowNormal);
			queryThread.Start();
		}

		/// <summary>
		/// Searches a square around the box centre, then keeps adding strips on all four sides
		/// until the box is covered or the search is cancelled.
		/// </summary>
		private void QueryThread()
		{
			Repository.CurrentThreadRepository = creatingThreadRepository;

			//Start with the user specified box inflated by 1.5km.
			BoundingBox newBbox = new BoundingBox();
			newBbox.Add(searchBBox.Center);
			newBbox.Inflate(MathUtil.ConvertUnits(1.5, DistanceUnit.KILOMETERS, DistanceUnit.DEGREES));

			//Get the pois we would get now even if the quadrants
			//are empty.
			ReportOptions lastClampcode = newBbox.ComputeEdgeFlags(searchBBox);

			Poi[] pois = DataQuery.QueryPoi(newBbox, desiredTypes, nameToFind);
			// Only marks completion when the first square already covers every edge of the search
			// box.
			EnqueueResults(pois, lastClampcode == ReportOptions.AllOptions);

			BoundingBox currentBBox = newBbox;
			// Each pass widens the searched area by this many units on every side, in the same X/Y
			// units that FromXY takes.
			uint pixelsPerBigLoop = 107200;
			while (continueTicking && !IsCompleted)
			{
				// The four strips tile the ring around currentBBox without overlap: north and
				// south each take a corner column, east and west take the others, and the +1/-1
				// offsets keep strip edges off the current box.
				BoundingBox northernQuadrant =
					new BoundingBox(new LatLon[] { LatLon.FromXY(currentBBox.P1._x, currentBBox.P2._y + 1),
					LatLon.FromXY(currentBBox.P2._x + pixelsPerBigLoop, currentBBox.P2._y + pixelsPerBigLoop) });

				BoundingBox easternQuadrant = new BoundingBox(new LatLon[] {
					LatLon.FromXY(currentBBox.P2._x + 1, currentBBox.P1._y - pixelsPerBigLoop),
					LatLon.FromXY(currentBBox.P2._x + pixelsPerBigLoop, currentBBox.P2._y) });

				BoundingBox southernQuadrant =
					new BoundingBox(new LatLon[] { LatLon.FromXY(currentBBox.P1._x - pixelsPerBigLoop, currentBBox.P1._y - pixelsPerBigLoop),
					LatLon.FromXY(currentBBox.P2._x, currentBBox.P1._y - 1) });

				BoundingBox westernQuadrant =
					new BoundingBox(new LatLon[] { LatLon.FromXY(currentBBox.P1._x - pixelsPerBigLoop, currentBBox.P1._y),
					LatLon.FromXY(currentBBox.P1._x - 1, currentBBox.P2._y + pixelsPerBigLoop) });

				lastClampcode = ReportOptions.None;
				lastClampcode |= northernQuadrant.ComputeEdgeFlags(searchBBox);
				lastClampcode |= easternQuadrant.ComputeEdgeFlags(searchBBox);
				lastClampcode |= southernQuadrant.ComputeEdgeFlags(searchBBox);
				lastClampcode |= westernQuadrant.ComputeEdgeFlags(searchBBox);

				// True once the ring reaches all edges of the search box, meaning this pass is the
				// last one.
				bool allSides = (lastClampcode == ReportOptions.AllOptions);

				int nonEmptyRect = 0;
				BoundingBox[] quadrants = { westernQuadrant, southernQuadrant, easternQuadrant, northernQuadrant };
				if (allSides)
				{
					// Finds the first non-empty strip so that only its query reports completion,
					// after the strips queried before it have already been enqueued.
					for (nonEmptyRect = 0; nonEmptyRect < quadrants.Length; nonEmptyRect++)
					{
						if (!IsEmptyBBox(quadrants[nonEmptyRect]))
						{
							break;
						}
					}
				}

				if (allSides && nonEmptyRect == quadrants.Length)
				{
					//If we are allWithin and all the boundingboxes are empty then we're done.
					//We send a notification so that the earlier polls of IsCompleted can return false
					//now we know that it is.
					EnqueueResults(new Poi[0], true);
				}
				else
				{
					Query(northernQuadrant, allSides && object.ReferenceEquals(quadrants[nonEmptyRect], northernQuadrant));
					Query(easternQuadrant, allSides && object.ReferenceEquals(quadrants[nonEmptyRect], easternQuadrant));
					Query(southernQuadrant, allSides && object.ReferenceEquals(quadrants[nonEmptyRect], southernQuadrant));
					Query(westernQuadrant, allSides && object.ReferenceEquals(quadrants[nonEmptyRect], westernQuadrant));
				}

				// The next ring surrounds this pass's outer corners, south-west to north-east.
				currentBBox = new BoundingBox(new LatLon[] { southernQuadrant.P1, northernQuadrant.P2 });
			}
		}

		private bool IsEmptyBBox(BoundingBox b)
		{
			return b.Width <= 0 || b.Height <= 0;
		}

		private void Query(BoundingBox boundingBox, bool allWithin)
		{
			//If this has been poisioned by another thread, then we should return quickly.
			if (!continueTicking)
				return;

			if (boundingBox.Height > 0 && boundingBox.Width > 0)
			{
				Poi[] pois = DataQuery.QueryPoi(boundingBox, desiredTypes, nameToFind);
				EnqueueResults(pois, allWithin);
			}
		}

		private void EnqueueResults(Poi[] results, bool allWithin)
		{
			//If this has been poisioned by another thread, then we should return quickly.
			if (!continueTicking)
				return;

			lock (resultsLockObject)
			{
				// The first batch is kept as is; later non-empty batches are appended so nothing
				// is lost between takes.
				if (pendingResults == null)
				{
					pendingResults = results;
				}
				else if (results.Length != 0)
				{
					Poi[] concatResults = new Poi[pendingResults.Length + results.Length];
					pendingResults.CopyTo(concatResults, 0);
					results.CopyTo(concatResults, pendingResults.Length);
					pendingResults = concatResults;
				}

				// Set inside the lock so a taker never sees completed before the last results.
				completed = allWithin;

				waitHandle.Set();
			}

			// Called outside the lock so a callback that calls TakeResults cannot deadlock.
			if (originalCallback != null)
				originalCallback(this);
		}

		/// <summary>
		/// Blocks until at least one batch arrives, then hands over and clears everything pending;
		/// may return null if a wake-up carried no new data.
		/// </summary>
		internal Poi[] TakeResults(out bool finished)
		{
			waitHandle.WaitOne();
			Poi[] retVal;
			lock (resultsLockObject)
			{
				retVal = pendingResults;
				pendingResults = null;
				finished = IsCompleted;

				if (!continueTicking || finished)
				{
					waitHandle.Set();
				}
			}

			return retVal;
		}


		//Hurry things along in async query
		internal void Cancel(bool blocking)
		{
			// Only stops new enqueues and queries; a query already in flight still runs to the
			// end.
			this.continueTicking = false;
			waitHandle.Set();

			if (blocking)
				queryThread.Join();
		}
	}
}
