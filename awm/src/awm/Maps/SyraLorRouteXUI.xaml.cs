/*
 * Lets the user query a route on the map and shows its distance, duration and average speed, with
 * the route's directions drawn on the shared map host. ActivateTool installs a QueryRouteTool, and
 * when it finishes, tool_Finished stores the Route. UpdateRouteResults then applies the vehicle,
 * strategy and road-crossing choices, calculates the route if needed and renders its directions.
 * The route and directions fields hold the current result between these calls, and ClearRendering
 * takes them off the map before anything new is drawn. The current directions can be framed on the
 * map or exported under a chosen name as a point route or a tracking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using zalnetec.awm.Syralor;
using zalnetec.awm.Maps.Tools;
using zalnetec.awm.Maps.Tools.Syralor;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Visuals;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using Zalnetec.Library.Logging;
using zalnetec.awm.ArcGis.MapTools;
using zalnetec.awm.Maps;
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Routing;

namespace zalnetec.awm.Maps
{
    /// <summary>
    /// Interaction logic for SyraLorRouteXUI.xaml
    /// </summary>
    public partial class SyraLorRouteXUI : System.Windows.Window
    {
        /// <summary>
        /// Query tool currently installed on the map host, or null before the first activation; a
        /// new instance replaces it on each activation.
        /// </summary>
        private QueryRouteTool tool;
        /// <summary>
        /// Result of the last finished query; while it is null, UpdateRouteResults only clears the
        /// map.
        /// </summary>
        private Route route;
        /// <summary>
        /// Directions last added to the map as a renderer; both the framing button and the two
        /// exports read them.
        /// </summary>
        private Directions directions;
        private IMapHost mapHost;

        public SyraLorRouteXUI(IMapHost mapHost, bool autoActivate = true)
        {
            InitializeComponent();

            // Subscribed here and removed in Window_Closing, so the vehicle list follows layer
            // changes only while the window is open.
            Impl.Instance.Resources.GetILayer<Vehicle>().ItemsChanged += VehicleLayer_ItemsChanged;
            cmbStrategy.ItemsSource = EnumExtensions.GetValues<RouteCalculationTargetFunction>();
            cmbStrategy.SelectedItem = RouteCalculationTargetFunction.Distanz;
            cmbRoadCrossingBehavior.ItemsSource = EnumExtensions.GetValues<RoadCrossingBehavior>();
            cmbRoadCrossingBehavior.SelectedItem = default(RoadCrossingBehavior);
            UpdateVehicleList();

            // Must be set before ActivateTool below, which hands the new tool to this host.
            this.mapHost = mapHost;

            if(autoActivate)
            {
                ActivateTool();
            }
        }

        private void VehicleLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
        {
            UpdateVehicleList();
        }

        private void UpdateVehicleList()
        {
            // Invoke runs the update on the window's dispatcher thread, whichever thread raised
            // the layer event.
            this.Dispatcher.Invoke(() =>
            {
                cmbVehicle.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Vehicle>();
                // Resetting the selection to null makes the next UpdateRouteResults use the
                // default VehicleSpec until a vehicle is chosen again.
                cmbVehicle.SelectedItem = null;
            });
        }

        /// <summary>
        /// Only the renderers are removed; the route and directions fields keep their values, so a
        /// refresh can recalculate from the stored route.
        /// </summary>
        private void ClearRendering()
        {
            if(route != null)
            {
                mapHost.RemoveRenderer(route);
            }

            if(directions != null)
            {
                mapHost.RemoveRenderer(directions);
            }

            mapHost.UpdateMap();
        }

        /// <summary>
        /// Applies the current control values to the stored route and calculates it only while
        /// Calculated is false. It then fills the three result fields and adds freshly built
        /// directions to the map.
        /// </summary>
        private void UpdateRouteResults()
        {
            ClearRendering();

            if (route != null)
            {
                //Calculate route again if any parameter was changed
                if (cmbVehicle.SelectedItem != null)
                {
                    route.VehicleSpec = (cmbVehicle.SelectedItem as Vehicle).GetVehicleSpec();
                }
                else
                {
                    // No vehicle selected means the default VehicleSpec.
                    route.VehicleSpec = default(VehicleSpec);
                }

                if (cmbStrategy.SelectedItem != null)
                {
                    route.Strategy = SyralorRouteHelper.GetStrategy((RouteCalculationTargetFunction)cmbStrategy.SelectedItem);
                }

                // Set after Strategy, so the crossing behaviour goes onto the strategy just
                // chosen; this cast needs a selected item, which the constructor provides.
                route.Strategy.RoadCrossingBehavior = (RoadCrossingBehavior)cmbRoadCrossingBehavior.SelectedItem;

                if (!route.Calculated)
                {
                    route.Calculate(UnitSystem.Metric);
                }


                //Update directions
                {
                    double distance = 0;
                    TimeSpan time;
                    // Distance is requested in kilometres, so the speed below is in km/h, e.g. 30
                    // km in 0:45:00 gives 30 / 0.75 = 40.
                    route.GetTimeAndDistance(DistanceUnit.Kilometer, out distance, out time);

                    //Calculcate and show results
                    txtDistance.Text = distance.ToGermanString();
                    // The colons are escaped as the TimeSpan custom format requires; hh holds only
                    // the hours component, so 1 day 2 hours shows as 02:00:00.
                    txtDuration.Text = String.Format(@"{0:hh\:mm\:ss}", time);
                    txtAvgSpeed.Text = (distance / time.TotalHours).ToGermanString(0);

                    //Update the directions on the map
                    directions = route.GetDirections();
                    mapHost.AddRenderer(directions);
                    mapHost.UpdateMap();
                }
            }
        }

        #region Events

        /// <summary>
        /// The tool and the renderings belong to this window, so they are removed from the shared
        /// map host when it closes, and the handler leaves the shared vehicle layer.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Impl.Instance.Resources.GetILayer<Vehicle>().ItemsChanged -= VehicleLayer_ItemsChanged;

            if(tool != null)
            {
                mapHost.DeactivateMapTool(tool);
            }

            ClearRendering();
            mapHost.UpdateMap();
        }

        private void buttonNewRoute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ClearRendering();
                // ActivateTool deactivates any earlier tool first, so only one query tool is
                // active on the host at a time.
                ActivateTool();
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen einer neuen Route", ex);
            }
        }

        private void ActivateTool()
        {
            if (tool != null)
            {
                mapHost.DeactivateMapTool(tool);
            }
            tool = new QueryRouteTool(mapHost);
            // Finished is wired before activation so that the first finished query reaches
            // tool_Finished.
            tool.Finished += tool_Finished;
            mapHost.ActivateMapTool(tool);
        }

        private void tool_Finished(object sender, object data)
        {
            ClearRendering();
            // The "as" cast turns a non-Route result into null, and UpdateRouteResults then only
            // clears the map.
            route = data as Route;
            (sender as QueryRouteTool).Dispose(); //Unregisters from events
            UpdateRouteResults();
        }

        private void buttonRefresh_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                UpdateRouteResults();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktualisieren der Route", ex);
            }
        }

        private void buttonShowOptimal_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if(directions != null)
                {
                    // The box spans the points of the shown directions, and the view changes only
                    // when the box reports itself valid.
                    var bbox = new BoundingBox(directions.Points);
                    if (bbox.IsValid)
                    {
                        mapHost.BestViewForBounds(bbox);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen der Route", ex);
            }
        }

        private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The export menu is a window resource opened below the export button; failures
                // here are only logged, not shown to the user.
                var contextMenu = this.Resources["exportContextMenu"] as ContextMenu;
                contextMenu.PlacementTarget = buttonExport;
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                contextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
        }

        private void menuItemExportPointRoute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // directions stays null until a finished query has been rendered, so nothing can
                // be exported before that.
                if(directions == null)
                {
                    throw new UserErrorException("Sie müssen zuerst eine Routenanfrage erstellen!");
                }

                var inputXUI = new SimpleTextInputXUI("Name der Route");
                inputXUI.Topmost = true;
                if (inputXUI.ShowDialog().GetValueOrDefault())
                {
                    //Check if name is taken
                    if(Impl.Instance.Resources.ExistsAnywhere<PointRoute>(inputXUI.Value))
                    {
                        // On a taken name the export ends, and the user must start it again from
                        // the menu.
                        MessageBox.Show("Ein Route mit diesem Namen existiert bereits!\r\nBitte geben Sie einen anderen Namen ein.", "Name bereits vergeben", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    // The point route is built from the rendered directions rather than the route
                    // object, and it is named before it is added to the resources.
                    PointRoute pointRoute = SyralorHelper.ConvertToPointRoute(directions);
                    pointRoute.Name = inputXUI.Value;
                    Impl.Instance.Resources.Add(pointRoute);
                }
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren als Route zum Nachfahren", ex);
            }
        }

        private void menuItemExportTracking_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (directions == null)
                {
                    throw new UserErrorException("Sie müssen zuerst eine Routenanfrage erstellen!");
                }

                var inputXUI = new SimpleTextInputXUI("Name der Aufzeichnung");
                inputXUI.Topmost = true;
                if (inputXUI.ShowDialog().GetValueOrDefault())
                {
                    //Check if name is taken
                    if (Impl.Instance.Resources.ExistsAnywhere<Tracking>(inputXUI.Value))
                    {
                        MessageBox.Show("Eine Aufzeichnung mit diesem Namen existiert bereits!\r\nBitte geben Sie einen anderen Namen ein.", "Name bereits vergeben", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    // Built from the rendered directions like the point route export, and named
                    // before it is added.
                    Tracking tracking = SyralorHelper.ConvertToTracking(directions);
                    tracking.Name = inputXUI.Value;
                    Impl.Instance.Resources.Add(tracking);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren als Aufzeichnung", ex);
            }
        }

        #endregion
    }
}
