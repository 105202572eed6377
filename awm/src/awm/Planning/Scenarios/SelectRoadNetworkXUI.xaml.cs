/*
 * Dialog listing road network names. On OK with a selected name, it loads that network inside a
 * wait display, stores it for SelectedObject, sets DialogResult to true and closes. Without a
 * selection the click does nothing.
 */
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Scenarios
{
    /// <summary>
    /// Interaction logic for SelectRoadNetworkXUI.xaml
    /// </summary>
    public partial class SelectRoadNetworkXUI : Window
    {
        private RoadNetwork selectedObject;      

        public SelectRoadNetworkXUI()
        {
            InitializeComponent();
            listRoadNetworks.ItemsSource = Impl.Instance.Resources.GetAllNames<RoadNetwork>(false);            
        }

        /// <summary>
        /// Stays null until OK has loaded a network.
        /// </summary>
        public RoadNetwork SelectedObject
        {
            get { return this.selectedObject; }
        }

        private void buttonOk_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (listRoadNetworks.SelectedItem != null)
                {
                    waitXUI.DoWait("Streckennetz wird geladen...", () =>
                    {
                        // The load runs on the dispatcher because it reads the list box's
                        // SelectedItem.
                        this.Dispatcher.Invoke(()=> { this.selectedObject = Impl.Instance.Resources.Get<RoadNetwork>(listRoadNetworks.SelectedItem.ToString()); });
                    });
                    
                    this.DialogResult = true;
                    this.DoClose();
                    
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen des Streckennetzes",ex);
            }
        }        
    }
}
