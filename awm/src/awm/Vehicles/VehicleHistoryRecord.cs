/*
 * Extends a tracking waypoint with the collection point, tour and vehicle it belongs to, an
 * optional tracking image id and an external id, so it can serve as an entry in a vehicle's
 * position history. Its setters report changes through SetDirty and OnPropertyChanged like the
 * vehicle's own, except the one for TrackingImgId. Validate rejects records without a valid
 * coordinate or time, and MetaInfo and ToString build display text from the inherited fields.
 */
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Transport;
using zalnetec.awm.Waste;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Waste.CollectionPoints;
using System;
using zalnetec.awm.Planning.Tours;

namespace zalnetec.awm.Vehicles
{
    /// <summary>
    /// Tracking oder Transportreihenfolge-Position
    /// </summary>
    public class VehicleHistoryRecord : TrackingWaypoint
    {
        private CollectionPoint collectionPoint = null;
        public CollectionPoint CollectionPoint
        {
            get { return collectionPoint; }
            set { SetDirty(collectionPoint, value); collectionPoint = value; OnPropertyChanged("CollectionPoint"); }
        }

        private Tour tour = null;
        public Tour Tour
        {
            get { return tour; }
            set { SetDirty(tour, value); tour = value; OnPropertyChanged("Tour"); }
        }

        private Vehicle vehicle = null;
        public Vehicle Vehicle
        {
            get { return vehicle; }
            set { SetDirty(vehicle, value); vehicle = value; OnPropertyChanged("Vehicle"); }
        }

        /// <summary>
        /// ID eines dazugehörigen Tracking-Bildes (kann NULL sein)
        /// </summary>
        private int? trackingImgId = null;
        public int? TrackingImgId
        {
            get { return trackingImgId; }
            // This setter raises the change notification but skips SetDirty, so assigning an image
            // id does not go through the dirty tracking used by the other properties.
            set { this.trackingImgId = value; OnPropertyChanged("TrackingImgId"); }
        }

        /// <summary>
        /// Kombination aus MetaTag und MetaValue
        /// </summary>
        public String MetaInfo
        {
            get
            {
                String metaInf = String.Empty;

                // The tag's description appears only for a known tag, and a value is appended
                // after a space. Example: tag UNKNOWN with value "7" gives " 7" with a leading
                // space, while a known tag with an empty value gives its description alone.
                if (MetaTag != MetaTag.UNKNOWN)
                {
                    metaInf += MetaTag.GetDescription();
                }

                if (!String.IsNullOrEmpty(MetaValue))
                {
                    metaInf += " " + MetaValue;
                }

                return metaInf;
            }
        }

        private string externalId;

        public string ExternalId
        {
            get { return externalId; }
            set { SetDirty(externalId, value); externalId = value; OnPropertyChanged(nameof(ExternalId)); }
        }

        public void Validate()
        {
            // The position is checked first, so a record with neither a valid position nor a valid
            // time reports only the position.
            if (!Position.IsValid)
            {
                throw new ArgumentOutOfRangeException("Position", "Die historische Fahrzeugposition hat keine gültige geographische Koordinate.");
            }

            // DateTime.MinValue stands for a time that was never set.
            if (Time == DateTime.MinValue)
            {
                throw new ArgumentOutOfRangeException("Time", "Die historische Fahrzeugposition hat keine gültige Uhrzeit.");
            }
        }

        public override string ToString()
        {
            // Joins time, position, type and comment with single spaces; an empty comment leaves a
            // trailing space.
            return string.Format("{0} {1} {2} {3}", this.Time.ToString(), this.Position.ToString(), this.Type.ToString(), Comment);
        }
    }
}
