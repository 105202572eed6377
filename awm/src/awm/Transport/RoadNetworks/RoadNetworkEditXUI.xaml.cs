using zalnetec.awm.ArcGis.MapTools;
using zalnetec.awm.ArcGis.MapTools.Transport.Arcs;
using zalnetec.awm.Configuration;
using zalnetec.awm.Maps;
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Tool window for editing a road network on the map: each entry activates one of the arc
    /// editing tools for this window; Save writes the network.
    /// </summary>
    public partial class RoadNetworkEditXUI : Window
    {
        private readonly RoadNetwork roadNetwork;
        private readonly IMapHost mapHost;

        public RoadNetworkEditXUI(RoadNetwork roadNetwork, IMapHost mapHost)
        {
            if (roadNetwork == null) throw new ArgumentNullException(nameof(roadNetwork), "Es muss ein Streckennetz ausgewählt sein.");
            InitializeComponent();
            this.roadNetwork = roadNetwork;
            this.mapHost = mapHost;
            labelName.Content = roadNetwork.Name;
        }

        private int ClickRadius => PrisatraLibraryConfiguration.Instance.Search.ClickRadius;

        private void Activate(AbstractMapToolArcGis tool)
        {
            try
            {
                mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs", ex);
            }
        }

        // Each tool works on the edited network's arcs with the actions its entry names, as the arc route editor
        // sets them up.
        private void buttonEditArcs_MouseUp(object sender, MouseButtonEventArgs e) => Activate(new EditArcToolArcGis(Impl.Instance.RenderingService, ClickRadius)
        {
            IsSelectEnabled = true,
            IsSplitEnabled = true,
            IsDeleteEnabled = true,
            Candidates = roadNetwork,
            RoadNetwork = roadNetwork
        });

        private void buttonConcatArcs_MouseUp(object sender, MouseButtonEventArgs e) => Activate(new ConcatArcToolArcGis(Impl.Instance.RenderingService, ClickRadius)
        {
            Candidates = roadNetwork,
            RoadNetwork = roadNetwork
        });

        private void buttonArcConnections_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var tool = new SetArcConnectionToolArcGis(Impl.Instance.RenderingService, ClickRadius)
            {
                Candidates = roadNetwork,
                RoadNetwork = roadNetwork
            };
            // The chosen turn is edited in its own window; closing it starts the next pair.
            tool.CustomChanged += (toolSender, arcs) =>
            {
                var ui = new ArcConnectionXUI(arcs.Item1, arcs.Item2) { Topmost = true };
                ui.Closed += (a, b) => tool.SelectedObjects = null;
                ui.Show();
            };
            Activate(tool);
        }

        // Shift + click marks an arc as preferred, Alt + click takes the mark away.
        private void buttonArcFlags_MouseUp(object sender, MouseButtonEventArgs e) => Activate(new SetArcFlagToolArcGis(Impl.Instance.RenderingService, ClickRadius)
        {
            ChangePreferred = true,
            IsCreateEnabled = true,
            IsDeleteEnabled = true,
            Candidates = roadNetwork
        });

        private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Impl.Instance.Resources.Save(roadNetwork);
                MessageBox.Show("Das Streckennetz wurde gespeichert.");
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern des Streckennetzes", ex);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            mapHost.DeactivateMapTool(this);
        }
    }
}
