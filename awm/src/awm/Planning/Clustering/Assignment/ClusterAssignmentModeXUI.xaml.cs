/*
 * Modal choice dialog: it shows a message and the clusters already holding the items, and it
 * records how the assignment should proceed. Each of the four buttons sets AssignmentMode and
 * closes the window. The caller then reads AssignmentMode, ClustersToKeep and
 * RememberAssignmentMode. F1 to F4 act as the buttons and F9 toggles the remember box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Clustering.Assignment
{
    /// <summary>
    /// Interaktionslogik für "ClusterAssignmentModeXUI.xaml"
    /// </summary>
    public partial class ClusterAssignmentModeXUI : Window, Visuals.IHotKeyHandler
    {
        public ClusterAssignmentModeXUI(string message, IEnumerable<Cluster> assignedClusters)
        {
            InitializeComponent();

            // Cancel is the default, so closing the window any other way also reads as Cancel.
            this.AssignmentMode = ClusterAssignmentMode.Cancel;
            txtMessage.Text = message;

            listAssignedClusters.ItemsSource    = assignedClusters;
            // All clusters start checked.
            listAssignedClusters.SetAllItems(true);
        }

        public ClusterAssignmentMode AssignmentMode { get; private set; }

        /// <summary>
        /// Read live from the list, so the caller must read it after the dialog closes to get the
        /// user's final ticks.
        /// </summary>
        public IReadOnlyCollection<Cluster> ClustersToKeep
        {
            get
            {
                return listAssignedClusters.GetCheckedItems<Cluster>();
            }
        }

        /// <summary>
        /// Returns false after Cancel whatever the check box shows; otherwise the box state, with
        /// indeterminate counted as false.
        /// </summary>
        public bool RememberAssignmentMode
        {
            get
            {
                if(AssignmentMode == ClusterAssignmentMode.Cancel)
                {
                    return false;
                }
                else
                {
                    return ( cbRememberDecision.IsChecked ?? false );
                }
            }
        }

        private void buttonAssignAll_Click(object sender, RoutedEventArgs e)
        {
            AssignmentMode  = ClusterAssignmentMode.AssignAll;
            Close();
        }

        private void buttonAssignAndRemoveFromOtherClusters_Click(object sender, RoutedEventArgs e)
        {
            AssignmentMode  = ClusterAssignmentMode.AssignAndRemoveFromOtherClusters;
            Close();
        }

        private void buttonAssignUnassignedOnly_Click(object sender, RoutedEventArgs e)
        {
            AssignmentMode  = ClusterAssignmentMode.AssignUnassignedOnly;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            AssignmentMode  = ClusterAssignmentMode.Cancel;
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            HandleHotKey(e.Key);
        }

        /// <summary>
        /// Calls the button handlers directly; they ignore their arguments, so passing null for the
        /// event args is enough.
        /// </summary>
        public void HandleHotKey(Key key)
        {
            try
            {
                switch(key)
                {
                    case Key.F1:
                        buttonAssignAll_Click(this, null);
                        break;

                    case Key.F2:
                        buttonAssignAndRemoveFromOtherClusters_Click(this, null);
                        break;

                    case Key.F3:
                        buttonAssignUnassignedOnly_Click(this, null);
                        break;

                    case Key.F4:
                        buttonCancel_Click(this, null);
                        break;

                    case Key.F9:
                        // Negating a bool? leaves null as null, so an indeterminate box stays
                        // indeterminate.
                        cbRememberDecision.IsChecked = !(cbRememberDecision.IsChecked);
                        break;
                }
            }
            catch(Exception exception)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Verarbeiten der Tastenkombination", exception);
            }
        }
    }
}
