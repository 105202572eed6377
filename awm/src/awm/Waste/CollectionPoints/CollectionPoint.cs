using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zennetia.SyraLor;
using zalnetec.awm.Data;
using zalnetec.awm.Data.Collections;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Syralor;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.Management;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Waste.CollectionPoints
{
    /// <summary>
    /// Sammelstelle: ein Ort mit Behältern, der von Touren angefahren wird.
    /// </summary>
    [Serializable]
    [FriendlyName("Die", "Sammelstelle", "Die", "Sammelstellen")]
    public class CollectionPoint : Location
    {
        private string building = string.Empty;
        private double tops;
        private double serviceTime;
        private double weight1;
        private double weight2;
        private double weight3;
        private string comment = string.Empty;
        private string group = string.Empty;
        private CollectionSide side = CollectionSide.Unbekannt;
        private double heading;
        private double radius;
        private CollectionPointType type;
        private CollectionService service;
        private IndustryBranch industryBranch;
        private string externalId = string.Empty;
        private LatLon pickupPoint = LatLon.Empty;
        private string pickupPointDescription = string.Empty;
        private string pickupPointExternalId;
        private DateTime? pickupPointLastChange;
        private string locationInformation = string.Empty;
        private bool isLockable;
        private bool isBagCollectionPoint;
        private string ownerName = string.Empty;
        private string ownerNumber = string.Empty;
        private string ownerPhonenumber = string.Empty;
        private string ownerEmail;
        private string facilityNumber = string.Empty;
        private string zone = string.Empty;
        private string debitor;
        private string chargeId = string.Empty;
        private bool isDeleted;
        private TimeWindow timeWindow = new TimeWindow();
        private DateTime created = DateTime.Now;
        private WeekParity weekParity = WeekParity.Unknown;

        private BindingListWrapper<CollectionVat> vats;
        private BindingListWrapper<TourSequence> tourSequences;
        private BindingListWrapper<AddressInformation> additionalAddresses;

        public CollectionPoint()
        {
            // The setters hook the list events, so the lists must be set through them.
            Vats = new BindingListWrapper<CollectionVat>();
            TourSequences = new BindingListWrapper<TourSequence>();
            AdditionalAddresses = new BindingListWrapper<AddressInformation>();
        }

        /// <summary>
        /// Copies address, position and the point's own values. Bins and tour assignments stay
        /// with the original; additional addresses are copied as new objects.
        /// </summary>
        public CollectionPoint(CollectionPoint copy) : this()
        {
            Name = copy.Name;
            Position = copy.Position;
            Address = new AddressInformation(copy.Address);
            Inhabitants = copy.Inhabitants;
            Inhabitants2 = copy.Inhabitants2;
            Region = copy.Region;
            Building = copy.Building;
            Tops = copy.Tops;
            ServiceTime = copy.ServiceTime;
            Weight1 = copy.Weight1;
            Weight2 = copy.Weight2;
            Weight3 = copy.Weight3;
            Comment = copy.Comment;
            Group = copy.Group;
            Side = copy.Side;
            Heading = copy.Heading;
            Radius = copy.Radius;
            Type = copy.Type;
            Service = copy.Service;
            IndustryBranch = copy.IndustryBranch;
            PickupPoint = copy.PickupPoint;
            PickupPointDescription = copy.PickupPointDescription;
            LocationInformation = copy.LocationInformation;
            IsLockable = copy.IsLockable;
            IsBagCollectionPoint = copy.IsBagCollectionPoint;
            OwnerName = copy.OwnerName;
            OwnerNumber = copy.OwnerNumber;
            OwnerPhonenumber = copy.OwnerPhonenumber;
            OwnerEmail = copy.OwnerEmail;
            FacilityNumber = copy.FacilityNumber;
            Zone = copy.Zone;
            Debitor = copy.Debitor;
            ChargeId = copy.ChargeId;
            TimeWindow = new TimeWindow(copy.TimeWindow);
            foreach (var address in copy.AdditionalAddresses)
            {
                AdditionalAddresses.Add(new AddressInformation(address));
            }
        }

        #region bins

        [Browsable(false)]
        public BindingListWrapper<CollectionVat> Vats
        {
            get { return vats; }
            set
            {
                vats = value;
                vats.BeforeRemove += delegate (object sender, ListChangedEventArgs args)
                {
                    vats[args.NewIndex].CollectionPoint = null;
                    HasDirtyComponents = true;
                };
                vats.ListChanged += delegate (object sender, ListChangedEventArgs args)
                {
                    if (args.ListChangedType == ListChangedType.ItemAdded)
                    {
                        CollectionVat newVat = vats[args.NewIndex];
                        newVat.CollectionPoint = this;
                        // A bin at a collection point is never in a depot at the same time.
                        newVat.CollectionVatDepot = null;
                    }

                    if (args.ListChangedType != ListChangedType.ItemChanged)
                    {
                        HasDirtyComponents = true;
                    }
                    OnPropertyChanged("Vats");
                    OnPropertyChanged(nameof(CollectionsPerYearInfo));
                    OnPropertyChanged(nameof(VatSummary));
                };
                HasDirtyComponents = true;
                OnPropertyChanged("Vats");
            }
        }

        /// <summary>
        /// Summe der Volumina aller Behälter.
        /// </summary>
        public double TotalVatVolume
        {
            get { return Vats.Sum(v => (double)v.Volume); }
        }

        /// <summary>
        /// Anzahl der Behälter je Volumen und Fraktion.
        /// </summary>
        public List<CollectionVatGroup> VatSummary
        {
            get
            {
                return Vats.GroupBy(v => new { v.Volume, v.Fraction })
                    .Select(g => new CollectionVatGroup { Volume = g.Key.Volume, Fraction = g.Key.Fraction, Count = g.Count() })
                    .OrderBy(g => g.Fraction.ToStringIfNotNull())
                    .ThenBy(g => g.Volume)
                    .ToList();
            }
        }

        /// <summary>
        /// Die Fraktion der Behälter (die erste gesetzte).
        /// </summary>
        public Fraction Fraction
        {
            get { return Vats.Select(v => v.Fraction).FirstOrDefault(f => f != null); }
        }

        /// <summary>
        /// Leerungen pro Jahr der Behälter, aufsteigend und mit ", " getrennt, z.B. "13, 26".
        /// </summary>
        public string CollectionsPerYearInfo
        {
            get { return string.Join(", ", Vats.Select(v => v.CollectionsPerYear).Distinct().OrderBy(x => x)); }
        }

        /// <summary>
        /// Wochentage der gültigen Leerungen der Behälter.
        /// </summary>
        public IEnumerable<DayOfWeek> Weekdays
        {
            get
            {
                return Vats.SelectMany(v => v.CurrentBinServicesWithCollection)
                    .Where(s => s.Weekday.HasValue)
                    .Select(s => s.Weekday.Value)
                    .Distinct()
                    .OrderBy(d => ((int)d + 6) % 7)
                    .ToList();
            }
        }

        #endregion

        #region tours

        [Browsable(false)]
        public BindingListWrapper<TourSequence> TourSequences
        {
            get { return tourSequences; }
            set
            {
                tourSequences = value;
                tourSequences.ListChanged += delegate (object sender, ListChangedEventArgs args)
                {
                    HasDirtyComponents = true;
                    OnPropertyChanged("TourSequences");
                    OnPropertyChanged(nameof(TourNames));
                };
                HasDirtyComponents = true;
                OnPropertyChanged("TourSequences");
            }
        }

        /// <summary>
        /// Tourzuordnungen, die jetzt gelten: ohne Ende oder mit einem Ende, das noch nicht
        /// erreicht ist.
        /// </summary>
        public List<TourSequence> ValidTourSequences
        {
            get
            {
                DateTime now = DateTime.Now;
                return TourSequences.Where(ts => ts.ValidUntil == null || ts.ValidUntil >= now).ToList();
            }
        }

        /// <summary>
        /// Die Touren der gültigen Zuordnungen, jede einmal.
        /// </summary>
        public List<Tour> TourList
        {
            get { return ValidTourSequences.Where(ts => ts.Tour != null).Select(ts => ts.Tour).Distinct().ToList(); }
        }

        public string TourNames
        {
            get { return TourList.Select(t => t.Name).ToStringList(); }
        }

        /// <summary>
        /// Ordnet die Tour zu, wenn sie noch nicht gültig zugeordnet ist.
        /// </summary>
        public TourSequence AddTour(Tour tour)
        {
            return AddTour(tour, 0, false, LatLon.Empty, string.Empty, string.Empty, string.Empty, DateTime.Now, null);
        }

        /// <summary>
        /// Adds an assignment to the tour. With onlyIfNotAssigned, a tour that already has a valid
        /// assignment keeps it and that one is returned.
        /// </summary>
        public TourSequence AddTour(Tour tour, int sequence, bool isInactive, LatLon pickupPosition, string pickupPointDescription, string binInfo, string binIds, DateTime validFrom, DateTime? validUntil, bool onlyIfNotAssigned = true, string selectedIntervalsText = null)
        {
            if (onlyIfNotAssigned)
            {
                var existing = ValidTourSequences.FirstOrDefault(ts => ts.Tour == tour);
                if (existing != null)
                {
                    return existing;
                }
            }

            var tourSequence = new TourSequence(this)
            {
                Tour = tour,
                Sequence = sequence,
                IsInactive = isInactive,
                PickupPosition = pickupPosition,
                PickupPointDescription = pickupPointDescription,
                BinInfo = binInfo,
                BinIds = binIds,
                ValidFrom = validFrom,
                ValidUntil = validUntil,
                SelectedIntervalsText = selectedIntervalsText
            };
            TourSequences.Add(tourSequence);
            return tourSequence;
        }

        /// <summary>
        /// Beendet die gültigen Zuordnungen zur Tour. Die Zuordnungen bleiben als Verlauf erhalten.
        /// </summary>
        public void RemoveTour(Tour tour)
        {
            DateTime now = DateTime.Now;
            foreach (var tourSequence in ValidTourSequences.Where(ts => ts.Tour == tour))
            {
                tourSequence.ValidUntil = now;
            }
            OnPropertyChanged(nameof(TourNames));
        }

        /// <summary>
        /// Beendet alle gültigen Tourzuordnungen.
        /// </summary>
        public void ClearTours()
        {
            DateTime now = DateTime.Now;
            foreach (var tourSequence in ValidTourSequences)
            {
                tourSequence.ValidUntil = now;
            }
            OnPropertyChanged(nameof(TourNames));
        }

        #endregion

        #region tariffs

        /// <summary>
        /// Die Tarife, die der Sammelstelle heute zugeordnet sind.
        /// </summary>
        public List<CollectionTariff> CurrentTariffs
        {
            get
            {
                DateTime today = DateTime.Now.Date;
                return Impl.Instance.Resources.GetAll<CollectionPointCollectionTariff>(x => x.CollectionPointId == Id)
                    .Where(x => x.ValidFrom.Date <= today && (x.ValidUntil == null || x.ValidUntil.Value.Date >= today))
                    .Select(x => x.CollectionTariff)
                    .ToList();
            }
        }

        /// <summary>
        /// Alle Tarife, die der Sammelstelle je zugeordnet wurden.
        /// </summary>
        public List<CollectionTariff> Tariffs
        {
            get
            {
                return Impl.Instance.Resources.GetAll<CollectionPointCollectionTariff>(x => x.CollectionPointId == Id)
                    .Select(x => x.CollectionTariff)
                    .Where(x => x != null)
                    .Distinct()
                    .ToList();
            }
        }

        public string TariffNames
        {
            get { return CurrentTariffs.Where(t => t != null).Select(t => t.Name).ToStringList(); }
        }

        #endregion

        #region additional addresses

        [Browsable(false)]
        public BindingListWrapper<AddressInformation> AdditionalAddresses
        {
            get { return additionalAddresses; }
            set
            {
                additionalAddresses = value;
                additionalAddresses.ListChanged += delegate (object sender, ListChangedEventArgs args)
                {
                    HasDirtyComponents = true;
                    OnPropertyChanged("AdditionalAddresses");
                };
                HasDirtyComponents = true;
                OnPropertyChanged("AdditionalAddresses");
            }
        }

        public string GetAdditionalAddressesAsString(string separator)
        {
            return string.Join(separator, AdditionalAddresses.Select(a => a.ToString()));
        }

        #endregion

        #region properties

        public string Building
        {
            get { return building; }
            set { SetDirty(building, value); building = value; OnPropertyChanged("Building"); }
        }

        public double Tops
        {
            get { return tops; }
            set { SetDirty(tops, value); tops = value; OnPropertyChanged("Tops"); }
        }

        /// <summary>
        /// Servicezeit an der Sammelstelle.
        /// </summary>
        public double ServiceTime
        {
            get { return serviceTime; }
            set { SetDirty(serviceTime, value); serviceTime = value; OnPropertyChanged("ServiceTime"); }
        }

        /// <summary>
        /// Abfallmenge 1 (pro Person und Jahr).
        /// </summary>
        public double Weight1
        {
            get { return weight1; }
            set { SetDirty(weight1, value); weight1 = value; OnPropertyChanged("Weight1"); }
        }

        /// <summary>
        /// Abfallmenge 2 (alternative Menge pro Person und Jahr).
        /// </summary>
        public double Weight2
        {
            get { return weight2; }
            set { SetDirty(weight2, value); weight2 = value; OnPropertyChanged("Weight2"); }
        }

        /// <summary>
        /// Abfallmenge 3.
        /// </summary>
        public double Weight3
        {
            get { return weight3; }
            set { SetDirty(weight3, value); weight3 = value; OnPropertyChanged("Weight3"); }
        }

        public string Comment
        {
            get { return comment; }
            set { SetDirty(comment, value); comment = value; OnPropertyChanged("Comment"); }
        }

        public string Group
        {
            get { return group; }
            set { SetDirty(group, value); group = value; OnPropertyChanged("Group"); }
        }

        public CollectionSide Side
        {
            get { return side; }
            set { SetDirty(side, value); side = value; OnPropertyChanged("Side"); }
        }

        /// <summary>
        /// Richtung in Grad, in die die Sammelstelle angefahren wird.
        /// </summary>
        public double Heading
        {
            get { return heading; }
            set { SetDirty(heading, value); heading = value; OnPropertyChanged("Heading"); }
        }

        /// <summary>
        /// Radius in Metern.
        /// </summary>
        public double Radius
        {
            get { return radius; }
            set { SetDirty(radius, value); radius = value; OnPropertyChanged("Radius"); }
        }

        public CollectionPointType Type
        {
            get { return type; }
            set { SetDirty(type, value); type = value; OnPropertyChanged("Type"); }
        }

        public CollectionService Service
        {
            get { return service; }
            set { SetDirty(service, value); service = value; OnPropertyChanged("Service"); }
        }

        public IndustryBranch IndustryBranch
        {
            get { return industryBranch; }
            set { SetDirty(industryBranch, value); industryBranch = value; OnPropertyChanged("IndustryBranch"); }
        }

        public string ExternalId
        {
            get { return externalId; }
            set { SetDirty(externalId, value); externalId = value; OnPropertyChanged("ExternalId"); }
        }

        /// <summary>
        /// Abholpunkt; LatLon.Empty, wenn keiner gesetzt ist.
        /// </summary>
        public LatLon PickupPoint
        {
            get { return pickupPoint; }
            set { SetDirty(pickupPoint, value); pickupPoint = value; OnPropertyChanged("PickupPoint"); }
        }

        public string PickupPointDescription
        {
            get { return pickupPointDescription; }
            set { SetDirty(pickupPointDescription, value); pickupPointDescription = value; OnPropertyChanged("PickupPointDescription"); }
        }

        public string PickupPointExternalId
        {
            get { return pickupPointExternalId; }
            set { SetDirty(pickupPointExternalId, value); pickupPointExternalId = value; OnPropertyChanged("PickupPointExternalId"); }
        }

        /// <summary>
        /// Zeitpunkt, zu dem die Abholinformationen zuletzt geprüft oder geändert wurden.
        /// </summary>
        public DateTime? PickupPointLastChange
        {
            get { return pickupPointLastChange; }
            set { SetDirty(pickupPointLastChange, value); pickupPointLastChange = value; OnPropertyChanged("PickupPointLastChange"); }
        }

        /// <summary>
        /// True, wenn ein Abholpunkt oder eine Beschreibung dazu vorhanden ist.
        /// </summary>
        public bool HasAnyPickupInformation
        {
            get { return PickupPoint.IsReallyValid() || !string.IsNullOrEmpty(PickupPointDescription); }
        }

        public string LocationInformation
        {
            get { return locationInformation; }
            set { SetDirty(locationInformation, value); locationInformation = value; OnPropertyChanged("LocationInformation"); }
        }

        public bool IsLockable
        {
            get { return isLockable; }
            set { SetDirty(isLockable, value); isLockable = value; OnPropertyChanged("IsLockable"); }
        }

        public bool IsBagCollectionPoint
        {
            get { return isBagCollectionPoint; }
            set { SetDirty(isBagCollectionPoint, value); isBagCollectionPoint = value; OnPropertyChanged("IsBagCollectionPoint"); }
        }

        public string OwnerName
        {
            get { return ownerName; }
            set { SetDirty(ownerName, value); ownerName = value; OnPropertyChanged("OwnerName"); }
        }

        public string OwnerNumber
        {
            get { return ownerNumber; }
            set { SetDirty(ownerNumber, value); ownerNumber = value; OnPropertyChanged("OwnerNumber"); }
        }

        public string OwnerPhonenumber
        {
            get { return ownerPhonenumber; }
            set { SetDirty(ownerPhonenumber, value); ownerPhonenumber = value; OnPropertyChanged("OwnerPhonenumber"); }
        }

        public string OwnerEmail
        {
            get { return ownerEmail; }
            set { SetDirty(ownerEmail, value); ownerEmail = value; OnPropertyChanged("OwnerEmail"); }
        }

        public string FacilityNumber
        {
            get { return facilityNumber; }
            set { SetDirty(facilityNumber, value); facilityNumber = value; OnPropertyChanged("FacilityNumber"); }
        }

        public string Zone
        {
            get { return zone; }
            set { SetDirty(zone, value); zone = value; OnPropertyChanged("Zone"); }
        }

        public string Debitor
        {
            get { return debitor; }
            set { SetDirty(debitor, value); debitor = value; OnPropertyChanged("Debitor"); }
        }

        public string ChargeId
        {
            get { return chargeId; }
            set { SetDirty(chargeId, value); chargeId = value; OnPropertyChanged("ChargeId"); }
        }

        public TimeWindow TimeWindow
        {
            get { return timeWindow; }
            set { SetDirty(timeWindow, value); timeWindow = value; OnPropertyChanged("TimeWindow"); }
        }

        /// <summary>
        /// Wochenparität der Abholung (gerade/ungerade Kalenderwochen).
        /// </summary>
        public WeekParity WeekParity
        {
            get { return weekParity; }
            set { SetDirty(weekParity, value); weekParity = value; OnPropertyChanged("WeekParity"); }
        }

        /// <summary>
        /// Zeitpunkt der Anlage.
        /// </summary>
        public DateTime Created
        {
            get { return created; }
            set { SetDirty(created, value); created = value; OnPropertyChanged("Created"); }
        }

        public bool IsDeleted
        {
            get { return isDeleted; }
            set { SetDirty(isDeleted, value); isDeleted = value; OnPropertyChanged("IsDeleted"); }
        }

        #endregion

        /// <summary>
        /// Löscht die Sammelstelle mit ihren Behältern aus Datenbank und Layer.
        /// </summary>
        public void Delete()
        {
            CollectionPointHelper.Delete(this);
        }

        /// <summary>
        /// Text search over id, name, address, group, owner and external id. Text is compared
        /// lower-cased with ß folded to "ss", so "Straße" matches "strasse".
        /// </summary>
        public bool Contains(string searchTerm)
        {
            string replace = searchTerm.ToLower().Replace("ß", "ss");
            return Id.ToStringIfNotNull().Contains(replace) ||
                   Name.ToStringIfNotNull().ToLower().Replace("ß", "ss").Contains(replace) ||
                   Address.ToStringIfNotNull().ToLower().Replace("ß", "ss").Contains(replace) ||
                   Group.ToStringIfNotNull().ToLower().Replace("ß", "ss").Contains(replace) ||
                   OwnerName.ToStringIfNotNull().ToLower().Replace("ß", "ss").Contains(replace) ||
                   ExternalId.ToStringIfNotNull().ToLower().Contains(replace);
        }
    }
}
