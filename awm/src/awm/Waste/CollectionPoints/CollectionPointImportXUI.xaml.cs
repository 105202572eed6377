/*
 * Imports collection points and their bins from a CSV or Excel file, shows them in a list and on
 * the map, and lets the user tick, geocode and save them. Double-clicking the filename box picks
 * the file, and for .xlsx a sheet whose number is kept in sheetIndex. The execute button has the
 * serializer read the file and binds its ImportedPoints to the list and the map layer. The
 * serializer's Aborted and Finished events re-enable the controls that the import disabled. Saving
 * persists the ticked points; closing the window detaches any bins still held as unsaved imports.
 */
using zalnetec.awm.Gis;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Waste.CollectionPoints
{
    /// <summary>
    /// Interaction logic for CollectionPointImportXUI.xaml
    /// </summary>
    public partial class CollectionPointImportXUI : Window
    {
        private readonly zalnetec.awm.Maps.IMapHost mapHost;
        /// <summary>
        /// Created once per window and shared by execute, save and closing; its ImportedBins list
        /// is what Window_Closing undoes and what buttonSave_MouseDown clears after saving.
        /// </summary>
        private readonly CollectionPointSerializer serializer;
        /// <summary>
        /// Starts empty and, after each successful read, refers to the serializer's ImportedPoints
        /// list, which is bound to listCollectionPoints.
        /// </summary>
        private List<CollectionPoint> importedPoints = new List<CollectionPoint>();
        /// <summary>
        /// Stays -1 until an Excel sheet is chosen, then holds the chooser's index plus one; it is
        /// passed unchanged to both read methods.
        /// </summary>
        private int sheetIndex = -1;

        public CollectionPointImportXUI(zalnetec.awm.Maps.IMapHost mapHost)
        {
            InitializeComponent();
            this.mapHost = mapHost;
            serializer = new CollectionPointSerializer(Impl.Instance.Resources);
            // The handlers are attached before any read starts, so that a finished or aborted
            // import can re-enable the controls disabled in buttonExecute_MouseDown.
            serializer.Aborted += importer_Aborted;
            serializer.Finished += importer_Finished;

            cmbVatDepot.ItemsSource = Impl.Instance.Resources.GetAllWithNull<zalnetec.awm.Waste.CollectionVatDepots.CollectionVatDepot>();

            collectionPointUI.Initialize();

            // The status bar shows the serializer's progress by default; the geocoding handlers
            // swap it out for the duration of a geocoding run.
            statusbar.VerboseImplementation = serializer;
        }

        /// <summary>
        /// Ticks every imported point; only points with IsActive set are saved by
        /// buttonSave_MouseDown.
        /// </summary>
        private void buttonSelectAll_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                foreach (CollectionPoint collectionPoint in importedPoints)
                    collectionPoint.IsActive = true;
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
        }

        private void buttonSelectNone_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                foreach (CollectionPoint collectionPoint in importedPoints)
                    collectionPoint.IsActive = false;
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
        }

        private void buttonExecute_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Builds the key used to match bins to collection points in the new import: address
            // parts joined with a separator, so "Main 1" + "2" and "Main 12" + "" give different
            // keys.
            string MatchFunction(CollectionPoint cp)
            {
                return string.Join("\u001F", cp.Address.Street, cp.Address.Housenumber, cp.Address.Topnumber, cp.Address.Zipcode, cp.Address.City);
            }
            try
            {
                // The list is detached first so it shows no points from an earlier run while the
                // read is under way.
                listCollectionPoints.ItemsSource = null;
                txtNrOfImportedCollectionPointsAndVats.Content = "";
                serializer.ImportedPoints.Clear();
                
                // Controls are re-enabled by the serializer's Finished or Aborted handlers, or by
                // the catch block below.
                SetEnabled(false);

                // A null (indeterminate) checkbox state counts as unchecked and selects the older
                // Read path.
                if (cbUseNewImport.IsChecked ?? false)
                    serializer.ReadBinsAndPoints(txtFilename.Text, MatchFunction, sheetIndex);
                else
                    serializer.Read(txtFilename.Text, sheetIndex);

                // If a read throws, this line is skipped and importedPoints keeps whatever list it
                // held before.
                importedPoints = serializer.ImportedPoints;
                listCollectionPoints.ItemsSource = importedPoints;

                txtNrOfImportedCollectionPointsAndVats.Content = string.Format("{0} Sammelstellen mit {1} Behältern eingelesen bzw. ergänzt", serializer.ImportedPoints.Count, serializer.ImportedBins.Count);
            }
            catch (Exception ex)
            {
                // The error path re-enables the controls itself rather than leaving that to the
                // serializer's events.
                ExceptionXUI.Show("Fehler beim Importieren der Sammelstellen", ex);
                SetEnabled(true);
            }
            finally
            {
                // Runs on success and failure alike, so the map layer always receives the current
                // importedPoints list, and the highlight is rebuilt for whatever is selected.
                Impl.Instance.RenderingService.UpdateLayerItems(importedPoints, true);
                UpdateHighlighting();
            }
        }

        private void importer_Aborted(object sender, Exception data)
        {
            try
            {
                SetEnabled(true);
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
        }

        private void importer_Finished(object sender, string e)
        {
            try
            {
                SetEnabled(true);
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
        }

        /// <summary>
        /// Wraps the changes in Dispatcher.Invoke, so callers on a thread other than the UI thread,
        /// such as the serializer's event handlers or the wait callback, can use it.
        /// </summary>
        private void SetEnabled(bool enabled)
        {
            Dispatcher.Invoke(() =>
            {
                toolbar.IsEnabled = enabled;
                txtFilename.IsEnabled = enabled;
                cmbVatDepot.IsEnabled = enabled;
                listCollectionPoints.IsEnabled = enabled;
            });
        }

        private void listCollectionPoints_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only the single SelectedItem goes to the detail editor; null clears the editor.
                if (listCollectionPoints.SelectedItem != null)
                {
                    collectionPointUI.SelectedObject = (CollectionPoint)listCollectionPoints.SelectedItem;
                }
                else
                {
                    collectionPointUI.SelectedObject = null;
                }
                UpdateHighlighting();
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // Highlights are registered with this window as owner, so only this window's
                // highlights are removed.
                Impl.Instance.RenderingService.ClearHighlightedPoints(this);
                collectionPointUI.Dispose();
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Undoes the attachment of bins that were read but not saved: each one is removed
                // from its point's Vats and its Movements are cleared. After a save, ImportedBins
                // is empty and nothing is undone.
                foreach (zalnetec.awm.Waste.CollectionVats.CollectionVat collectionVat in serializer.ImportedBins)
                {
                    collectionVat.CollectionPoint.Vats.Remove(collectionVat);
                    collectionVat.Movements.Clear();
                }
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
        }

        private void buttonSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // At least one point must be ticked. Only the ticked points are passed to SaveMany.
                if (importedPoints.Count(p => p.IsActive) == 0)
                {
                    MessageBox.Show("Sie müssen mindestens eine Sammelstelle auswählen!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // Clearing the selection runs listCollectionPoints_SelectionChanged, which empties
                // the editor and removes the highlight before saving.
                listCollectionPoints.SelectedItem = null;
                waitXUI.DoWait("Sammelstellen werden gespeichert...", () =>
                {
                    SetEnabled(false);
                    statusbar.DisplayMessage("Sammelstellen werden gespeichert", false);
                    // Point types are saved before the points, as the distinct non-null types of
                    // all imported points, including points that are not ticked.
                    Impl.Instance.Resources.SaveMany<CollectionPointType>(importedPoints.Where(cp => cp.Type != null).Select(cp => cp.Type).Distinct().ToList());
                    Impl.Instance.Resources.SaveMany(importedPoints.Where(p => p.IsActive).ToList());
                    // Emptying ImportedBins here keeps Window_Closing from detaching bins that
                    // have now been saved.
                    serializer.ImportedBins.Clear();
                    statusbar.DisplayProgress(100);

                    statusbar.DisplayMessage("Die Sammelstellen wurden gespeichert", false);
                    SetEnabled(true);
                });

            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Sammelstellen", ex);
                SetEnabled(true);
            }
        }

        private void buttonShowOptimal_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Zooming needs at least one point to build a bounding box; with an empty list the
                // call is skipped.
                if(importedPoints != null && importedPoints.Count > 0)
                    mapHost.BestViewForBounds(importedPoints.GetBoundingBox());
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        private void txtFilename_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog()
                {
                    Filter = "CSV-Datei (*.csv)|*.csv|Excel-Datei (*.xlsx)|*.xlsx",
                    Multiselect = false
                };
                if (ofd.ShowDialog() == true)
                {
                    // The extension is lowercased before comparison, so "Data.XLSX" is also
                    // treated as Excel.
                    if (System.IO.Path.GetExtension(ofd.FileName).ToLower().Equals(".xlsx"))
                    {
                        var sheets = Zalnetec.Library.Serialization.ExcelHelper.GetSheets(ofd.FileName);
                        // When GetSheets returns null, the file is still accepted without a sheet
                        // choice, and sheetIndex keeps its previous value.
                        if(sheets != null)
                        {
                            Visuals.ExcelSheetChooserXUI excelSheetChooserXui = new Visuals.ExcelSheetChooserXUI(ofd.FileName, sheets, false, "Wählen Sie das Arbeitsbaltt aus der Daten importiert werden sollen!");
                            if (excelSheetChooserXui.ShowDialog() == true)
                            {
                                // Converts the chooser's index to the value handed to the
                                // serializer; for example, a selected item with Index 0 gives
                                // sheetIndex 1.
                                sheetIndex = excelSheetChooserXui.SelectedItem.Index + 1;
                            }
                            else return;
                        }
                    }
                    
                    // Reached only if a file was picked and, for Excel files, the sheet chooser
                    // was not cancelled; the returned list binding is cleared until the next
                    // import.
                    txtFilename.Text = ofd.FileName;
                    listCollectionPoints.ItemsSource = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Laden der Datei", ex);
            }
        }

        /// <summary>
        /// Clears this window's highlights, then marks only the currently selected point in red;
        /// with no selection, nothing stays highlighted.
        /// </summary>
        private void UpdateHighlighting()
        {
            Impl.Instance.RenderingService.ClearHighlightedPoints(this);
            CollectionPoint collectionPoint = listCollectionPoints.SelectedItem as CollectionPoint;
            if(collectionPoint != null)
                Impl.Instance.RenderingService.AddOrUpdateHighlightedPoints(this, new[] { collectionPoint }, color: System.Drawing.Color.Red);
        }

        /// <summary>
        /// Checks the configured vat volumes when the window opens; an empty result only triggers
        /// an information message and does not stop the import.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var sizes = Impl.Instance.Database.GetVatVolumes();

            if(!sizes.Any())
            {
                MessageBox.Show("Sie haben derzeit keine Behältergrößen in den Einstellungen hinterlegt, die beim Importieren unterstützt werden sollen.\r\nSie können die unterstützten Behältergrößen unter Einstellungen / Behälter anpassen.", "Einstellungen prüfen", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void buttonGeocodingMenu_MouseDown(object sender, MouseButtonEventArgs e)
        {
            geocodingContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Builds an AddressGeoCoder with direction Adressberechnung for all selected points,
        /// asking first whether UpdateName should be set. The coder runs on its own thread and
        /// reports to the status bar.
        /// </summary>
        private void menuItemReverseGeocoding_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listCollectionPoints.SelectedItems.Count == 0)
                {
                    // Thrown and caught below, so the message appears through ExceptionXUI.Show.
                    throw new UserErrorException("Sie müssen mindestens eine Sammelstelle auswählen!");
                }

                bool updateName = (MessageBox.Show("Wollen Sie den Namen der Sammelstelle anhand der Adressdaten aktualisieren lassen?", "Name aktualisieren", MessageBoxButton.YesNo) == MessageBoxResult.Yes);


                var implementation = new zalnetec.awm.Gis.Geocoding.AddressGeoCoder()
                {
                    Direction = zalnetec.awm.Gis.Geocoding.GeoCodingDirection.Adressberechnung,
                    UpdateName = updateName
                };
                foreach (CollectionPoint collectionPoint in listCollectionPoints.SelectedItems)
                {
                    implementation.Items.Add(collectionPoint);
                }
                // When the coder finishes, the status bar is detached from it; it is not switched
                // back to the serializer.
                implementation.Finished += (s, mess) => { statusbar.VerboseImplementation = null; };
                statusbar.VerboseImplementation = implementation;

                implementation.ExecuteAsThread();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auflösen der Adressdaten", ex);
            }
        }

        /// <summary>
        /// Same as the reverse handler but with direction Positionsberechnung,
        /// OnlyProcessEmptyItems set to false, and no question about the name.
        /// </summary>
        private void menuItemGeocoding_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listCollectionPoints.SelectedItems.Count == 0)
                {
                    throw new UserErrorException("Sie müssen mindestens eine Sammelstelle auswählen!");
                }

                var implementation = new zalnetec.awm.Gis.Geocoding.AddressGeoCoder()
                {
                    Direction = zalnetec.awm.Gis.Geocoding.GeoCodingDirection.Positionsberechnung,
                    OnlyProcessEmptyItems = false
                };
                foreach (CollectionPoint collectionPoint in listCollectionPoints.SelectedItems)
                {
                    implementation.Items.Add(collectionPoint);
                }
                implementation.Finished += (s, mess) => { statusbar.VerboseImplementation = null; };
                statusbar.VerboseImplementation = implementation;

                implementation.ExecuteAsThread();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auflösen der Adressdaten", ex);
            }
        }

        private void menuItemUpdateRemoteCoordinates_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each selected point is sent to the server one at a time, and the call blocks the
                // UI thread. failedCount counts the points whose save returned false.
                ZalnetecGeoCodingService zalnetecGeocoding = new ZalnetecGeoCodingService(100d);
                int failedCount = 0;
                // Uses SelectedItems, so every selected point is processed, not just the one shown
                // in the editor.
                foreach (CollectionPoint collectionPoint in listCollectionPoints.SelectedItems)
                {
                    if (!zalnetecGeocoding.SaveGeocodedAddress(collectionPoint.Address, collectionPoint.Position))
                        failedCount++;
                }

                // With nothing selected failedCount stays 0 and the success message is shown anyway.
                if (failedCount > 0)
                {
                    MessageBox.Show(string.Format("{0} Adressen konnten nicht aktualisiert werden. Beachten Sie, dass Adressen mit ungültigen Positionen nicht verarbeitet werden können!", failedCount), "Probleme", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Alle Adressen wurden auf dem Server aktualisiert", "Aktualisierung erfolgreich");
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktualisieren der Addresskoordinaten auf dem Server", ex);
            }
        }
    }
}
