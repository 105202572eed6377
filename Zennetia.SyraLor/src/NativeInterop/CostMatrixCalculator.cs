/*
 * Computes a route cost matrix for a set of stops by sending one CostMatrixRequest through a
 * Client and passing each returned row on to RowCalculated subscribers. Each row first goes
 * through ApplyCostLimits, which copies it, marks entries beyond the noCost distance or time limit
 * as infinite, and pairs it with the location of that row's origin stop. The request's callback
 * can replace the stored strategy and profile, so later calls use the last values it reported.
 */
using System;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
using Zennetia.SyraLor.InternalAPI.Routing;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
	class CostMatrixCalculator : IRowCalculatorHost, IRowCalculator, ITaskController
	{
		string serverUrl;
		int userId;
		RoutingStrategy matrixStrategy;
		VehicleSpec matrixProfile;
		CostType[] CostTypes;
		event EventHandler<RowCalculatedEventArgs> _RowCalculated;

		readonly LinkCost noCost = LinkCost.Infinite;

		internal CostMatrixCalculator(string serverUrl, int userId,
			RoutingStrategy strategy,
			VehicleSpec profile,
			LinkCost noCost,
			EventHandler<RowCalculatedEventArgs> rowCalculated,
			params CostType[] costTypes)
		{
			SyraLorLicense.RequireRouteMatrices();
			this.serverUrl = serverUrl;
			this.userId = userId;
			this.noCost = noCost;
			RowCalculated += rowCalculated;
			matrixStrategy = strategy;
			matrixProfile = profile;
			CostTypes = costTypes;
		}

		public event EventHandler<RowCalculatedEventArgs> RowCalculated
		{
		    add { _RowCalculated += value; }
		    remove { _RowCalculated -= value; }
		}

		public void Cancel()
        {
        }

	    public void RequestReturn()
	    {
	        throw new NotImplementedException(
                string.Format("Early return is not implemented for {0}", GetType().Name));
	    }

		protected void OnRowCalculated(object sender, int rowIndex, LatLon latLon, Cost[] row)
		{
		    // Copying the delegate to a local first means a handler removed after the null check
		    // cannot make the call fail.
		    var handler = _RowCalculated;
		    if (handler == null) return;
			var args = new RowCalculatedEventArgs(rowIndex, latLon, row);
			handler(sender, args);
		}

		void CalculateRows(RouteStop[] stops)
		{
			var cmr = new CostMatrixRequest(
				stops,
				matrixStrategy,
				matrixProfile,
				(i, row) => ApplyCostLimits(ArrayUtils.ConvertAll<RouteStop, LatLon>(stops, stop => stop.Location), i, row),
			    (strategy, profile) =>
			    {
                    matrixStrategy = strategy;
                    matrixProfile = profile;
			    },
				null,
				CostTypes
			    )
			{
				CustomRoutingAccessKeys = ArrayUtils.ToArray<string>(matrixStrategy.CustomRoutingAccessKeys)
			};

			new Client(serverUrl, userId, TimeSpan.MaxValue).PerformRequest(cmr);
		}


		protected void ApplyCostLimits(LatLon[] locations, int rowIndex, Cost[] row)
		{
			var newRow = new Cost[locations.Length];

			//set values to inf where noCost is less than the cost
			for (var i = 0; i < locations.Length; i++)
			{
				newRow[i] = new Cost(row[i]);
				// noCost.Time is divided by 100 before it is compared with seconds. For example, a
				// Time of 6000 gives a limit of 60, so a cost of 75 seconds sets both fields of
				// that entry to infinity.
				if (!(newRow[i].DistanceMeters > noCost.Meters || newRow[i].TimeSeconds > (float)noCost.Time / 100f))
					continue;
				newRow[i].TimeSeconds = double.PositiveInfinity;
				newRow[i].DistanceMeters = double.PositiveInfinity;
			}

			OnRowCalculated(this, rowIndex, locations[rowIndex], newRow);
		}

	    public void CalculateRows(RouteStop[] locations, uint rowsPerRequest, uint maxNumberOfOngoingRequests,
	                              uint processedCheckInterval)
	    {
	        // Only the stops are used; the batching and interval arguments play no part here.
	        CalculateRows(locations);
	    }
	}
}
