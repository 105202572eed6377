/*
 * Event data for one calculated row, set once by code inside this assembly.
 */
using System;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;

namespace Zennetia.SyraLor.InternalAPI.Routing
{
    public class RowCalculatedEventArgs : EventArgs
    {
        public readonly int SlotNo;
        public readonly LatLon Location;
        /// <summary>
        /// Readonly fixes only the array reference, so handlers can still change its elements.
        /// </summary>
        public readonly Cost[] Costs;

        internal RowCalculatedEventArgs(int slotNo, LatLon location, Cost[] costs)
        {
            SlotNo = slotNo;
            Location = location;
            Costs = costs;
        }
    }
}
