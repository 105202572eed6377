/*
 * Holds one bool switch per cluster export column and lets them be set together or copied.
 * SelectAll and SelectNone both go through SetSelected, which writes one value into every public
 * property found by reflection. Clone copies each property of the base type onto a fresh instance.
 * No state is shared beyond the switches themselves, so the methods can be called in any order.
 */
using System.ComponentModel;
using System.Reflection;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Planning.Clustering.Export.ClusterExport
{
    /// <summary>
    /// Column switches for the cluster export. Every public property is a bool, because SelectAll,
    /// SelectNone and Clone rely on that.
    /// </summary>
    public class ClusterExportConfiguration : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Reflection ignores regions and declaration order. A switch placed anywhere in the class,
        /// even between the methods, is picked up by SetSelected and Clone as long as it is a
        /// public bool with a getter and setter.
        /// </summary>
        public bool ExportTourName { get; set; }

        public bool ExportDayOfWeek { get; set; }

        public bool ExportGroup { get; set; }

        public bool ExportComment { get; set; }

        public bool ExportFractionName { get; set; }

        public bool ExportCollectionsPerYear { get; set; }

        public bool ExportTripsPerYear { get; set; }

        public bool ExportStartDate { get; set; }

        public bool ExportWeightModel { get; set; }

        public bool ExportStartWeight { get; set; }

        #region Vehicle

        public bool ExportBinGroups { get; set; }

        public bool ExportWeight { get; set; }

        public bool ExportVolume { get; set; }

        #endregion

        #region Route Definitions

        #region Metric data

        public bool ExportTotalWorkload { get; set; }

        public bool ExportNormalizedWorkload { get; set; }

        public bool ExportSimulatedDuration { get; set; }

        public bool ExportSimulatedDistance { get; set; }

        public bool ExportSimulatedDurationDetails { get; set; }

        public bool ExportSimulatedDistanceDetails { get; set; }

        #endregion

        public bool ExportVehicleName { get; set; }

        public bool ExportFillLevel { get; set; }

        public bool ExportProvisionQuota { get; set; }

        public bool ExportAllowOverload { get; set; }

        public bool ExportCategory { get; set; }

        public bool ExportNrOfLoaders { get; set; }

        public bool ExportTourStart { get; set; }

        public bool ExportTourEnd { get; set; }

        public bool ExportCoDriverDropOff { get; set; }

        #region Break

        public bool ExportBreakDuration { get; set; }

        #endregion

        #region Dumping

        public bool ExportDump { get; set; }

        public bool ExportDumpDuration { get; set; }

        public bool ExportDumpAtEnd { get; set; }

        public bool ExportNrOfDumps { get; set; }

        #endregion

        public bool ExportMarkers { get; set; }

        public bool ExportSpeeds { get; set; }

        #region Bin stats

        #region Bin Count

        public bool ExportSmallBinCount { get; set; }

        public bool ExportLargeBinCount { get; set; }

        public bool ExportTotalBinCount { get; set; }

        #endregion

        #region Bin counts per volume

        public bool ExportBinCountsPerVolume { get; set; }

        #endregion

        #region Bin volume

        public bool ExportSmallBinVolume { get; set; }

        public bool ExportLargeBinVolume { get; set; }

        public bool ExportTotalBinVolume { get; set; }

        #endregion

        public bool ExportSumValues { get; set; }

        /// <summary>
        /// Turns every export column on.
        /// </summary>
        public void SelectAll()
        {
            // A later Clone reads the values set here, so cloning right after SelectAll gives a
            // copy with every switch true.
            this.SetSelected(true);
        }

        /// <summary>
        /// Turns every export column off.
        /// </summary>
        public void SelectNone()
        {
            // Bool defaults to false, so this leaves the switches in the same state as a freshly
            // constructed instance.
            this.SetSelected(false);

        }

        /// <summary>
        /// Reflection sets every public property, so new bool switches are included automatically.
        /// A property of another type, or one without a setter, makes SetValue throw here.
        /// </summary>
        private void SetSelected(bool selected)
        {
            // GetType returns the runtime type, so on a subclass its own public properties are
            // switched too. Clone differs here, because it reads only the base type's property
            // list.
            PropertyInfo[] properties = this.GetType().GetProperties();
            foreach (PropertyInfo info in properties)
            {
                // Each property gets the same value on its own, so the order in which
                // GetProperties returns them does not change the result.
                info.SetValue(this, selected);
            }
        }

        #region Bin volumes per volume

        public bool ExportBinVolumesPerVolume { get; set; }

        #endregion

        #region Service time

        public bool ExportSmallBinServiceTime { get; set; }

        public bool ExportLargeBinServiceTime { get; set; }

        public bool ExportTotalBinServiceTime { get; set; }

        #endregion

        #region Alternative Service time

        public bool ExportSmallBinAlternativeServiceTime { get; set; }

        public bool ExportLargeBinAlternativeServiceTime { get; set; }

        public bool ExportTotalBinAlternativeServiceTime { get; set; }

        #endregion

        #region Collection time

        public bool ExportSmallBinCollectionTime { get; set; }

        public bool ExportLargeBinCollectionTime { get; set; }

        public bool ExportTotalBinCollectionTime { get; set; }

        #endregion

        #endregion

        #region Collection Points

        public bool ExportCollectionPointCount { get; set; }

        public bool ExportInhabitants { get; set; }

        public bool ExportCollectionPointTypes { get; set; }

        public bool ExportCollectionPointServiceTime { get; set; }

        public bool ExportCities { get; set; }

        #endregion

        #endregion

        /// <summary>
        /// Copies every public property through reflection, so new switches are included without
        /// editing this method. The same bool-only rule as in SetSelected applies.
        /// </summary>
        public ClusterExportConfiguration Clone()
        {
            // A new instance starts with every switch false. The loop then overwrites each one, so
            // nothing of that starting state survives.
            var result = new ClusterExportConfiguration();
            // Uses typeof, not GetType. Properties added by a subclass are not copied, and the
            // copy is always of this base type.
            PropertyInfo[] properties = typeof(ClusterExportConfiguration).GetProperties();
            foreach (PropertyInfo info in properties)
            {
                // The bool comes back boxed and SetValue unboxes it into the copy. The copy
                // therefore holds its own values, and later changes to either object do not reach
                // the other.
                var value = info.GetValue(this, null);
                info.SetValue(result, value, null);
            }

            return result;
        }

        #endregion

        /// <summary>
        /// GetProperties returns no events. Clone therefore does not carry subscribers over to the
        /// copy, and SetSelected leaves this event alone.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
