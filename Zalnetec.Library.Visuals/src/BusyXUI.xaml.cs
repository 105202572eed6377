namespace Zalnetec.Library.Visuals
{
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// An overlay over the window's content that shows a message while work runs.
    /// </summary>
    public partial class BusyXUI : UserControl
    {
        public BusyXUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised on the UI thread after the work of <see cref="DoWait"/> has ended, also when it failed.
        /// </summary>
        public event EventHandler WaitingFinished;

        /// <summary>
        /// Shows the overlay with the message and runs the action on a worker thread. The call returns when the action
        /// has ended; meanwhile the UI thread keeps handling messages, so the action may use Dispatcher.Invoke. An
        /// exception of the action is thrown again here.
        /// </summary>
        public void DoWait(string message, Action action)
        {
            txtMessage.Text = message;
            Visibility = Visibility.Visible;

            Exception error = null;
            var frame = new DispatcherFrame();
            var worker = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    frame.Continue = false;
                }
            });
            worker.IsBackground = true;
            worker.Start();
            Dispatcher.PushFrame(frame);

            Visibility = Visibility.Collapsed;
            WaitingFinished?.Invoke(this, EventArgs.Empty);

            if (error != null)
                throw error;
        }
    }
}
