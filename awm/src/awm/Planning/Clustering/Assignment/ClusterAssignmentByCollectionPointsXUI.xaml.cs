/*
 * Dialog that collects filter criteria and runs a cluster assignment on a background thread. The
 * criteria are cities, streets, addresses, districts, regions, tours, a search property and
 * collection point group, zone or type. One controller instance lives as long as the window. Each
 * run clears the controller's earlier inputs, copies in the checked options, validates, disables
 * the window and starts the controller's thread. The Finished and Aborted events re-enable the
 * window. A tour list can be filtered by keyword and bulk-selected.
 */
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Clustering.Assignment
{
    /// <summary>
    /// Interaktionslogik für "ClusterAssignmentByCollectionPointsXUI.xaml"
    /// </summary>
    public partial class ClusterAssignmentByCollectionPointsXUI : Window
    {
        /// <summary>
        /// Supplies the cluster list and the scenario passed to the controller.
        /// </summary>
        private ClusterSet                        clustering;
        private ClusterAssignmentByCollectionPoints    controller;
        /// <summary>
        /// Stored from the constructor; nothing else in this class reads it.
        /// </summary>
        private Maps.IMapHost                       mapHost;

        public ClusterAssignmentByCollectionPointsXUI(ClusterSet clustering, Cluster cluster, Maps.IMapHost mapHost)
        {
            InitializeComponent();

            this.mapHost                        = mapHost;
            this.clustering                     = clustering;
            // Regions are listed in full. Only checked ones are used, and only when the region
            // option is on.
            listRegions.ItemsSource             = Impl.Instance.Resources.GetAll<Geographic.Regions.GeographicRegion>().ToArray();
            // Called after InitializeComponent because it reads the search box and fills
            // listTours.
            UpdateTourList();
            cmbCluster.ItemsSource              = this.clustering.Clusters;
            cmbCluster.SelectedItem             = cluster;
            // The combo holds the enum's description strings, not enum values; buttonPlay_MouseUp
            // maps the chosen text back to the enum.
            this.cmbSearchProperty.ItemsSource  = typeof(AddressInfoSearchProperty).GetDescriptions();
            this.cmbSearchProperty.SelectedItem = AddressInfoSearchProperty.CollectionPoints.GetDescription();
            this.cmbCollectionPointType.ItemsSource = Impl.Instance.Resources.GetAll<Waste.CollectionPoints.CollectionPointType>();

            controller = new ClusterAssignmentByCollectionPoints();
            controller.Finished += new Zalnetec.Library.Controllers.DataEventHandler<string>(controller_Finished);
            controller.Aborted += new Zalnetec.Library.Controllers.DataEventHandler<Exception>(controller_Aborted);

            // Lets the status bar show the controller's progress output.
            statusbar.VerboseImplementation = this.controller;
        }

        private void buttonPlay_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The same controller is reused for every run. The lists must be emptied here
                // because the code below appends with AddRange, or a second run would also include
                // the first run's entries.
                controller.Tours.Clear();
                controller.Regions.Clear();
                controller.Streets.Clear();
                controller.Districts.Clear();
                controller.Cities.Clear();
                controller.Addresses.Clear();
                controller.Scenario = null;
                controller.Cluster  = null;
                controller.CollectionPointGroup = null;
                controller.CollectionPointZone = null;
                controller.CollectionPointType = null;


                // The combo's selection is the target cluster; a non-Cluster item counts as none,
                // and the user sees an error message.
                Cluster cluster     = (cmbCluster.SelectedItem as Cluster);

                if(cluster == null)
                {
                    throw new Zalnetec.Library.UserErrorException("Sie müssen eine Tour auswählen!");
                }

                if(cbCity.IsChecked ?? false)
                {
                    // Cities are split only on semicolons, unlike the other lists; parts are
                    // trimmed and empty parts are dropped, so "A; B" gives "A" and "B".
                    controller.Cities   = txtCity.Text.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
                }
                if(cbStreetNames.IsChecked ?? false)
                {
                    // The text is split on comma, semicolon or CRLF. Empty parts are dropped
                    // before trimming, so "A, ,B" gives "A", "" and "B".
                    List<string> streetNames    = txtStreetNames.Text.Split(new String[]{",",";","\r\n"}, StringSplitOptions.RemoveEmptyEntries).ToList();

                    for(int i=0; i<streetNames.Count; i++)
                    {
                        streetNames[i]  = streetNames[i].Trim();
                    }

                    controller.Streets.AddRange(streetNames);
                }

                if(cbAddresses.IsChecked ?? false)
                {
                    // Same splitting as street names. The parts are not trimmed, so "A, B" gives
                    // "A" and " B".
                    List<string> addresses  = txtAddresses.Text.Split(new String[] { ",", ";", "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    controller.Addresses.AddRange(addresses);
                }

                if(cbDistrict.IsChecked ?? false)
                {
                    List<string> ortsteile  = txtDistrict.Text.Split(new String[] { ",", ";", "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    ortsteile = ortsteile.Select(s => s.Trim()).ToList();
                    controller.Districts.AddRange(ortsteile);
                }

                if(cbRegions.IsChecked ?? false)
                {
                    // Only the regions ticked in the list are added.
                    controller.Regions.AddRange(listRegions.GetCheckedItems<awm.Geographic.Regions.GeographicRegion>());
                }

                if (cbTours.IsChecked ?? false)
                {
                    // Only tours currently shown in the filtered list and marked IsSelected are
                    // used.
                    controller.Tours.AddRange(listTours.Items.Cast<TourItem>().Where(x => x.IsSelected).Select(x => x.Tour));
                }


                    // SearchProperty is not reset above, so with nothing selected the previous
                    // run's value stays.
                    if(cmbSearchProperty.SelectedItem != null)
                {
                    controller.SearchProperty   = (AddressInfoSearchProperty)EnumExtensions.GetEnumValueForDescription(typeof(AddressInfoSearchProperty), cmbSearchProperty.SelectedItem.ToString());
                }

                if(cbCollectionPointGroup.IsChecked ?? false)
                {
                    controller.CollectionPointGroup = txtCollectionPointGroup.Text;
                }

                if(cbCollectionPointZone.IsChecked ?? false)
                {
                    controller.CollectionPointZone = txtCollectionPointZone.Text;
                }

                if(cbCollectionPointType.IsChecked ?? false)
                {
                    controller.CollectionPointType = cmbCollectionPointType.SelectedItem as zalnetec.awm.Waste.CollectionPoints.CollectionPointType;
                }

                controller.Cluster                              = cluster;
                controller.Scenario                             = clustering.Scenario;

                // When the box is unchecked or indeterminate, the value is false.
                controller.AddPointsWithoutCheckingClusterCriteria  = cbAddPointsWithoutCheckingClusterCriteria.IsChecked ?? false;

                // Validation runs before the window is disabled. If it throws, the catch blocks
                // re-enable the window and show the message.
                controller.Validate();

                SetEnabled(false);

                // Returns at once; the window stays disabled until Finished or Aborted fires.
                controller.ExecuteAsThread();
            }
            catch (Zalnetec.Library.UserErrorException userException)
            {
                SetEnabled(true);
                System.Windows.MessageBox.Show(userException.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception exception)
            {
                SetEnabled(true);
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Ausführen der Zuweisung", exception);
            }
        }

        /// <summary>
        /// Raised by the controller when the run fails; re-enables the window and shows the
        /// exception.
        /// </summary>
        private void controller_Aborted(object sender, Exception data)
        {
            SetEnabled(true);
            Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler", data);
        }

        private void controller_Finished(object sender, string data)
        {
            SetEnabled(true);
        }

        private void SetEnabled(Boolean enabled)
        {
            // Dispatcher.Invoke runs the change on the UI thread, so this can be called from the
            // controller's events as well as from UI handlers.
            this.Dispatcher.Invoke(() =>
            {
                buttonPlay.IsEnabled                = enabled;
                cmbCluster.IsEnabled                = enabled;
                this.IsEnabled = enabled;
            });
        }


        /// <summary>
        /// Rebuilds the tour list from all tours that are neither archived nor deleted. A tour is
        /// kept if the lower-cased, trimmed keyword occurs in its name, group, region, region
        /// number or description; with an empty keyword every tour is kept. New TourItem objects
        /// are created each time, so any earlier selection is lost when the filter changes.
        /// </summary>
        private void UpdateTourList()
        {
            string keyword  = txtTourSearch.Text.ToStringIfNotNull().ToLower().Trim();

            List<TourItem> itemList = new List<TourItem>();

            foreach (var resource in Impl.Instance.Resources.GetAll<awm.Planning.Tours.Tour>(t => !t.IsArchived && !t.IsDeleted))
            {
                if (String.IsNullOrEmpty(keyword)
                    || resource.Name.ToStringIfNotNull().ToLower().Contains(keyword)
                    || resource.Group.ToStringIfNotNull().ToLower().Contains(keyword)
                    || resource.Region.ToStringIfNotNull().ToLower().Contains(keyword)
                    || resource.RegionNumber.ToStringIfNotNull().ToLower().Contains(keyword)
                    || resource.Description.ToStringIfNotNull().ToLower().Contains(keyword))
                {
                    itemList.Add(new TourItem { Tour = resource });
                }
            }

            // Replacing ItemsSource is what SelectAllTours and buttonPlay_MouseUp later read from.
            listTours.ItemsSource = itemList;
        }

        private void txtTourSearch_SearchStart()
        {
            UpdateTourList();
        }

        private void txtTourSearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            UpdateTourList();
        }

        private void buttonSelectAllTours_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SelectAllTours(true);
            }
            catch (Exception exception)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler", exception);
            }
        }
        private void buttonUnselectAllTours_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SelectAllTours(false);

            }
            catch (Exception exception)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Auswählen aller Touren", exception);
            }
        }

        /// <summary>
        /// Touches only the tours in the current filtered list. IsSelected raises PropertyChanged,
        /// so bound check boxes update.
        /// </summary>
        private void SelectAllTours(bool value)
        {
            foreach (var resource in listTours.ItemsSource.Cast<TourItem>())
            {
                resource.IsSelected = value;
            }
        }

        /// <summary>
        /// Pairs a tour with its check box state in the list. Only IsSelected raises change
        /// notification; setting Tour does not update bindings.
        /// </summary>
        public class TourItem : Zalnetec.Library.Data.PropertyChangedNotifier
        {
            private awm.Planning.Tours.Tour tour;
            private bool isSelected;

            public awm.Planning.Tours.Tour Tour
            {
                get
                {
                    return tour;
                }
                set
                {
                    tour = value;
                }
            }

            public bool IsSelected
            {
                get
                {
                    return isSelected;
                }
                set
                {
                    isSelected = value;
                    base.OnPropertyChanged("IsSelected");
                }
            }
        }
    }
}
