/*
 * A WPF user control for the collection-vat settings: it binds to the collection-vat configuration
 * and shows the vat volumes from the database as a semicolon-joined list. Double-clicking that
 * text box opens a text-input dialog. When the dialog closes with a confirmed result, its text is
 * split on commas and semicolons and each trimmed piece must be an integer. The volumes are then
 * sorted, saved to the database and written back into the text box. A non-integer piece cancels
 * the close so the user can correct the text, and other failures are shown in an exception dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Zalnetec.Library.Visuals.Extensions;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Visuals;

namespace zalnetec.awm.Configuration
{
	/// <summary>
	/// Interaktionslogik für ColectionVatConfigurationXUI.xaml
	/// </summary>
	public partial class CollectionVatConfigurationXUI : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionVatConfigurationXUI"/> class.
        /// </summary>
        public CollectionVatConfigurationXUI()
        {
            InitializeComponent();
			DataContext = PrisatraLibraryConfiguration.Instance.CollectionVats;
			// The volumes are joined with ';', one of the separators the edit dialog accepts, so
			// the shown list can be edited and saved again unchanged.
			txtVatVolumes.Text = string.Join(";", Impl.Instance.Database.GetVatVolumes());
        }

		private void buttonEditVatVolumes_MouseUp(object sender, MouseButtonEventArgs e) {
			MessageBox.Show("Die unterstützten Behältergrößen dienen zum Filtern von Behältern in der Anwendung und müssen vom Benutzer vorgegeben werden. Diese Änderung betrifft alle Benutzeraccounts der Datenbank und wird direkt abgespeichert. Zum Ändern der Behältergrößen die Textbox rechts doppelklicken und die Behältergrößen mit Komma oder Strichpunkt getrennt eingeben. Die Änderung ist allerdings erst nach einem Neustart der Anwendung verfügbar!", "Änderung der Behältergrößen", MessageBoxButton.OK, MessageBoxImage.Information);
		}

		private void txtVatVolumes_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			try {
				var ui = new SimpleTextInputXUI("Behältergrößen", false);
				ui.Value = txtVatVolumes.Text;
				// Validation runs in Closing rather than after ShowDialog, so setting Cancel can
				// keep the dialog open on bad input.
				ui.Closing += (sender1, e1) => {
					try {
						// Any close that is not a confirmed OK (false or null) leaves the stored
						// volumes untouched.
						if(ui.DialogResult != true) {
							return;
						}
						// read values and check for validity
						string[] splits = ui.Value.Split(new char[] { ',', ';' }, StringSplitExtendedOptions.RemoveEmptyEntries);
						List<int> values = new List<int>();
						foreach(string split in splits) {
							var value = split.Trim();
							if(!string.IsNullOrEmpty(value)) {
								if(!value.IsInteger()) {
									// One bad piece aborts the whole save, e.g. "120;abc" stores
									// nothing and the dialog stays open.
									e1.Cancel = true;
									MessageBox.Show($"Der Wert '{value}' ist kein gültiges Behältervolumen!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
									return;
								}
								else {
									values.Add(value.ToInt());
								}
							}
						}

						// The list is sorted ascending and duplicates are kept, e.g. "240,
						// 120;1100" is stored and shown as "120;240;1100".
						values.Sort();

						// write values to database
						Impl.Instance.Database.SaveVatVolumes(values);
						txtVatVolumes.Text = string.Join(";", values);
					}
					catch(Exception ex) {
						ExceptionXUI.Show("Fehler beim Ändern der unterstützten Behältergrößen", ex);
					}
				};
				ui.ShowDialog();
			}
			catch(Exception ex) {
				// This catches failures while building or showing the dialog; failures inside the
				// Closing handler are handled by its own catch.
				ExceptionXUI.Show("Fehler beim Ändern der unterstützten Behältergrößen", ex);
			}
		}
	}
}
