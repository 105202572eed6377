/*
 * Holds one value per work phase of a tour (approach, collection, connection, dump driving, dump,
 * return, break) plus co-driver and tour interruption values, for distances or durations alike.
 * Each setter passes the old and the new value to SetDirty before storing the new one, then raises
 * change notifications; the phase setters also notify Total. Derived properties sum subsets of the
 * phases, and Total and TotalWithoutBreaks run Validate first. Add merges another instance into
 * this one, which is how AnalysisResultBase accumulates results.
 */
using Zalnetec.Library;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Analysis
{
    /// <summary>
    ///     <para>Diese speichert die Auswertung der Strecke z.B. jeweils in Meter für die Phasen.</para>
    ///     <para>Wird die Strecke ausgewertetet, so wird der Wert <see cref="DistanceDurationValues"/> übergeben.</para>
    ///     <para>Wird die Zeit ausgewertetet, so wird der Wert <see cref="DistanceDurationValues"/> übergeben.</para>
    /// </summary>
    public class DistanceDurationValues : StateObject
    {
        /// <summary>
        /// Sets each phase except Dump, plus CoDriverTotal, to zero through the setters, so every
        /// assignment passes through SetDirty and raises notifications; Dump, CoDriverWorking and
        /// TourInterruption keep the field default of zero.
        /// </summary>
        public DistanceDurationValues()
        {
            Approach = 0;
            Collection = 0;
            Connection = 0;
            DumpDriving = 0;
            Return = 0;
            Break = 0;
            CoDriverTotal = 0;
        }

        /// <summary>
        /// Copies the six phases, Break and CoDriverTotal; CoDriverWorking and TourInterruption
        /// stay zero in the copy.
        /// </summary>
        public DistanceDurationValues(DistanceDurationValues values)
        {
            Approach = values.Approach;
            Collection = values.Collection;
            Connection = values.Connection;
            DumpDriving = values.DumpDriving;
            Return = values.Return;
            Break = values.Break;
            Dump = values.Dump;
            CoDriverTotal = values.CoDriverTotal;
        }

        /// <summary>
        /// Die Auswertung für Anfahrt
        /// </summary>
        private double approach;
        public double Approach
        {
            get { return approach; }
            set
            {
                // SetDirty receives the stored value before it is overwritten, so this call must
                // come before the assignment; Total is notified as well because it sums this
                // value, and the other phase setters follow the same pattern.
                SetDirty(approach, value);
                approach = value;
                OnPropertyChanged("Approach");
                OnPropertyChanged("Total");
            }
        }

        /// <summary>
        /// Die Auswertung für Sammlung
        /// </summary>
        private double collection;
        public double Collection
        {
            get { return collection; }
            set
            {
                SetDirty(collection, value);
                collection = value;
                OnPropertyChanged("Collection");
                OnPropertyChanged("Total");
            }
        }

        /// <summary>
        /// Die Auswertung für Verbindung
        /// </summary>
        private double connection;
        public double Connection
        {
            get { return connection; }
            set
            {
                SetDirty(connection, value);
                connection = value;
                OnPropertyChanged("Connection");
                OnPropertyChanged("Total");
            }
        }

        /// <summary>
        /// Example: Collection 200 and Connection 50 give 250.
        /// </summary>
        public double MixedCollectionConnection => Collection + Connection;

        /// <summary>
        /// Die Auswertung für Entleerfahrt
        /// </summary>
        private double dumpDriving;
        public double DumpDriving
        {
            get { return dumpDriving; }
            set
            {
                SetDirty(dumpDriving, value);
                dumpDriving = value;
                OnPropertyChanged("DumpDriving");
                OnPropertyChanged("Total");
            }
        }

        /// <summary>
        /// Die Auswertung für Entleeren
        /// </summary>
        private double dump;
        public double Dump
        {
            get { return dump; }
            set
            {
                SetDirty(dump, value);
                dump = value;
                OnPropertyChanged("Dump");
                OnPropertyChanged("Total");
            }
        }

        /// <summary>
        /// Die Auswertung für Rückfahrt
        /// </summary>
        private double returnValue;
        public double Return
        {
            get { return returnValue; }
            set
            {
                SetDirty(returnValue, value);
                returnValue = value;
                OnPropertyChanged("Return");
                OnPropertyChanged("Total");
            }
        }

        /// <summary>
        /// Wert für die Pausen
        /// </summary>
        private double breakValue;
        public double Break
        {
            get { return breakValue; }
            set
            {
                SetDirty(breakValue, value);
                breakValue = value;
                OnPropertyChanged("Break");
                OnPropertyChanged("Total");
            }
        }

        /// <summary>
        /// The co-driver and tour interruption setters raise only their own notification, since
        /// none of the sums below includes them.
        /// </summary>
        private double coDriverTotal;
        public double CoDriverTotal
        {
            get { return coDriverTotal; }
            set
            {
                SetDirty(coDriverTotal, value);
                coDriverTotal = value;
                OnPropertyChanged("CoDriverTotal");
            }
        }

        private double coDriverWorking;
        public double CoDriverWorking
        {
            get { return coDriverWorking; }
            set
            {
                SetDirty(coDriverWorking, value);
                coDriverWorking = value;
                OnPropertyChanged("CoDriverWorking");
            }
        }

        private double tourInterruption;
        /// <summary>
        ///     Wert für die Zeiten für Tour-Abbrüche
        /// </summary>
        /// <remarks>
        ///     - Tour-Begin bis Tour-Ende
        ///     - Tour-Ende bis Tour-Begin (nächster Tag)
        /// </remarks>
        public double TourInterruption
        {
            get { return tourInterruption; }
            set
            {
                SetDirty(tourInterruption, value);
                tourInterruption = value;
                OnPropertyChanged("TourInterruption");
            }
        }

        /// <summary>
        ///     Berechnet den Gesamtwert mit allen Arbeitsbereichen
        /// </summary>
        public double Working
        {
            get
            {
                // Sum of the six work phases without Break; with Approach 100, Collection 200,
                // Connection 50, DumpDriving 30, Dump 20 and Return 40 this is 440.
                return Approach
                       + Connection
                       + Collection
                       + DumpDriving
                       + Dump
                       + Return;
            }
        }

        /// <summary>
        ///     Berechnet den Gesamtwert mit allen Arbeitsbereichen außer Sammlung
        /// </summary>
        public double NoCollection
        {
            get
            {
                // The same example values give 240, with Collection left out.
                return Approach
                       + Connection
                       + DumpDriving
                       + Dump
                       + Return;
            }
        }

        /// <summary>
        /// Berechnet den Gesamtwert mit allen Arbeitsbereichen außer Sammlung und Entleeren
        /// </summary>
        public double NoCollectionWithoutDump
        {
            get
            {
                // The same example values give 220, with Collection and Dump left out.
                return Approach
                       + Connection
                       + DumpDriving
                       + Return;
            }
        }

        /// <summary>
        ///     Berechnet den Gesamtwert von Leerfahrt und Entleeren
        /// </summary>
        public double TotalDump
        {
            get
            {
                // The same example values give 30 + 20 = 50.
                return DumpDriving
                       + Dump;
            }
        }

        /// <summary>
        ///     Berechnet den Gesamtwert (mit Verbindung)
        /// </summary>
        public double Total
        {
            get
            {
                // Reading Total throws ValidationException when a checked value is invalid; every
                // phase setter raises a Total notification, so a listener that reads Total at that
                // point receives the exception as well.
                Validate();

                // With the example values and Break 10 this is 450.
                return Approach
                       + Collection
                       + Connection
                       + Dump
                       + DumpDriving
                       + Return
                       + Break;
            }
        }

        public double TotalWithoutBreaks
        {
            get
            {
                // Validates the same way as Total but leaves Break out, which gives 440 for the
                // example values.
                Validate();

                return Approach
                       + Collection
                       + Connection
                       + Dump
                       + DumpDriving
                       + Return;
            }
        }

        /// <summary>
        /// Validiert, ob alle Eigenschaften den richtigen Inhalt haben.
        /// </summary>
        public void Validate()
        {
            // Rejects NaN and positive infinity; negative infinity passes this test but is then
            // caught by the check for values below zero.
            if (double.IsNaN(Approach) || double.IsPositiveInfinity(Approach))
                throw new ValidationException("Der Wert für 'Anfahrt' ist ungültig!", nameof(Approach));

            if (Approach < 0)
            {
                throw new ValidationException("Der Wert für 'Anfahrt' muss 0 oder größer als 0 sein!", nameof(Approach));
            }

            if (double.IsNaN(Collection) || double.IsPositiveInfinity(Collection))
                throw new ValidationException("Der Wert für 'Sammlung' ist ungültig!", nameof(Collection));

            if (Collection < 0)
            {
                throw new ValidationException("Der Wert für 'Sammlung' muss 0 oder größer als 0 sein!", nameof(Collection));
            }

            if (double.IsNaN(Connection) || double.IsPositiveInfinity(Connection))
                throw new ValidationException("Der Wert für 'Verbindung' ist ungültig!", nameof(Connection));

            if (Connection < 0)
            {
                throw new ValidationException("Der Wert für 'Verbindung' muss 0 oder größer als 0 sein!", nameof(Connection));
            }

            if (double.IsNaN(DumpDriving) || double.IsPositiveInfinity(DumpDriving))
                throw new ValidationException("Der Wert für 'Entleerfahrt' ist ungültig!", nameof(DumpDriving));

            if (DumpDriving < 0)
            {
                throw new ValidationException("Der Wert für 'Entleerfahrt' muss 0 oder größer als 0 sein!", nameof(DumpDriving));
            }

            if (double.IsNaN(Return) || double.IsPositiveInfinity(Return))
                throw new ValidationException("Der Wert für 'Rückweg' ist ungültig!", nameof(Return));

            if (Return < 0)
            {
                throw new ValidationException("Der Wert für 'Rückweg' muss 0 oder größer als 0 sein!", nameof(Return));
            }

            // Break and CoDriverTotal are checked only for negative values, and Dump,
            // CoDriverWorking and TourInterruption are not checked in this method.
            if (Break < 0)
            {
                throw new ValidationException("Der Wert für 'Pause' muss 0 oder größer als 0 sein!", nameof(Break));
            }

            if (CoDriverTotal < 0)
            {
                throw new ValidationException("Der Wert für 'Beifahrer gesamt' muss 0 oder größer als 0 sein!", nameof(CoDriverTotal));
            }
        }

        /// <summary>
        /// Fügt das <paramref name="distanceTimeValues"/> auf das aktuelle Objekt.
        /// </summary>
        /// <param name="distanceTimeValues"></param>
        public void Add(DistanceDurationValues distanceTimeValues)
        {
            // Sums the six phases and Break into this instance through the setters, so each new
            // sum goes through SetDirty and is notified; the co-driver and tour interruption
            // values stay unchanged.
            Approach += distanceTimeValues.Approach;
            Collection += distanceTimeValues.Collection;
            Connection += distanceTimeValues.Connection;
            Dump += distanceTimeValues.Dump;
            DumpDriving += distanceTimeValues.DumpDriving;
            Return += distanceTimeValues.Return;
            Break += distanceTimeValues.Break;
        }
    }
}
