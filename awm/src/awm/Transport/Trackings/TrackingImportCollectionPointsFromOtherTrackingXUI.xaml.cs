using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Transport.Trackings
{
    /// <summary>
    /// Copies the collection stops of another loaded tracking onto the nearest waypoints of the
    /// destination tracking.
    /// </summary>
    public partial class TrackingImportCollectionPointsFromOtherTrackingXUI : Window
    {
        private readonly Tracking destination;

        public TrackingImportCollectionPointsFromOtherTrackingXUI(Tracking destination)
        {
            if (destination == null) throw new ArgumentNullException(nameof(destination), "Es muss eine Aufzeichnung ausgewählt sein.");
            InitializeComponent();
            this.destination = destination;
            Title += " - " + destination.Name;
            cmbSource.ItemsSource = Impl.Instance.Resources.GetAll<Tracking>().Where(t => t != destination).ToList();
        }

        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var source = cmbSource.SelectedItem as Tracking;
                if (source == null)
                {
                    MessageBox.Show("Bitte wählen Sie die Aufzeichnung aus, aus der die Sammlungen übernommen werden sollen.");
                    return;
                }
                var import = new TrackingCollectionPointImportFromOtherTracking { Radius = txtRadius.Text.ToDouble() };
                int count = import.Import(source, destination);
                MessageBox.Show(String.Format("Es wurden {0} Sammlungen übernommen.", count));
                Close();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Übernehmen der Sammlungen", ex);
            }
        }
    }
}
