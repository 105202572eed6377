using System;

namespace Zennetia.SyraLor.Routing
{
   using Concurrency;
   using Navigation;

   /// <summary>
   /// Interface for routes, useful for creating mocks for unit testing.
   /// </summary>
   public interface IRoute : IMapRenderer, IMapMouseHandler, IDisposable
   {
      /// <summary>
      /// Add a stop to the route.
      /// </summary>
      void AddStop( RouteStop stop );

      /// <summary>
      /// Add a stop to the route specifying where the stop will be added in the ordering.
      /// </summary>
      void AddStop( RouteStop stop, int at );

      /// <summary>
      /// Add stops to the route
      /// </summary>
      void AddStops( params RouteStop[] stops );

      /// <summary>
      /// Calculates the route.
      /// </summary>
      void Calculate();

      /// <summary>
      /// Calculates the route, with an optional cancellationtoken to terminate the operation.
      /// </summary>
      /// <param name="cancelToken">The cancellation token.</param>
      void Calculate( CancellationToken cancelToken );

      /// <summary>
      /// Calculates the route. With given unit system.
      /// </summary>
      void Calculate( UnitSystem units );

      /// <summary>
      /// Calculates the route. With given unit system.
      /// </summary>
      /// <param name="units">The units.</param>
      /// <param name="cancelToken">The cancellation token.</param>
      void Calculate( UnitSystem units, CancellationToken cancelToken );

      /// <summary>
      /// Calculates the route. With given unit system, and an asynchronous directions handler.
      /// </summary>
      void Calculate( UnitSystem units, IAsyncDirectionsHandler handler );

      /// <summary>
      /// Calculates the route. With given unit system, and an asynchronous directions handler.
      /// </summary>
      /// <param name="units">The units.</param>
      /// <param name="handler">The handler.</param>
      /// <param name="cancelToken">The cancellation token.</param>
      void Calculate( UnitSystem units, IAsyncDirectionsHandler handler, CancellationToken cancelToken );

      /// <summary>
      /// Calculates two-way cost matrix.
      /// </summary>
      /// <returns>Two-way cost-matrix.</returns>
      double[][] CalculateCostMatrix();

      /// <summary>
      /// Calculates two-way cost matrix.
      /// </summary>
      /// <returns>Two-way cost-matrix.</returns>
      double[][] CalculateCostMatrix( CancellationToken cancelToken );

      /// <summary>
      /// Value indicating if the route is calculated, note: setting this to false is not guaranteed to force a recalculate, see ForceRecalculate() instead.
      /// </summary>
      bool Calculated
      {
         // Read-only here. Clearing it is not guaranteed to force a new calculation, so callers
         // that need one must use ForceRecalculate().
         get;
      }

      /// <summary>
      /// Clears the route.
      /// </summary>
      void Clear();

      /// <summary>
      /// Clears the route stops.
      /// </summary>
      void ClearStops();

      /// <summary>
      /// Delete a stop from the route.
      /// </summary>
      void DeleteStop( RouteStop aStop );

      /// <summary>
      /// The end stop of the route, if present.
      /// </summary>
      RouteStop End
      {
         // May be unset when the route has no end stop, so check the result before use.
         get;
         // Replaces the end stop. Whether this marks the route for recalculation depends on the
         // implementation, so call ForceRecalculate() if a fresh result is needed.
         set;
      }

      /// <summary>
      /// Forces the route to recalculate.
      /// </summary>
      void ForceRecalculate();

      /// <summary>
      /// Property forcing the GetDirections to no longer clear the routing manager for the next route.
      /// </summary>
      bool PersistNetwork
      {
         // When true, GetDirections leaves the routing manager's network in place for the next
         // route instead of clearing it.
         get;
         // Set this before calling GetDirections. The value decides whether that call clears the
         // network afterwards.
         set;
      }

      /// <summary>
      /// Get directions from the route, using default units for route setup.
      /// </summary>
      Directions GetDirections();

      /// <summary>
      /// Get directions from the route, using default units for route setup.
      /// </summary>
      /// <param name="cancelToken">The cancellation token.</param>
      Directions GetDirections( CancellationToken cancelToken );

      /// <summary>
      /// Get directions from the route, in the given unit system.
      /// </summary>
      Directions GetDirections( UnitSystem units );

      /// <summary>
      /// Get directions from the route, in the given unit system.
      /// </summary>
      /// <param name="units">The units.</param>
      /// <param name="cancelToken">The cancellation token.</param>
      Directions GetDirections( UnitSystem units, CancellationToken cancelToken );

      /// <summary>
      /// Get directions from the route, using the given unit system and culture.
      /// </summary>
      Directions GetDirections( UnitSystem units, string culture );

      /// <summary>
      /// Get directions from the route, using the given unit system and culture.
      /// </summary>
      /// <param name="units">The units.</param>
      /// <param name="culture">The culture.</param>
      /// <param name="cancelToken">The cancellation token.</param>
      Directions GetDirections( UnitSystem units, string culture, CancellationToken cancelToken );

      /// <summary>
      /// Get directions from the route, using the default units and the given culture.
      /// </summary>
      Directions GetDirections( string culture );

      /// <summary>
      /// Get directions from the route, using the default units and the given culture.
      /// </summary>
      /// <param name="culture">The culture.</param>
      /// <param name="cancelToken">The cancellation token.</param>
      Directions GetDirections( string culture, CancellationToken cancelToken );

      /// <summary>
      /// Gets directions in the given unit system, localized to a culture and with an async handler to receive progressive events for the directions.
      /// </summary>
      Directions GetDirections( UnitSystem units, string culture, IAsyncDirectionsHandler handler );

      /// <summary>
      /// Gets directions in the given unit system, localized to a culture and with an async handler to receive progressive events for the directions.
      /// </summary>
      /// <param name="units">The units.</param>
      /// <param name="culture">The culture.</param>
      /// <param name="handler">The handler.</param>
      /// <param name="cancelToken">The cancellation token.</param>
      Directions GetDirections( UnitSystem units, string culture, IAsyncDirectionsHandler handler, CancellationToken cancelToken );
      
      /// <summary>
      /// Gets the stop with the requested 'number'
      /// </summary>
      RouteStop GetStop( int number );

      /// <summary>
      /// Optimies the ordering of stops for lowest vehicle cost.
      /// </summary>
      void OptimizeStops();

      /// <summary>
      /// Optimizes the ordering of stops for lowest vehicle cost and returns details of the optimization.
      /// </summary>
      OptimizeResult OptimizeStops( DateTime startTime );

      /// <summary>
      /// The start stop of the route, if present.
      /// </summary>
      RouteStop Start
      {
         // May be unset when the route has no start stop, so check the result before use.
         get;
         // Replaces the start stop. As with End, call ForceRecalculate() when a fresh result is
         // required.
         set;
      }

      /// <summary>
      /// Gets/Sets the current time for the route, applies only to timed features
      /// </summary>
      DateTime CurrentTime
      {
         // Only timed features read this value. Routes without timed data ignore it.
         get;
         // Set this before Calculate or GetDirections so that timed features are evaluated at the
         // intended time.
         set;
      }

      /// <summary>
      /// Gets the number of stops in the route
      /// </summary>
      int StopCount
      {
         // Stops are numbered for GetStop; keep index arguments within this count.
         get;
      }

      /// <summary>
      /// Strategy to use to calculate the route.
      /// </summary>
      RoutingStrategy Strategy
      {
         // The strategy is read when the route is calculated.
         get;
         // Changing the strategy after a calculation is not guaranteed to clear Calculated, so
         // follow it with ForceRecalculate() to apply the new strategy.
         set;
      }

      /// <summary>
      /// Gets the time and distance for a route.
      /// </summary>
      void GetTimeAndDistance( DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost );

      /// <summary>
      /// Gets the time and distance for a route.
      /// </summary>
      /// <param name="units">The units.</param>
      /// <param name="distance">The distance.</param>
      /// <param name="time">The time.</param>
      /// <param name="maxCost">The max cost.</param>
      /// <param name="cancelToken">The cancellation token.</param>
      void GetTimeAndDistance( DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost, CancellationToken cancelToken );

      /// <summary>
      /// Gets the time and distance for a route.
      /// </summary>
      void GetTimeAndDistance( DistanceUnit units, out double distance, out TimeSpan time );

      /// <summary>
      /// Gets the time and distance for a route.
      /// </summary>
      /// <param name="units">The units.</param>
      /// <param name="distance">The distance.</param>
      /// <param name="time">The time.</param>
      /// <param name="cancelToken">The cancellation token.</param>
      void GetTimeAndDistance( DistanceUnit units, out double distance, out TimeSpan time, CancellationToken cancelToken );

      /// <summary>
      /// Vehicle specifications for routing.
      /// </summary>
      VehicleSpec VehicleSpec
      {
         // Vehicle limits such as load and vehicle type are taken from here during routing.
         get;
         // Set this before calculating. Changing it on a route that is already calculated is not
         // guaranteed to trigger a recalculation.
         set;
      }

      /// <summary>
      /// Gets directions using a quicker process, suitable for speeding up situations where a detailed turnlist is not needed.
      /// </summary>
      Directions GetQuickDirections();

      /// <summary>
      /// Gets directions using a quicker process, suitable for speeding up situations where a detailed turnlist is not needed.
      /// </summary>
      /// <param name="cancelToken">The cancellation token.</param>
      Directions GetQuickDirections( CancellationToken cancelToken );

      /// <summary>
      /// Gets basic path results for the route.
      /// </summary>
      Directions GetPath();

      /// <summary>
      /// Gets basic path results for the route.
      /// </summary>
      /// <param name="cancelToken">The cancellation token.</param>
      Directions GetPath( CancellationToken cancelToken );

      /// <summary>
      /// Gets the path of the route in terms of LogicalStreetLinks.
      /// </summary>
      /// <returns>A list of LogicalStreetLinks.</returns>
      [System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never )]
      LogicalStreetLink[] GetPathLogicalStreetLinks();

      /// <summary>
      /// Gets the path of the route in terms of LogicalStreetLinks.
      /// </summary>
      /// <param name="cancelToken">The cancellation token.</param>
      /// <returns>A list of LogicalStreetLinks.</returns>
      [System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never )]
      LogicalStreetLink[] GetPathLogicalStreetLinks( CancellationToken cancelToken );

      /// <summary>
      /// Gets the route as a highlight from a route. Note that this highlight can be served as a result from a HighlighterService by calling its GenerateFromRoute
      /// function.
      /// </summary>
      Directions GetRouteHighlight();

      /// <summary>
      /// Gets the route as a highlight from a route. Note that this highlight can be served as a result from a HighlighterService by calling its GenerateFromRoute
      /// function.
      /// </summary>
      /// <param name="cancelToken">The cancellation token.</param>
      Directions GetRouteHighlight( CancellationToken cancelToken );

      /// <summary>
      /// Gets the route as a highlight from a route. Note that this highlight can be served as a result from a HighlighterService by calling its GenerateFromRoute
      /// function.
      /// </summary>
      /// <param name="dataUrl">A link to the data used to render the highlight, this url will be included in generated URLs and when the service is called to re-generate and re-serve the highlight.</param>
      Directions GetRouteHighlight( string dataUrl );

      /// <summary>
      /// Gets the route as a highlight from a route. Note that this highlight can be served as a result from a HighlighterService by calling its GenerateFromRoute
      /// function.
      /// </summary>
      /// <param name="dataUrl">A link to the data used to render the highlight, this url will be included in generated URLs and when the service is called to re-generate and re-serve the highlight.</param>
      /// <param name="cancelToken">The cancellation token.</param>
      Directions GetRouteHighlight( string dataUrl, CancellationToken cancelToken );

      /// <summary>
      /// Adds a constraint that ensures that for any path the sub-route fromLink -> linkids[0] path is taken.
      /// Use GeometryUtils.CalculateMapLengthFrom_m() to calculate the length param
      /// </summary>
      void CreateConstraint( ulong fromLink, ulong[] linkids, int length, LatLon startLoc, LatLon firstInterLoc, LatLon endLoc );
   }
}
