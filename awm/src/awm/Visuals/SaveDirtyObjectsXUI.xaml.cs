/*
 * Shows a window that lists unsaved layer objects by type and lets the user save them all, close,
 * or abort, with the choice reported through DialogResult. The constructor builds the summary text
 * once, and three properties switch which buttons are visible. Saving runs
 * Impl.Instance.Resources.SaveAll inside waitXUI.DoWait. A WaitingFinished handler closes the
 * window with true, and any exception is routed to HandleExceptionDuringSave, which closes it with
 * false.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace zalnetec.awm.Visuals
{
    /// <summary>
    /// Interaktionslogik für SaveDirtyObjectsXUI.xaml
    /// </summary>
    public partial class SaveDirtyObjectsXUI : Window
    {
        private Dictionary<Type, List<LayerObject>> dirtyObjects = null;
        public SaveDirtyObjectsXUI(Dictionary<Type, List<LayerObject>> dirtyObjects)
        {
            InitializeComponent();
            txtBox.AppendText(CreateMessage(dirtyObjects));
            this.dirtyObjects = dirtyObjects;
        }

        #region ## Properties ##
        /// <summary>
        /// Maps true to Visible and false to Collapsed, so a hidden button also gives up its layout
        /// space; the getter returns true only for Visible. IsSaveButtonVisible and
        /// IsCancelButtonVisible follow the same pattern.
        /// </summary>
        public bool IsCloseButtonVisible
        {
            get
            {
                return buttonClose.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                if (value == true)
                {
                    buttonClose.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    buttonClose.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
        public bool IsSaveButtonVisible
        {
            get
            {
                return buttonSaveAll.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                if (value == true)
                {
                    buttonSaveAll.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    buttonSaveAll.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        public bool IsCancelButtonVisible
        {
            get
            {
                return buttonAbort.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                if (value == true)
                {
                    buttonAbort.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    buttonAbort.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
        #endregion
        /// <summary>
        /// Builds one block per type: a header that uses singular wording for one object and
        /// includes the count for more, then one bullet per object from ToString, then a blank
        /// line. A type with an empty list gets no header, only the blank line.
        /// </summary>
        string CreateMessage(Dictionary<Type, List<LayerObject>> dirtyObj) {
            StringBuilder message = new StringBuilder();

            foreach (var singleType in dirtyObj)
            {
                if(singleType.Value.Count == 1)
                {
                    message.AppendFormat("Ein Objekt vom Typ '{0}' wurde noch nicht gespeichert\r\n", singleType.Key.GetFriendlyName(false, false));
                }
                else if (singleType.Value.Count > 1)
                {
                    message.AppendFormat("{0} Objekte vom Typ '{1}' wurden noch nicht gespeichert\r\n", singleType.Value.Count, singleType.Key.GetFriendlyName(false, false));
                }

                int count = 0;
                foreach (var singleObject in singleType.Value)
                {
                    message.AppendLine("* " + singleObject.ToString());
                    count++;
                    // Stops after 50 bullets and appends how many remain; for example, 120 objects
                    // give 50 bullets and then a line reporting 70 more.
                    if(count >= 50)
                    {
                        message.AppendLine(String.Format("...und {0} weitere Objekte", singleType.Value.Count - count));
                        break;
                    }
                }
                message.AppendLine();
            }

                return message.ToString();
        }

        private void buttonSaveAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Subscribing before DoWait starts puts the handler in place whenever
                // WaitingFinished is raised; both closing paths unsubscribe it again.
                waitXUI.WaitingFinished += waitXUI_WaitingFinished;
                waitXUI.DoWait("Änderungen werden gespeichert...", () =>
                {
                    try
                    {
                        // Exceptions from SaveAll are caught inside the waited action and go to
                        // the same handler as failures to start the wait.
                        Impl.Instance.Resources.SaveAll();
                    }
                    catch (Exception ex)
                    {
                        HandleExceptionDuringSave(ex);
                    }

                });

            }
            catch (Exception ex)
            {
                HandleExceptionDuringSave(ex);
            }
        }

        /// <summary>
        /// Runs through Dispatcher.Invoke, so it works from whichever thread runs the waited
        /// action: it shows the error, detaches the completion handler and closes with DialogResult
        /// false.
        /// </summary>
        private void HandleExceptionDuringSave(Exception ex)
        {
            this.Dispatcher.Invoke(() =>
            {
                ExceptionXUI.Show("Fehler beim Speichern der Änderungen!", ex);
                waitXUI.WaitingFinished -= waitXUI_WaitingFinished;
                DialogResult = false;
                Close();
            });
        }

        private void waitXUI_WaitingFinished(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                waitXUI.WaitingFinished -= waitXUI_WaitingFinished;
                DialogResult = true;
                Close();
            });
        }

        /// <summary>
        /// Close reports true, the same result as a successful save, while Abort reports false.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void buttonAbort_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
