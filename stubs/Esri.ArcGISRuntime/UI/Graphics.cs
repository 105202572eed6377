// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime.UI): graphics and graphics overlays. They hold the
// geometry, symbol and attributes they are given; no graphic is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Symbology;
using RuntimeCoreNet.GeneratedWrappers;

namespace Esri.ArcGISRuntime.UI
{
    public class Graphic : GeoElement, INotifyPropertyChanged
    {
        private Esri.ArcGISRuntime.Geometry.Geometry _geometry;
        private Symbol _symbol;
        private bool _isVisible = true;
        private bool _isSelected;
        private int _zIndex;

        public Graphic()
        {
        }

        public Graphic(Esri.ArcGISRuntime.Geometry.Geometry geometry)
        {
            _geometry = geometry;
        }

        public Graphic(Esri.ArcGISRuntime.Geometry.Geometry geometry, Symbol symbol) : this(geometry)
        {
            _symbol = symbol;
        }

        public Graphic(Esri.ArcGISRuntime.Geometry.Geometry geometry, IEnumerable<KeyValuePair<string, object>> attributes, Symbol symbol) : this(geometry, symbol)
        {
            foreach (var attribute in attributes ?? Enumerable.Empty<KeyValuePair<string, object>>())
                Attributes[attribute.Key] = attribute.Value;
        }

        public Graphic(Esri.ArcGISRuntime.Geometry.Geometry geometry, IEnumerable<KeyValuePair<string, object>> attributes) : this(geometry, attributes, null)
        {
        }

        public Esri.ArcGISRuntime.Geometry.Geometry Geometry
        {
            get => _geometry;
            set { _geometry = value; OnPropertyChanged(nameof(Geometry)); }
        }

        public Symbol Symbol
        {
            get => _symbol;
            set { _symbol = value; OnPropertyChanged(nameof(Symbol)); }
        }

        public IDictionary<string, object> Attributes { get; } = new Dictionary<string, object>();

        public bool IsVisible
        {
            get => _isVisible;
            set { _isVisible = value; OnPropertyChanged(nameof(IsVisible)); }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        public int ZIndex
        {
            get => _zIndex;
            set { _zIndex = value; OnPropertyChanged(nameof(ZIndex)); }
        }

        /// <summary>The overlay whose collection holds this graphic.</summary>
        public GraphicsOverlay GraphicsOverlay { get; internal set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>The graphics of one overlay; a graphic belongs to at most one overlay.</summary>
    public sealed class GraphicCollection : ObservableCollection<Graphic>
    {
        private readonly GraphicsOverlay _owner;

        internal GraphicCollection(GraphicsOverlay owner)
        {
            _owner = owner;
        }

        public void AddRange(IEnumerable<Graphic> graphics)
        {
            foreach (var graphic in graphics.ToList())
                Add(graphic);
        }

        public void RemoveRange(IEnumerable<Graphic> graphics)
        {
            foreach (var graphic in graphics.ToList())
                Remove(graphic);
        }

        protected override void InsertItem(int index, Graphic item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (item.GraphicsOverlay != null && item.GraphicsOverlay != _owner)
                throw new ArgumentException("The graphic already belongs to another graphics overlay.");
            item.GraphicsOverlay = _owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Graphic item)
        {
            this[index].GraphicsOverlay = null;
            item.GraphicsOverlay = _owner;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].GraphicsOverlay = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var graphic in this)
                graphic.GraphicsOverlay = null;
            base.ClearItems();
        }
    }

    public class GraphicsOverlay : INotifyPropertyChanged
    {
        private bool _isVisible = true;

        public GraphicsOverlay()
        {
            Graphics = new GraphicCollection(this);
        }

        public string Id { get; set; } = string.Empty;

        public GraphicCollection Graphics { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set { _isVisible = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible))); }
        }

        public Renderer Renderer { get; set; }

        public bool LabelsEnabled { get; set; }

        public IList<Esri.ArcGISRuntime.Mapping.Labeling.LabelDefinition> LabelDefinitions { get; } = new ObservableCollection<Esri.ArcGISRuntime.Mapping.Labeling.LabelDefinition>();

        public event PropertyChangedEventHandler PropertyChanged;

        internal GraphicsOverlay CoreGraphicsOverlay => this;

        internal static GraphicsOverlay CreateFromCore(GraphicsOverlay coreOverlay) => coreOverlay;
    }

    public class GraphicsOverlayCollection : ObservableCollection<GraphicsOverlay>
    {
        internal GraphicsOverlayCollection CoreReference => this;

        internal static GraphicsOverlayCollection CreateFromCore(GraphicsOverlayCollection coreCollection, SynchronizationContext context) => coreCollection;
    }

    public sealed class IdentifyGraphicsOverlayResult
    {
        internal IdentifyGraphicsOverlayResult(GraphicsOverlay graphicsOverlay, IEnumerable<Graphic> graphics)
        {
            GraphicsOverlay = graphicsOverlay;
            Graphics = graphics.ToList();
        }

        public GraphicsOverlay GraphicsOverlay { get; }

        public IReadOnlyList<Graphic> Graphics { get; }

        public Exception Error => null;

        internal static IdentifyGraphicsOverlayResult CreateFromCore(CoreIdentifyGraphicsOverlayResult coreResult) => coreResult?.Result;
    }

    internal sealed class IdentifyGraphicsOverlayResultList : ReadOnlyCollection<IdentifyGraphicsOverlayResult>
    {
        internal IdentifyGraphicsOverlayResultList(CoreArray coreArray)
            : base(coreArray.Items.OfType<CoreIdentifyGraphicsOverlayResult>().Select(r => r.Result).ToList())
        {
        }
    }
}

namespace Esri.ArcGISRuntime.Data
{
    /// <summary>A feature or graphic: geometry with attributes.</summary>
    public interface GeoElement
    {
        Esri.ArcGISRuntime.Geometry.Geometry Geometry { get; set; }
        IDictionary<string, object> Attributes { get; }
    }

    public class Feature : GeoElement
    {
        internal Feature(FeatureTable featureTable)
        {
            FeatureTable = featureTable;
        }

        public Esri.ArcGISRuntime.Geometry.Geometry Geometry { get; set; }

        public IDictionary<string, object> Attributes { get; } = new Dictionary<string, object>();

        public FeatureTable FeatureTable { get; }
    }

    public abstract class FeatureTable
    {
        public Esri.ArcGISRuntime.Mapping.FeatureLayer FeatureLayer { get; internal set; }
    }
}

namespace Esri.ArcGISRuntime.Mapping
{
    public class FeatureLayer : Layer
    {
        public Renderer Renderer { get; set; }
    }
}
