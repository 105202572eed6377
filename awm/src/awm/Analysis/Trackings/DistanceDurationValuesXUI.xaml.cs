using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Analysis.Trackings
{
    /// <summary>
    /// Shows the phases of a <see cref="DistanceDurationValues"/> (distances or durations) as bars,
    /// each in proportion to the total.
    /// </summary>
    public partial class DistanceDurationValuesXUI : UserControl
    {
        private DistanceDurationValues values;

        public DistanceDurationValuesXUI()
        {
            InitializeComponent();
        }

        public DistanceDurationValues Values
        {
            get { return values; }
            set
            {
                if (values != null)
                    values.PropertyChanged -= Values_PropertyChanged;
                values = value;
                if (values != null)
                    values.PropertyChanged += Values_PropertyChanged;
                UpdatePhases();
            }
        }

        private void Values_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.Invoke(UpdatePhases);
        }

        private void UpdatePhases()
        {
            if (values == null)
            {
                listPhases.ItemsSource = null;
                return;
            }

            var phases = new[]
            {
                new { Name = "Anfahrt", Value = values.Approach },
                new { Name = "Sammlung", Value = values.Collection },
                new { Name = "Verbindung", Value = values.Connection },
                new { Name = "Entleerfahrt", Value = values.DumpDriving },
                new { Name = "Entleeren", Value = values.Dump },
                new { Name = "Rückfahrt", Value = values.Return },
                new { Name = "Pause", Value = values.Break },
                new { Name = "Gesamt", Value = values.Total },
            };
            double total = values.Total;
            listPhases.ItemsSource = phases.Select(p => new
            {
                p.Name,
                Share = total > 0 ? p.Value / total : 0,
                ValueText = p.Value.ToGermanString(2)
            }).ToList();
        }
    }
}
