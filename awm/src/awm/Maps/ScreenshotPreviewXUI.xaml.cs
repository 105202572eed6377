/*
 * Shows a preview window for a map screenshot where the user can adjust contrast and toggle an
 * address info box, and then save the result to a file or print it. The bitmap passed in is kept
 * as the source: every redraw clones it, applies contrast and optionally draws the info box on the
 * copy, so settings can be changed repeatedly without effects piling up. Saving and printing
 * rebuild the image the same way, then raise Finished with whether it was printed and close the
 * window.
 */
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Configuration;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zennetia.SyraLor;
using Rectangle = System.Drawing.Rectangle;

namespace zalnetec.awm.Maps
{
    /// <summary>
    /// Interaction logic for ScreenshotPreviewXUI.xaml
    /// </summary>
    public partial class ScreenshotPreviewXUI : Window
    {
        /// <summary>
        /// Source bitmap; the code here only clones it and never draws on it.
        /// </summary>
        private readonly Bitmap image;
        private readonly ScreenshotFactory factory = new ScreenshotFactory();
        private readonly LatLon position;
        private readonly AddressInformation address;
        private readonly string userInformation;
        private readonly string assemblyInformation;

        public ScreenshotPreviewXUI(Bitmap image, LatLon position, AddressInformation address, string userInformation, string assemblyInformation)
        {
            InitializeComponent();

            this.image = image;
            this.address = address;
            this.userInformation = userInformation;
            this.assemblyInformation = assemblyInformation;
            this.position = position;

            // Assigned after the fields, so if this value differs from the slider's current one,
            // the ValueChanged handler it triggers already has the image to render.
            sliderContrast.Value = PrisatraLibraryConfiguration.Instance.Maps.ScreenshotContrastDefaultValue;
        }

        private void UpdateImage()
        {
            var image = GetImage();
            if (image != null)
            {
                var converted = BitmapHelper.Convert(image);
                imageContainer.Source = converted;
                // The bitmap is disposed once BitmapHelper.Convert has produced the preview source
                // from it.
                image.Dispose();
            }
        }

        private Bitmap GetImage()
        {
            if (this.image != null)
            {
                var b = (Bitmap)this.image.Clone();
                var contrasted = BitmapHelper.Contrast(b, (int)sliderContrast.Value);
                // Contrast may return either the same bitmap or a new one; the clone is disposed
                // only in the second case, so the bitmap that is returned stays usable.
                if (!ReferenceEquals(contrasted, b))
                    b.Dispose();
                b = contrasted;

                // Have to add the infobox even if the image is going to be
                // printed, because it does not get fetched again.
                if (cbAddressBox.IsChecked.GetValueOrDefault())
                {
                    factory.DrawInfoBox(b, new Rectangle(0, 0, b.Width, b.Height), this.address, this.position, this.userInformation, this.assemblyInformation);
                }

                // The caller owns the returned bitmap; the result is null when no source image was
                // given.
                return b;
            }
            else
            {
                return null;
            }
        }

        #region Events

        public event DataEventHandler<bool> Finished;

        #endregion

        private void sliderContrast_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateImage();
        }

        private void cbAddressBox_Click(object sender, RoutedEventArgs e)
        {
            UpdateImage();
        }

        private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var dlg = new Microsoft.Win32.SaveFileDialog()
                {
                    Filter = "bmp-Datei (*.bmp)|*.bmp|png-Datei (*.png)|*.png|jpg-Datei (*.jpg)|*.jpg",
                    FilterIndex = 2,
                    FileName = "Screenshot.png",
                    AddExtension = true
                };

                // A cancelled dialog leaves the window open and raises nothing.
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    System.Drawing.Imaging.ImageFormat format = System.Drawing.Imaging.ImageFormat.Png;

                    // FilterIndex is 1-based and follows the filter order: 1 bmp, 2 png, 3 jpg;
                    // any other value keeps the png default.
                    switch (dlg.FilterIndex)
                    {
                        case 1:
                            format = System.Drawing.Imaging.ImageFormat.Bmp;
                            break;

                        case 2:
                            format = System.Drawing.Imaging.ImageFormat.Png;
                            break;

                        case 3:
                            format = System.Drawing.Imaging.ImageFormat.Jpeg;
                            break;
                    }

                    var image = GetImage();
                    image.Save(dlg.FileName, format);
                    // False marks the result as saved, not printed; OnFinished also closes the
                    // window.
                    OnFinished(false);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern des Screenshots", ex);
            }
        }

        private void buttonPrint_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var image = GetImage();
                factory.Print(image);
                // True tells Finished subscribers that the screenshot was printed.
                OnFinished(true);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Drucken des Screenshots", ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateImage();
        }

        protected void OnFinished(bool isPrinted)
        {
            // Subscribers run before Close, while the window is still open.
            if (Finished != null)
                Finished(this, isPrinted);

            this.Close();
        }
    }
}
