using System;

namespace Zennetia.SyraLor.Routing
{
   /// <summary>
   /// Interface for route matrices, giving costs between a set of stops.
   /// </summary>
   public interface IRouteMatrix : IDisposable
   {
      /// <summary>
      /// Adds a stop to the matrix, returning its index.
      /// </summary>
      int AddStop( RouteStop newStop );

      /// <summary>
      /// Adds stops to the matrix, returning their indices.
      /// </summary>
      int[] AddStops( RouteStop[] newStops );

      /// <summary>
      /// Gets the distances from the given stop.
      /// </summary>
      double[] Distances( int stopNumber, int maxStops, LinkCost maxCost );

      /// <summary>
      /// Fully recalculates the matrix.
      /// </summary>
      void RecalculateFull();

      /// <summary>
      /// The stops in the matrix.
      /// </summary>
      RouteStop[] Stops
      {
         // Exposes the stops added so far, in the order of the indices returned by AddStop and
         // AddStops.
         get;
      }

      /// <summary>
      /// Gets the times from the given stop.
      /// </summary>
      double[] Times( int stopNumber, int maxStops, LinkCost maxCost );

      /// <summary>
      /// Strategy to use to calculate the matrix.
      /// </summary>
      RoutingStrategy Strategy
      {
         // Write-only, so callers cannot read back the current strategy and must keep their own
         // copy.
         set;
      }

      /// <summary>
      /// Vehicle specifications for routing.
      /// </summary>
      VehicleSpec VehicleSpec
      {
         // Vehicle limits applied when matrix costs are calculated.
         get;
         set;
      }

      /// <summary>
      /// Sets whether constraints are obeyed.
      /// </summary>
      bool ObeyConstraints
      {
         // Write-only. Set it before RecalculateFull so constraints are applied to the costs.
         set;
      }

      /// <summary>
      /// Sets the current time for the matrix.
      /// </summary>
      DateTime CurrentTime
      {
         // Write-only. It only affects time-dependent costs.
         set;
      }

      /// <summary>
      /// Sets the locations to calculate.
      /// </summary>
      LatLon[] LocationsToCalculate
      {
         // Write-only. It limits which locations the next calculation covers.
         set;
      }
   }
}
