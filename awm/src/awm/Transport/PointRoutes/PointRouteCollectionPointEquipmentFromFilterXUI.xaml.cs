using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Maps;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Bietet Funktionen, mit denen alle Sammelstellen, auf die die Filtereigenschaften zutreffen, in die Punktroute eingefügt werden können.
    /// </summary>
    public partial class PointRouteCollectionPointEquipmentFromFilterXUI : Window
    {
        PointRoute route = null;
        IMapHost mapHost = null;

        /// <summary>
        /// Gefilterte Sammelstellen
        /// </summary>
        private List<Waste.CollectionPoints.CollectionPoint> filteredPoints;

        /// <summary>
        /// Gefilterte Region
        /// </summary>
        private GeographicRegion filterRegion;

        /// <summary>
        /// Initialisiert eine neue Instanz dieser Klasse.
        /// </summary>
        /// <param name="route">Zu filternde Route.</param>
        /// <param name="mapHost">MapHost.</param>
        public PointRouteCollectionPointEquipmentFromFilterXUI(PointRoute route, IMapHost mapHost)
            :base()
        {
            // Builds the controls before any of them are touched; the fraction combo has no
            // selection yet, so the first tour list is unfiltered.
            this.InitializeComponent();
            

            // Definiere alle für die Filterung verfügbaren Regionen.
            this.cmbRegion.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<GeographicRegion>();
            this.cmbFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Fraction>();

            // Persistiere Referenzen.
            this.route = route;
            this.mapHost = mapHost;

            // Erstelle eine Liste.
            this.filteredPoints = new List<CollectionPoint>();

            // Aktualisiere die Liste an verfügbaren Touren und Sammelstellen.
            this.UpdateTourList();
            // Loads the starting selection with no fraction chosen, so no fraction filter is applied.
            this.UpdateFilteredCollectionPoints();
        }

        /// <summary>
        /// Fügt alle Sammelstellen den Punkten der Route je nach der Filterung zu.
        /// </summary>
        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Aktualisiere die gefilterte Liste.
                this.UpdateFilteredCollectionPoints();

                PointRouteCollectionPointEquipment pointRouteCollectionPointEquipment = new PointRouteCollectionPointEquipment();
                // Truncates toward zero, so an entry of 12.9 becomes a maximum distance of 12.
                pointRouteCollectionPointEquipment.MaxDistanceToRoute = (int)this.txtMaxDistance.Text.ToDouble();
                pointRouteCollectionPointEquipment.AllowGenerateNewWaypoints = this.cbAllowNewWaypoints.IsChecked.GetValueOrDefault();

                // Erstelle eine Liste der Sammelstellen zum Bearbeiten.
                List<CollectionPoint> filteredCollectionPoints = this.filteredPoints.ToList();

                // Versuche, die Sammelstellen zu Punkten in der Route zuzuordnen.
                IList<Geographic.Notes.Note> failedPoints = pointRouteCollectionPointEquipment.ApplyCollectionPoints(this.route, filteredCollectionPoints);

                // Lasse den Benutzer wissen, wie viele Sammelstellen gefiltert wurden.
                string msg = String.Format("{0} Sammelstellen wurden gefiltert.\r\n", filteredCollectionPoints.Count);
                // Each returned note stands for one collection point that could not be placed; the
                // message counts only these.
                if (failedPoints.Count > 0)
                    msg += String.Format("Davon konnten {0} aufgrund Ihrer Distanz zur Route nicht zugeordnet werden.", failedPoints.Count);
                else
                    msg += "Alle Sammelstellen konnten in der Route zugeordnet werden!";
                MessageBox.Show(msg);

                // Schließe das Fenster.
                this.DoClose();
            }
            catch (Exception exc)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Ausführen der Zuordnung", exc);
            }
        }

        /// <summary>
        /// Aktualisiert die Liste an angezeigten Touren.
        /// </summary>
        private void UpdateTourList()
        {
            try
            {
                // Read before the filter, since the combo holds an empty entry that is not a
                // Fraction and then yields null.
                var selectedFraction = this.cmbFraction.SelectedItem;

                // Falls eine Fraktion ausgewählt wurde, wird gefiltert.
                Fraction filterFraction = selectedFraction as Fraction;
                if (filterFraction != null)
                    this.cmbTour.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Planning.Tours.Tour>(where: x => (!x.IsArchived && !x.IsDeleted && ((x.FirstFraction == filterFraction) || (x.SecondFraction == filterFraction))));

                // Falls keine Fraktion ausgewählt wurde, werden einfach alle Touren aufgelistet.
                else
                    this.cmbTour.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Planning.Tours.Tour>(where: x => (!x.IsArchived && !x.IsDeleted));
            }
            catch (Exception exc)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Aktualisieren der Tourenliste", exc);
            }
        }

        /// <summary>
        /// Aktualisiert die Liste an angezeigten Sammelstellen.
        /// </summary>
        private void UpdateFilteredCollectionPoints()
        {
            try
            {
                // Lies Filtereigenschaften ein.
                var filterGroupEnabled = this.cbFilterGroup.IsChecked.GetValueOrDefault();
                var groupName = this.txtGroupFilter.Text;
                var selectedFraction = this.cmbFraction.SelectedItem;
                var selectedTour = this.cmbTour.SelectedItem;

                // Filtere alle Sammelstellen, die mindestens eine geeignete Einrichtung für die gewählte Fraktion haben.
                var filterFraction = selectedFraction as Fraction;
                // The fraction filter is applied only when a fraction is selected.
                IEnumerable<CollectionPoint> filteredCollection = Impl.Instance.Resources.GetAll<CollectionPoint>().
                    Where(cp => filterFraction == null || cp.Vats.Any(v => v.Fraction == filterFraction));

                // Filtere nach Gruppe.
                if (filterGroupEnabled)
                    filteredCollection = filteredCollection.Where(cp => cp.Group == groupName);

                // Filtere nach Region.
                if (this.filterRegion != null)
                {
                    // Captures the field, not its value, so the region in effect when ToList runs
                    // below is the one used.
                    filteredCollection = filteredCollection.Where(cp => this.filterRegion.Contains(cp.Position));
                }

                // Filtere nach Tour.
                var filterTour = selectedTour as Planning.Tours.Tour;
                if (filterTour != null)
                {
                    // Group matching is an exact, case-sensitive string comparison with the text
                    // as typed.
                    filteredCollection = filteredCollection.Where(cp => cp.TourList.Contains(filterTour));
                }

                // Deaktiviere alle Sammelstellen.
                this.filteredPoints.ForEach(cp => cp.IsActive = false);

                // Übernehme die Auswahl.
                this.filteredPoints = filteredCollection.ToList();

                // Aktiviere alle Sammelstellen.
                this.filteredPoints.ForEach(cp => cp.IsActive = true);
            }
            catch (Exception exc)
            {
                // Errors here are only logged, because this runs from many handlers and the
                // constructor and must not stop the window.
                this.GetLogger().Error(exc);
            }
        }

        /// <summary>
        /// Entfernt alle Sammelstellen aus der Route und benennt alle Punkte, die zuvor Sammelstellen zugeordnet hatten, als Wegpunkte um.
        /// </summary>
        private void buttonClear_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (MessageBox.Show("Alle Sammelmarkierungen und Behälterleerungen werden aus der Route entfernt.\r\nWollen Sie fortfahren?", "Fortfahren",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Only the point type and the assigned collection points are reset; the points
                    // themselves stay in the route.
                    foreach (var p in this.route)
                    {
                        if (p.IsCollectionPoint)
                        {
                            p.Type = PointBaseType.WEGPUNKT;
                            p.CollectionPoints.Clear();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Bereinigen der Route", exc);
            }
        }

        /// <summary>
        /// Reagiert auf den Klick auf die Schaltfläche "Region zeichnen".
        /// </summary>
        private void buttonDrawRegion_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Kreiere eine neue Region, die der Anwender zeichnen kann.
                GeographicRegion region = new GeographicRegion();
                // The new empty region becomes the filter at once and is activated, so the later
                // refilter uses it while it is still being drawn.
                this.UpdateRegion(region);

                // Aktiviere das Werkzeug.
                var tool = new zalnetec.awm.ArcGis.MapTools.Geographic.Regions.EditRegionToolArcGis("Region erstellen", Impl.Instance.RenderingService, Configuration.PrisatraLibraryConfiguration.Instance.Search.ClickRadius, region)
                { IsDrawEnabled = true };
                // The region is taken over only when the tool reports completion.
                tool.Finished += this.tool_Finished;
                this.mapHost.ActivateMapTool(tool, this);
                this.UpdateFilteredCollectionPoints();
            }
            catch (Exception exc)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Region zeichnen'", exc);
            }
        }

        /// <summary>
        /// Reagiert auf das Ende des benutzerdefinierten Zeichen-Werkzeugs.
        /// </summary>
        private void tool_Finished(object sender, object data)
        {
            try
            {
                // Hebe die Auswahl in der Regionsliste auf.
                this.cmbRegion.SelectedItem = null;

                // Übernehme die Region. Bei einem Fehler wird der Anwender benachrichtigt.
                this.UpdateRegion(data as GeographicRegion);
                this.UpdateFilteredCollectionPoints();
            }
            catch (Exception exc)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler", exc);
            }
        }

        /// <summary>
        /// Reagiert auf eine Änderung in der Combobox "cmbFraction".
        /// </summary>
        private void cmbFraction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Aktualisiere die angezeigten Sammelstellen und Touren.
                this.UpdateTourList();
                this.UpdateFilteredCollectionPoints();
            }
            catch (Exception exc)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler", exc);
            }
        }

        /// <summary>
        /// Reagiert auf eine Änderung in der Combobox "cmbRegion".
        /// </summary>
        private void cmbRegion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Setting the field directly skips UpdateRegion, so the previous region keeps its
                // active flag and map display.
                this.filterRegion = this.cmbRegion.SelectedItem as GeographicRegion;
                this.UpdateFilteredCollectionPoints();
            }
            catch (Exception exc)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler", exc);
            }
        }

        /// <summary>
        /// Reagiert, wenn der Fokus vom Eingabefeld des Gruppenfilters genommen wird.
        /// </summary>
        private void txtGroupFilter_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.UpdateFilteredCollectionPoints();
        }

        /// <summary>
        /// Reagiert auf eine Änderung in der Combobox "cmbTour".
        /// </summary>
        private void cmbTour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateFilteredCollectionPoints();
        }

        /// <summary>
        /// Reagiert auf das Abhaken der entsprechenden Checkbox.
        /// </summary>
        private void cbFilterGroup_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateFilteredCollectionPoints();
        }
        /// <summary>
        /// Deactivates and redraws the old region before switching, so only one region is shown as
        /// active at a time; null clears the filter.
        /// </summary>
        private void UpdateRegion(GeographicRegion newRegion)
        {
            if (this.filterRegion != null)
            {
                this.filterRegion.IsActive = false;
                Impl.Instance.RenderingService.UpdateLayerItem(this.filterRegion, true);
            }
            this.filterRegion = newRegion;
            if (this.filterRegion != null)
            {
                this.filterRegion.IsActive = true;
            }
        }

        /// <summary>
        /// Reagiert auf das Schließen des Fensters.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // Deaktiviere alle angezeigten Sammelstellen und hebe ihre Anzeige auf der Karte auf.
                this.filteredPoints.ForEach(cp => cp.IsActive = false);

                // Deaktiviere die gefilterte Region.
                this.UpdateRegion(null);

                // Entferne das Werkzeug aus dem MapHost.
                this.mapHost.DeactivateMapTool(this);
            }
            catch (Exception exc)
            {
                this.GetLogger().Error(exc);
            }
        }
    }
}
