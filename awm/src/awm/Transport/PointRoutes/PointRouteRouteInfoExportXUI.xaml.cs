/*
 * Exports a route-info PDF for one point route. The constructor only stores the route and map
 * host. Double-clicking the file name box fills in a target path through a save dialog. Execute
 * checks both inputs, captures the current map view as a bitmap, passes it with the route to a
 * screenshot factory, saves it as a temporary PNG and hands that image path to the PDF factory,
 * then offers to open the result.
 */
using Esri.ArcGISRuntime.UI;
using zalnetec.awm.Maps;
using Zalnetec.Library.Extensions;
using System;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Bietet Funktionen an, um von einer Punktroute eine Routeninfo-Aufstellung zu exportieren.
    /// </summary>
    public partial class PointRouteRouteInfoExportXUI : Window
    {
        private PointRoute route = null;
        private IMapHost mapHost = null;

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse PointRouteRouteInfoExportXUI.
        /// </summary>
        /// <param name="route">Zu exportierende Route.</param>
        /// <param name="map">MapHost.</param>
        public PointRouteRouteInfoExportXUI(PointRoute route, IMapHost map)
        {
            this.InitializeComponent();

            this.route = route;
            this.mapHost = map;
        }

        /// <summary>
        /// Reagiert auf den Klick auf die Schaltfläche "Anwenden".
        /// </summary>
        private async void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // As an async void handler it has no caller to receive exceptions, so this catch
            // reports every failure from the map export, file writes or PDF creation, and the
            // window then stays open.
            try
            {
                // Validiere Eingaben.
                if (route == null)
                {
                    MessageBox.Show("Es wurde keine Route zum Nachfahren für den Export festgelegt. Öffnen Sie diesen Dialog " +
                        "erneut und starten Sie den Export noch einmal!",
                      "Keine Route zum Nachfahren ausgewählt", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Whitespace-only text counts as no path, so the export never starts without one.
                if (String.IsNullOrWhiteSpace(this.txtFilename.Text))
                {
                    MessageBox.Show("Der Speicherort für den Export wurde nicht festgelegt. Wählen Sie einen Speicherort aus "+
                        "und starten Sie den Export erneut!",
                      "Speicherort nicht festgelegt", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Erzeuge einen Screenshot für die Route.
                var imageSource = await (await ((Esri.ArcGISRuntime.UI.Controls.GeoView)this.mapHost.MapView).ExportImageAsync()).ToImageSourceAsync();
                // The map view is cast to the ArcGIS GeoView so its visible content can be
                // exported. The map host converts that image to a bitmap, and the same bitmap
                // object is passed to the screenshot factory and then saved, so anything the
                // factory does to it ends up in the file.
                Bitmap screenshot = this.mapHost.GetBitmap(imageSource as System.Windows.Media.Imaging.BitmapSource);
                ScreenshotFactory screenshotFactory = new ScreenshotFactory();
                screenshotFactory.CreatePointRouteScreenshot(this.route, this.mapHost, screenshot);

                // Persistiere den Screenshot.
                string tempPath = Path.GetTempFileName() + ".png";
                // GetTempFileName creates a unique empty file and returns its path. Appending
                // ".png" gives a separate path next to it, and that is where the image is written.
                screenshot.Save(tempPath);

                // Exportiere die Route als Routeninfo.
                string filePath = this.txtFilename.Text;
                Serialization.PdfPointRouteFactory pdfFactory = new Serialization.PdfPointRouteFactory();
                // An indeterminate checkbox is read as false.
                pdfFactory.WritePointRouteInfoDocument(filePath, this.route, tempPath, this.cbPreferCollectionPointPickupPointDescriptions.IsChecked.GetValueOrDefault());

                // Optional, öffne die exportierte PDF-Datei.
                if (File.Exists(filePath) && 
                    MessageBox.Show("Die Tourenmappe wurde erfolgreich unter '"+this.txtFilename.Text+"' abgelegt. Möchten Sie die Tourenmappe jetzt öffnen?", "Export fertiggestellt", 
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    Process.Start(filePath);

                // Schließe dieses Fenster.
                this.Close();
            }
            catch (Exception exc)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Exportieren der Tourenmappe", exc);
            }
        }

        /// <summary>
        /// Reagiert auf den Doppelklick auf die Textbox, die den Exportspeicherort angibt.
        /// </summary>
        private void txtFilename_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                // If no route was given, reading its name throws here and the catch below reports
                // it.
                sfd.FileName = this.route.Name.ToValidFilename("");
                sfd.Filter = "PDF-Dokument (.pdf)|*.pdf";
                sfd.DefaultExt = "pdf";
                sfd.AddExtension = true;

                // ShowDialog returns a nullable bool, and null is treated like cancel, so the text
                // box only changes when the user confirms.
                if (sfd.ShowDialog().GetValueOrDefault())
                {
                    this.txtFilename.Text = sfd.FileName;
                }
            }
            catch (Exception exc)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Festlegen des Speicherorts", exc);
            }
        }
    }
}
