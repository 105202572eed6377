using zalnetec.awm.Maps;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Transport.Trackings
{
    /// <summary>
    /// Lists the stored trackings and loads the ticked ones into the resources.
    /// </summary>
    public partial class TrackingLoadXUI : Window
    {
        private readonly ResourceManager resources;
        private readonly IMapHost mapHost;
        private List<TrackingLoadItem> items = new List<TrackingLoadItem>();

        public TrackingLoadXUI(ResourceManager resources, IMapHost mapHost)
        {
            InitializeComponent();
            this.resources = resources;
            this.mapHost = mapHost;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is read off the UI thread so the window appears first.
            new Thread(() =>
            {
                try
                {
                    var loadItems = resources.GetTrackingLoadItems();
                    Dispatcher.Invoke(() =>
                    {
                        items = loadItems;
                        UpdateList();
                    });
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() => ExceptionXUI.Show("Fehler beim Abrufen der Aufzeichnungen", ex));
                }
            }).Start();
        }

        private void UpdateList()
        {
            string filter = txtFilter.Text?.ToLower() ?? "";
            listTrackings.ItemsSource = items.Where(t => string.IsNullOrEmpty(filter) || (t.Name ?? "").ToLower().Contains(filter)).ToList();
        }

        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateList();
        }

        private void buttonLoad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var ids = items.Where(t => t.IsChecked).Select(t => t.Id).ToList();
            if (ids.Count == 0)
                return;

            IsEnabled = false;
            new Thread(() =>
            {
                try
                {
                    Tracking last = null;
                    for (int i = 0; i < ids.Count; i++)
                    {
                        Dispatcher.Invoke(() => labelStatus.Content = $"Aufzeichnung {i + 1} von {ids.Count} wird geladen");
                        last = resources.Get<Tracking>(ids[i]);
                    }
                    Dispatcher.Invoke(() =>
                    {
                        if (last != null && last.Count > 0 && mapHost != null)
                        {
                            mapHost.BestViewForBounds(last.GetBoundingBox());
                        }
                        Close();
                    });
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() =>
                    {
                        IsEnabled = true;
                        ExceptionXUI.Show("Fehler beim Laden der Aufzeichnungen", ex);
                    });
                }
            }).Start();
        }
    }
}
