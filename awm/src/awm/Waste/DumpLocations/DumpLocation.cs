/*
 * Holds the data of an unloading site on top of Location: its type, staffing settings, opening
 * hours, contact, codes, tour limits and the fractions it accepts. Most setters call SetDirty with
 * the old and new value and then raise PropertyChanged. The Fractions list is wired by its setter
 * so that added entries point back here and removed ones lose that link. HasDirtyComponents joins
 * the base flag with each entry's IsDirty, and setting it clears every entry's flag. Both
 * constructors end by assigning Fractions, which wires the list and marks the object dirty.
 */
using System;
using System.ComponentModel;
using zalnetec.awm.Data.Collections;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Regions;
using Zalnetec.Library;

namespace zalnetec.awm.Waste.DumpLocations
{
    /// <summary>
    /// Friendly names give the German article and the singular and plural forms for user-facing
    /// messages.
    /// </summary>
    [Serializable, Zalnetec.Library.Data.FriendlyName("Die", "Entladestelle", "Die", "Entladestellen")]
    public class DumpLocation : Location
    {
        /// <summary>
        /// Every constructor must create Fractions, because its setter hooks the list events that
        /// keep each entry's Location back-reference in step.
        /// </summary>
        public DumpLocation()
        {
            this.Fractions = new BindingListWrapper<FractionOnDumpLocation>();
        }

        /// <summary>
        /// Erzeugt eine neue <see cref="DumpLocation"/> anhand der Daten einer bestehenden
        /// <see cref="Location"/>.
        /// </summary>
        /// <param name="baseLocation">Die als Basis zu verwendende <see cref="Location"/></param>
        public DumpLocation (Location baseLocation)
        {
            // baseLocation must not be null, because its Address is read at once and a null
            // baseLocation throws here.
            if (baseLocation.Address != null)
            {
                // Address and Region are built as new objects from the base location's ones; when
                // either is null, this instance keeps its own default.
                this.Address = new AddressInformation(baseLocation.Address);
            }
            // Position is assigned directly from the base location, not rebuilt through a
            // constructor like Address and Region.
            this.Position = baseLocation.Position;
            if (baseLocation.Region != null)
            {
                this.Region = new GeographicRegion(baseLocation.Region);
            }
            this.Fractions = new BindingListWrapper<FractionOnDumpLocation>();
        }

        /// <summary>
        /// The value is computed from the base flag and the entries, so it is kept out of XML
        /// serialization.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [Browsable(false)]
        public override bool HasDirtyComponents
        {
            get
            {
                // Checks the base flag first and only then scans the entries; for example, base
                // false with one of three entries dirty gives true.
                if (base.HasDirtyComponents) return true;

                // The fractions field is null until a constructor assigns it, so the getter must
                // handle that state instead of failing.
                if (this.Fractions != null)
                {
                    foreach (FractionOnDumpLocation item in this.Fractions)
                    {
                        if (item.IsDirty) return true;
                    }
                }

                return false;
            }
            // Marks every fraction entry as not dirty whatever the value, so setting true also
            // clears the entries' own flags.
            protected set
            {
                if (this.Fractions != null)
                {
                    foreach (FractionOnDumpLocation item in this.Fractions)
                    {
                        item.MarkAsNotDirty();
                    }
                }
                // The base flag is written only after the entries have been cleared, so the
                // entries' flags are cleared whatever value is passed in.
                base.HasDirtyComponents = value;
            }
        }

        private DumpLocationType type;
        public DumpLocationType Type
        {
            get
            {
                return this.type;
            }
            set
            {
                // SetDirty runs before the field is overwritten, so it still receives the previous
                // value to compare with the new one; every setter that calls it follows the same
                // order.
                this.SetDirty(this.type, value);
                this.type = value;
                this.OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// staffRequirementGroup, code and externalId start as empty strings, while openingHours
        /// and contact start as null.
        /// </summary>
        private string staffRequirementGroup = string.Empty;
        public string StaffRequirementGroup
        {
            get { return this.staffRequirementGroup; }
            set
            {
                this.SetDirty(this.staffRequirementGroup, value);
                this.staffRequirementGroup = value;
                this.OnPropertyChanged("StaffRequirementGroup");
            }
        }

        private bool ignoreForStaffPlanning;       
        public bool IgnoreForStaffPlanning
        {
            get { return this.ignoreForStaffPlanning; }
            set
            {
                this.SetDirty(this.ignoreForStaffPlanning, value);
                this.ignoreForStaffPlanning = value;
                this.OnPropertyChanged("IgnoreForStaffPlanning");
            }
        }

        /// <summary>
        /// UnknownBoolean allows a third state, so a location whose self-service status was never
        /// entered stays Unbekannt rather than false.
        /// </summary>
        private UnknownBoolean isSelfService = UnknownBoolean.Unbekannt;
        public UnknownBoolean IsSelfService
        {
            get { return this.isSelfService; }
            set
            {
                this.SetDirty(this.isSelfService, value);
                this.isSelfService = value;
                this.OnPropertyChanged("IsSelfService");
            }
        }

        private UnknownBoolean hasParkingLot = UnknownBoolean.Unbekannt;
        public UnknownBoolean HasParkingLot
        {
            get { return this.hasParkingLot; }
            set
            {
                this.SetDirty(this.hasParkingLot, value);
                this.hasParkingLot = value;
                this.OnPropertyChanged("HasParkingLot");
            }
        }


        /// <summary>
        /// Defaults to TimeSpan.Zero until a value is set.
        /// </summary>
        private TimeSpan duration;
        public TimeSpan Duration
        {
            get
            {
                return this.duration;
            }
            set
            {
                this.SetDirty(this.duration, value);
                this.duration = value;
                this.OnPropertyChanged("Duration");
            }
        }

        private string openingHours;
        public string OpeningHours
        {
            get
            {
                return this.openingHours;
            }
            set
            {
                this.SetDirty(this.openingHours, value);
                this.openingHours = value;
                this.OnPropertyChanged("OpeningHours");
            }
        }

        private string contact;
        public string Contact
        {
            get
            {
                return this.contact;
            }
            set
            {
                this.SetDirty(this.contact, value);
                this.contact = value;
                this.OnPropertyChanged("Contact");
            }
        }

        private string code = "";
        public string Code
        {
            get 
            {
                return this.code; 
            }
            set
            {
                this.SetDirty(this.code, value);
                this.code = value;
                this.OnPropertyChanged("Code");
            }
        }

        private string externalId = string.Empty;
        public string ExternalId
        {
            get
            {
                return this.externalId;
            }
            set
            {
                this.SetDirty(this.externalId, value);
                this.externalId = value;
                this.OnPropertyChanged("ExternalId");
            }
        }

        /// <summary>
        /// CommunityId, WasteContractorId, MinTours and MaxTours do not call SetDirty, so changing
        /// only these does not make the object dirty.
        /// </summary>
        private int? communityId;
        /// <summary>
        /// Still raises PropertyChanged, so bound views update even though no dirty flag is set.
        /// </summary>
        public int? CommunityId
        {
            get { return this.communityId; }
            set
            {
                this.communityId = value;
                this.OnPropertyChanged("CommunityId");
            }
        }
        
        private int? wasteContractorId;
        public int? WasteContractorId
        {
            get { return this.wasteContractorId; }
            set
            {
                this.wasteContractorId = value;
                this.OnPropertyChanged("WasteContractorId");
            }
        }

        private BindingListWrapper<FractionOnDumpLocation> fractions;
        /// <summary>
        /// Each assigned list gets new handlers, and handlers on a replaced list are not removed.
        /// Assigning null throws, because the setter subscribes to the list's events.
        /// </summary>
        public virtual BindingListWrapper<FractionOnDumpLocation> Fractions
        {
            get { return this.fractions; }
            set
            {
                this.fractions = value;
                this.fractions.BeforeRemove += delegate(object sender, ListChangedEventArgs args)
                {
                    // Clears the back-reference before the entry leaves the list, while it can
                    // still be found at NewIndex.
                    this.fractions[args.NewIndex].Location = null;
                    // Through the overridden setter this also clears the dirty flag of every entry
                    // still in the list, including the one just detached, and then sets the base
                    // flag to true.
                    this.HasDirtyComponents = true;
                };
                this.fractions.ListChanged += delegate(object sender, ListChangedEventArgs args)
                {
                    if (args.ListChangedType == ListChangedType.ItemAdded)
                    {
                        // Runs before Location is assigned: the setter clears all entry flags
                        // first, so the SetDirty call in the new entry's Location setter leaves
                        // that entry dirty afterwards.
                        this.HasDirtyComponents = true;
                        // Added entries point back to this location; a later removal sets that
                        // back-reference to null.
                        this.fractions[args.NewIndex].Location = this;
                    }
                    // Notifies for every change type, but only ItemAdded marks the location dirty
                    // here; an ItemChanged event, for example, only raises PropertyChanged.
                    this.OnPropertyChanged("Fractions");
                };
                
                // Both constructors pass through here, so a newly built instance has its component
                // flag set as soon as it is created.
                this.HasDirtyComponents = true;
                this.OnPropertyChanged("Fractions");
            }
        }

        /// <summary>
        /// No order between MinTours and MaxTours is enforced here, and either may be null.
        /// </summary>
        private int? minTours;
        public int? MinTours
        {
            get
            {
                return this.minTours;
            }
            set
            {
                this.minTours = value;
                this.OnPropertyChanged("MinTours");
            }
        }

        private int? maxTours;
        public int? MaxTours
        {
            get
            {
                return this.maxTours;
            }
            set
            {
                this.maxTours = value;
                this.OnPropertyChanged("MaxTours");
            }
        }
    }
}
