using System.Windows;

namespace zalnetec.awm.Transport.Trackings
{
    /// <summary>
    /// Shows the stored log of a tracking, oldest entry first.
    /// </summary>
    public partial class TrackingLogMessagesXUI : Window
    {
        public TrackingLogMessagesXUI(Tracking tracking)
        {
            InitializeComponent();
            Title += " - " + tracking.Name;
            listMessages.ItemsSource = Impl.Instance.Database.GetLogMessagesForTracking(tracking);
        }
    }
}
