using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Reads a collection point list from a file and assigns the listed collection points (found
    /// among the loaded ones by external id, else by name) to the nearest points of the route.
    /// </summary>
    public partial class PointRouteCollectionPointEquipmentXUI : Window
    {
        private readonly PointRoute route;

        public PointRouteCollectionPointEquipmentXUI(PointRoute route)
        {
            InitializeComponent();
            this.route = route;
            Title += " - " + route.Name;
        }

        private void buttonBrowse_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var dlg = new OpenFileDialog { Filter = "Sammelstellenliste (*.csv;*.xlsx)|*.csv;*.xlsx|Alle Dateien (*.*)|*.*" };
            if (dlg.ShowDialog() == true)
            {
                txtFile.Text = dlg.FileName;
            }
        }

        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var serializer = new CollectionPointSerializer(Impl.Instance.Resources);
                serializer.Read(txtFile.Text, 1);

                var loaded = Impl.Instance.Resources.GetAll<CollectionPoint>();
                var byExternalId = loaded.Where(cp => !string.IsNullOrEmpty(cp.ExternalId)).GroupBy(cp => cp.ExternalId).ToDictionary(g => g.Key, g => g.First());
                var byName = loaded.Where(cp => !string.IsNullOrEmpty(cp.Name)).GroupBy(cp => cp.Name).ToDictionary(g => g.Key, g => g.First());
                var matched = new List<CollectionPoint>();
                int unknown = 0;
                foreach (var imported in serializer.ImportedPoints)
                {
                    CollectionPoint cp = null;
                    if (!string.IsNullOrEmpty(imported.ExternalId)) byExternalId.TryGetValue(imported.ExternalId, out cp);
                    if (cp == null && !string.IsNullOrEmpty(imported.Name)) byName.TryGetValue(imported.Name, out cp);
                    if (cp != null) matched.Add(cp);
                    else unknown++;
                }

                var equipment = new PointRouteCollectionPointEquipment
                {
                    MaxDistanceToRoute = (int)txtMaxDistance.Text.ToDouble(),
                    AllowGenerateNewWaypoints = cbAllowNewWaypoints.IsChecked.GetValueOrDefault()
                };
                var failed = equipment.ApplyCollectionPoints(route, matched);

                MessageBox.Show(String.Format("{0} Sammelstellen wurden eingelesen, {1} davon sind nicht bekannt.\r\n{2} Sammelstellen konnten aufgrund ihrer Distanz zur Route nicht zugeordnet werden.",
                    serializer.ImportedPoints.Count, unknown, failed.Count));
                Close();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Zuordnen der Sammelstellen", ex);
            }
        }
    }
}
