/*
 * Edits the stored BinValues records in a list whose fraction column offers only fractions that
 * have no child fractions. The control listens for item changes on the BinValues and Fraction
 * layers and refreshes the list or the fraction choices on its Dispatcher. The list stays empty
 * until Initialize is called or the BinValues layer reports a change. The new and save buttons
 * appear only when the matching permission is granted. Saving checks every record first and saves
 * all of them or none.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Visuals;

namespace zalnetec.awm.Waste.CollectionVats
{
    /// <summary>
    /// Interaction logic for BinValuesManagementXUI.xaml
    /// </summary>
    public partial class BinValuesManagementXUI : UserControl
    {
        public BinValuesManagementXUI()
        {
            InitializeComponent();

            // Dieser Bin kann nur den untersten Fraktionen zugewiesen werden
            columnFraction.ItemsSource = Impl.Instance.Resources.GetAll<Fraction>(f => !f.GetChildFractions().Any());

            Impl.Instance.Resources.GetILayer<BinValues>().ItemsChanged += BinWeights_ItemsChanged;
            Impl.Instance.Resources.GetILayer<Fraction>().ItemsChanged += Fractions_ItemsChanged;

            // Permissions are checked once, here, so button visibility does not follow later
            // permission changes.
            ApplyUac();
        }

        private void ApplyUac()
        {
            buttonNew.SetVisibility(Impl.Instance.IsUacAllowed("defaultbinvalues.Create"));
            buttonSave.SetVisibility(Impl.Instance.IsUacAllowed("defaultbinvalues.Change"));
        }

        private void BinWeights_ItemsChanged(ILayer sender)
        {
            Initialize();
        }

        private void Fractions_ItemsChanged(ILayer sender)
        {
            // Dispatcher.Invoke runs the update on the control's UI thread and waits for it to
            // finish before returning.
            Dispatcher.Invoke(new Action(() =>
            {
                // This uses the same filter as the constructor, applied with Where instead of the
                // predicate overload.
                columnFraction.ItemsSource = Impl.Instance.Resources.GetAll<Fraction>().Where(f => !f.GetChildFractions().Any());
            }));
        }

        public void Initialize()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                list.ItemsSource = Impl.Instance.Resources.GetAll<BinValues>();
            }));            
        }

        private void buttonNew_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The new record starts with volume and weight 0 and no fraction, so it blocks
                // saving until all three are filled in.
                Impl.Instance.Resources.Add(new BinValues() { Volume = 0, Weight = 0 });
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen eines neuen Behältergewichts", ex);
            }
        }

        private void buttonSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                bool valuesOk = true;

                foreach (BinValues binWeight in Impl.Instance.Resources.GetAll<BinValues>())
                {
                    // One incomplete record is enough to stop every record from being saved.
                    if (binWeight.Weight == 0 || binWeight.Volume == 0 || binWeight.Fraction == null)
                        valuesOk = false;
                }

                if (valuesOk)
                    Impl.Instance.Resources.SaveAll<BinValues>();
                else
                    throw new UserErrorException("Alle Behältergewichte müssen ein Gewicht, ein Volumen sowie eine Fraktion haben. Ergänzen Sie die fehlenden Daten und speichern Sie erneut.");
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Behältergewichte", ex);
            }
        }
    }
}
