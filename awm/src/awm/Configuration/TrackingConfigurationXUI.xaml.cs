/*
 * Edits the tracking section of the shared PrisatraLibraryConfiguration singleton, which is the
 * DataContext for the XAML bindings. A list shows the section's per-type render entries, and each
 * color label opens a ColorChooser whose OK result is stored as a color name. A UAC check decides
 * whether the show-timestamps field can be changed. List edits are committed when a label loses
 * focus or through CommitChanges, and the reset button rebuilds the render entries.
 */
using ColorChooser = Zalnetec.Library.Visuals.ColorChooser;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Visuals;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Interaction logic for TrackingConfigurationXUI.xaml
    /// </summary>
    public partial class TrackingConfigurationXUI : UserControl
    {
        public TrackingConfigurationXUI()
        {
            InitializeComponent();

            this.DataContext = PrisatraLibraryConfiguration.Instance.Trackings;
            listRendering.ItemsSource = PrisatraLibraryConfiguration.Instance.Trackings.PointBaseTypeConfigurations;


            // The field becomes read-only when the permission "Trackings.ConfigureShowTimestamps"
            // is not granted; the check runs only once, at construction.
            UacVisualHelper.SetReadOnly(txtShowTimestamps, !Impl.Instance.IsUacAllowed("Trackings.ConfigureShowTimestamps"));

        }

        private void labelColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The clicked label's Tag holds its row's render entry; any other Tag leaves pbrc null
            // and the click is ignored.
            PointBaseRenderConfiguration pbrc = (sender as FrameworkElement).Tag as PointBaseRenderConfiguration;

            if (pbrc != null)
            {
                ColorChooser.ColorChooser cc = new ColorChooser.ColorChooser();
                cc.Color = pbrc.Color;

                if (WinFormsDialogHelper.ShowDialog(cc, this) == System.Windows.Forms.DialogResult.OK)
                {
                    pbrc.ColorName = cc.Color.Name;
                }
            }
        }

        private void labelLineColor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ColorChooser.ColorChooser cc = new ColorChooser.ColorChooser();
            cc.Color = PrisatraLibraryConfiguration.Instance.Trackings.LineColor;

            if (WinFormsDialogHelper.ShowDialog(cc, this) == System.Windows.Forms.DialogResult.OK)
            {
                PrisatraLibraryConfiguration.Instance.Trackings.LineColorName = cc.Color.Name;
            }
        }
        private void Label_LostFocus(object sender, RoutedEventArgs e)
        {
            // Committing on focus loss pushes an edited cell into its render entry as soon as the
            // user moves on.
            this.listRendering.CommitEdit();
        }

        internal void CommitChanges()
        {
            this.listRendering.CommitEdit();
        }

        private void buttonResetPointBaseRendering_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                PrisatraLibraryConfiguration.Instance.Trackings.InitializePointBaseRenderConfigurations();
                // Refresh redraws the rows so they show the re-initialized values; errors from
                // either step are shown through ExceptionXUI.
                this.listRendering.Items.Refresh();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Zurücksetzen der Wegpunktdarstellung", ex);
            }
        }

        private void labelLineColorTailMode_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ColorChooser.ColorChooser cc = new ColorChooser.ColorChooser();
                cc.Color = PrisatraLibraryConfiguration.Instance.Trackings.LineColorTailMode;

                if (WinFormsDialogHelper.ShowDialog(cc, this) == System.Windows.Forms.DialogResult.OK)
                {
                    // Stores the tail-mode color by name; exceptions are reported instead of
                    // leaving the event handler.
                    PrisatraLibraryConfiguration.Instance.Trackings.LineColorTailModeName = cc.Color.Name;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

    }
}
