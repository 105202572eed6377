using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace zalnetec.awm.Visuals
{
    /// <summary>
    /// A statusbar that implements the <see cref="Zalnetec.Library.Controllers.Verbose"/> class.
    /// </summary>
    public partial class VerboseStatusBar : System.Windows.Controls.Primitives.StatusBar
    {
        /// <summary>
        /// Only one Verbose source is subscribed at a time. The VerboseImplementation setter
        /// detaches the old one first.
        /// </summary>
        private Zalnetec.Library.Controllers.Verbose verboseImplementation;
        private System.Windows.Threading.DispatcherTimer timer;

        private string helpPage = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="VerboseStatusBar"/> class.
        /// </summary>
        public VerboseStatusBar()
        {
            InitializeComponent();
            // One timer is reused for delayed clearing. It stops itself after a single tick so the
            // clear runs once per Clear call.
            this.timer = new System.Windows.Threading.DispatcherTimer(
                new TimeSpan(), System.Windows.Threading.DispatcherPriority.Normal,
                (sender, args) =>
                {
                    lblMessage.Content = "";
                    progressbar.Value = 0;
                    this.timer.Stop();

                }, this.Dispatcher);


            // Aborts show the exception dialog by default. Finished messages only go to the label
            // unless ShowMessageBoxOnFinished is set.
            ShowMessageBoxOnAborted = true;
            ShowMessageBoxOnAborted = true;
            ShowProgressValue = false;
        }

        /// <summary>
        /// Displays a message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="showMessageBox">show a <see cref="MessageBox"/> with the given message</param>
        public void DisplayMessage(string message, bool showMessageBox = false)
        {
            try
            {
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            lblMessage.Content = message;
                            if (showMessageBox)
                            {
                                MessageBox.Show(message, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception e)
            {
                this.GetLogger().Error(e);
            }
        }

        /// <summary>
        /// Displays a message and the progress value generated from <paramref name="current"/> and <paramref name="total"/>.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="current">The current stage.</param>
        /// <param name="total">The total stage.</param>
        public void DisplayMessageAndProgress(string message, int current, int total)
        {
            // Converts to a percentage. For example, 3 of 12 gives 25. A total of 0 divides to
            // infinity or NaN, and the out-of-range cast result is then dropped by the range
            // check.
            DisplayMessageAndProgress(message, (int)((double)current / total * 100));
        }

        /// <summary>
        /// Displays a message and the progress value.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="progress">The progress in percent.</param>
        public void DisplayMessageAndProgress(string message, int progress)
        {
            try
            {
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            try
                            {
                                lblMessage.Content = message;
                                // Values outside the bar's 0 to 100 range are ignored, leaving the
                                // previous value shown, but the message is still updated.
                                if (progressbar.Maximum >= progress && progressbar.Minimum <= progress)
                                {
                                    progressbar.Value = progress;
                                    lblProgress.Content = progress.ToString();
                                }
                            }
                            catch (Exception e)
                            {
                                this.GetLogger().Error(e);
                            }
                        }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception e)
            {
                this.GetLogger().Error(e);
            }
        }

        /// <summary>
        /// Displays the specified progress.
        /// </summary>
        /// <param name="progress">The progress.</param>
        public void DisplayProgress(int progress)
        {
            try
            {
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            try
                            {
                                if (progressbar.Maximum >= progress && progressbar.Minimum <= progress)
                                {
                                    progressbar.Value = progress;
                                    lblProgress.Content = progress.ToString();
                                }
                            }
                            catch (Exception e)
                            {
                                this.GetLogger().Error(e);
                            }
                        }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception e)
            {
                this.GetLogger().Error(e);
            }
        }
        /// <summary>
        /// Displays the progress generated from <paramref name="current"/> and <paramref name="total"/>.
        /// </summary>
        /// <param name="current">The current stage.</param>
        /// <param name="total">The total stage.</param>
        public void DisplayProgress(int current, int total)
        {
            // Same percentage rule as DisplayMessageAndProgress. For example, 7 of 8 truncates
            // 87.5 to 87.
            DisplayProgress((int)((double)current / total * 100));
        }


        /// <summary>
        /// Displays the icon.
        /// </summary>
        /// <param name="url">The URL.</param>
        public void DisplayIcon(string url)
        {
            // Unlike the other display methods, this one has no try/catch, so a bad URI or a
            // missing image throws to the caller.
            this.Dispatcher.Invoke(
                new Action(() =>
                {
                    icon.Visibility = System.Windows.Visibility.Visible;
                    icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(url));
                }));
        }

        /// <summary>
        /// Displays the error icon.
        /// </summary>
        public void DisplayErrorIcon()
        {
            DisplayIcon("pack://application:,,,/includes/icon_error.png");
        }

        /// <summary>
        /// Displays the information icon.
        /// </summary>
        public void DisplayInfoIcon()
        {
            DisplayIcon("pack://application:,,,/includes/icon_info.png");
        }

        /// <summary>
        /// Clears the icon.
        /// </summary>
        public void ClearIcon()
        {
            try
            {
                // Invokes only when the current thread is a background thread. Otherwise the icon
                // is changed directly on the calling thread.
                if (System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread.IsBackground)
                {
                    this.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            icon.Visibility = System.Windows.Visibility.Collapsed;
                            icon.Source = null;
                        }));
                }
                else
                {
                    icon.Visibility = System.Windows.Visibility.Collapsed;
                    icon.Source = null;
                }
            }
            catch (Exception e)
            {
                this.GetLogger().Error(e);
            }
        }

        /// <summary>
        /// Gets or sets the help page.
        /// </summary>
        /// <value>
        /// The help page.
        /// </value>
        public string HelpPage
        {
            get
            {
                return helpPage;
            }
            set
            {
                this.helpPage = value;
                // The tooltip is updated even for an empty value. The help button itself does
                // nothing while HelpPage is empty.
                buttonHelp.ToolTip = string.Format("Hilfe zum Thema: {0}", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show message box on finished].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show message box on finished]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowMessageBoxOnFinished
        {
            get;
            set;
        }

        public bool ShowMessageBoxOnAborted
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show progress value] on the progress bar.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show progress value]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowProgressValue
        {
            get
            {
                return lblProgress.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                if (value == true)
                {
                    lblProgress.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    lblProgress.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the sprogress bar.
        /// </summary>
        /// <value>
        /// The progress bar visibility.
        /// </value>
        public System.Windows.Visibility ProgressBarVisibility
        {
            get
            {
                return progressbar.Visibility;
            }
            set
            {
                progressbar.Visibility = value;
            }
        }
        /// <summary>
        /// Gets or sets the visibility of the message label.
        /// </summary>
        /// <value>
        /// The message label visbility.
        /// </value>
        public System.Windows.Visibility MessageLabelVisbility
        {
            get
            {
                return lblMessage.Visibility;
            }
            set
            {
                lblMessage.Visibility = value;
            }
        }
        /// <summary>
        /// Gets or sets the visibility of the icon.
        /// </summary>
        /// <value>
        /// The icon visbility.
        /// </value>
        public System.Windows.Visibility IconVisbility
        {
            get
            {
                return icon.Visibility;
            }
            set
            {
                icon.Visibility = value;
            }
        }

        /// <summary>
        /// Gets or sets the verbose implementation.
        /// </summary>
        /// <value>
        /// The verbose implementation.
        /// </value>
        public Zalnetec.Library.Controllers.Verbose VerboseImplementation
        {
            get
            {
                return verboseImplementation;
            }
            // Unsubscribes from the old source before switching, then resets the message and
            // progress, so stale events and values from the previous operation do not show.
            set
            {
                if (verboseImplementation != null)
                {
                    verboseImplementation.Aborted -= new Zalnetec.Library.Controllers.DataEventHandler<Exception>(verboseImplementation_Aborted);
                    verboseImplementation.Finished -= new Zalnetec.Library.Controllers.DataEventHandler<string>(verboseImplementation_Finished);
                    verboseImplementation.ProgressChanged -= new Zalnetec.Library.Controllers.DataEventHandler<int>(verboseImplementation_ProgressChanged);
                    verboseImplementation.MessageAnnounced -= new Zalnetec.Library.Controllers.DataEventHandler<string>(verboseImplementation_MessageAnnounced);
                }
                verboseImplementation = value;


                DisplayMessage("", false);
                this.DisplayProgress(0);

                if (verboseImplementation != null)
                {
                    verboseImplementation.ProgressChanged += new Zalnetec.Library.Controllers.DataEventHandler<int>(verboseImplementation_ProgressChanged);
                    verboseImplementation.MessageAnnounced += new Zalnetec.Library.Controllers.DataEventHandler<string>(verboseImplementation_MessageAnnounced);
                    verboseImplementation.Aborted += new Zalnetec.Library.Controllers.DataEventHandler<Exception>(verboseImplementation_Aborted);
                    verboseImplementation.Finished += new Zalnetec.Library.Controllers.DataEventHandler<string>(verboseImplementation_Finished);
                }
            }

        }

        private void verboseImplementation_Finished(object sender, string data)
        {
            this.Dispatcher.Invoke(
                new Action(() =>
                {
                    // After the message box is acknowledged, the bar is cleared immediately
                    // through the timer with zero delay. Without the box, the finished text stays
                    // in the label.
                    if (ShowMessageBoxOnFinished)
                    {
                        MessageBox.Show(data, "Vorgang abgeschlossen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        this.Clear(0);
                    }
                    else
                    {
                        DisplayMessage(data);
                    }
                }));
        }

        private void verboseImplementation_Aborted(object sender, Exception data)
        {
            this.Dispatcher.Invoke(
                new Action(() =>
                {
                    if (ShowMessageBoxOnAborted)
                    {
                        Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler", data);
                    }
                    else
                    {
                        DisplayMessage(data.Message);
                    }
                }));
        }

        private void verboseImplementation_MessageAnnounced(object sender, string data)
        {
            DisplayMessage(data);
        }

        private void verboseImplementation_ProgressChanged(object sender, int data)
        {
            DisplayProgress(data);
        }

        private void buttonHelp_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(HelpPage))
                HelpService.ShowHelpPage(HelpPage);
        }

        /// <summary>
        /// Clears the status bar.
        /// </summary>
        /// <param name="delay">after delay in milliseconds</param>
        public void Clear(int delay)
        {
            this.timer.Interval = new TimeSpan(0, 0, 0, 0, delay);
            this.timer.Start();
        }
    }
}
