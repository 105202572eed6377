/*
 * Lists collection services in an editable grid that refreshes whenever the resource layer reports
 * a change. New adds a service through the resources. Save commits the current edit and saves all
 * services, stopping if the commit is refused. Validation errors raised by the grid are tracked so
 * the status bar shows one message while any remain and clears once the last one is gone.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Waste.CollectionPoints
{
    public partial class CollectionServiceManagementXUI : UserControl
    {
        /// <summary>
        /// Holds the grid's currently active validation errors, added and removed as the grid
        /// reports them.
        /// </summary>
        private readonly List<ValidationError> validationErrors = new System.Collections.Generic.List<System.Windows.Controls.ValidationError>();

        public CollectionServiceManagementXUI()
        {
            this.InitializeComponent();

            Impl.Instance.Resources.GetILayer<CollectionService>().ItemsChanged += CollectionService_ItemsChanged;
        }

        private void CollectionService_ItemsChanged(ILayer sender)
        {
            Initialize();
        }

        public void Initialize()
        {
            // Rebinds on the UI thread, so the change event may be raised from any thread.
            this.Dispatcher.Invoke(() =>
            {
                this.list.ItemsSource = Impl.Instance.Resources.GetAll<CollectionService>();
            });
        }

        private void buttonNew_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var resources = Impl.Instance.Resources;
                var cs = new CollectionService() { Name = "Neuer Servicegrad" };
                resources.Add(cs);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen eines neuen Servicegrads", ex);
            }
        }

        private void buttonSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A refused commit, such as a cell failing validation, leaves the edit open and
                // skips saving.
                if (this.list.CommitEdit() == false)
                {
                    //das Speichern in der Datenbank wird daraufhin abgebrochen
                    return;
                }
                Impl.Instance.Resources.SaveAll<CollectionService>();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Servicegrade", ex);
            }
        }

        private void list_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
                validationErrors.Add(e.Error);
            else
                validationErrors.Remove(e.Error);

            if (validationErrors.Count == 0)
            {
                this.statusbar.ClearIcon();
                this.statusbar.DisplayMessage(string.Empty);
            }
            else
            {
                // Shows the most recently added error still in the list. For example, with errors
                // A then B active, B is shown, and after B is removed, A is shown again.
                var first = validationErrors[validationErrors.Count - 1];
                this.statusbar.DisplayErrorIcon();
                this.statusbar.DisplayMessage(first.ErrorContent?.ToString() ?? string.Empty);
            }
        }
    }
}
