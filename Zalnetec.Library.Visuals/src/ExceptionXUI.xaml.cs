namespace Zalnetec.Library.Visuals
{
    using System;
    using System.Windows;

    using Zalnetec.Library.BugReports;
    using Zalnetec.Library.Logging;

    /// <summary>
    /// Shows an error to the user. An error the user caused (<see cref="UserErrorException"/>,
    /// <see cref="ValidationException"/>) shows its message only; any other error shows its details too and can be
    /// sent as a bug report through <see cref="BugReportHandlerFacade"/>.
    /// </summary>
    public partial class ExceptionXUI : Window
    {
        private readonly Exception exception;

        protected ExceptionXUI(string message, Exception exception)
        {
            InitializeComponent();
            this.exception = exception;

            txtMessage.Text = message;
            txtExceptionMessage.Text = exception?.Message;
            txtDetails.Text = exception?.ToString();

            if (exception == null || IsUserError(exception))
            {
                expanderDetails.Visibility = Visibility.Collapsed;
                buttonSendReport.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Logs the error and shows it modally. It may be called from any thread; the window opens on the UI thread.
        /// </summary>
        public static void Show(string message, Exception exception)
        {
            if (exception == null || !IsUserError(exception))
                typeof(ExceptionXUI).GetLogger().Error(message, exception);
            else
                typeof(ExceptionXUI).GetLogger().Info(message + ": " + exception.Message);

            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(new Action(() => Show(message, exception)));
                return;
            }

            var window = new ExceptionXUI(message, exception);
            var owner = Application.Current?.MainWindow;
            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            window.ShowDialog();
        }

        private static bool IsUserError(Exception exception)
        {
            return exception is UserErrorException || exception is ValidationException;
        }

        private void buttonSendReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var report = BugReportHandlerFacade.BugReportHandler.CreateBugReport(exception);
                report.Title = txtMessage.Text;
                BugReportHandlerFacade.BugReportHandler.HandleBugReport(report);
                buttonSendReport.IsEnabled = false;
                MessageBox.Show(this, "Der Fehlerbericht wurde gesendet.", "Fehlerbericht", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                typeof(ExceptionXUI).GetLogger().Error("Fehler beim Senden des Fehlerberichts", ex);
                MessageBox.Show(this, "Der Fehlerbericht konnte nicht gesendet werden:\n" + ex.Message, "Fehlerbericht", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
