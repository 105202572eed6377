/*
 * Runs an analysis over a list of items. A subclass supplies GetAnalysisResult, and Implementation
 * calls it once per entry in ItemsToAnalyse, collects each returned result in Results and reports
 * a finish message through OnFinished. Validate checks the inputs: at least one item is required,
 * and neither date may sit at the minimal value. All calls in one run share a single list of
 * ignored trackings and a single TrackingMarker, so trackings a subclass adds to that list are
 * named in the final message.
 */
using System;
using System.Collections.Generic;
using System.Text;

using zalnetec.awm.Configuration;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Transport.Trackings.Markers;

using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Analysis
{
    /// <summary>
    ///     Basisklasse für eine Analyse von Aufzeichnungen.
    /// </summary>
    public abstract class AnalysisBase<T, U> : UseCase where U : AnalysisResultBase
    {
        protected ResourceManager resources;

        /// <summary>
        ///     Bedingt, dass die Aufzeichnung berechnet wird, auch wenn diese keine Marker Daten besitzt.
        /// </summary>
        private bool allowMarkerCalculation;

        /// <summary>
        ///     Berechnet für ein <paramref name="item"/> das <typeparamref name="U"/>.
        /// </summary>
        protected abstract U GetAnalysisResult(T item, List<Tracking> ignoredTrackings, TrackingMarker marker);

        public int MinConnectionLength { get; set; }

        public int DumpArea { get; set; }

        /// <summary>
        /// Starts as an empty list, but the setter also accepts null; Validate rejects both null
        /// and an empty list.
        /// </summary>
        private List<T> itemsToAnalyse = new List<T>();
        public List<T> ItemsToAnalyse
        {
            get { return itemsToAnalyse; }
            set { itemsToAnalyse = value; }
        }

        /// <summary>
        /// Implementation never clears Results, so running the same instance twice appends a second
        /// set of results after the first.
        /// </summary>
        private List<U> results = new List<U>();
        public List<U> Results
        {
            get { return results; }
            set { results = value; }
        }

        public bool AllowMarkerCalculation
        {
            get { return allowMarkerCalculation; }
            set { allowMarkerCalculation = value; }
        }

        /// <summary>
        /// Defaults to 1 January of the year the instance is created in; ToDate defaults to the
        /// moment of creation.
        /// </summary>
        private DateTime fromDate = new DateTime(DateTime.Now.Year, 1, 1);
        /// <summary>
        /// Startdatum der Analyse.
        /// </summary>
        /// <value>The start date.</value>
        public DateTime FromDate
        {
            get { return fromDate; }
            set { fromDate = value; }
        }

        private DateTime toDate = DateTime.Now;
        /// <summary>
        /// Enddatum der Analyse.
        /// </summary>
        /// <value>The end date.</value>
        public DateTime ToDate
        {
            get { return toDate; }
            set { toDate = value; }
        }

        public AnalysisBase(string usecaseName, ResourceManager resources)
            : base(usecaseName, false)
        {
            this.resources = resources;
        }

        /// <summary>
        /// Hier wird die Analyse ausgeführt.
        /// Alle Fehler müssen im Exception-Handling zurück gemeldet werden.
        /// </summary>
        protected override void Implementation()
        {
            // One list and one marker are created per run and handed to every GetAnalysisResult
            // call, so anything a subclass stores in them carries over from one item to the next.
            var ignoredTrackings = new List<Tracking>();

            var marker = new TrackingMarker();

            foreach (var item in ItemsToAnalyse)
            {
                // Results get one entry per item, in the order of ItemsToAnalyse.
                Results.Add(GetAnalysisResult(item, ignoredTrackings, marker));
            }

            var sb = new StringBuilder();
            sb.AppendLine("Die Auswertung wurde erstellt.");

            if (ignoredTrackings.Count > 0)
            {
                sb.AppendLine("Folgende Aufzeichnungen wurden wegen fehlender Daten ignoriert:");
                foreach (var tracking in ignoredTrackings)
                {
                    // Each skipped tracking becomes a line such as "- Name / VehicleName" that
                    // ends in a carriage return only; nothing removes duplicates, so a tracking
                    // added twice is listed twice.
                    sb.AppendFormat("- {0} / {1}\r", tracking.Name, tracking.Vehicle.Name);
                }
            }

            base.OnFinished(sb.ToString());
        }

        public override void Validate()
        {
            if (ItemsToAnalyse == null || ItemsToAnalyse.Count == 0)
            {
                // The message names the selected item type through the friendly name of T.
                throw new ValidationException($"Es wurden keine {typeof(T).GetFriendlyName(false, true)} ausgewählt");
            }

            // Only a value equal to DateTime.MinValue, such as an unset default(DateTime), fails
            // these checks; any later date passes.
            if (FromDate <= DateTime.MinValue)
            {
                throw new ValidationException("Das 'Start-Datum' muss nach 1970 sein.");
            }

            if (ToDate <= DateTime.MinValue)
            {
                throw new ValidationException("Das 'End-Datum' muss nach 1970 sein.");
            }
        }
    }
}
