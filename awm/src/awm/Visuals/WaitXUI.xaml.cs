/*
 * A wait overlay window shown over a host control while work runs. Create resolves the host to its
 * owning Window when one exists and centres the overlay on it, or on the screen otherwise. Show
 * and ShowDialog(Action) first size the overlay to the host with a wait cursor, then display it
 * non-modally. ShowDialog runs the action on a new thread, which closes the window through DoClose
 * when done and queues an error dialog on failure; a flag shared under a lock lets the caller skip
 * showing the window if the action has already finished.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using Zalnetec.Library.Visuals;

namespace zalnetec.awm.Visuals
{
    /// <summary>
    /// Interaktionslogik für WaitXUI.xaml
    /// </summary>
    public partial class WaitXUI : Window
    {
        /// <summary>
        /// Starts as the control passed to Create and is replaced by its owning Window when one is
        /// found; DisableHost takes its size from it.
        /// </summary>
        Control host = null;

        protected WaitXUI()
        {
            InitializeComponent();
        }

        public static WaitXUI Create(string message, Control host)
        {
            WaitXUI w = new WaitXUI();
            w.txtContent.Text = message;
            w.host = host;

            Window owner = null;
            if (host is Window)
                owner = host as Window;
            else
                owner = host.TryFindParent<Window>();

            if (owner != null)
            {
                // Replacing the host with the owner makes the overlay match the whole window
                // rather than only the control.
                w.host = owner;
                w.Owner = owner;
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            return w;
        }

        #region Events

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Activate();
        }

        #endregion

        #region UI

        private void DisableHost()
        {
            if (host != null)
            {
                // Invoke runs synchronously on the host's dispatcher, so sizing is done before
                // Show continues.
                this.host.Dispatcher.Invoke(new Action(() =>
                {
                    this.Cursor = Cursors.Wait;
                    // The nested frame runs until the Render-priority callback clears Continue, so
                    // queued work up to render priority, including the cursor change, is processed
                    // before the sizes are read.
                    DispatcherFrame frame = new DispatcherFrame();
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new DispatcherOperationCallback((parameter) => { frame.Continue = false; return null; }), null);
                    Dispatcher.PushFrame(frame);

                    // A maximized host loses 16 from each dimension; for example, 1920x1040
                    // becomes 1904x1024.
                    if (host is Window && (host as Window).WindowState == WindowState.Maximized)
                    {
                        this.Height = this.host.ActualHeight - 16;
                        this.Width = this.host.ActualWidth - 16;
                    }
                    else
                    {
                        this.Height = this.host.ActualHeight;
                        this.Width = this.host.ActualWidth;
                    }
                }));
            }
        }

        #endregion

        #region Show window methods

        /// <summary>
        /// Declared with new rather than override, so a call through a Window reference reaches
        /// Window.Show and skips DisableHost.
        /// </summary>
        public new void Show()
        {
            DisableHost();
            base.Show();
        }

        /// <summary>
        /// Zeigt das Wait-Fenster an, bis die übergebene Action ausgeführt wurde.
        /// </summary>
        /// <param name="action">Action, die vom Wartefenster beobachtet wird</param>
        public void ShowDialog(Action action)
        {
            // The worker sets this flag and the caller reads it under the same lock.
            bool hasActionFinished = false;
            object lockObject = new object();

            Thread actionThread = new Thread(() =>
            {
                // An exception thrown by action is caught here, so it cannot end the process; it
                // is shown once the overlay has closed.
                try
                {
                    action.Invoke();
                }
                catch (Exception ex)
                {
                    // The error dialog is queued on this window's dispatcher because the worker
                    // thread cannot create WPF UI.
                    this.Dispatcher.BeginInvoke(new Action(() => ExceptionXUI.Show("Fehler", ex)));
                }
                finally
                {
                    lock (lockObject)
                    {
                        hasActionFinished = true;
                        this.DoClose();
                    }
                }
            });

            actionThread.Start();

            bool blockExecution = true;
            lock (lockObject)
            {
                if (hasActionFinished)
                    blockExecution = false;
            }

            // base.Show is non-modal, so ShowDialog returns right after the overlay appears while
            // the action keeps running on its thread.
            if (blockExecution)
            {
                DisableHost();
                base.Show();
            }
        }
        #endregion
    }
}
