/*
 * Abstract base for map layer objects, where each subclass gives its footprint as a SyraLor
 * BoundingBox and as an Envelope, and its positions as a list of coordinates.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Data;
using zalnetec.awm.ArcGis.Objects;

namespace zalnetec.awm.Gis
{
    [Serializable]
    public abstract class GisObject : LayerObject
    {
        /// <summary>
        /// Bounding box in SyraLor terms, used for spatial filtering.
        /// </summary>
        public abstract BoundingBox GetBoundingBox();

        public abstract Envelope Extent { get; }
        public abstract List<LatLon> GetCoordinates();
    }
}
