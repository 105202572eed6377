/*
 * Lets a user geocode, reverse geocode or upload the positions of a set of collection points
 * through one shared AddressGeoCoder. The constructor hands the points to the geocoder, binds the
 * window and status bar to it, and subscribes to its progress, message, finish and abort events.
 * Clicking execute copies the option controls onto the geocoder and then acts on the selected tab.
 * The first two tabs start a background run and lock the controls until the finish or abort
 * handler unlocks them, while the feedback tab uploads each item synchronously. Every event
 * handler marshals onto the window's dispatcher before touching controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Gis.Geocoding;
using zalnetec.awm.Geographic.Addresses;

namespace zalnetec.awm.Waste.CollectionPoints
{
    /// <summary>
    /// Interaction logic for CollectionPointGeocodingXUI.xaml
    /// </summary>
    public partial class CollectionPointGeocodingXUI : Window
    {
        /// <summary>
        /// Shared by the constructor, every handler and the execute click; it is also the data
        /// context and the status bar's message source.
        /// </summary>
        AddressGeoCoder geocoder;
        private IMapHost mapHost;

        public CollectionPointGeocodingXUI(IMapHost mapHost, ICollection<CollectionPoint> collectionPoints)
        {
            InitializeComponent();
            this.mapHost = mapHost;

            geocoder = new AddressGeoCoder();
            geocoder.Finished += geocoder_Finished;
            geocoder.Aborted += geocoder_Aborted;
            geocoder.MessageAnnounced += geocoder_MessageAnnounced;
            geocoder.ProgressChanged += geocoder_ProgressChanged;

            // Cast throws if any point is not an AddressLocation, and ToList fixes the item set
            // before any run starts.
            geocoder.Items = collectionPoints.Cast<AddressLocation>().ToList();

            statusbar.VerboseImplementation = geocoder;
            DataContext = geocoder;

            txtNrOfCollectionPoints.Content = collectionPoints.Count.ToString();

            cmbShift.ItemsSource = EnumExtensions.GetDescriptions(typeof(PositionShiftMode));
            cmbShift.SelectedItem = PositionShiftMode.Left.GetDescription();
        }

        void geocoder_ProgressChanged(object sender, int data)
        {
            // Dispatcher.Invoke keeps control access on the window's thread, whichever thread
            // raises the event.
            Dispatcher.Invoke((Action)(() =>
            {
                // The total comes first and the resolved count second, so 120 items with 45
                // resolved shows "120 / 45 erfolgreich verarbeitet".
                txtNrOfCollectionPoints.Content = string.Format("{0} / {1} erfolgreich verarbeitet", geocoder.Items.Count, geocoder.SuccessfullyResolvedCount);
            }));
        }

        void geocoder_MessageAnnounced(object sender, string data)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                statusbar.DisplayMessage(data);

            }));
        }

        void geocoder_Aborted(object sender, Exception data)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                SetEnabled(true);

                statusbar.DisplayProgress(0);
            }));
        }

        void geocoder_Finished(object sender, string data)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                SetEnabled(true);
                statusbar.DisplayProgress(100);
            }));
        }

        private void SetEnabled(bool enabled)
        {
            // Invoke also works from the UI thread itself, so both the click handler and the
            // geocoder events can call this.
            Dispatcher.Invoke((Action)(() =>
                {
                    buttonExecute.IsEnabled = enabled;
                    tabs.IsEnabled = enabled;
                }));
        }

        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Hier schwanken die Geschwindigkeiten zw. 7000ms und 10-15s, weil sicher auch der Server antworten muss,
                // ein Sleep kann evtl. Timeouts vorbeugen.
                geocoder.SleepInMilliseconds = txtSleep.Text.ToInt() * 1000;

                // The text box is read as seconds, so "3" becomes 3000 ms between requests.
                geocoder.DoValidate = true;
                geocoder.AddressMustBeComplete = cbAddressMustBeComplete.IsChecked.GetValueOrDefault();
                geocoder.FailOnMissingInputValues = false;
                geocoder.CancelOnLimitExceeded = cbCancelWhenLimitExceeded.IsChecked.GetValueOrDefault();

                // -1 marks "no angle chosen": when shifting is unchecked, ShiftDegrees is left
                // unchanged.
                double shiftInDegrees = -1;
                if (cbShift.IsChecked.GetValueOrDefault())
                {
                    // The numeric value of the chosen PositionShiftMode is used directly as the
                    // angle in degrees.
                    shiftInDegrees = (int) EnumExtensions.GetEnumValueForDescription(typeof(PositionShiftMode), cmbShift.SelectedItem.ToStringIfNotNull());
                }

                if (shiftInDegrees >= 0)
                {
                    geocoder.ShiftDegrees = shiftInDegrees;
                }

                // The distance is zero when shifting is unchecked.
                geocoder.ShiftDistance = cbShift.IsChecked.GetValueOrDefault() ? txtShift.Text.ToDouble() : 0;

                // The selected tab chooses the action. The controls are disabled before
                // ExecuteAsThread so that options can't change mid-run, and only Finished or
                // Aborted enables them again.
                if (tabs.SelectedItem.Equals(tabGeocode))
                {
                    geocoder.Direction = GeoCodingDirection.Positionsberechnung;
                    geocoder.OnlyProcessEmptyItems = cbIgnoreAlreadyGeocodedItems.IsChecked.GetValueOrDefault();
                    SetEnabled(false);
                    geocoder.ExecuteAsThread();
                } 
                else if (tabs.SelectedItem.Equals(tabReverseGeocode))
                {
                    geocoder.Direction = GeoCodingDirection.Adressberechnung;
                    geocoder.UpdateName = cbUpdateName.IsChecked.GetValueOrDefault();
                    SetEnabled(false);
                    geocoder.ExecuteAsThread();
                }
                else if (tabs.SelectedItem.Equals(tabZalnetecFeedback))
                {
                    // send updates to the zalnetec geocoding service
                    ZalnetecGeoCodingService service = new ZalnetecGeoCodingService(100);
                    // Counts failed uploads. Each item is sent with its current address and
                    // position, whether or not it was geocoded here.
                    int count = 0;
                    foreach (var item in geocoder.Items)
                    {
                        bool success = service.SaveGeocodedAddress(item.Address, item.Position);
                        if (!success)
                        {
                            count++;
                        }
                    }
                    if (count > 0)
                    {
                        MessageBox.Show(string.Format("{0} Adressen konnten nicht aktualisiert werden. Beachten Sie, dass Adressen mit ungültigen Positionen nicht verarbeitet werden können!", count), "Probleme", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("Alle Adressen wurden auf dem Server aktualisiert", "Aktualisierung erfolgreich");
                    }
                }
            }
            catch (Exception ex)
            {
                // Input parsing errors and upload exceptions are reported here instead of escaping
                // the click handler.
                ExceptionXUI.Show("Fehler beim Ausführen der Geokodierung", ex);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }
    }
}
