/*
 * Dialog that lists TrackingLoadItem entries with check boxes and, after OK, resolves the first
 * checked entry to a Tracking by its Name through Impl.Instance.Resources.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using System.Windows;
using Zalnetec.Library.Visuals;

namespace zalnetec.awm.Transport.Trackings
{
    /// <summary>
    /// Interaction logic for SelectTrackingXUI.xaml
    /// </summary>
    public partial class SelectTrackingXUI : Window
    {
        public SelectTrackingXUI()
        {
            InitializeComponent();
        }

        public IEnumerable<TrackingLoadItem> ProxyItems
        {
            // Every item is cast, so ItemsSource must be set before reading and must contain only
            // TrackingLoadItem entries.
            get => listTrackings.ItemsSource.Cast<TrackingLoadItem>();
            set => listTrackings.ItemsSource = value;
        }

        public Tracking GetSelectedItem()
        {
            // When several items are checked, only the first one counts; when none is checked, the
            // result is null.
            TrackingLoadItem checkedItem = listTrackings.GetCheckedItems<TrackingLoadItem>().FirstOrDefault();

            if (checkedItem != null)
            {
                return Impl.Instance.Resources.Get<Tracking>(checkedItem.Name);
            }
            else
            {
                return null;
            }
        }

        private void buttonOk_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // With nothing checked the click does nothing and the window stays open.
                if (listTrackings.GetCheckedItems<TrackingLoadItem>().FirstOrDefault() != null)
                {
                    DialogResult = true;
                    Close();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Laden der Aufzeichnung", ex);
            }
        }
    }
}
