/*
 * Splash window that shows the progress of a ResourceManagerInitializer. The constructor
 * subscribes to its progress, message and finished events, and each handler pushes the update onto
 * the UI thread at Render priority. The window closes itself when the initializer reports that it
 * finished, so it must be constructed before the initializer starts raising events.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace zalnetec.awm
{
    /// <summary>
    /// Interaction logic for SplashXUI.xaml
    /// </summary>
    public partial class SplashXUI : Window
    {
        private ResourceManagerInitializer resourceManagerInitializer;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="resourceManagerInitializer"></param>
        public SplashXUI(  ResourceManagerInitializer resourceManagerInitializer)
        {
            InitializeComponent();

            this.resourceManagerInitializer = resourceManagerInitializer;
            // The handlers are attached here and never detached in this class, so the initializer
            // holds a reference to this window.
            this.resourceManagerInitializer.ProgressChanged += new Zalnetec.Library.Controllers.DataEventHandler<int>(verbose_ProgressChanged);
            this.resourceManagerInitializer.MessageAnnounced += new Zalnetec.Library.Controllers.DataEventHandler<string>(verbose_MessageAnnounced);
            this.resourceManagerInitializer.Finished += new Zalnetec.Library.Controllers.DataEventHandler<string>(verbose_Finished);
        }

        /// <summary>
        /// closes the splash window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void verbose_Finished(object sender, string data)
        {
            // Invoke blocks the initializer's thread until the window has closed.
            this.Dispatcher.Invoke(new Action(() => {
                    this.Close();
                }), System.Windows.Threading.DispatcherPriority.Render);

        }

        /// <summary>
        /// a new message is available
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void verbose_MessageAnnounced(object sender, string data)
        {
            this.Dispatcher.Invoke(new Action(() => {
                this.lblMessage.Content = data;
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// progress changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void verbose_ProgressChanged(object sender, int data)
        {
            this.Dispatcher.Invoke(new Action(() => {
                // Values outside the bar's range are ignored rather than clamped: with a range of
                // 0 to 100, a report of 120 leaves the bar where it was.
                if (this.progressbar.Minimum <= data && this.progressbar.Maximum >= data)
                {
                    this.progressbar.Value = data;
                }
            }), System.Windows.Threading.DispatcherPriority.Render);
        }
    }
}
