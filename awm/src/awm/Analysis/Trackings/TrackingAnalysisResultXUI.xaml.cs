/*
 * Code-behind for a view of one tracking analysis result. Assigning SelectedObject makes the
 * result the data context for the XAML bindings. It then rebuilds the duration and distance charts
 * and the table of breaks in code.
 */
using System.Windows;
using System.Windows.Controls;
using zalnetec.awm.Analysis.Trackings;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings.Markers;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Configuration;
using Zalnetec.Library.Serialization;
using zalnetec.awm.Protocols.PrisatraExcel;
using System.Linq;
using zalnetec.awm.Transport.Trackings;
using Zalnetec.Library.Visuals;

namespace zalnetec.awm.Analysis.Trackings
{
    /// <summary>
    /// Interaction logic for TrackingAnalysisResultXUI.xaml
    /// </summary>
    public partial class TrackingAnalysisResultXUI : UserControl
    {
        TrackingAnalysisResult selectedObject;

        public TrackingAnalysisResultXUI()
        {
            InitializeComponent();

            // Fills the status combo box with the descriptions of the EditState values.
            cmbStatus.ItemsSource = EnumExtensions.GetDescriptions(typeof(EditState));
        }

        private void UpdateCharts()
        {
            // With no result set, the charts and break rows keep whatever they last showed.
            if (selectedObject != null)
            {
                durationChart.Values = selectedObject.Durations;
                distanceChart.Values = selectedObject.Distances;

                layoutBreaks.Children.Clear();
                
                foreach (var breakItem in selectedObject.Breaks)
                {
                    // The display number is the break's position in the list plus one; it also
                    // picks the grid row, so break 1 goes to row 0.
                    int number = selectedObject.Breaks.IndexOf(breakItem) + 1;

                    layoutBreaks.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(27, GridUnitType.Pixel)});
                    Label start = new Label();
                    start.Content = number.ToString() + ". Pause " + breakItem.Start.ToString("HH:mm");
                    start.HorizontalContentAlignment = HorizontalAlignment.Left;
                    start.SetValue(Grid.RowProperty, number - 1);
                    start.SetValue(Grid.ColumnProperty, 0);

                    Label location = new Label();
                    location.Content = breakItem.Location?.Name;
                    location.HorizontalContentAlignment = HorizontalAlignment.Left;
                    location.SetValue(Grid.RowProperty, number - 1);
                    location.SetValue(Grid.ColumnProperty, 1);

                    Label duration = new Label();
                    duration.Content = breakItem.Duration.TotalHours.ToGermanString(2) + " h";
                    duration.HorizontalContentAlignment = HorizontalAlignment.Left;
                    duration.SetValue(Grid.RowProperty, number - 1);
                    duration.SetValue(Grid.ColumnProperty, 2);

                    layoutBreaks.Children.Add(start);
                    layoutBreaks.Children.Add(location);
                    layoutBreaks.Children.Add(duration);
                }

                // Sizes the report row holding the break table to 27 pixels per break, matching
                // the row height used above; 3 breaks give 81 pixels.
                layoutReport.RowDefinitions[1].Height = new GridLength(27 * selectedObject.Breaks.Count);

            }
        }

        public TrackingAnalysisResult SelectedObject
        {
            get 
            { 
                return selectedObject; 
            }
            set
            {
                selectedObject = value;
                // The data context is set before the charts are rebuilt, so the bound fields and
                // the code-built parts show the same result.
                this.DataContext = selectedObject;
                UpdateCharts();
            }
        }

    }
}
