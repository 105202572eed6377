/*
 * Imports a recording through a serializer that is given the shared resources and a tour picked by
 * the user, then adds the resulting tracking to the resources. The constructor fills the tour list
 * from the resources and offers three waypoint types for lifter points. The import button reads
 * the file chosen by double-clicking the filename box.
 */
namespace zalnetec.awm.Transport.Trackings.Import
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using Zalnetec.Library.Visuals;
    using zalnetec.awm.Transport.Trackings;
    using zalnetec.awm.Transport.Trackings.Serialization;

    #endregion

    /// <summary>
    ///   Interaction logic for TrackingImportRonaXUI.xaml
    /// </summary>
    public partial class TrackingImportRonaXUI : Window
    {
        #region Constructors and Destructors

        public TrackingImportRonaXUI()
        {
            this.InitializeComponent();
            this.cmbTour.ItemsSource = Impl.Instance.Resources.GetAll<Planning.Tours.Tour>();
            // Only these three types are offered, and the selected one is cast back to
            // PointBaseType on import.
            this.cmbPointBaseType.ItemsSource = new List<PointBaseType>
                                                    {
                                                        PointBaseType.WEGPUNKT, 
                                                        PointBaseType.BEIDSEITIG, 
                                                        PointBaseType.RECHTSSEITIG
                                                    };
            this.cmbPointBaseType.SelectedItem = PointBaseType.BEIDSEITIG;
        }

        #endregion

        #region Methods

        private void buttonImport_MouseUp(object sender, MouseButtonEventArgs e)
        {
           
            try
            {
                // Without a filename and a selected tour, the button does nothing and shows no
                // message.
                if (!string.IsNullOrEmpty(this.txtTrackingFilename.Text)
                    && this.cmbTour.SelectedItem != null
                    )
                {
                    var importer = new TrackingImporter();
                    var serializer = new RonaRubiconSerializer(
                            Impl.Instance.Resources, this.cmbTour.SelectedItem as Planning.Tours.Tour);
                    // Sets the type that lifter waypoints get, taken from the combobox that the
                    // constructor preselects with BEIDSEITIG.
                    serializer.LifterWaypointType = (PointBaseType)this.cmbPointBaseType.SelectedItem;
                    var tracking = importer.Import(serializer, txtTrackingFilename.Text);
                    Impl.Instance.Resources.Add(tracking);
                    this.DoClose();

                }
            }
            catch (Exception ex)
            {
                // Any failure while reading or adding is reported here, and the window stays open.
                ExceptionXUI.Show("Fehler beim Importieren der Aufzeichnung", ex);
            }
        }

        private void txtTrackingFilename_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            var result = openFileDialog.ShowDialog();
            if (result == true)
            {
                this.txtTrackingFilename.Text = openFileDialog.FileName;
            }
        }

        #endregion
    }
}
