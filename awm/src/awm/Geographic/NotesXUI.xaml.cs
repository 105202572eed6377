/*
 * A WPF user control that edits the Note set through SelectedComment, which becomes its
 * DataContext. The control stays disabled until a note is set. A load button is shown only when
 * that note has a tracking id. Clicking the button raises TrackingLoadRequested with the note's
 * tracking and waypoint ids, and any exception thrown meanwhile is shown in an ExceptionXUI
 * dialog.
 */
using zalnetec.awm.Geographic.Notes;
using Zalnetec.Library.Visuals;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Geographic
{
    /// <summary>
    /// Interaktionslogik für NotesXUI.xaml
    /// </summary>
    public partial class NotesXUI : UserControl
    {
        public NotesXUI()
        {
            InitializeComponent();
            // Disabled until SelectedComment receives a non-null note.
            IsEnabled = false;
        }

        public Note SelectedComment
        {
            get { return DataContext as Note; }
            set
            {
                DataContext = value;
                IsEnabled = value != null;
                // Collapsed first so the button from a previous note does not stay visible for a
                // null note or one without a tracking id.
                buttonLoadTracking.Visibility = System.Windows.Visibility.Collapsed;
                if (value != null)
                {
                    if (value.TrackingId.HasValue)
                    {
                        buttonLoadTracking.Visibility = System.Windows.Visibility.Visible;                        
                    }
                }
            }
        }


        private void TextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        private void buttonLoadTracking_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reads the note from DataContext at click time, so it uses whatever note is
                // currently bound.
                if (DataContext is Note)
                {
                    Note comment = DataContext as Note;
                    if (comment.TrackingId.HasValue)
                    {
                        RaiseTrackingLoadRequested(comment.TrackingId.Value, comment.WaypointId);
                    }
                }
            }
            catch (Exception ex)
            {
                // This also catches exceptions thrown by TrackingLoadRequested subscribers, since
                // they run inside this try block.
                ExceptionXUI.Show("Fehler beim Laden der Aufzeichnung", ex);
            }
            
        }

        /// <summary>
        /// Triggered when a user want to load a specific part of a trip (one trip segment)
        /// </summary>
        public event Action<int, int> TrackingLoadRequested;

        /// <summary>
        /// Raises the TrackingLoadRequested
        /// </summary>
        /// <param name="trackingId">the id of the tracking</param>
        /// <param name="waypointId">the id of the waypoint</param>
        protected void RaiseTrackingLoadRequested(int trackingId, int? waypointId)
        {
            // A missing waypoint id is passed as 0, so tracking 5 with no waypoint raises (5, 0).
            // Nothing happens when there are no subscribers.
            TrackingLoadRequested?.Invoke(trackingId, waypointId.HasValue ? waypointId.Value : 0);
        }
    }
}
