/*
 * A window that merges checked road networks into one chosen target network by running a
 * RoadNetworkMerge. Network names from the resource collection fill the target combo box. They
 * also fill a source checklist that leaves out the name at the selected target index and is
 * rebuilt whenever the target changes. Execute validates the input, disables the controls and
 * starts the merge with ExecuteAsThread. The Finished and Aborted handlers re-enable the controls
 * through the Dispatcher. The combo box index is used as an index into networkNames, so both must
 * list the same names in the same order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Visuals;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Interaction logic for RoadNetworkMergeXUI.xaml
    /// </summary>
    public partial class RoadNetworkMergeXUI : Window
    {
        /// <summary>
        /// Reloaded on every source-list rebuild; cmbTarget.SelectedIndex is an index into this
        /// list.
        /// </summary>
        private List<string> networkNames;

        public RoadNetworkMergeXUI()
        {
            this.InitializeComponent();
            this.Initialize();
        }

        private void Initialize()
        {
            cmbTarget.SelectionChanged += comboBoxTarget_SelectionChanged;
            this.Update();
        }

        private void comboBoxTarget_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateSourceList();
        }

        public void Update()
        {
            // Must run first because it fills networkNames, which UpdateTargetList iterates.
            this.UpdateSourceList();
            this.UpdateTargetList();
        }

        private void UpdateSourceList()
        {
            networkNames = new List<string>(
                Impl.Instance.Resources.GetAllNames<RoadNetwork>(false));
            List<string> items = new List<string>();
            // Is -1 before a target is chosen, so every name is listed. Example: names [A, B, C]
            // with index 1 give sources [A, C].
            int index = cmbTarget.SelectedIndex;
            for (int i = 0; i < networkNames.Count; i++)
            {
                if (i != index)
                {
                    items.Add(networkNames[i]);
                }
            }
            listRoadNetworks.ItemsSource = items.ToArray();
        }

        private void UpdateTargetList()
        {
            foreach (string item in networkNames)
            {
                cmbTarget.Items.Add(item);
            }
        }

        private void buttonSelectAllRoadnetworks_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.listRoadNetworks.SetAllItems(true);
        }

        private void buttonSelectNone_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.listRoadNetworks.SetAllItems(false);
        }

        private void buttonExecute_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.ValidateInput())
                {
                    this.SetEnabled(false);
                    this.statusBar.DisplayMessage("Straßennetzwerke werden vereint", false);
                    RoadNetworkMerge usecase = new RoadNetworkMerge(Impl.Instance.Resources);
                    foreach (string item in listRoadNetworks.CheckedItems)
                    {
                        usecase.RoadNetworks.Add(item);
                    }
                    // The target name is taken from networkNames by index, not from
                    // cmbTarget.SelectedItem.
                    usecase.Target = networkNames[cmbTarget.SelectedIndex];
                    usecase.ProgressChanged += new DataEventHandler<int>(usecase_ProgressChanged);
                    usecase.Aborted += new DataEventHandler<Exception>(usecase_Aborted);
                    usecase.Finished += new DataEventHandler<string>(usecase_Finished);
                    // The controls stay disabled until Finished or Aborted fires; only exceptions
                    // thrown before this point are handled by the catch below.
                    usecase.ExecuteAsThread();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Vereinen von Straßennetzwerken", ex);
                this.statusBar.DisplayMessage("Fehler beim Vereinen der Straßennetzwerke", false);
                this.SetEnabled(true);
            }
        }

        private void usecase_ProgressChanged(object sender, int data)
        {
            this.statusBar.DisplayProgress(data);
        }

        private void usecase_Aborted(object sender, Exception data)
        {
            ExceptionXUI.Show("Fehler", data);
            this.statusBar.DisplayMessage("Fehler beim Vereinen der Straßennetzwerke", false);
            this.SetEnabled(true);
        }

        private void usecase_Finished(object sender, string data)
        {
            this.statusBar.DisplayMessage("Straßennetzwerke wurden vereint", false);
            this.SetEnabled(true);
        }

        private void SetEnabled(bool enabled)
        {
            // Invoke marshals the changes onto the UI thread, so this method can also be called
            // from the merge's event handlers.
            this.Dispatcher.Invoke(() =>
            {
                listRoadNetworks.IsEnabled = enabled;
                cmbTarget.IsEnabled = enabled;
                this.buttonExecute.IsEnabled = enabled;
                this.buttonSelectAllRoadnetworks.IsEnabled = enabled;
            });
        }

        private bool ValidateInput()
        {
            // Errors from an earlier attempt are cleared, and all checks below run, so several
            // messages can appear together.
            ErrorService.Clear(this);
            if (this.listRoadNetworks.CheckedItems.Length < 1)
            {
                ErrorService.Add(this, listRoadNetworks, "Sie müssen mindestens ein Straßennetzwerk auswählen");
            }
            if (cmbTarget.SelectedIndex == -1)
            {
                ErrorService.Add(this, cmbTarget, "Sie müssen ein Zielnetzwerk auswählen");
            }
            // The target, and each source below, must not be loaded in the resource collection for
            // the merge to proceed.
            if (Impl.Instance.Resources.IsLoaded<RoadNetwork>(cmbTarget.SelectedItem as string))
            {
                ErrorService.Add(this, cmbTarget, "Das Zielnetzwerk darf nicht geladen sein!");
            }
            foreach (string item in listRoadNetworks.CheckedItems)
            {
                // One message is added for each loaded source network.
                if (Impl.Instance.Resources.IsLoaded<RoadNetwork>(item))
                {
                    ErrorService.Add(this, cmbTarget, "Die Quellnetzwerke dürfen nicht geladen sein!");
                }
            }
            return (!ErrorService.HasErrors(this));
        }
    }
}
