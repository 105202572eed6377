using System;
using Zennetia.SyraLor;

namespace zalnetec.awm.Gis
{
    /// <summary>
    /// Base for GIS objects that cover an area and can test whether a position lies inside it.
    /// </summary>
    [Serializable]
    public abstract class AreaObject : GisObject
    {
        /// <summary>
        /// Determines if the point is contained within the area object.
        /// </summary>
        /// <param name="point">The point in question.</param>
        /// <returns>True if the point is within the area object, otherwise False</returns>
        public abstract bool Contains(LatLon point);
    }
}
