/*
 * Imports one user-chosen NMEA file as one or more trackings and hands them to the rest of the
 * application. A double-click on the filename box fills the filename and a tracking name. The
 * execute button reads the file and can split it by date and shift its times. It then adds each
 * tracking to the shared resources, opens a compression window for each one and can fit the map to
 * all of them, using the map host given to the constructor.
 */
namespace zalnetec.awm.Transport.Trackings.Import
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Zalnetec.Library.Extensions;
    using Zalnetec.Library.Visuals;
    using zalnetec.awm.Maps;
    using zalnetec.awm.Transport.Trackings;
    using zalnetec.awm.Transport.Trackings.Serialization;
    using Zennetia.SyraLor;

    #endregion

    /// <summary>
    ///   Interaction logic for TrackingImportNmeaXUI.xaml
    /// </summary>
    public partial class TrackingImportNmeaXUI : Window
    {
        #region Fields

        /// <summary>
        /// Karte zum Anzeigen der Bounds.
        /// </summary>
        private IMapHost mapHost;

        #endregion

        #region Constructors and Destructors

        public TrackingImportNmeaXUI(IMapHost mapHost)
        {
            this.InitializeComponent();
            this.mapHost = mapHost;
        }

        #endregion

        #region Methods

        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
           try
            {
                TrackingImporter importer = new TrackingImporter();
                NmeaSerializer nmeaSerializer = new NmeaSerializer();
                // An unchecked or indeterminate box both leave invalid points unignored.
                nmeaSerializer.IgnoreInvalidPoints = this.cbIgnoreInvalidPoints.IsChecked ?? false;

                // Held in a list from the start so the later steps treat a single import and a
                // split import the same way.
                var trackings = new List<Tracking> { importer.Import(nmeaSerializer, this.txtTrackingFilename.Text) };

                if (this.cbSplitByDate.IsChecked == true)
                {
                    var tracking = trackings[0];
                    trackings.Clear();
                    trackings.AddRange(TrackingHelper.SplitByDate(tracking));
                }

                // An empty box or the exact text "0" skips the shift; any other text is converted
                // and applied to every tracking.
                if (!string.IsNullOrEmpty(this.txtTimeshift.Text) && this.txtTimeshift.Text != "0")
                {
                    foreach (var tracking in trackings)
                    {
                        TrackingHelper.TimeShift(tracking, this.txtTimeshift.Text.ToDouble());
                    }
                }

                foreach (var tracking in trackings)
                {
                    Impl.Instance.Resources.Add(tracking);
                }

                foreach (var tracking in trackings)
                {
                    // Each tracking gets its own compression window, all sharing this dialog's map
                    // host.
                    TrackingCompressionXUI trackingCompressionXUI = new TrackingCompressionXUI(new[] { tracking }.ToList(), this.mapHost);
                    trackingCompressionXUI.Show();
                }

                if (this.cbShowOptimal.IsChecked == true && trackings.Count > 0)
                {
                    BoundingBox bounds = trackings[0].GetBoundingBox();
                    foreach (var track in trackings)
                    {  
                        bounds.Add(track.GetBoundingBox());
                    }

                    this.mapHost.BestViewForBounds(bounds);
                }

                // Reached only when every step succeeded; on an exception the error dialog is
                // shown and this window stays open.
                this.Close();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Importieren eines Trackings", ex);
            }
        }

        private void txtTrackingFilename_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Multiselect = false;
            var result = openFileDialog.ShowDialog();
            if (result == true)
            {
                string[] pathParts = openFileDialog.FileName.Split(new[] { '\\' });
                // Takes the last path segment and drops its final four characters, so
                // C:\data\tour.txt gives the name "tour".
                this.txtTrackingName.Text = pathParts[pathParts.Length - 1].Substring(0, pathParts[pathParts.Length - 1].Length - 4);
                this.txtTrackingFilename.Text = openFileDialog.FileName;
            }
        }

        #endregion
    }
}
