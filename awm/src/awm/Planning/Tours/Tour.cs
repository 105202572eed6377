using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml.Serialization;
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Analysis;
using zalnetec.awm.Simulations.Crews;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.DumpLocations;
using Zennetia.SyraLor;

namespace zalnetec.awm.Planning.Tours
{
    /// <summary>
    /// A tour is a layer object ordered by name; its setters mark it dirty via SetDirty before
    /// raising PropertyChanged, so persistence sees the old and new value.
    /// </summary>
    [Serializable]
    [FriendlyName("Die", "Tour", "Die", "Touren")]
    public class Tour : LayerObject, IComparable<Tour>, IComparable
    {
        #region Felder

        private string region = "";
        private string zone = "";
        private string group = "";
        private string tourRef = "";
        private string wasteCalendarAdditionalShorttext;
        private string wasteCalendarAdditionalText;
        private TourType type;
        private bool isArchived;

        private VehicleLocation begin;
        private VehicleLocation end;
        private DumpLocation dump;
        private Vehicle defaultVehicle;
        private string defaultVehicleGroup;
        private Fraction firstFraction;
        private Fraction secondFraction;
        private int firstFractionSmallVatVolume;
        private int firstFractionLargeVatVolume;
        private int secondFractionSmallVatVolume;
        private int secondFractionLargeVatVolume;
        private DayOfWeek weekday = DayOfWeek.Monday;
        private double avgSpeedNoCollection; // Avg: Average
        private double avgSpeedCollection;
        private double avgSpeedApproach;
        private double avgSpeedConnection;
        private double avgSpeedDumpDriving;
        private double avgSpeedDump;
        private double avgSpeedReturn;
        private double totalPerformance;
        private DistanceDurationValues distances = new DistanceDurationValues();
        private DistanceDurationValues durations = new DistanceDurationValues();
        private string rhythms = "1";
        private int tripsPerYear;
        private Loaders loaders = Loaders.Einer;
        private DateTime startDate = new DateTime(DateTime.Now.Year, 1, 1);
        private string description = string.Empty;
        private bool isReleased;
        private double pricePerTon;
        private int sequence;
        private bool useInHolidayWeek = false;
        private string staffRequirementGroup = string.Empty;
        private bool isDeleted;
        private Tour successorTour;
        private TimeSpan? beginTime = null;
        private TimeSpan? endTime = null;
        private string externalName;
        private string externalNumber;
        private string regionNumber;
        private string handOverStdGln;
        private int? wasteContractorId;
        private string externalId = "";
        [System.Xml.Serialization.XmlIgnore]
        [System.ComponentModel.Browsable(false)]
        public override bool HasDirtyComponents
        {
            get
            {
                // A tour counts as changed when its own components or either assigned fraction is
                // dirty, so edits made directly on a shared Fraction still make the tour need
                // saving.
                if (base.HasDirtyComponents)
                    return true;
                // Fractions may be null; a tour without a second fraction simply skips that check.
                if (FirstFraction != null && (FirstFraction.IsDirty || FirstFraction.HasDirtyComponents))
                    return true;
                if (SecondFraction != null && (SecondFraction.IsDirty || SecondFraction.HasDirtyComponents))
                    return true;
                return false;
            }
            // The setter only reaches the base flag; it cannot clear dirtiness that comes from the
            // fractions, which the getter recomputes each time.
            protected set
            {
                base.HasDirtyComponents = value;
            }
        }

        #endregion Felder

        #region Konstruktoren

        public Tour()
        {
            distances.PropertyChanged += subObject_PropertyChanged;
            durations.PropertyChanged += subObject_PropertyChanged;
        }

        public Tour(string name)
            : this()
        {
            Name = name;
        }

        #endregion Konstruktoren

        #region Eigenschaften

        /// <summary>
        /// Region, dieser Tour.
        /// </summary>
        public string Region
        {
            get { return region; }
            set
            {
                SetDirty(region, value);
                region = value;
                OnPropertyChanged("Region");
            }
        }

        /// <summary>
        /// Zone dieser Tour (zB für Quartierbezeichnung)
        /// </summary>
        public string Zone
        {
            get { return zone; }
            set
            {
                SetDirty(zone, value);
                zone = value;
                OnPropertyChanged("Zone");
            }
        }

        /// <summary>
        /// Tourgruppe für AVISA-Token.
        /// </summary>
        /// <remarks>
        /// Die Touren werden u.a. nach Gebieten zusammengefasst.
        /// Bsp: Die Tourgruppe "Altstadt" enthält u.a. die Touren "A", "B" und "C".
        /// </remarks>
        public string Group
        {
            get { return group; }
            set
            {
                SetDirty(group, value);
                group = value;
                OnPropertyChanged("Group");
            }
        }

        /// <summary>
        /// Referenzeinträge für Ausgabe in AVISA-Token.
        /// </summary>
        /// <remarks>
        /// Die Touren werden u.a. nach Gebieten zusammengefasst.
        /// Bsp: Die Tourgruppe "Altstadt" enthält u.a. die Touren "A", "B" und "C".
        /// Zum Beispiel: Tourgruppe Altstadt: Ref.Nr. 1000 und Tour A: Ref.Nr. Altstadt.
        /// </remarks>
        public string TourRef
        {
            get { return tourRef; }
            set
            {
                SetDirty(tourRef, value);
                tourRef = value;
                OnPropertyChanged("TourRef");
            }
        }

        /// <summary>
        /// Der weitere Text wie er im Abfallkalender ausgegeben wird.
        /// </summary>
        public string WasteCalendarAdditionalShorttext
        {
            get { return wasteCalendarAdditionalShorttext; }
            set { SetDirty(wasteCalendarAdditionalShorttext, value); wasteCalendarAdditionalShorttext = value; OnPropertyChanged("WasteCalendarAdditionalShorttext"); }
        }

        /// <summary>
        /// Der weitere Text wie er im Abfallkalender ausgegeben wird wenn der Resttag verschoben wurde.
        /// </summary>
        public string WasteCalendarAdditionalText
        {
            get { return wasteCalendarAdditionalText; }
            set { SetDirty(wasteCalendarAdditionalText, value); wasteCalendarAdditionalText = value; OnPropertyChanged("WasteCalendarAdditionalText"); }
        }

        /// <summary>
        /// Typ der Tour.
        /// </summary>
        public TourType Type
        {
            get { return type; }
            set { SetDirty(type, value); type = value; OnPropertyChanged("Type"); }
        }

        /// <summary>
        /// Kennzeichnet, ob diese Tour noch für die Planung berücksichtigt werden soll.
        /// </summary>
        public bool IsArchived
        {
            get { return isArchived; }
            set
            {
                SetDirty(isArchived, value);
                isArchived = value;
                OnPropertyChanged("IsArchived");
            }
        }

        /// <summary>
        /// Start der Tourroute.
        /// </summary>
        public VehicleLocation Begin { get { return begin; } set { SetDirty(begin, value); begin = value; OnPropertyChanged("Begin"); } }
        /// <summary>
        /// Ende der Tourroute
        /// </summary>
        public VehicleLocation End { get { return end; } set { SetDirty(end, value); end = value; OnPropertyChanged("End"); } }

        /// <summary>
        /// ExterneId der Tour.
        /// </summary>
        public string ExternalId
        {
            get { return externalId; }
            set { SetDirty(externalId, value); externalId = value; OnPropertyChanged("ExternalId"); }
        }

        /// <summary>
        /// Entsorger/Kippe der Tour.
        /// </summary>
        public DumpLocation Dump { get { return dump; } set { SetDirty(dump, value); dump = value; OnPropertyChanged("Dump"); } }

        /// <summary>
        /// Wenn Fahrzeug-Team-Zuweisungen manuell vorgenommen werden sollen, kann hier ein Default-Fahrzeug hinterlegt werden.
        /// </summary>
        public Vehicle DefaultVehicle { get { return defaultVehicle; } set { SetDirty(defaultVehicle, value); defaultVehicle = value; OnPropertyChanged("DefaultVehicle"); } }
        /// <summary>
        /// Optional kann beim Anlegen der Tour die Fahrzeuggruppe zugewiesen werden,
        /// sodass Ausserdienst gestellte Fahrzeuge ignoriert werden.
        /// </summary>
        public string DefaultVehicleGroup { get { return defaultVehicleGroup; } set { SetDirty(defaultVehicleGroup, value); defaultVehicleGroup = value; OnPropertyChanged("DefaultVehicleGroup"); } }

        /// <summary>
        /// Tourfraktion 1 (Hauptfraktion)
        /// </summary>
        public Fraction FirstFraction { get { return firstFraction; } set { SetDirty(firstFraction, value); firstFraction = value; OnPropertyChanged("FirstFraction"); } }
        /// <summary>
        /// Tourfraktion 2
        /// </summary>
        public Fraction SecondFraction { get { return secondFraction; } set { SetDirty(secondFraction, value); secondFraction = value; OnPropertyChanged("SecondFraction"); } }

        /// <summary>
        /// Gibt an, ob irgendeine Fraktion zugeordnet ist.
        /// </summary>
        public bool HasAnyFraction
        {
            get { return firstFraction != null || secondFraction != null; }
        }

        public bool HasFraction(Fraction fraction)
        {
            // A null fraction never matches, even when both tour fractions are null, so callers
            // get false rather than an exception.
            return fraction != null && (fraction.Equals(FirstFraction) || fraction.Equals(SecondFraction));
        }

        /// <summary>
        /// Behältervolumen der kleinen Behälter für die HauptFraktion.
        /// </summary>
        public int FirstFractionSmallVatVolume { get { return firstFractionSmallVatVolume; } set { SetDirty(firstFractionSmallVatVolume, value); firstFractionSmallVatVolume = value; OnPropertyChanged("FirstFractionSmallVatVolume"); } }
        /// <summary>
        /// Behältervolumen der grossen Behälter für die HauptFraktion.
        /// </summary>
        public int FirstFractionLargeVatVolume { get { return firstFractionLargeVatVolume; } set { SetDirty(firstFractionLargeVatVolume, value); firstFractionLargeVatVolume = value; OnPropertyChanged("FirstFractionLargeVatVolume"); } }
        /// <summary>
        /// Behältervolumen der kleinen Behälter für die Nebenfraktion.
        /// </summary>
        public int SecondFractionSmallVatVolume { get { return secondFractionSmallVatVolume; } set { SetDirty(secondFractionSmallVatVolume, value); secondFractionSmallVatVolume = value; OnPropertyChanged("SecondFractionSmallVatVolume"); } }
        /// <summary>
        /// Behältervolumen der grossen Behälter für die Nebenfraktion.
        /// </summary>
        public int SecondFractionLargeVatVolume { get { return secondFractionLargeVatVolume; } set { SetDirty(secondFractionLargeVatVolume, value); secondFractionLargeVatVolume = value; OnPropertyChanged("SecondFractionLargeVatVolume"); } }

        public DayOfWeek Weekday { get { return weekday; } set { SetDirty(weekday, value); weekday = value; OnPropertyChanged("Weekday"); } }
        /// <summary>
        /// Die durchschnittliche in der Realität beobachtet Geschwindigkeit ohne Sammlung.
        /// </summary>
        public double AvgSpeedNoCollection { get { return avgSpeedNoCollection; } set { SetDirty(avgSpeedNoCollection, value); avgSpeedNoCollection = value; OnPropertyChanged("AvgSpeedNoCollection"); } }
        /// <summary>
        /// Die durchschnittliche in der Realität beobachtet Geschwindigkeit bei der Sammlung / Kundendistanz.
        /// </summary>
        public double AvgSpeedCollection { get { return avgSpeedCollection; } set { SetDirty(avgSpeedCollection, value); avgSpeedCollection = value; OnPropertyChanged("AvgSpeedCollection"); } }
        /// <summary>
        /// Die durchschnittliche in der Realität beobachtet Geschwindigkeit bei der Anfahrt.
        /// </summary>
        public double AvgSpeedApproach { get { return avgSpeedApproach; } set { SetDirty(avgSpeedApproach, value); avgSpeedApproach = value; OnPropertyChanged("AvgSpeedApproach"); } }
        /// <summary>
        /// Die durchschnittliche in der Realität beobachtet Geschwindigkeit bei der Verbindung.
        /// </summary>
        public double AvgSpeedConnection { get { return avgSpeedConnection; } set { SetDirty(avgSpeedConnection, value); avgSpeedConnection = value; OnPropertyChanged("AvgSpeedConnection"); } }
        /// <summary>
        /// Die durchschnittliche in der Realität beobachtet Geschwindigkeit bei der Fahrt zur Kippe.
        /// </summary>
        public double AvgSpeedDumpDriving { get { return avgSpeedDumpDriving; } set { SetDirty(avgSpeedDumpDriving, value); avgSpeedDumpDriving = value; OnPropertyChanged("AvgSpeedDumpDriving"); } }
        /// <summary>
        /// Die durchschnittliche in der Realität beobachtet Zeitdauer bei der Leerung auf dem Entsorgungsplatz (Kippe, Deponie).
        /// </summary>
        public double AvgSpeedDump { get { return avgSpeedDump; } set { SetDirty(avgSpeedDump, value); avgSpeedDump = value; OnPropertyChanged("AvgSpeedDump"); } }
        /// <summary>
        /// Die durchschnittliche in der Realität beobachtet Geschwindigkeit bei der Rundfart.
        /// </summary>
        public double AvgSpeedReturn { get { return avgSpeedReturn; } set { SetDirty(avgSpeedReturn, value); avgSpeedReturn = value; OnPropertyChanged("AvgSpeedReturn"); } }
        /// <summary>
        /// Die in der Realität beobachtet Gesamtleistung von Start bis Ende der Tour.
        /// (Einheit für Garbage Trucks: Minuten; Einheit für Road Trucks: Tonnen)
        /// Die Durchschnittswerte (AvgSpeedXYZ) reichen nicht aus, um das komplexe Zusammenspiel
        /// von langsamen und schnellen Streckenteilen an Nationalstrassen, Autobahnen, Stadtstrassen etc. abzubilden.
        /// TotalPerformance kann verwendet werden, um diese Lücke zu schliessen und die Realität besser zu modellieren.
        /// </summary>
        public double TotalPerformance { get { return totalPerformance; } set { SetDirty(totalPerformance, value); totalPerformance = value; OnPropertyChanged("TotalPerformance"); } }
        /// <summary>
        /// Kilomterwerte bzw. Meterwerte der verschiedenen Tourtypen.
        /// </summary>
        public DistanceDurationValues Distances
        {
            get
            {
                return distances;
            }
            set
            {
                // The dirty check runs against the old instance before it is replaced.
                SetDirty(distances, value);

                // The handler is detached from the old object before the swap so a replaced
                // DistanceDurationValues can no longer mark this tour dirty.
                if (distances != null)
                    distances.PropertyChanged -= subObject_PropertyChanged;

                distances = value;

                // Changes inside the new values object mark the tour dirty through
                // subObject_PropertyChanged; assigning null leaves nothing subscribed.
                if (distances != null)
                    distances.PropertyChanged += subObject_PropertyChanged;

                OnPropertyChanged("Distances");
            }
        }

        /// <summary>
        /// Any property change of a subscribed distance or duration object marks the whole tour
        /// dirty; the property name is ignored.
        /// </summary>
        private void subObject_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SetDirty();
        }

        /// <summary>
        /// Minutenwerte der verschiedenen Tourabschnitte.
        /// </summary>
        public DistanceDurationValues Durations
        {
            get
            {
                return durations;
            }
            set
            {
                // Same handler swap as for Distances: unsubscribe the old instance, subscribe the
                // new one, so only the current object drives dirtiness.
                SetDirty(durations, value);

                if (durations != null)
                    durations.PropertyChanged -= subObject_PropertyChanged;

                durations = value;

                if (durations != null)
                    durations.PropertyChanged += subObject_PropertyChanged;

                OnPropertyChanged("Durations");
            }
        }
        /// <summary>
        /// Rhythmus
        /// </summary>
        public string Rhythms { get { return rhythms; } set { SetDirty(rhythms, value); rhythms = value; OnPropertyChanged("Rhythms"); } }

        /// <summary>
        /// Anzahl der Fahrten pro Jahr.
        /// </summary>
        /// <remarks>
        /// Bsp. für Gefässsammlung mit Start am 1.1.2000, alle 14 Tage:
        /// TripsPerYear = 26.
        /// </remarks>
        public int TripsPerYear { get { return tripsPerYear; } set { SetDirty(tripsPerYear, value); tripsPerYear = value; OnPropertyChanged("TripsPerYear"); } }
        /// <summary>
        /// Einstellung, wie viele Mann eine Tour hat.
        /// </summary>
        public Loaders Loaders { get { return loaders; } set { SetDirty(loaders, value); loaders = value; OnPropertyChanged("Loaders"); } }
        /// <summary>
        /// Tourstart.
        /// </summary>
        public DateTime StartDate { get { return startDate; } set { SetDirty(startDate, value); startDate = value; OnPropertyChanged("StartDate"); } }


        /// <summary>
        /// Beschreibung der Tour.
        /// </summary>
        public string Description { get { return description; } set { SetDirty(description, value); description = value; OnPropertyChanged("Description"); } }
        /// <summary>
        /// Gibt es einen freigegebenen Tageslauf dieser Tour?
        /// </summary>
        public bool IsReleased { get { return isReleased; } set { SetDirty(isReleased, value); isReleased = value; OnPropertyChanged("IsReleased"); } }
        /// <summary>
        /// Kosten pro Tonne dieser Tour.
        /// </summary>
        public double PricePerTon { get { return pricePerTon; } set { SetDirty(pricePerTon, value); pricePerTon = value; OnPropertyChanged("PricePerTon"); } }

        /// <summary>
        /// Sequenz der Ausgabe.
        /// </summary>
        public int Sequence
        {
            get { return sequence; }
            set
            {
                SetDirty(sequence, value);
                sequence = value;
                OnPropertyChanged(nameof(Sequence));
            }
        }

        /// <summary>
        /// Diese Tour in die Feiertagsersatzwoche übernehmen.
        /// </summary>
        public bool UseInHolidayWeek
        {
            get { return useInHolidayWeek; }
            set
            {
                SetDirty(useInHolidayWeek, value); useInHolidayWeek = value; OnPropertyChanged(nameof(UseInHolidayWeek));
            }
        }

        /// <summary>
        /// Gruppe zur Berechnung des Personaleinsatzes.
        /// </summary>
        public string StaffRequirementGroup
        {
            get { return staffRequirementGroup; }
            set
            {
                SetDirty(staffRequirementGroup, value);
                staffRequirementGroup = value;
                OnPropertyChanged(nameof(StaffRequirementGroup));
            }
        }

        /// <summary>
        /// Gibt an, ob die Tour als gelöscht markiert wurde.
        /// </summary>
        public bool IsDeleted
        {
            get { return isDeleted; }
            set
            {
                SetDirty(isDeleted, value);
                isDeleted = value;
                OnPropertyChanged(nameof(IsDeleted));
            }
        }

        /// <summary>
        /// Gibt die nachfolgende Tour an, falls diese ersetzt werden soll.
        /// </summary>
        public Tour SuccessorTour
        {
            get { return successorTour; }
            set
            {
                // Only direct self-reference is rejected; a chain such as A to B to A is not
                // checked here.
                if (value == this)
                {
                    throw new Exception("Sie können als Nachfolgetour nicht die selbe Tour verwenden!");
                }
                SetDirty(successorTour, value);
                successorTour = value;
                OnPropertyChanged(nameof(SuccessorTour));
            }
        }

        /// <summary>
        /// Startzeit
        /// </summary>
        public TimeSpan? BeginTime
        {
            get { return beginTime; }
            set
            {
                SetDirty(beginTime, value);
                beginTime = value;
                OnPropertyChanged(nameof(BeginTime));
            }
        }
        /// <summary>
        /// Endzeit
        /// </summary>
        public TimeSpan? EndTime
        {
            get { return endTime; }
            set
            {
                SetDirty(endTime, value);
                endTime = value;
                OnPropertyChanged(nameof(EndTime));
            }
        }

        public string ExternalName
        {
            get { return externalName; }
            set
            {
                SetDirty(externalName, value);
                externalName = value;
                OnPropertyChanged(nameof(ExternalName));
            }
        }

        public string ExternalNumber
        {
            get { return externalNumber; }
            set
            {
                SetDirty(externalNumber, value);
                externalNumber = value;
                OnPropertyChanged(nameof(ExternalNumber));
            }
        }


        public string RegionNumber

        {

            get { return regionNumber; }

            set

            {

                SetDirty(regionNumber, value);

                regionNumber = value;

                OnPropertyChanged(nameof(RegionNumber));

            }
        }

        public string HandOverStdGln

        {

            get { return handOverStdGln; }

            set

            {

                SetDirty(handOverStdGln, value);

                handOverStdGln = value;

                OnPropertyChanged(nameof(HandOverStdGln));

            }
        }

        public int? WasteContractorId

        {

            get { return wasteContractorId; }

            set

            {

                SetDirty(wasteContractorId, value);

                wasteContractorId = value;

                OnPropertyChanged(nameof(WasteContractorId));

            }
        }

        #endregion Eigenschaften

        /// <summary>
        /// Einstellungen der Tour kopieren
        /// </summary>
        public static Tour Copy(Tour tour)
        {
            // The copy shares the fraction, location, dump and vehicle references with the source,
            // so later edits on those objects show up in both tours.
            Tour result = new Tour()
            {
                FirstFraction = tour.FirstFraction,
                FirstFractionLargeVatVolume = tour.FirstFractionLargeVatVolume,
                FirstFractionSmallVatVolume = tour.FirstFractionSmallVatVolume,
            };
            // The name gets a prefix so the copy is distinguishable from its source in name-sorted
            // lists.
            result.Name = "Kopie von " + tour.Name;
            result.Region = tour.Region;
            result.Rhythms = tour.Rhythms;
            result.SecondFraction = tour.SecondFraction;
            result.SecondFractionLargeVatVolume = tour.SecondFractionLargeVatVolume;
            result.SecondFractionSmallVatVolume = tour.SecondFractionSmallVatVolume;
            result.StartDate = tour.StartDate;
            result.Description = tour.Description;
            result.Begin = tour.Begin;
            result.End = tour.End;
            result.Dump = tour.Dump;
            result.AvgSpeedApproach = tour.AvgSpeedApproach;
            result.AvgSpeedCollection = tour.AvgSpeedCollection;
            result.AvgSpeedConnection = tour.AvgSpeedConnection;
            result.AvgSpeedDump = tour.AvgSpeedDump;
            result.AvgSpeedDumpDriving = tour.AvgSpeedDumpDriving;
            result.AvgSpeedNoCollection= tour.AvgSpeedNoCollection;
            result.AvgSpeedReturn = tour.AvgSpeedReturn;
            result.DefaultVehicle = tour.DefaultVehicle;
            result.DefaultVehicleGroup = tour.DefaultVehicleGroup;
            // Distances and durations are rebuilt through their copy constructor, and the setter
            // subscribes the new objects so the copy tracks its own changes.
            result.Distances = new DistanceDurationValues(tour.Distances);
            result.Durations = new DistanceDurationValues(tour.Durations);
            result.Loaders = tour.Loaders;
            result.TotalPerformance = tour.TotalPerformance;
            // Archive, release, deletion, successor, times, type and external identifiers are not
            // carried over, so a copy starts with their defaults.
            result.TripsPerYear = tour.TripsPerYear;
            result.Weekday = tour.Weekday;
            result.Zone = tour.Zone;
            result.Group = tour.Group;
            result.Sequence = tour.Sequence;
            result.UseInHolidayWeek = tour.UseInHolidayWeek;
            result.StaffRequirementGroup = tour.StaffRequirementGroup;
            return result;
        }

        /// <summary>
        /// Gibt alle Termine zurück, an denen die Tour im bestimmten Monat durchgeführt wird.
        /// </summary>
        /// <param name="year">Jahr</param>
        /// <param name="month">Monat</param>
        /// <returns>Termine im Monat</returns>
        public IEnumerable<DateTime> GetDueDates(int year, int month)
        {
            var monthResults = new List<DateTime>();
            // DaysInMonth throws for a month outside 1 to 12, so invalid input fails here before
            // any rhythm is read.
            var days = DateTime.DaysInMonth(year, month);
            // Only the first rhythm counts; further rhythms in the Rhythms string do not add
            // dates.
            var firstRhythm = RhythmHelper.GetRhythms(Rhythms).FirstOrDefault();
            // The rhythm is taken as a number of weeks. Example: rhythm 2 gives 14 days, so a
            // start on 3 January yields 3, 17 and 31 January.
            var dayInterval = firstRhythm * 7;
            // dayInterval ist zuweilen 0, wenn die Liste der RhythmusModel leer ist.
            if (dayInterval > 0)
            {
                // Tage dazwischen
                var firstDayOfMonth = new DateTime(year, month, 1);
                var lastDayOfMonth = new DateTime(year, month, days);
                // Dates step forward from StartDate only; a month before the start date yields an
                // empty list.
                var nextDueDate = StartDate;
                // Stepping starts again from StartDate on every call, so the loop length grows
                // with the distance between StartDate and the requested month.
                while (nextDueDate <= lastDayOfMonth)
                {
                    // Dates before the month are stepped over without being added; only those
                    // between the first and last day of the month are kept.
                    if (nextDueDate >= firstDayOfMonth && nextDueDate <= lastDayOfMonth)
                    {
                        monthResults.Add(nextDueDate);
                    }
                    nextDueDate = nextDueDate.AddDays(dayInterval);
                }
            }
            return monthResults;
        }





        /// <summary>
        /// Tours compare by name against the other's string form, so ordering depends on ToString
        /// of the other object and equal names sort as equal.
        /// </summary>
        public int CompareTo(Tour other)
        {
            return Name.CompareTo(other.ToStringIfNotNull());
        }

        public int CompareTo(object obj)
        {
            // A non-tour argument is compared through its string form as well instead of raising
            // an error.
            return Name.CompareTo(obj.ToStringIfNotNull());
        }
    }
}
