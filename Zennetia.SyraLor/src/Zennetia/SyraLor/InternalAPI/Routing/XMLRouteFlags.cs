using System;

namespace Zennetia.SyraLor.InternalAPI.Routing
{
    /// <summary>
    /// Selects the parts of a route that are written as XML.
    /// </summary>
    [Flags]
    public enum XMLRouteFlags
    {
        /// <summary>
        /// There is no bit 1. Everything leaves out both failure-message flags; set them on their
        /// own.
        /// </summary>
        Movements = 2,
        Violations = 4,
        DirectionsFailureMessage = 8,
        Points = 16,
        PointsFailureMessage = 32,
        Length = 64,
        Everything = Movements | Violations | Points | Length
    }
}
