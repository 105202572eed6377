/*
 * Holds a vehicle's master data, such as dimensions, weights, hourly costs, validity and
 * ownership, as a layer object whose setters report every change through SetDirty and
 * OnPropertyChanged. It also keeps a position history from which the current tour, position and
 * activity status are derived. Records enter that history through AppendOrUpdateVehicleHistory,
 * which replaces entries whose Id is already known and puts the others at the front. Because of
 * this, Tour, Position and InactiveDuration all read the first entry as the newest one. Status
 * only changes when UpdateStatus is called with a timeout. GetVehicleSpec and IsOverloaded turn
 * the stored weights, sizes and compartment volume into routing input and a load check.
 */
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Data;
using zalnetec.awm.Transport;
using zalnetec.awm.Waste;
using zalnetec.awm.Gis;
using zalnetec.awm.Planning.Tours;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using Zalnetec.Library.Data.Layers;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;
using System.Xml.Serialization;
using Zalnetec.Library;
using zalnetec.awm.Geographic;
using Zalnetec.Library.Visuals;
using System.Windows.Controls;
using zalnetec.awm.Waste.CollectionPoints;

namespace zalnetec.awm.Vehicles
{ 
    /// <summary>
    /// Vehicles sort by Name through CompareTo and show their Name through ToString, so lists of
    /// vehicles are ordered and labelled by that one property.
    /// </summary>
    [Serializable]
    [FriendlyName("Das", "Fahrzeug", "Die", "Fahrzeuge")]
    public class Vehicle : LayerObject, IComparable<Vehicle>
    {
        /// <summary>
        /// Lock taken by AppendOrUpdateVehicleHistory while it merges incoming records into the
        /// history list.
        /// </summary>
        private object historyLockObject = new object();

        public Vehicle()
        {
            // The color field starts as Color.Empty; a newly created vehicle gets blue instead,
            // while the copy constructor takes the source's color.
            this.Color = System.Drawing.Color.Blue;
        }

        /// <summary>
        /// Copy-Constructor
        /// </summary>
        /// <param name="v"></param>
        /// <remarks>Kopiert alle Eigenschaften außer Tour, History und PersistenceState!</remarks>
        public Vehicle(Vehicle v) 
        {
            // Only the properties assigned below are taken over. Category, Kind,
            // ConsumptionPerHour, NetLoad, the registration and validity dates, IsReleased,
            // IsArchived, UsagePreference, VehicleRef and ExternalId keep their field defaults.
            // The history starts empty, so the copy has no Tour and an empty Position.
            this.Name = "Kopie von " + v.Name;

            // Each value goes through the public setter, so every copied property also passes
            // through SetDirty and raises its own change notification.
            this.BodyType = v.BodyType;
            this.Color = v.Color;
            this.Consumption = v.Consumption;
            this.CostsVehiclePerHour = v.CostsVehiclePerHour;
            this.CostsDriverPerHour = v.CostsDriverPerHour;
            this.CostsLoaderPerHour = v.CostsLoaderPerHour;
            this.Description = v.Description;
            this.EmptyWeight = v.EmptyWeight;
            this.Euroclass = v.Euroclass;
            this.Filter = v.Filter;
            this.FirstCompartment = v.FirstCompartment;
            this.Group = v.Group;
            this.HasDividedCollector = v.HasDividedCollector;
            this.Height = v.Height;
            this.Length = v.Length;
            this.MaxAxleWeight = v.MaxAxleWeight;
            this.MaxWeight = v.MaxWeight;
            this.NumberOfAxles = v.NumberOfAxles;

            this.SecondCompartment = v.SecondCompartment;
            this.Width = v.Width;

            this.ChassisNumber = v.ChassisNumber;
            this.Plate = v.Plate;

            this.MaxDrivingDuration = v.MaxDrivingDuration;
            this.LifterPerformanceCollectionTimeFactor = v.LifterPerformanceCollectionTimeFactor;
            this.WasteContractorId = v.WasteContractorId;
        }

        private string category = "";
        public string Category
        {
            get { return category; }
            // Every settable property below uses this order: SetDirty receives the old and the new
            // value before the field is overwritten, and then OnPropertyChanged is raised with the
            // property name as a literal string, which must be renamed along with the property.
            set { SetDirty(category, value); category = value; OnPropertyChanged("Category"); }
        }

        private CollectorType bodyType = CollectorType.Hecklader;
        public CollectorType BodyType
        {
            get { return bodyType; }
            set { SetDirty(bodyType, value); bodyType = value; OnPropertyChanged("BodyType"); }
        }

        private VehicleKind kind;
        public VehicleKind Kind
        {
            get { return kind; }
            set { SetDirty(kind, value); kind = value; OnPropertyChanged("Kind"); }
        }

        /// <summary>
        /// Kept newest first: AppendOrUpdateVehicleHistory inserts unknown records at index 0, and
        /// the Tour, Position and InactiveDuration getters read element 0 as the latest entry.
        /// </summary>
        private List<VehicleHistoryRecord> history = new List<VehicleHistoryRecord>();

        public Tour Tour
        {
            get
            {
                // The current tour is the tour of the newest history record; with no history it is
                // null, and it can also be null when that record carries no tour.
                if (history != null && history.Count > 0)
                {
                    return this.history.First().Tour;
                }

                return null;
            }
        }

        public IEnumerable<VehicleHistoryRecord> History 
        {
            get
            {
                // Returns a new list on every call, so callers can enumerate it while the history
                // is being merged, and changes to the result never reach the internal list.
                return history.ToList();
            }
        }

        private System.Drawing.Color color = System.Drawing.Color.Empty;
        public System.Drawing.Color Color
        {
            get { return color; }
            set { SetDirty(color, value); color = value; OnPropertyChanged("Color"); }
        }

        private bool hasDividedCollector = false;
        public bool HasDividedCollector
        {
            get { return hasDividedCollector; }
            set { SetDirty(hasDividedCollector, value); hasDividedCollector = value; OnPropertyChanged("HasDividedCollector"); }
        }

        public TimeSpan InactiveDuration 
        { 
            get
            {
                if (history.Count > 0)
                {
                    // Time elapsed since the newest record. Example: with the newest record at
                    // 10:00 and the clock at 10:30, this gives 30 minutes; with no history it is
                    // zero.
                    return new TimeSpan(DateTime.Now.Ticks - this.History.First().Time.Ticks);
                }
                else
                {
                    return new TimeSpan(0);
                }
            }
        }

        private VehicleStatus status;
        public VehicleStatus Status
        {
            get { return status; }
            // Status is derived from the history and not stored data, so its setter skips SetDirty
            // and is only reached through UpdateStatus.
            private set
            {
                status = value;
                OnPropertyChanged("Status");
            }
        }

        public void UpdateStatus(TimeSpan timeout)
        {
            // The checks run in this order. Example with a 15-minute timeout: a 30-minute gap
            // gives Inactive, and a 5-minute gap with history gives Active. An empty history gives
            // a zero duration, so it yields Unknown unless the timeout is zero or negative, in
            // which case the first branch already returns Inactive.
            if (InactiveDuration >= timeout)
            {
                Status = VehicleStatus.Inactive;
            }
            else if (this.History.Count() > 0)
            {
                Status = VehicleStatus.Active;
            }
            else
            {
                Status = VehicleStatus.Unknown;
            }
        }

        private string description = String.Empty;
        public string Description
        {
            get { return description; }
            set { SetDirty(description, value); description = value; OnPropertyChanged("Description"); }
        }

        private string group = String.Empty;
        public string Group
        {
            get { return group; }
            set { SetDirty(group, value); group = value; OnPropertyChanged("Group"); }
        }

        private string chassisNumber = String.Empty;
        public string ChassisNumber
        {
            get { return chassisNumber; }
            set { SetDirty(chassisNumber, value); chassisNumber = value; OnPropertyChanged("ChassisNumber"); }
        }
        
        private string plate = String.Empty;
        public string Plate
        {
            get { return plate; }
            set { SetDirty(plate, value); plate = value; OnPropertyChanged("Plate"); }
        }

        private double consumption;
        public double Consumption
        {
            get { return consumption; }
            set { SetDirty(consumption, value); consumption = value; OnPropertyChanged("Consumption"); }
        }

        private double consumptionPerHour = 0.0;
        public double ConsumptionPerHour
        {
            get { return consumptionPerHour; }
            set { SetDirty(consumptionPerHour, value); consumptionPerHour = value; OnPropertyChanged("ConsumptionPerHour"); }
        }

        private double costsVehiclePerHour = 0.0;
        public double CostsVehiclePerHour
        {
            get { return costsVehiclePerHour; }
            set { SetDirty(costsVehiclePerHour, value); costsVehiclePerHour = value; OnPropertyChanged("CostsVehiclePerHour"); }
        }

        private double costsDriverPerHour = 0.0;
        public double CostsDriverPerHour
        {
            get { return costsDriverPerHour; }
            set { SetDirty(costsDriverPerHour, value); costsDriverPerHour = value; OnPropertyChanged("CostsDriverPerHour"); }
        }

        private double costsLoaderPerHour = 0.0;
        public double CostsLoaderPerHour
        {
            get { return costsLoaderPerHour; }
            set { SetDirty(costsLoaderPerHour, value); costsLoaderPerHour = value; OnPropertyChanged("CostsLoaderPerHour"); }
        }

        private int maxWeight;
        public int MaxWeight
        {
            get { return maxWeight; }
            set { SetDirty(maxWeight, value); maxWeight = value; OnPropertyChanged("MaxWeight"); }
        }

        private int emptyWeight;
        public int EmptyWeight
        {
            get { return emptyWeight; }
            set { SetDirty(emptyWeight, value); emptyWeight = value; OnPropertyChanged("EmptyWeight"); }
        }

        private double netLoad;
        public double NetLoad
        {
            get { return netLoad; }
            set { SetDirty(netLoad, value); netLoad = value; OnPropertyChanged("NetLoad"); }
        }

        private int length;
        public int Length
        {
            get { return length; }
            set { SetDirty(length, value); length = value; OnPropertyChanged("Length"); }
        }

        private int width;
        public int Width
        {
            get { return width; }
            set { SetDirty(width, value); width = value; OnPropertyChanged("Width"); }
        }

        private int height;
        public int Height
        {
            get { return height; }
            set { SetDirty(height, value); height = value; OnPropertyChanged("Height"); }
        }

        private int numberOfAxles;
        public int NumberOfAxles
        {
            get { return numberOfAxles; }
            set { SetDirty(numberOfAxles, value); numberOfAxles = value; OnPropertyChanged("NumberOfAxles"); }
        }

        private int maxAxleWeight;
        public int MaxAxleWeight
        {
            get { return maxAxleWeight; }
            set { SetDirty(maxAxleWeight, value); maxAxleWeight = value; OnPropertyChanged("MaxAxleWeight"); }
        }

        private double firstCompartment;
        public double FirstCompartment
        {
            get { return firstCompartment; }
            set { SetDirty(firstCompartment, value); firstCompartment = value; OnPropertyChanged("FirstCompartment"); }
        }

        private double secondCompartment;
        public double SecondCompartment
        {
            get { return secondCompartment; }
            set { SetDirty(secondCompartment, value); secondCompartment = value; OnPropertyChanged("SecondCompartment"); }
        }

        /// <summary>
        /// Defaults to the EEV class, and XmlIgnore keeps this property out of XML serialization.
        /// </summary>
        private Euroclass euroclass = Euroclass.Get(EuroclassName.EEV);
        [XmlIgnore]
        public Euroclass Euroclass
        {
            get { return euroclass; }
            set { SetDirty(euroclass, value); euroclass = value; OnPropertyChanged("Euroclass"); }
        }

        private bool filter = false;
        /// <summary>
        /// Activate filter for this vehicle in e.g. shift planning
        /// </summary>
        public bool Filter
        {
            get { return filter; }
            set { SetDirty(filter, value); filter = value; OnPropertyChanged("Filter"); }
        }

        private LatLon position = LatLon.Empty;
        public LatLon Position
        {
            get
            {
                if (this.history.Count > 0)
                {
                    // Reads the newest history record; the position field declared above is not
                    // consulted.
                    return this.History.First().Position;
                }
                
                return LatLon.Empty;
            }      
        }

        private bool isReleased = false;
        public bool IsReleased
        {
            get { return isReleased; }
            set { SetDirty(isReleased, value); isReleased = value; OnPropertyChanged("IsReleased"); }
        }

        private bool isArchived = false;
        public bool IsArchived
        {
            get { return isArchived; }
            set { SetDirty(isArchived, value); isArchived = value; OnPropertyChanged("IsArchived"); }
        }

        private int maxDrivingDuration;
        public int MaxDrivingDuration
        {
            get { return maxDrivingDuration; }
            set { SetDirty(maxDrivingDuration, value); maxDrivingDuration = value; OnPropertyChanged("MaxDrivingDuration"); }
        }

        private int? yearOfConstruction = null;
        public int? YearOfConstruction
        {
            get { return yearOfConstruction; }
            set { SetDirty(yearOfConstruction, value); yearOfConstruction = value; OnPropertyChanged("YearOfConstruction"); }
        }

        private DateTime? firstRegistration = null;
        public DateTime? FirstRegistration
        {
            get { return firstRegistration; }
            set { SetDirty(firstRegistration, value); firstRegistration = value; OnPropertyChanged("FirstRegistration"); }
        }

        private DateTime? validFrom = null;
        public DateTime? ValidFrom
        {
            get { return validFrom; }
            set { SetDirty(validFrom, value); validFrom = value; OnPropertyChanged("ValidFrom"); }
        }

        private DateTime? validUntil = null;
        public DateTime? ValidUntil
        {
            get { return validUntil; }
            set { SetDirty(validUntil, value); validUntil = value; OnPropertyChanged("ValidUntil"); }
        }

        /// <summary>
        /// Faktor, auf den die Collection-Time pro Leerung eines LiftersLiftPerformancePerCollection in Entsorgungsinformation multipliziert wird.
        /// 
        /// Also: Dauer Collection * Faktor
        /// </summary>
        private double lifterPerformanceCollectionTimeFactor = 1.0;
        /// <summary>
        /// Example: with a factor of 1.5, a collection time of 20 seconds per emptying becomes 30
        /// seconds; the default of 1.0 leaves it unchanged.
        /// </summary>
        public double LifterPerformanceCollectionTimeFactor
        {
            get { return lifterPerformanceCollectionTimeFactor; }
            set { SetDirty(lifterPerformanceCollectionTimeFactor, value); lifterPerformanceCollectionTimeFactor = value; OnPropertyChanged("LifterPerformanceCollectionTimeFactor"); }
        }

        private int? wasteContractorId = null;
        public int? WasteContractorId
        {
            get { return wasteContractorId; }
            set { SetDirty(wasteContractorId, value); wasteContractorId = value; OnPropertyChanged("WasteContractorId"); }
        }

        private int? usagePreference = null;
        public int? UsagePreference
        {
            get { return usagePreference; }
            set { SetDirty(usagePreference, value); usagePreference = value; OnPropertyChanged("UsagePreference"); }
        }

        private string vehicleRef;
        public string VehicleRef
        {
            get { return vehicleRef; }
            set { SetDirty(vehicleRef, value); vehicleRef = value; OnPropertyChanged("VehicleRef"); }
        }

        private string externalId;
        public string ExternalId
        {
            get { return externalId; }
            set { SetDirty(externalId, value); externalId = value; OnPropertyChanged("ExternalId"); }
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Converts to SyraLor routing dimensions: weights are passed as kg and sizes as cm, so
        /// those properties must hold those units.
        /// </summary>
        public VehicleSpec GetVehicleSpec()
        {
            return new VehicleSpec()
            {
                GrossWeight_kg = this.MaxWeight,
                UnladenWeight_kg = this.EmptyWeight,
                Length_cm = this.Length,
                Height_cm = this.Height,
                Width_cm = this.Width,
                NumberOfAxles = this.NumberOfAxles,
                MaxAxleWeight_kg = this.MaxAxleWeight
            };
        }

        /// <summary>
        /// Überprüft ob ein bestimmte Gewicht und Volumen geladen werden können
        /// </summary>
        /// <param name="weight"></param>
        /// <param name="volume"></param>
        /// <param name="allowOverloadByWeight"></param>
        /// <returns></returns>
        public bool IsOverloaded(double weight, double volume, bool allowOverloadByWeight)
        {
            // Payload is the gross weight minus the empty weight. Example: MaxWeight 26000 and
            // EmptyWeight 16000 give 10000, and a weight of 10000 already counts as overloaded
            // because the check uses >=.
            double maxLoad = this.MaxWeight - this.EmptyWeight;

            if ((!allowOverloadByWeight) && weight >= maxLoad)
            {
                return true;
            }

            // The volume check runs even when overloading by weight is allowed, and only
            // FirstCompartment bounds it. A volume equal to the compartment size counts as
            // overloaded, and with FirstCompartment at 0 every call returns true.
            if (volume >= this.FirstCompartment)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Entfernt den Eintrag aus der Positionshistorie dieses Fahrzeugs
        /// </summary>
        /// <param name="vhr"></param>
        public void RemoveVehicleHistoryRecord(VehicleHistoryRecord vhr)
        {
            // Removes the first element equal to the given record. Unlike
            // AppendOrUpdateVehicleHistory, it raises no History or Tour notifications.
            this.history.Remove(vhr);
        }

        /// <summary>
        /// Fügt neue Positionsdaten der Positionshistorie eines Fahrzeugs hinzu.
        /// Vorhandene Positionsdaten werden dabei nicht zurückgesetzt oder gelöscht.
        /// 
        /// Vorhandene Record-Einträge (oder Id der Eintrage stimmt überein) werden überschrieben.
        /// </summary>
        /// <param name="history">Liste sollte nach Datum sortiert sein (bei belieben mehrere Tage in der Liste)!</param>
        /// <returns></returns>
        /// <remarks>
        /// Threadsicher gemacht, weil beim Visualisieren des Arbeitsfortschritt aus anderen Threads auf Datenobjekte 
        /// zugegriffen wird (und dann beim Schreiben eine Exception geworfen wird)
        /// </remarks>
        public void AppendOrUpdateVehicleHistory(IReadOnlyCollection<VehicleHistoryRecord> history)
        {
            lock (historyLockObject)
            {
                // Ids already held, used for a constant-time membership test per incoming record.
                HashSet<int> myRecordIds = new HashSet<int>(this.history.Select(x => x.Id));
                // Working copy of the incoming records; known ones are taken out below, so only
                // unknown ones remain to be inserted.
                List<VehicleHistoryRecord> hisNewRecords = new List<VehicleHistoryRecord>(history);

                for (int vhri = 0; vhri < history.Count; vhri++)
                {
                    // ElementAt is used because IReadOnlyCollection has no indexer.
                    VehicleHistoryRecord vhr = history.ElementAt(vhri);

                    if (myRecordIds.Contains(vhr.Id))
                    {
                        // A known record is replaced in place, so it keeps its position in the
                        // newest-first order and is not inserted a second time.
                        int index = this.history.FindIndex(x => x.Id == vhr.Id);
                        this.history[index] = vhr;
                        // Removes the first element equal to vhr from the working copy, leaving
                        // only records whose Id was not yet present.
                        hisNewRecords.Remove(vhr);
                    }
                }

                //Alle Records, die noch nicht existieren am Anfang einfügen
                //Da this.history absteigend nach Zeit sortiert ist, gehen wir davon aus, dass alle neuen Einträge
                //früher liegen. Falls nicht, muss das global hier, oder im Trackings-Controller nach korrigiert werden!.
                this.history.InsertRange(0, hisNewRecords);
            }

            // The notifications are raised after the lock is released, so handlers that read
            // History or Tour run outside the merge.
            OnPropertyChanged("History");
            OnPropertyChanged("Tour");
        }

        public int CompareTo(Vehicle other)
        {
            // Compares this Name with the string that ToStringIfNotNull produces for the other
            // vehicle; since ToString returns Name, vehicles are ordered by name.
            return this.Name.CompareTo(other.ToStringIfNotNull());
        }

        public int CompareTo(object obj)
        {
            // Same ordering for untyped callers: Name is compared with the string form of the
            // given object.
            return this.Name.CompareTo(obj.ToStringIfNotNull());
        }
    }
}
