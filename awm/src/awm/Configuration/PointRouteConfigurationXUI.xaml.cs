/*
 * Lets the user edit the point-route section of the shared PrisatraLibraryConfiguration singleton,
 * which is set as DataContext for the XAML bindings. A list shows the section's per-type render
 * entries, and a combo box picks the turn calculation by its enum description. Each color label
 * opens a ColorChooser seeded with the current color and, on OK, stores only the chosen color's
 * Name. List edits are committed when a label loses focus or through CommitChanges, and the reset
 * button re-initializes the render entries.
 */
using ColorChooser = Zalnetec.Library.Visuals.ColorChooser;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Transport.RoadNetworks.Turns;
using zalnetec.awm.Visuals;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Interaction logic for PointRouteConfigurationXUI.xaml
    /// </summary>
    public partial class PointRouteConfigurationXUI : UserControl
    {
        public PointRouteConfigurationXUI()
        {
            InitializeComponent();

            // Bindings resolve against this section object itself, so two-way bindings write
            // straight into the shared configuration.
            this.DataContext = PrisatraLibraryConfiguration.Instance.PointRoutes;
            listRendering.ItemsSource = PrisatraLibraryConfiguration.Instance.PointRoutes.PointBaseTypeConfigurations;


            // The combo holds description strings, not enum values; the selection handler maps a
            // chosen string back with GetEnumValueForDescription.
            cmbTurnCalculation.ItemsSource = typeof(TurnTypeCalculation).GetDescriptions();

            // Must follow ItemsSource, since WPF only selects an item found in the list; the
            // stored enum value is turned into its description to match.
            cmbTurnCalculation.SelectedItem = PrisatraLibraryConfiguration.Instance.PointRoutes.PointRouteReleaseConfiguration.TurnCalculation.GetDescription();
        }

        private void labelLineColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ColorChooser.ColorChooser cc = new ColorChooser.ColorChooser();
            cc.Color = PrisatraLibraryConfiguration.Instance.PointRoutes.LineColor;

            // A Cancel or any other dialog result leaves the setting unchanged.
            if (WinFormsDialogHelper.ShowDialog(cc, this) == System.Windows.Forms.DialogResult.OK)
            {
                PrisatraLibraryConfiguration.Instance.PointRoutes.LineColorName = cc.Color.Name;
            }
        }


        private void labelColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Each row's label carries its render entry in Tag, so one handler serves all rows; a
            // Tag of another type yields null and the click does nothing.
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

        private void labelLineColorTailMode_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ColorChooser.ColorChooser cc = new ColorChooser.ColorChooser();
                cc.Color = PrisatraLibraryConfiguration.Instance.PointRoutes.LineColorTailMode;

                if (WinFormsDialogHelper.ShowDialog(cc, this) == System.Windows.Forms.DialogResult.OK)
                {
                    PrisatraLibraryConfiguration.Instance.PointRoutes.LineColorTailModeName = cc.Color.Name;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building or showing the dialog are reported here instead of
                // escaping the event handler.
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        private void Label_LostFocus(object sender, RoutedEventArgs e)
        {
            this.listRendering.CommitEdit();
        }

        internal void CommitChanges()
        {
            // Ends any pending edit in the list so a typed value reaches its render entry even if
            // no label lost focus.
            this.listRendering.CommitEdit();
        }

        private void buttonResetPointBaseRendering_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                PrisatraLibraryConfiguration.Instance.PointRoutes.InitializePointBaseRenderConfigurations();
                // Refresh redraws the rows so they show the re-initialized values.
                this.listRendering.Items.Refresh();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Zurücksetzen der Wegpunktdarstellung", ex);
            }
        }

        private void cmbTurnCalculation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection throws on ToString and is reported through ExceptionXUI rather
                // than leaving the handler.
                PrisatraLibraryConfiguration.Instance.PointRoutes.PointRouteReleaseConfiguration.TurnCalculation = (TurnTypeCalculation)typeof(TurnTypeCalculation).GetEnumValueForDescription(cmbTurnCalculation.SelectedItem.ToString());
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        private void labelVisitedPathColor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ColorChooser.ColorChooser cc = new ColorChooser.ColorChooser();
                cc.Color = PrisatraLibraryConfiguration.Instance.PointRoutes.VisitedPathColor;

                if (WinFormsDialogHelper.ShowDialog(cc, this) == System.Windows.Forms.DialogResult.OK)
                {
                    // Same pattern as the other colors: the name, not the color object, is written
                    // back.
                    PrisatraLibraryConfiguration.Instance.PointRoutes.VisitedPathColorName = cc.Color.Name;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }
    }
}
