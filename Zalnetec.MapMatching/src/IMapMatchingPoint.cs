using System;
using Zennetia.SyraLor;


namespace Zalnetec.MapMatching
{
    // for consistence reasons it's better to set these properties through a singe method and not via a clone()-Method,
    // because each clone pattern could cause bugs on later changes on the class
   

    public interface IMapMatchingPoint
    {
        LatLon Position { get; set; }

        double Heading { get; set; }
        
        /// <summary>
        /// Copies keep all point data; matching then overwrites Position with the projected
        /// coordinate.
        /// </summary>
        IMapMatchingPoint CreateCopy();
    }

    // extended interface for coordinates with a time information
    public interface IMapMatchingTimePoint : IMapMatchingPoint
    {
        DateTime Time { get; set; }
    }
}
