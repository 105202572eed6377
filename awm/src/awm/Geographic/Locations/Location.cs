/*
 * Abstract base for addressed places that adds a release flag, an optional region and a
 * LocationGln string, and extends dirty tracking to the region. Setting Region moves the
 * PropertyChanged subscription from the old region to the new one. Changes inside the region then
 * mark this location as having dirty components and are re-raised as "Region.<property>".
 */
using System;
using System.ComponentModel;
using Zennetia.SyraLor;
using Zalnetec.Library.Data;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Regions;

namespace zalnetec.awm.Geographic.Locations
{
    /// <summary>
    /// Stellt einen Ort dar
    /// </summary>
    [Serializable]
    [FriendlyName("Der", "Standort", "Die", "Standorte")]
    public abstract class Location : AddressLocation
    {
        public Location()
        {
        }

        private bool isReleased;

        private GeographicRegion region;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string locationGln=string.Empty;

        [System.Xml.Serialization.XmlIgnore]
        [Browsable(false)]
        public override bool HasDirtyComponents
        {
            // Reports dirty components when the base has any, or when the attached region is
            // itself dirty or has dirty components of its own.
            get
            {
                //check if Base values are dirty:
                if (base.HasDirtyComponents)
                    return true;

                //check if region is dirty:
                if (Region != null)
                {
                    if (Region.IsDirty)
                        return true;
                    if (Region.HasDirtyComponents)
                        return true;
                }

                //no dirties
                return false;
            }

            // Every assignment, whether true or false, first marks the attached region as not
            // dirty and then passes the value on to the base.
            protected set
            {
                if (Region != null)
                    Region.MarkAsNotDirty();

                //update Dirty on base object...
                base.HasDirtyComponents = value;
            }
        }

        public bool IsReleased
        {
            get { return isReleased; }
            set { SetDirty(isReleased, value); isReleased = value; OnPropertyChanged("IsReleased"); }
        }

        public GeographicRegion Region
        {
            get { return region; }
            set
            {
                // SetDirty receives the old value, which is only available before the field is
                // overwritten below.
                SetDirty(region, value);
                // Detaching from the replaced region stops its later changes from flagging this
                // location.
                if (region != null)
                    region.PropertyChanged -= region_PropertyChanged;

                region = value;
                
                if (region != null)
                    region.PropertyChanged += region_PropertyChanged;

                OnPropertyChanged("Region");
            }
        }

        public string LocationGln
        {
            get { return locationGln; }
            set { SetDirty(locationGln, value); locationGln = value; OnPropertyChanged("LocationGln"); }
        }
        
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Raised for any property change on the attached region, so the change is prefixed with
        /// "Region." before it is forwarded to this object's listeners.
        /// </summary>
        void region_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.HasDirtyComponents = true;
            OnPropertyChanged("Region." + e.PropertyName);
        }


    }
}
