/*
 * A map object with one position and an optional altitude. Each change of Position, whether direct
 * or through Latitude or Longitude, runs one setter in a fixed order: BeforePositionChanged,
 * SetDirty with the old and new value, the assignment, AfterPositionChanged, and then change
 * notices for Position, Latitude and Longitude. The bounding box is a single point and is refused
 * for positions that fail IsReallyValid.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Zennetia.SyraLor;
using zalnetec.awm.Syralor;
using Zalnetec.Library.Logging;
using zalnetec.awm.ArcGis;
using zalnetec.awm.ArcGis.Objects;

namespace zalnetec.awm.Gis
{
    [Serializable]
    public class PointObject : GisObject
    {
        public PointObject()
        {
            this.position = new LatLon();
        }

        public PointObject(LatLon position)
        {
            this.position = position;
        }

        /// <summary>
        /// MapPoint carries longitude in X and latitude in Y.
        /// </summary>
        public PointObject(MapPoint location)
        {
            this.position = new LatLon(location.Y, location.X);
        }

        /// <summary>
        /// The events are not serialized, so a deserialized object starts without handlers.
        /// </summary>
        [field: NonSerialized, XmlIgnore]
        public event EventHandler BeforePositionChanged;
        [field: NonSerialized, XmlIgnore]
        public event EventHandler AfterPositionChanged;

        private LatLon position;
        private double? altitude;

        public virtual LatLon Position
        {
            get { return position; }
            set
            {
                // Handlers of BeforePositionChanged still read the old position.
                if (this.BeforePositionChanged != null) this.BeforePositionChanged(this, EventArgs.Empty);
                this.SetDirty(position, value);
                position = value;
                if (AfterPositionChanged != null) this.AfterPositionChanged(this, EventArgs.Empty);
                OnPropertyChanged("Position");
                OnPropertyChanged("Latitude");
                OnPropertyChanged("Longitude");
            }
        }

        public double? Altitude
        {
            get { return altitude; }
            set
            {
                this.SetDirty(altitude, value);
                altitude = value;
                OnPropertyChanged("Altitude");
            }
        }

        public MapPoint Location
        {
            get { return new MapPoint(this.Position.Lon, this.Position.Lat); }
        }

        public double Latitude
        {
            get { return this.Position.Lat; }
            set
            {
                // Latitude is announced by the Position setter and once more here.
                Position = new LatLon(value, this.position.Lon);
                OnPropertyChanged("Latitude");
            }
        }

        public double Longitude
        {
            get { return this.Position.Lon; }
            set
            {
                Position = new LatLon(this.position.Lat, value);
                OnPropertyChanged("Longitude");
            }
        }

        public override BoundingBox GetBoundingBox()
        {
            // GetUnifiedBoundingBox in GisExtensions calls this method, so a single invalid point
            // makes it throw.
            if (position.IsReallyValid())
            {
                // Both corners are the same point, giving a box of zero size.
                return new BoundingBox(new LatLon[] { new LatLon(position.Lat, position.Lon), new LatLon(position.Lat, position.Lon) });
            }
            else
            {
                throw new Exception("Die geographischen Koordinaten dieses Objekts sind nicht gültig!");
            }
        }
        public override Envelope Extent
        {
            get { return ArcGisHelper.Extent(new List<PointObject> { this }); }
        }

        public override List<LatLon> GetCoordinates()
        {
            return new List<LatLon>() { position }; // this is okay because LatLon is a structure
        }
    }
}
