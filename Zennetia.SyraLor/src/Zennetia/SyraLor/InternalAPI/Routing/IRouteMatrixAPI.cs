using System;

namespace Zennetia.SyraLor.InternalAPI.Routing
{
    /// <summary>
    /// This is the base interface for all the route matrices.
    /// </summary>
    public interface IRouteMatrixAPI
    {
        #region Public API

        /// <summary>
        /// Gets the status percentage of the matrix being built.
        /// </summary>
        double AddStatusPercentage { get;}
        /// <summary>
        /// Is true if the location position indexes don't change after the call for RouteSetLocations
        /// </summary>
        bool AreSlotNumbersConstant { get; }

        /// <summary>
        /// A value indicating whether or not the calling application wishes to avoid residential streets.
        /// </summary>
        bool AvoidResidentialStreets { get; }

        /// <summary>
        /// Determine whether a location is in the Route Matrix or not
        /// </summary>
        /// <param name="location">A Latitude, Longitude pair on road</param>
        /// <returns>A value indicating whether or not the given location is contained in the route matrix.</returns>
        bool Contains(LatLon location);
        /// <summary>
        /// Gets and sets a context object for the application. Use this object as you see fit.
        /// </summary>
        object Context { get; set; }

        /// <summary>
        /// Gets the locations contained in the matrix
        /// </summary>
        LatLon[] GetAllLocations();

        /// <summary>
        /// Get the approximate distance between two locations
        /// </summary>
        /// <param name="from">The LatLon of the starting point</param>
        /// <param name="to">The LatLon of the end point</param>
        ///<returns>The distance between the two locations</returns>
        uint GetDistance(LatLon from, LatLon to);

        /// <summary>
        /// Get the approximate distance between two locations
        /// </summary>
        /// <param name="from">The LatLon of the starting point</param>
        /// <param name="to">The LatLon of the end point</param>
        /// <param name="estimated">Returns a value indicating whether or not the results are estimated.</param>
        ///<returns>The distance between the two locations</returns>
        uint GetDistance(LatLon from, LatLon to, out bool estimated);

        /// <summary>
        /// Get the approximate distance between two locations
        /// </summary>
        /// <param name="from">The origin's slot number</param>
        /// <param name="to">The destination's slot number</param>
        ///<returns>The distance between the two locations</returns>
        uint GetDistance(ushort from, ushort to);

        /// <summary>
        /// Get the approximate distance between two locations
        /// </summary>
        /// <param name="from">The origin's slot number</param>
        /// <param name="to">The destination's slot number</param>
        /// <param name="estimated">Returns a value indicating whether or not the results are estimated.</param>
        ///<returns>The distance between the two locations</returns>
        uint GetDistance(ushort from, ushort to, out bool estimated);

        /// <summary>
        /// Gets all matrix locations in ascending order of their position index.
        /// </summary>
        /// <returns></returns>
        LatLon[] GetFlatOrderedLocations();

        /// <summary>
        /// Returns the location of the corresponding slot number
        /// </summary>
        /// <param name="slot">The slot number of the location</param>
        /// <returns>The latitude and longitude of the location</returns>
        LatLon GetLocation(ushort slot);

        /// <returns>A jagged array of all the tours within all the locations in this matrix</returns>
        LatLon[][] GetOrderedLocations();

        /// <summary>
        /// Returns the slot number of the corresponding location
        /// </summary>
        /// <param name="location">The location whose slot index is to be found.</param>
        /// <returns>The slot number of the location</returns>
        ushort GetSlot(LatLon location);


        /// <summary>
        /// Get the approximate trip time between two locations
        /// </summary>
        /// <param name="from">The LatLon of the starting point</param>
        /// <param name="to">The LatLon of the end point</param>
        ///<returns>The trip time between the two locations.</returns>
        float GetTime(LatLon from, LatLon to);

        /// <summary>
        /// Get the approximate trip time between two locations
        /// </summary>
        /// <param name="from">The LatLon of the starting point</param>
        /// <param name="to">The LatLon of the end point</param>
        /// <param name="estimated">Returns a value indicating whether or not the results are estimated.</param>
        ///<returns>The trip time between the two locations</returns>
        float GetTime(LatLon from, LatLon to, out bool estimated);

        /// <summary>
        /// Get the approximate trip time between two locations
        /// </summary>
        /// <param name="from">The corresponding slot number of the starting point</param>
        /// <param name="to">The corresponding slot number of the end point</param>
        ///<returns>The trip time between the two locations.</returns>
        float GetTime(ushort from, ushort to);
        /// <summary>
        /// Get the approximate trip time between two locations
        /// </summary>
        /// <param name="from">The corresponding slot number of the starting point</param>
        /// <param name="to">The corresponding slot number of the end point</param>
        /// <param name="estimated">Returns a value indicating whether or not the results are estimated.</param>
        ///<returns>The trip time between the two locations</returns>
        float GetTime(ushort from, ushort to, out bool estimated);

        /// <summary>
        /// Initialize the route Matrix
        /// </summary>
        void Initialize();

        /// <summary>
        /// Gets or sets the unique identifier of the matrix.
        /// </summary>
        Guid? MatrixIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the max number of threads that
        /// can be used to calculate the matrix.
        /// </summary>
        int NumThreads { get; set; }

        /// <summary>
        /// Gets the number of locations contained in this matrix
        /// </summary>
        ushort Size { get; }
        #endregion
    }
}
