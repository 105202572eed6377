// Stand-in for LiveCharts.Wpf (assembly LiveCharts.Wpf): a plain line chart with only the members awm's XAML and code
// use. Each line series is drawn as a polyline over the chart's width, scaled between the first Y axis' MinValue and
// MaxValue (or the values' own range when these are not set); a NaN value breaks the line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public class LineSeries : ISeriesView
    {
        public string Title { get; set; }
        public IChartValues Values { get; set; }
    }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(
            "Labels", typeof(IList<string>), typeof(Axis));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(Axis));
        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(
            "LabelFormatter", typeof(Func<double, string>), typeof(Axis));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue", typeof(double), typeof(Axis), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsParentArrange));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue", typeof(double), typeof(Axis), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public IList<string> Labels
        {
            get { return (IList<string>)GetValue(LabelsProperty); }
            set { SetValue(LabelsProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Func<double, string> LabelFormatter
        {
            get { return (Func<double, string>)GetValue(LabelFormatterProperty); }
            set { SetValue(LabelFormatterProperty, value); }
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
    }

    public class AxesCollection : ObservableCollection<Axis>
    {
    }

    public class CartesianChart : FrameworkElement
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            "Series", typeof(SeriesCollection), typeof(CartesianChart), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty LegendLocationProperty = DependencyProperty.Register(
            "LegendLocation", typeof(LegendLocation), typeof(CartesianChart), new FrameworkPropertyMetadata(LegendLocation.None));

        private readonly List<object> logicalChildren = new List<object>();

        public CartesianChart()
        {
            AxisX = new AxesCollection();
            AxisY = new AxesCollection();
            AxisX.CollectionChanged += Axes_CollectionChanged;
            AxisY.CollectionChanged += Axes_CollectionChanged;
        }

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public LegendLocation LegendLocation
        {
            get { return (LegendLocation)GetValue(LegendLocationProperty); }
            set { SetValue(LegendLocationProperty, value); }
        }

        public AxesCollection AxisX { get; }
        public AxesCollection AxisY { get; }

        protected override IEnumerator LogicalChildren
        {
            get { return logicalChildren.GetEnumerator(); }
        }

        /// <summary>The axes join the chart's logical tree, so their bindings see the chart's DataContext.</summary>
        private void Axes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (Axis axis in e.OldItems ?? new Axis[0])
            {
                RemoveLogicalChild(axis);
                logicalChildren.Remove(axis);
            }
            foreach (Axis axis in e.NewItems ?? new Axis[0])
            {
                AddLogicalChild(axis);
                logicalChildren.Add(axis);
            }
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            drawingContext.DrawRectangle(Brushes.Transparent, new Pen(Brushes.LightGray, 1), new Rect(0, 0, ActualWidth, ActualHeight));
            if (Series == null || ActualWidth <= 0 || ActualHeight <= 0)
                return;

            var series = Series.Where(s => s.Values != null)
                .Select(s => s.Values.Cast<object>().Select(v => Convert.ToDouble(v)).ToList())
                .ToList();
            var all = series.SelectMany(v => v).Where(v => !double.IsNaN(v)).ToList();
            if (all.Count == 0)
                return;

            var axis = AxisY.FirstOrDefault();
            var min = axis != null && !double.IsNaN(axis.MinValue) ? axis.MinValue : all.Min();
            var max = axis != null && !double.IsNaN(axis.MaxValue) ? axis.MaxValue : all.Max();
            if (max <= min)
                max = min + 1;

            var pen = new Pen(Brushes.SteelBlue, 2);
            foreach (var values in series)
            {
                var step = values.Count > 1 ? ActualWidth / (values.Count - 1) : 0;
                Point? last = null;
                for (var i = 0; i < values.Count; i++)
                {
                    if (double.IsNaN(values[i]))
                    {
                        last = null;
                        continue;
                    }
                    var point = new Point(i * step, ActualHeight - (values[i] - min) / (max - min) * ActualHeight);
                    if (last.HasValue)
                        drawingContext.DrawLine(pen, last.Value, point);
                    last = point;
                }
            }
        }
    }
}
