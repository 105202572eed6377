/*
 * Assigns the three average speeds typed into the text boxes (collection, connection, transfer) to
 * arcs of one road network, in three ways. These are a map tool for picking arcs, a drawn polygon
 * applied to every arc whose line intersects it, and the region chosen in the picker applied to
 * arcs with an end point inside it. The region picker follows changes to the region layer, and
 * edits to the speed fields are forwarded to the pick tool once it exists. A toggle renders speeds
 * on the map, and after each change the network's layer item is redrawn, while closing
 * unsubscribes from the layer, deactivates the region and any tool and switches speed rendering
 * off.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using zalnetec.awm.ArcGis;
using zalnetec.awm.ArcGis.MapTools.Geographic.Regions;
using zalnetec.awm.ArcGis.MapTools.Transport.RoadNetworks;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Maps;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Interaktionslogik für RoadNetworkSpeedsXUI.xaml
    /// </summary>
    public partial class RoadNetworkSpeedsXUI
    {
        private readonly RoadNetwork roadNetwork;
        /// <summary>
        /// Map host that activates tools with this window as owner; Window_Closed deactivates by
        /// the same owner.
        /// </summary>
        private readonly IMapHost mapHost;
        /// <summary>
        /// Region selected in cmbRegion, active on the map while selected; while null,
        /// buttonSetSpeedsBySelectedRegion changes nothing.
        /// </summary>
        private GeographicRegion regionFilter;
        /// <summary>
        /// Most recently created pick tool; null until the manual button is used, and the
        /// TextChanged handlers forward values only while it is set.
        /// </summary>
        private SetSpeedsToolArcGis setSpeedsTool;

        /// <summary>
        /// Erzeugt ein RoadNetworkSpeedsXUI.
        /// </summary>
        /// <param name="roadNetwork">Streckenanetz.</param>
        /// <param name="mapHost">MapHost.</param>
        public RoadNetworkSpeedsXUI(
            RoadNetwork roadNetwork, IMapHost mapHost)
        {
            InitializeComponent();

            this.roadNetwork = roadNetwork;
            this.mapHost = mapHost;

            // Makes the window itself the binding source for its XAML.
            this.DataContext = this;

            // Unlike the region list in the info window, no empty entry is offered here.
            this.cmbRegion.ItemsSource = Impl.Instance.Resources.GetAll<GeographicRegion>();
            // Removed again in Window_Closed; without that the layer keeps calling into the closed
            // window.
            Impl.Instance.Resources.GetILayer<GeographicRegion>().ItemsChanged
                += this.RegionLayer_ItemsChanged;
        }

        private void RegionLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
        {
            // Dispatcher.Invoke moves the update onto the window's UI thread, whichever thread
            // raises ItemsChanged.
            Dispatcher.Invoke(() =>
            {
                this.cmbRegion.ItemsSource = Impl.Instance.Resources.GetAll<GeographicRegion>();
            });
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                Impl.Instance.Resources.GetILayer<GeographicRegion>().ItemsChanged
                    -= this.RegionLayer_ItemsChanged;

                if (this.regionFilter != null)
                {
                    this.regionFilter.IsActive = false;
                }

                // Deactivates whichever tool this window activated, the pick tool or the drawing
                // tool.
                this.mapHost.DeactivateMapTool(this);

                // Speed rendering is switched off unconditionally and the network redrawn without
                // it.
                Impl.Instance.RenderingService.RenderRoadNetworkConfiguration.RenderSpeeds = false;
                Impl.Instance.RenderingService.UpdateLayerItem(this.roadNetwork, true);
            }
            catch (Exception exc)
            {
                this.GetLogger()
                    .Error(exc);
            }
        }

        private void buttonSetSpeedsManually_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The tool takes the speeds once at creation; later edits reach it through the
                // TextChanged handlers. Create and delete rights both depend on the same
                // "RoadNetworks.Change" permission. If reading a field throws, the dialog is shown
                // and no tool is activated.
                this.setSpeedsTool = new SetSpeedsToolArcGis(Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
                {
                    HasCreateUac = Impl.Instance.IsUacAllowed("RoadNetworks.Change"),
                    HasDeleteUac = Impl.Instance.IsUacAllowed("RoadNetworks.Change"),
                    Candidates = this.roadNetwork,
                    AvgCollectionSpeed = this.txtCollectionSpeed.Text.ToDouble(),
                    AvgConnectionSpeed = this.txtConnectionSpeed.Text.ToDouble(),
                    AvgTransferSpeed = this.txtTransferSpeed.Text.ToDouble()
                };
                // After the tool changes arcs, the network's layer item is redrawn.
                this.setSpeedsTool.UpdateMap += () =>
                {
                    Impl.Instance.RenderingService.UpdateLayerItem(this.roadNetwork, true);
                };
                this.mapHost.ActivateMapTool(this.setSpeedsTool, this);
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs", exc);
            }
        }

        private void buttonSetSpeedsByRegion_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Drawing is enabled, and it is allowed only with the road network change
                // permission.
                EditRegionToolArcGis tool = new EditRegionToolArcGis(
                    "Geschwindigkeiten in Region zuweisen",
                    Impl.Instance.RenderingService,
                    PrisatraLibraryConfiguration.Instance.Search.ClickRadius,
                    null)
                {
                    IsDrawEnabled = true,
                    HasDrawUac = Impl.Instance.IsUacAllowed("RoadNetworks.Change"),
                };
                // Finished passes the drawn object; anything that isn't a GeographicRegion is
                // ignored.
                tool.Finished += (toolSender, obj) =>
                {
                    if (obj is GeographicRegion newRegion)
                    {
                        // sammle Eck-Koordinaten
                        var polygonPoints = new List<ArcGis.Objects.MapPoint>();
                        // Region corners become map points for an ArcGIS polygon; each arc's
                        // coordinates likewise become a polyline for the intersection test.
                        newRegion.GetCoordinates().ForEach(latLon =>
                        {
                            polygonPoints.Add(new zalnetec.awm.Gis.PointObject(latLon).Location);
                        });
                        // erzeuge daraus eine Fläche
                        var polygon = new ArcGis.Objects.Polygon(polygonPoints);
                        // durchlaufe alle Arcs im Straßennetzwerk
                        foreach (Arc arc in roadNetwork)
                        {
                            // sammle Strecken-Koordinaten
                            var polylinePoints = new List<ArcGis.Objects.MapPoint>();
                            arc.GetCoordinates().ForEach(latLon =>
                            {
                                polylinePoints.Add(new zalnetec.awm.Gis.PointObject(latLon).Location);
                            });
                            // erzeuge daraus eine Linie
                            var poly = new ArcGis.Objects.Polyline(polylinePoints);
                            // prüfe, ob die Strecke die Region schneidet
                            if (ArcGisHelper.Intersects(polygon, poly))
                            {
                                arc.AvgSpeedCollection = txtCollectionSpeed.Text.ToDouble();
                                arc.AvgSpeedConnection = txtConnectionSpeed.Text.ToDouble();
                                arc.AvgSpeedTransfer = txtTransferSpeed.Text.ToDouble();
                            }
                        }

                        // The network is redrawn once, after all arcs are updated.
                        Impl.Instance.RenderingService.UpdateLayerItem(this.roadNetwork, true);
                    }
                };
                this.mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs", exc);
            }
        }

        private void cmbRegion_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Only switches the active region; no speeds are assigned until the button is
                // pressed.
                if (this.regionFilter != null)
                {
                    this.regionFilter.IsActive = false;
                }
                this.regionFilter = this.cmbRegion.SelectedItem as GeographicRegion;
                if (this.regionFilter != null)
                {
                    this.regionFilter.IsActive = true;
                }
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Verändern der Regionsauswahl", exc);
            }
        }

        private void buttonSetSpeedsBySelectedRegion_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Speeds are read once before the loop; if reading throws, no arc is changed.
                var avgCollectionSpeed = this.txtCollectionSpeed.Text.ToDouble();
                var avgConnectionSpeed = this.txtConnectionSpeed.Text.ToDouble();
                var avgTransferSpeed = this.txtTransferSpeed.Text.ToDouble();
                // Without a selected region nothing is changed and nothing is redrawn.
                if (this.regionFilter != null)
                {
                    foreach (var arc in this.roadNetwork)
                    {
                        // A bounding-box overlap test comes first, so only arcs near the region
                        // get the point-in-region tests.
                        if (arc.GetBoundingBox().Intersects(this.regionFilter.GetBoundingBox()))
                        {
                            // Only the two end points are tested: an arc crossing the region with
                            // both ends outside keeps its speeds, and one with either end inside
                            // is changed even if most of it lies outside.
                            if (this.regionFilter.Contains(arc.Begin.Position) || this.regionFilter.Contains(arc.End.Position))
                            {
                                arc.AvgSpeedCollection = avgCollectionSpeed;
                                arc.AvgSpeedConnection = avgConnectionSpeed;
                                arc.AvgSpeedTransfer = avgTransferSpeed;
                            }
                        }
                    }
                    Impl.Instance.RenderingService.UpdateLayerItem(this.roadNetwork, true);
                }
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Setzen der Geschwindigkeiten", exc);
            }
        }

        private void buttonRenderSpeeds_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Unchecked or indeterminate switches speed rendering off; the redraw makes the
                // change visible.
                Impl.Instance.RenderingService.RenderRoadNetworkConfiguration.RenderSpeeds = this.buttonRenderSpeeds.IsChecked.GetValueOrDefault();
                Impl.Instance.RenderingService.UpdateLayerItem(this.roadNetwork, true);
            }
            catch (Exception exc)
            {
                this.GetLogger()
                    .Error(exc);
            }
        }

        private void txtCollectionSpeed_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                // Values go only to the pick tool; the region-based actions read the text boxes
                // themselves.
                if (this.setSpeedsTool != null)
                {
                    this.setSpeedsTool.AvgCollectionSpeed = this.txtCollectionSpeed.Text.ToDouble();
                }
            }
            catch (Exception exc)
            {
                this.GetLogger()
                    .Error(exc);
            }
        }

        private void txtConnectionSpeed_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                if (this.setSpeedsTool != null)
                {
                    this.setSpeedsTool.AvgConnectionSpeed = this.txtConnectionSpeed.Text.ToDouble();
                }
            }
            catch (Exception exc)
            {
                this.GetLogger()
                    .Error(exc);
            }
        }

        private void txtTransferSpeed_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                if (this.setSpeedsTool != null)
                {
                    this.setSpeedsTool.AvgTransferSpeed = this.txtTransferSpeed.Text.ToDouble();
                }
            }
            catch (Exception exc)
            {
                this.GetLogger()
                    .Error(exc);
            }
        }

        private void TextBox_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            try
            {
                // Selecting the whole text on focus lets typing replace the current value.
                if(sender is System.Windows.Controls.TextBox textBox)
                {
                    textBox.SelectAll();
                }
            }
            catch (Exception exc)
            {
                this.GetLogger()
                    .Error(exc);
            }
        }
    }
}
