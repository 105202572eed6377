/*
 * Serializable pair of a link identifier and a point index, set either through the constructor or
 * through the properties.
 */
using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    [JSONSerializable]
    internal class RouteSectionLink
    {
        internal RouteSectionLink()
        {
        }

        public RouteSectionLink(UInt64 linkId, Int32 pointIndex)
        {
            LinkId = linkId;
            PointIndex = pointIndex;
        }

        [Serialize]
        public ulong LinkId { get; set; }

        [Serialize]
        public Int32 PointIndex { get; set; }
    }

}
