/*
 * Represents a waste bin whose setters mostly call SetDirty with the old and new value before
 * storing it, then raise a property-changed notification, so the LayerObject base can track
 * unsaved changes. Three bindable child lists (service infos, dump locations, blocklist entries)
 * are wired in the constructor and again in their setters: removals are queued in deleted-item
 * lists and list changes set the dirty-components flag. Several values are derived on read:
 * CollectionsPerYear is a cached sum over current collection services, Tariffs and TariffInfo
 * merge current collection and cleaning services, and CurrentLocation prefers the collection point
 * over the depot. A copy constructor builds an unnamed bin from another one, and a comparer
 * matches bins by Name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using zalnetec.awm.Data;
using zalnetec.awm.Data.Collections;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Planning.Tours;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVatDepots;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Waste.CollectionVats
{
    [Serializable]
    [FriendlyName("Der", "Behälter", "Die", "Behälter")]
    public class CollectionVat : LayerObject
    {
        public const string NoRFID = "#NORFID";
        private string chipnumber = "";
        private string chipnumberAlternative;
        private DateTime? lastMovement;
        private string description = "";
        private BinConstructionMaterial material = BinConstructionMaterial.Kunststoff;
        private BinConstructionType constructionType;
        private int volume;
        private string group = "";
        /// <summary>
        /// Set when the instance is created; the copy constructor copies the source's value and
        /// then overwrites it with the current time again.
        /// </summary>
        private DateTime created = DateTime.Now;
        private DateTime? deleted;
        private bool isDeleted;
        private double fillLevel;
        private DateTime? fillLevelLastChange;
        private string externalId = "";
        private double weight;
        private double alternativeWeight;
        private Fraction fraction;
        private CollectionService service;
        private string sensorId;
        private BinType type;
        /// <summary>
        /// -1 means "not computed yet": the CollectionsPerYear getter fills it from the current
        /// collection services, and every ServiceInfos list change puts it back to -1.
        /// </summary>
        private int collectionsPerYear = -1;
        private string ownername = "";
        private string ownernumber = "";
        private bool isInactive;
        private double serviceTime;
        private double alternativeServiceTime;
        private double collectionTime;
        private DateTime? activationDate;
        private CollectionPoint collectionPoint;
        private CollectionVatDepot collectionVatDepot;

        /// <summary>
        /// Holds service infos removed from ServiceInfos until ClearDeletedServiceInfos runs; while
        /// it has entries, HasDirtyComponents reports true.
        /// </summary>
        private List<BinServiceInfo> deletedServiceInfos = new List<BinServiceInfo>();
        /// <summary>
        /// Null until the ServiceInfos setter runs; the constructor assigns it through that setter
        /// so the removal and change handlers are attached before any item is added.
        /// </summary>
        private BindingListWrapper<BinServiceInfo> _serviceInfos;
        private List<CollectionVatMovement> movements = new List<CollectionVatMovement>();
        private List<BinSnapshot> snapshots = new List<BinSnapshot>();
        /// <summary>
        /// Created inline so the constructor can attach its handlers to this first instance; a list
        /// assigned later through DumpLocations gets the same handlers.
        /// </summary>
        private BindingListWrapper<BinDumpLocation> dumpLocations = new BindingListWrapper<BinDumpLocation>();
        public List<BinDumpLocation> DeletedDumpLocations { get; set; } = new List<BinDumpLocation>();
        private string invoiceType;
        private string customerName = "";
        private string customerReferenceNumber = "";
        public List<BinBlocklistEntry> DeletedBinBlocklistEntries { get; set; } = new List<BinBlocklistEntry>();
        private BindingListWrapper<BinBlocklistEntry> binBlocklistEntries = new BindingListWrapper<BinBlocklistEntry>();

        /// <summary>
        /// The order of steps matters. Assigning through the ServiceInfos property, not the field,
        /// attaches the service-info handlers. Setting Fraction to null goes through its setter, so
        /// every new bin starts with one snapshot whose old and new fractions are both null.
        /// </summary>
        internal CollectionVat()
        {
            Name = null;
            ServiceInfos = new BindingListWrapper<BinServiceInfo>();
            Fraction = null;
            // The inline-created dump location and blocklist lists need their handlers attached
            // here; without this, removals from them would not be queued and changes would not
            // mark the bin dirty.
            DumpLocations.ListChanged += DumpLocationsOnListChanged;
            DumpLocations.BeforeRemove += DumpLocationsOnBeforeRemove;
            BinBlocklistEntries.ListChanged += BinBlocklistEntriesOnListChanged;
            BinBlocklistEntries.BeforeRemove += BinBlocklistEntriesOnBeforeRemove;
        }

        /// <summary>
        /// Raised by the Volume setter after the normal property-changed notification, for
        /// listeners that only care about volume.
        /// </summary>
        public event Action<CollectionVat> VolumeChanged;

        protected void RaiseVolumeChanged()
        {
            // Without this check an event with no subscribers would throw a NullReferenceException
            // on invocation.
            if (VolumeChanged != null)
            {
                VolumeChanged(this);
            }
        }
        private void DumpLocationsOnListChanged(object sender, ListChangedEventArgs e)
        {
            // An edit to a property of one dump location is ignored here; only adds, removals,
            // resets and moves mark dirty components and notify.
            if (e.ListChangedType != ListChangedType.ItemChanged)
            {
                HasDirtyComponents = true;
                OnPropertyChanged(nameof(DumpLocations));
            }
        }

        private void DumpLocationsOnBeforeRemove(object sender, ListChangedEventArgs e)
        {
            // BeforeRemove fires while the item is still in the list at e.NewIndex, so it can be
            // read and kept for deletion. The sender is cast to BindingList, so the event source
            // has to be one.
            DeletedDumpLocations.Add(((BindingList<BinDumpLocation>)sender)[e.NewIndex]);
        }

        /// <summary>
        /// Chains to the parameterless constructor so the lists and their handlers exist first,
        /// then copies settings through the setters, which marks each copied value dirty. Chip
        /// numbers, external id, sensor id, fill level, depot, activation date, movements and
        /// snapshots are not copied, and Name stays null.
        /// </summary>
        public CollectionVat(CollectionVat vat)
            : this()
        {
            this.AlternativeWeight = vat.AlternativeWeight;
            this.CollectionPoint = vat.CollectionPoint;
            this.ConstructionType = vat.ConstructionType;
            // Going through the setter adds a second snapshot to the new bin, with the source's
            // fraction as the new value.
            this.Fraction = vat.Fraction;
            this.Material = vat.Material;
            this.Name = null;
            this.ServiceTime = vat.ServiceTime;
            this.AlternativeServiceTime = vat.AlternativeServiceTime;
            this.Volume = vat.Volume;
            this.Weight = vat.Weight;
            this.Group = vat.Group;
            this.Created = vat.Created;
            this.Deleted = vat.Deleted;
            this.IsDeleted = vat.IsDeleted;
            this.Description = vat.Description;
            this.IsInactive = vat.isInactive;
            this.Ownernumber = vat.Ownernumber;
            this.Ownername = vat.Ownername;
            this.Service = vat.Service;
            this.InvoiceType = vat.InvoiceType;
            this.CollectionTime = vat.CollectionTime;
            this.Type = vat.Type;
            // Overwrites the Created value copied a few lines above, so the copy counts as created
            // now.
            this.Created = DateTime.Now;

            // Only collection services valid today are copied; cleaning services and expired or
            // future entries are left behind.
            foreach (var b in vat.CurrentBinServicesWithCollection)
            {
                // Each add raises ItemAdded on the new list, which stamps this bin's Id on the
                // item and resets the collections cache. Season dates become new Date objects
                // built from their Days value, not the source's instances.
                _serviceInfos.Add(new BinServiceInfo
                {
                    CollectionsPerYear = b.CollectionsPerYear,
                    Description = b.Description,
                    DivergentStart = b.DivergentStart,
                    SeasonEnd = b.SeasonEnd == null ? null : new Date(b.SeasonEnd.Days),
                    SeasonStart = b.SeasonStart == null ? null : new Date(b.SeasonStart.Days),
                    ServiceType = b.ServiceType,
                    ValidFrom = b.ValidFrom,
                    ValidUntil = b.ValidUntil,
                    Weekday = b.Weekday,
                    Tariff = b.Tariff
                });
            }

            foreach (var dumpLocation in vat.DumpLocations)
            {
                // Each copy gets a new BinDumpLocation that points at the same DumpLocation; the
                // add goes to the field, but the handlers are on that same list, so dirty
                // components are still flagged.
                dumpLocations.Add(new BinDumpLocation { DumpLocation = dumpLocation.DumpLocation });
            }

            foreach (var blocklistEntry in vat.BinBlocklistEntries)
            {
                binBlocklistEntries.Add(new BinBlocklistEntry(blocklistEntry));
            }
        }

        public override string ToString()
        {
            // Reading CollectionsPerYear here can compute and cache the value. Example: chip "A1",
            // volume 240 and two current services with 26 collections each give "#A1 <fraction
            // text> 240 52x".
            return String.Format("#{0} {1} {2} {3}x", this.Chipnumber, Fraction.ToStringIfNotNull(), this.Volume.ToString(), this.CollectionsPerYear.ToString());
        }

        [System.Xml.Serialization.XmlIgnore, Browsable(false)]
        public override bool HasDirtyComponents
        {
            // True if the base flag is set, if the assigned fraction is itself dirty or has dirty
            // components, or if removed service infos are waiting. Deleted dump locations and
            // blocklist entries are not checked here; their handlers set the base flag instead.
            get
            {
                if (base.HasDirtyComponents)
                    return true;

                // The type pattern doubles as a null check, so a bin without a fraction skips this
                // test.
                if (this.Fraction is Fraction && (Fraction.IsDirty || Fraction.HasDirtyComponents))
                    return true;

                if (deletedServiceInfos.Any())
                    return true;

                return false;
            }
            // Writes only the base flag, so setting it to false still leaves the getter true while
            // the fraction is dirty or deleted service infos are queued.
            protected set { base.HasDirtyComponents = value; }
        }

        public string Chipnumber
        {
            get { return chipnumber; }
            set
            {
                // SetDirty receives the old value before the field is overwritten, so it can
                // compare old with new.
                this.SetDirty(chipnumber, value);
                chipnumber = value;
                OnPropertyChanged();
            }
        }
        public string ChipnumberAlternative
        {
            get { return chipnumberAlternative; }
            set
            {
                this.SetDirty(chipnumberAlternative, value);
                chipnumberAlternative = value;
                OnPropertyChanged();
            }
        }

        public DateTime? LastMovement
        {
            get { return lastMovement; }
            set
            {
                // This setter skips SetDirty, so a new movement time alone does not mark the bin
                // as changed.
                lastMovement = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                this.SetDirty(description, value);
                description = value;
                OnPropertyChanged();
            }
        }
        public BinConstructionMaterial Material
        {
            get { return material; }
            set
            {
                this.SetDirty(material, value);
                material = value;
                OnPropertyChanged();
            }
        }
        public BinConstructionType ConstructionType
        {
            get { return constructionType; }
            set
            {
                this.SetDirty(constructionType, value);
                constructionType = value;
                OnPropertyChanged();
            }
        }
        public int Volume
        {
            get { return volume; }
            set
            {
                // Negative values throw before anything changes; zero is accepted.
                if (value < 0)
                    throw new ArgumentException("Das Volumen muss größer als 0 sein!");
                this.SetDirty(volume, value);
                volume = value;
                OnPropertyChanged();
                // Runs after OnPropertyChanged, so VolumeChanged listeners see the bin in its
                // final state.
                RaiseVolumeChanged();
            }
        }

        public string Group
        {
            get { return group; }
            set
            {
                this.SetDirty(group, value);
                group = value;
                OnPropertyChanged();
            }
        }
        public DateTime Created
        {
            get { return created; }
            set
            {
                this.SetDirty(created, value);
                created = value;
                OnPropertyChanged();
            }
        }

        public DateTime? Deleted
        {
            get { return deleted; }
            set
            {
                this.SetDirty(deleted, value);
                deleted = value;
                OnPropertyChanged();
            }
        }
        public bool IsDeleted
        {
            get { return isDeleted; }
            set
            {
                this.SetDirty(isDeleted, value);
                isDeleted = value;
                OnPropertyChanged();
            }
        }

        public double FillLevel
        {
            get { return fillLevel; }
            set
            {
                this.SetDirty(fillLevel, value);
                fillLevel = value;
                OnPropertyChanged();
            }
        }
        public DateTime? FillLevelLastChange
        {
            get { return fillLevelLastChange; }
            set
            {
                this.SetDirty(fillLevelLastChange, value);
                fillLevelLastChange = value;
                OnPropertyChanged();
            }
        }

        public string ExternalId
        {
            get { return externalId; }
            set
            {
                this.SetDirty(externalId, value);
                externalId = value;
                OnPropertyChanged();
            }
        }

        public double Weight
        {
            get { return weight; }
            set
            {
                // Negative weights are rejected before the field or dirty state is touched; zero
                // is allowed.
                if (value < 0)
                    throw new ArgumentOutOfRangeException("Das Gewicht muss 0 oder größer als 0 kg sein!");

                this.SetDirty(weight, value);
                weight = value;

                OnPropertyChanged();
            }
        }
        public double AlternativeWeight
        {
            get { return alternativeWeight; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("Das Gewicht muss 0 oder größer als 0 kg sein!");
                this.SetDirty(alternativeWeight, value);
                alternativeWeight = value;

                OnPropertyChanged();
            }
        }

        public Fraction Fraction
        {
            get { return fraction; }
            set
            {
                // Only fractions without child fractions may be assigned; a parent fraction throws
                // with a list of its children's names. The null-conditional on value keeps the
                // message from failing when value is null.
                if (FractionHelper.GetChildFractions(value).Any())
                    throw new Exception("Die Fraktion " + value?.Name + " ist Überfraktion folgender Fraktionen: " + string.Join(", ", FractionHelper.GetChildFractions(value).Select(f => f.Name)));

                // A snapshot is recorded on every assignment, even when the value is unchanged,
                // and before the dirty check.
                Snapshots.Add(new BinSnapshot() {ValidFrom = DateTime.Now, Bin = this, NewFraction = value, OldFraction = fraction });

                this.SetDirty(fraction, value);
                fraction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Auswahl eines Abholservices
        /// </summary>
        public CollectionService Service
        {
            get { return service; }
            set
            {
                this.SetDirty(service, value);
                service = value;
                OnPropertyChanged();
            }
        }

        public string SensorId
        {
            get { return sensorId; }
            set
            {
                this.SetDirty(sensorId, value);
                sensorId = value;
                OnPropertyChanged();
            }
        }

        public BinType Type
        {
            get { return type; }
            set
            {
                this.SetDirty(type, value);
                type = value;
                OnPropertyChanged();
            }
        }
        public int CollectionsPerYear
        {
            // Lazy and cached. Example: current collection services with 26 and 52 collections
            // give 78, and that number is kept until the ServiceInfos list raises a change. With
            // no current collection service the result is 0.
            get
            {
                if (collectionsPerYear == -1)
                {
                    if (CurrentBinServicesWithCollection.Any())
                        collectionsPerYear = CurrentBinServicesWithCollection.Sum(x => x.CollectionsPerYear);
                    else
                    {
                        collectionsPerYear = 0;
                    }
                }
                return collectionsPerYear;
            }
            // Assignments are discarded; the value always comes from the service list.
            set { }
        }

        public List<CollectionTariff> Tariffs
        {
            // Current collection and cleaning services are merged, ordered newest ValidFrom first
            // with higher Id breaking ties, and stripped of null tariffs. One tariff per Id is
            // kept, taken from the newest service that carries it. Example: tariff T1 on an older
            // and a newer service, T2 on one in between, gives T1 from the newer service, then T2.
            get
            {
                return CurrentBinServicesWithCollection.Union(CurrentBinServicesWithCleaning)
                    .OrderByDescending(x => x.ValidFrom)
                    .ThenByDescending(x => x.Id)
                    .Select(bsi => bsi.Tariff)
                    .Where(tariff => tariff != null)
                    .GroupBy(tariff => tariff.Id)
                    .Select(tariffGroup => tariffGroup.First())
                    .ToList();
            }
            // Assignments are discarded; tariffs are always derived from the current services.
            set { }
        }

        public string TariffInfo
        {
            get
            {
                // Names are deduplicated and sorted before joining. Example: tariffs named "B",
                // "A", "B" give "A,B".
                return string.Join(",", Tariffs.Select(t => t.Name).Distinct().OrderBy(x => x));
            }
        }

        public string Ownername
        {
            get { return ownername; }
            set
            {
                this.SetDirty(ownername, value);
                ownername = value;
                OnPropertyChanged();
            }
        }
        public string Ownernumber
        {
            get { return ownernumber; }
            set
            {
                this.SetDirty(ownernumber, value);
                ownernumber = value;
                OnPropertyChanged();
            }
        }

        public bool IsInactive
        {
            get { return isInactive; }
            set
            {
                // Like the other tracked flags, setting this only records the change. Nothing in
                // this class filters inactive bins.
                this.SetDirty(isInactive, value);
                isInactive = value;
                OnPropertyChanged();
            }
        }

        public double ServiceTime
        {
            get { return serviceTime; }
            set
            {
                // Negative service times throw before any state changes; zero is valid.
                if (value < 0)
                    throw new ArgumentException("Die Servicezeit muss 0 oder größer als 0 sein!");
                this.SetDirty(serviceTime, value);
                serviceTime = value;
                OnPropertyChanged();
            }
        }

        public double AlternativeServiceTime
        {
            get { return alternativeServiceTime; }
            set
            {
                if (value < 0)
                    throw new ArgumentException("Die alternative Servicezeit muss 0 oder größer als 0 sein!");
                this.SetDirty(alternativeServiceTime, value);
                alternativeServiceTime = value;
                OnPropertyChanged();
            }
        }

        public double CollectionTime
        {
            get { return collectionTime; }
            set
            {
                if (value < 0)
                    throw new ArgumentException("Die Leerungszeit muss 0 oder größer als 0 sein!");
                this.SetDirty(collectionTime, value);
                collectionTime = value;
                OnPropertyChanged();
            }
        }
        public DateTime? ActivationDate
        {
            get { return activationDate; }
            set
            {
                this.SetDirty(activationDate, value);
                activationDate = value;
                OnPropertyChanged();
            }
        }

        public CollectionPoint CollectionPoint
        {
            get { return collectionPoint; }
            set
            {
                this.SetDirty(collectionPoint, value);
                this.collectionPoint = value;
                OnPropertyChanged();
                // CurrentLocation is derived from this value, so its listeners are notified as
                // well.
                OnPropertyChanged(nameof(CurrentLocation));
            }
        }

        public CollectionVatDepot CollectionVatDepot
        {
            get { return collectionVatDepot; }
            set
            {
                this.SetDirty(collectionVatDepot, value);
                this.collectionVatDepot = value;
                OnPropertyChanged();
                // Same reason as for CollectionPoint: a depot change can change CurrentLocation
                // when no collection point is set.
                OnPropertyChanged(nameof(CurrentLocation));
            }
        }

        public AddressLocation CurrentLocation
        {
            // A set collection point always wins. The depot is returned only when there is no
            // collection point, and null when neither is set.
            get
            {
                if (CollectionPoint != null)
                {
                    return CollectionPoint;
                }

                if (CollectionVatDepot != null)
                {
                    return CollectionVatDepot;
                }

                return null;
            }
        }

        public IEnumerable<BinServiceInfo> DeletedServiceInfos
        {
            // Read-only view of the queue filled by the ServiceInfos BeforeRemove handler.
            get { return deletedServiceInfos; }
        }

        public BindingListWrapper<BinServiceInfo> ServiceInfos
        {
            get { return _serviceInfos; }
            // The handlers are attached to each newly assigned list, and any assignment marks
            // dirty components. The setter does not call SetDirty and does not reset the
            // collections cache itself.
            set
            {
                _serviceInfos = value;
                this.HasDirtyComponents = true;
                _serviceInfos.BeforeRemove += (sender, args) =>
                {
                    // The removed item gets this bin's Id before it is queued, so the deletion
                    // record points back to this bin.
                    _serviceInfos[args.NewIndex].BinId = this.Id;
                    deletedServiceInfos.Add(_serviceInfos[args.NewIndex]);
                    this.HasDirtyComponents = true;
                };
                _serviceInfos.ListChanged += (sender, args) =>
                {
                    // Any change to the list invalidates the cached CollectionsPerYear, so the
                    // next read recomputes it.
                    collectionsPerYear = -1;
                    if (args.ListChangedType == ListChangedType.ItemAdded)
                    {
                        // New entries are tied to this bin through its current Id.
                        _serviceInfos[args.NewIndex].BinId = this.Id;
                    }
                    else if (args.ListChangedType == ListChangedType.ItemChanged)
                    {
                        // Only an edit to an existing entry notifies the derived values and the
                        // collection point's CollectionsPerYearInfo. An add or removal raises only
                        // ServiceInfos.
                        OnPropertyChanged("CollectionsPerYear");
                        OnPropertyChanged(nameof(TariffInfo));
                        CollectionPoint?.OnPropertyChanged(nameof(CollectionPoint.CollectionsPerYearInfo));
                    }

                    this.HasDirtyComponents = true;

                    OnPropertyChanged("ServiceInfos");
                };
                OnPropertyChanged("ServiceInfos");
            }
        }

        public IEnumerable<BinServiceInfo> CurrentBinServicesWithCollection
        {
            get
            {
                // Re-evaluated on each enumeration against today's date. Both ends are inclusive,
                // so a service ending today still counts. A ValidFrom with a time later than
                // midnight today does not count until tomorrow, because it is compared with
                // today's date at midnight.
                return _serviceInfos
                   .Where(x => x.ServiceType == BinServiceType.Collection &&
                        x.ValidFrom <= DateTime.Now.Date &&
                        (x.ValidUntil == null || x.ValidUntil >= DateTime.Now.Date))
                   .OrderByDescending(x => x.ValidFrom)
                   .ThenByDescending(x => x.Id);
            }
        }
        public IEnumerable<BinServiceInfo> CurrentBinServicesWithCleaning
        {
            get
            {
                // Same validity window and ordering as the collection services, but for cleaning
                // entries. Tariffs uses it.
                return _serviceInfos
                    .Where(x => x.ServiceType == BinServiceType.Cleaning &&
                        x.ValidFrom <= DateTime.Now.Date &&
                        (x.ValidUntil == null || x.ValidUntil >= DateTime.Now.Date))
                    .OrderByDescending(x => x.ValidFrom)
                    .ThenByDescending(x => x.Id);
            }
        }
        public List<CollectionVatMovement> Movements
        {
            get { return movements; }
            set
            {
                // Only replacing the whole list is tracked; adding to or removing from the
                // existing list does not mark the bin dirty.
                this.SetDirty(movements, value);
                this.movements = value;
                OnPropertyChanged();
            }
        }
        public List<BinSnapshot> Snapshots
        {
            get { return snapshots; }
            set
            {
                this.SetDirty(snapshots, value);
                this.snapshots = value;
                OnPropertyChanged();
            }
        }
        public BindingListWrapper<BinDumpLocation> DumpLocations
        {
            get { return dumpLocations; }
            // Replacing the list attaches the dump-location handlers to the new instance, so
            // removals from it are still queued in DeletedDumpLocations.
            set
            {
                this.SetDirty(dumpLocations, value);
                this.dumpLocations = value;
                this.dumpLocations.ListChanged += DumpLocationsOnListChanged;
                this.dumpLocations.BeforeRemove += DumpLocationsOnBeforeRemove;
                OnPropertyChanged();
            }
        }

        public string InvoiceType
        {
            get { return invoiceType; }
            set
            {
                this.SetDirty(invoiceType, value);
                this.invoiceType = value;
                OnPropertyChanged();
            }
        }

        public string CustomerName
        {
            get { return customerName; }
            // Unlike most setters, this one records the change but raises no property-changed
            // notification; CustomerReferenceNumber does the same.
            set
            {
                this.SetDirty(customerName, value);
                this.customerName = value;
            }
        }

        public string CustomerReferenceNumber
        {
            get { return customerReferenceNumber; }
            set
            {
                this.SetDirty(customerReferenceNumber, value);
                this.customerReferenceNumber = value;
            }
        }

        public BindingListWrapper<BinBlocklistEntry> BinBlocklistEntries
        {
            get { return binBlocklistEntries; }
            // IsBlocked depends on these entries, so replacing the list notifies it as well.
            set
            {
                this.SetDirty(binBlocklistEntries, value);
                this.binBlocklistEntries = value;
                binBlocklistEntries.ListChanged += BinBlocklistEntriesOnListChanged;
                binBlocklistEntries.BeforeRemove += BinBlocklistEntriesOnBeforeRemove;
                OnPropertyChanged(nameof(BinBlocklistEntries));
                OnPropertyChanged(nameof(IsBlocked));
            }
        }

        /// <summary>
        /// True if any entry is active today. A missing ValidFrom or ValidUntil leaves that side
        /// open, time of day is ignored, and both ends are inclusive. An empty list gives false,
        /// and an entry that ended yesterday does not count.
        /// </summary>
        public bool IsBlocked => BinBlocklistEntries.Any(entry => (!entry.ValidFrom.HasValue || entry.ValidFrom.Value.Date <= DateTime.Today) && (!entry.ValidUntil.HasValue || entry.ValidUntil.Value.Date >= DateTime.Today));


        /// <summary>
        /// Unlike dump locations, every change counts here, including edits to one entry, because
        /// changing an entry's dates can change IsBlocked.
        /// </summary>
        private void BinBlocklistEntriesOnListChanged(object sender, ListChangedEventArgs e)
        {
            HasDirtyComponents = true;
            OnPropertyChanged(nameof(BinBlocklistEntries));
            OnPropertyChanged(nameof(IsBlocked));
        }

        private void BinBlocklistEntriesOnBeforeRemove(object sender, ListChangedEventArgs e)
        {
            // Reads the entry while it is still in the list, as the dump-location removal handler
            // does.
            DeletedBinBlocklistEntries.Add(((BindingList<BinBlocklistEntry>)sender)[e.NewIndex]);
        }

        public bool Contains(string searchTerm)
        {
            // A chip number that fails to parse leaves 0, which formats as "00". A search for "0"
            // or "00" therefore matches any bin with a non-numeric chip number.
            ulong.TryParse(this.Chipnumber, out var chipNumber);
            ulong.TryParse(this.ChipnumberAlternative, out var alternativeChipNumber);
            // searchTerm must not be null. Text fields are compared in lower case with "ß" folded
            // to "ss", so "Strasse" finds "Straße".
            string replace = searchTerm.ToLower().Replace("ß", "ss");

            // The hex forms are uppercase and compared with the unmodified searchTerm, so the
            // match is case-sensitive. Example: chip "255" becomes "FF", found by "FF" but not by
            // "ff".
            if (Group.ToStringIfNotNull().ToLower().Replace("ß", "ss").Contains(replace) ||
                this.Id.ToStringIfNotNull().ToLower().Contains(replace) ||
                this.Name.ToStringIfNotNull().ToLower().Replace("ß", "ss").Contains(replace) ||
                this.Chipnumber.ToStringIfNotNull().ToLower().Replace("ß", "ss").Contains(replace) ||
                this.ExternalId.ToStringIfNotNull().ToLower().Contains(replace) ||
                this.ChipnumberAlternative.ToStringIfNotNull().ToLower().Replace("ß", "ss").Contains(replace) ||
                chipNumber.ToString("X2").Contains(searchTerm) ||
                alternativeChipNumber.ToString("X2").Contains(searchTerm))
                return true;
            // When no field of the bin itself matches, the result comes from the collection
            // point's own search.
            if (this.CollectionPoint != null) return this.CollectionPoint.Contains(searchTerm);
            return false;
        }

        public void ClearDeletedServiceInfos()
        {
            // Once the queue is empty, HasDirtyComponents no longer reports true because of
            // removed service infos.
            deletedServiceInfos.Clear();
        }

        public string TourNames
        {
            get
            {
                // Keeps only tours of the collection point whose first fraction equals or lies in
                // the hierarchy of this bin's fraction, and joins their names.
                if (CollectionPoint != null)
                    return CollectionPoint.TourList.Where(x => this.Fraction.IsEqualOrInHierarchy(x.FirstFraction)).Select(x => x.Name).ToStringList();
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Two bins are equal when their names are equal. All unnamed bins, including every fresh copy,
    /// are equal to each other and hash to 0, and a null argument to Equals throws.
    /// </summary>
    public class CollectionVatEqualityComparer : IEqualityComparer<CollectionVat>
    {
        public bool Equals(CollectionVat x, CollectionVat y)
        {
            return x.Name == y.Name;
        }
        public int GetHashCode(CollectionVat obj)
        {
            return obj.Name?.GetHashCode() ?? 0;
        }
        public CollectionVatEqualityComparer()
        {
        }
    }


}
