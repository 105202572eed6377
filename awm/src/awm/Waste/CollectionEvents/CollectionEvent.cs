/*
 * Models one recorded emptying of a waste container as a point object, holding its weight, time,
 * chip number, container, tracking waypoint and vehicle, plus lock and export flags. Most setters
 * pass the old and new value to SetDirty and then raise a change notification, while Chipnumber
 * and IsLocked only raise the notification. Equals identifies an event by time, weight and
 * container, and ToString builds a German one-line description.
 */
using System;
using System.Xml.Serialization;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Waste.CollectionEvents
{
    [FriendlyName("Die", "Leerung", "Die", "Leerungen")]
    public class CollectionEvent : PointObject
    {
        public decimal Weight
        {
            get { return weight; }
            set
            {
                // SetDirty gets the old value before the field is overwritten, so swapping these
                // two lines would hand it the new value twice.
                this.SetDirty(weight, value);
                weight = value;
                this.OnPropertyChanged("Weight");
            }
        }
        private decimal weight;

        public System.DateTime Time
        {
            get { return time; }
            set
            {
                this.SetDirty(time, value);
                time = value;
                this.OnPropertyChanged("Time");
            }
        }
        /// <summary>
        /// A new event holds the local time of its creation until Time is set.
        /// </summary>
        private DateTime time = DateTime.Now;

        public string Chipnumber
        {
            get { return chipnumber; }
            set
            {
                chipnumber = value;
                this.OnPropertyChanged("Chipnumber");
            }
        }
        private string chipnumber = "";

        public bool IsLocked
        {
            get { return isLocked; }
            set
            {
                isLocked = value;
                this.OnPropertyChanged("IsLocked");
            }
        }
        private bool isLocked = false;

        public CollectionVat Vat
        {
            get { return vat; }
            set
            {
                this.SetDirty(vat, value);
                vat = value;
                this.OnPropertyChanged("Vat");
            }
        }
        private CollectionVat vat;

        public TrackingWaypoint Waypoint
        {
            get { return waypoint; }
            set
            {
                this.SetDirty(waypoint, value);
                waypoint = value;
                this.OnPropertyChanged("Waypoint");
            }
        }
        private TrackingWaypoint waypoint;

        /// <summary>
        /// XmlSerializer leaves this property out, so an event read back from XML has no vehicle.
        /// </summary>
        [XmlIgnore]
        public Vehicle Vehicle
        {
            get { return vehicle; }
            set
            {
                this.SetDirty(vehicle, value);
                vehicle = value;
                this.OnPropertyChanged("Vehicle");
            }
        }
        [XmlIgnore]
        private Vehicle vehicle;

        public bool IsExported
        {
            get { return isExported; }
            set
            {
                this.SetDirty(isExported, value);
                isExported = value;
                this.OnPropertyChanged("IsExported");
            }
        }
        private bool isExported;

        /// <summary>
        /// Checks if parameter object is equal to this instance.
        /// </summary>
        /// <param name="obj">CollectionEvent to compare to.</param>
        public override bool Equals(object obj)
        {
            // Only Time, Weight and Vat take part; chip number, waypoint, vehicle and both flags
            // are ignored.
            CollectionEvent ce = obj as CollectionEvent;
            if (ce == null) return false;
            if (!ce.Time.Equals(this.Time)) return false;
            if (!ce.Weight.Equals(this.Weight)) return false;
            // If either event has no Vat, the result is false even when time and weight match.
            if (this.Vat == null || ce.Vat == null) return false;
            if (!ce.Vat.Equals(this.Vat)) return false;
            return true;
        }

        public override string ToString()
        {
            // Weight is cast to double before ToInvariantString, and Time is written as
            // day.month.year with hours, minutes and seconds on a 24-hour clock.
            return $"{Vat.ToStringIfNotNull()} mit {((double)Weight).ToInvariantString()} kg geleert {Time.ToString("dd.MM.yyyy HH:mm:ss")}";
        }
    }
}
