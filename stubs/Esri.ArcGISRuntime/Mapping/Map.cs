// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime.Mapping): maps, basemaps, layers and viewpoints.
// Layers hold their settings; no tiles or features are fetched or drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;
using RuntimeCoreNet.GeneratedWrappers;

namespace Esri.ArcGISRuntime.Mapping
{
    /// <summary>The built-in basemap styles (their documented numbers; 0-11 ArcGIS, 101-111 OpenStreetMap).</summary>
    public enum BasemapStyle
    {
        ArcGISImagery = 0,
        ArcGISImageryStandard = 1,
        ArcGISImageryLabels = 2,
        ArcGISLightGray = 3,
        ArcGISLightGrayBase = 4,
        ArcGISLightGrayLabels = 5,
        ArcGISDarkGray = 6,
        ArcGISDarkGrayBase = 7,
        ArcGISDarkGrayLabels = 8,
        ArcGISNavigation = 9,
        ArcGISNavigationNight = 10,
        ArcGISStreets = 11,
        OSMStandard = 101,
        OSMStandardRelief = 102,
        OSMStandardReliefBase = 103,
        OSMStreets = 104,
        OSMStreetsRelief = 105,
        OSMLightGray = 106,
        OSMLightGrayBase = 107,
        OSMLightGrayLabels = 108,
        OSMDarkGray = 109,
        OSMDarkGrayBase = 110,
        OSMDarkGrayLabels = 111,
    }

    /// <summary>Something that loads once; here loading only marks it loaded.</summary>
    public abstract class LoadableBase : ILoadable, INotifyPropertyChanged
    {
        public LoadStatus LoadStatus { get; private set; } = LoadStatus.NotLoaded;

        public Exception LoadError { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public Task LoadAsync()
        {
            if (LoadStatus != LoadStatus.Loaded)
            {
                LoadStatus = LoadStatus.Loaded;
                OnPropertyChanged(nameof(LoadStatus));
            }
            return Task.CompletedTask;
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public abstract class Layer : LoadableBase
    {
        private bool _isVisible = true;

        public string Id { get; set; } = Guid.NewGuid().ToString();

        public string Name { get; set; } = string.Empty;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>The spatial reference the layer's data comes in, when known.</summary>
        public virtual SpatialReference SpatialReference => null;

        internal CoreLayer CoreLayer { get; private set; } = new CoreLayer();

        /// <summary>A copy of the layer with its settings, standing in the view as a layer of its own.</summary>
        public Layer CloneWithNativeLayer()
        {
            var clone = (Layer)MemberwiseClone();
            clone.CoreLayer = new CoreLayer();
            clone.Id = Guid.NewGuid().ToString();
            return clone;
        }
    }

    public class LayerCollection : ObservableCollection<Layer>
    {
    }

    public class GroupLayer : Layer
    {
        public LayerCollection Layers { get; } = new LayerCollection();
    }

    public class Basemap : LoadableBase
    {
        public Basemap()
        {
        }

        public Basemap(BasemapStyle basemapStyle)
        {
            Style = basemapStyle;
        }

        public Basemap(Layer baseLayer)
        {
            BaseLayers.Add(baseLayer);
        }

        public Basemap(IEnumerable<Layer> baseLayers, IEnumerable<Layer> referenceLayers)
        {
            foreach (var layer in baseLayers ?? Enumerable.Empty<Layer>())
                BaseLayers.Add(layer);
            foreach (var layer in referenceLayers ?? Enumerable.Empty<Layer>())
                ReferenceLayers.Add(layer);
        }

        public string Name { get; set; } = string.Empty;

        internal BasemapStyle? Style { get; }

        public LayerCollection BaseLayers { get; } = new LayerCollection();

        public LayerCollection ReferenceLayers { get; } = new LayerCollection();

        /// <summary>The first base layer's spatial reference; the styled basemaps (and tiles of unknown kind) are Web Mercator.</summary>
        internal SpatialReference SpatialReference => BaseLayers.Select(l => l.SpatialReference).FirstOrDefault(sr => sr != null) ?? SpatialReference.Create(3857);
    }

    public class Map : LoadableBase
    {
        private Basemap _basemap;
        private readonly SpatialReference _spatialReference;

        public Map()
        {
        }

        public Map(SpatialReference spatialReference)
        {
            _spatialReference = spatialReference;
        }

        public Map(Basemap basemap)
        {
            _basemap = basemap;
        }

        public Map(BasemapStyle basemapStyle) : this(new Basemap(basemapStyle))
        {
        }

        public Basemap Basemap
        {
            get => _basemap;
            set
            {
                var before = SpatialReference;
                _basemap = value;
                OnPropertyChanged(nameof(Basemap));
                if (!Equals(before, SpatialReference))
                    SpatialReferenceChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public LayerCollection OperationalLayers { get; } = new LayerCollection();

        /// <summary>Base, operational and reference layers, group layers opened up.</summary>
        public IEnumerable<Layer> AllLayers
        {
            get
            {
                var top = (_basemap?.BaseLayers ?? Enumerable.Empty<Layer>()).Concat(OperationalLayers).Concat(_basemap?.ReferenceLayers ?? Enumerable.Empty<Layer>());
                return Flatten(top).ToList();
            }
        }

        private static IEnumerable<Layer> Flatten(IEnumerable<Layer> layers) =>
            layers.SelectMany(l => new[] { l }.Concat(l is GroupLayer g ? Flatten(g.Layers) : Enumerable.Empty<Layer>()));

        /// <summary>The spatial reference the map was made with, else its basemap's; none without either.</summary>
        public SpatialReference SpatialReference => _spatialReference ?? _basemap?.SpatialReference;

        internal event EventHandler SpatialReferenceChanged;

        internal Map CoreMap => this;
    }

    public enum ViewpointType
    {
        CenterAndScale = 0,
        BoundingGeometry = 1,
    }

    public class Viewpoint
    {
        public Viewpoint(MapPoint center, double scale) : this(center, scale, double.NaN) { }

        public Viewpoint(MapPoint center, double scale, double rotation)
        {
            TargetGeometry = center ?? throw new ArgumentNullException(nameof(center));
            TargetScale = scale;
            Rotation = rotation;
        }

        public Viewpoint(Esri.ArcGISRuntime.Geometry.Geometry targetExtent) : this(targetExtent, double.NaN) { }

        public Viewpoint(Esri.ArcGISRuntime.Geometry.Geometry targetExtent, double rotation)
        {
            TargetGeometry = targetExtent ?? throw new ArgumentNullException(nameof(targetExtent));
            TargetScale = double.NaN;
            Rotation = rotation;
        }

        public Esri.ArcGISRuntime.Geometry.Geometry TargetGeometry { get; }

        /// <summary>NaN when the viewpoint is a bounding geometry.</summary>
        public double TargetScale { get; }

        /// <summary>Degrees; NaN keeps the view's rotation.</summary>
        public double Rotation { get; }

        internal Viewpoint CoreViewpoint => this;

        internal static Viewpoint CreateFromCore(Viewpoint coreViewpoint) => coreViewpoint;
    }

    public class Bookmark
    {
        public Bookmark(string name, Viewpoint viewpoint)
        {
            Name = name;
            Viewpoint = viewpoint;
        }

        public string Name { get; set; }

        public Viewpoint Viewpoint { get; set; }

        internal Bookmark CoreBookmark => this;
    }

    [Flags]
    public enum LayerViewStatus
    {
        Active = 1,
        NotVisible = 2,
        OutOfScale = 4,
        Loading = 8,
        Error = 16,
        Warning = 32,
    }

    public sealed class LayerViewState
    {
        private LayerViewState(LayerViewStatus status, Exception error)
        {
            Status = status;
            Error = error;
        }

        public LayerViewStatus Status { get; }

        public Exception Error { get; }

        internal static LayerViewState CreateFromCore(CoreLayerViewState coreState) => coreState == null ? null : new LayerViewState(coreState.Status, coreState.Error);
    }

    public sealed class LayerViewStateChangedEventArgs : EventArgs
    {
        internal LayerViewStateChangedEventArgs(Layer layer, LayerViewState layerViewState)
        {
            Layer = layer;
            LayerViewState = layerViewState;
        }

        public Layer Layer { get; }

        public LayerViewState LayerViewState { get; }
    }

    public sealed class IdentifyLayerResult
    {
        internal IdentifyLayerResult()
        {
        }

        public IReadOnlyList<Esri.ArcGISRuntime.Data.GeoElement> GeoElements { get; } = new Esri.ArcGISRuntime.Data.GeoElement[0];

        public Exception Error => null;

        internal static IdentifyLayerResult CreateFromCore(CoreIdentifyLayerResult coreResult) => coreResult?.Result;
    }

    internal sealed class IdentifyLayerResultList : ReadOnlyCollection<IdentifyLayerResult>
    {
        internal IdentifyLayerResultList(CoreArray coreArray)
            : base(coreArray.Items.OfType<CoreIdentifyLayerResult>().Select(r => r.Result).ToList())
        {
        }
    }

    public class Scene : LoadableBase
    {
        public Scene()
        {
        }

        public Scene(Basemap basemap)
        {
            Basemap = basemap;
        }

        public Basemap Basemap { get; set; }

        public LayerCollection OperationalLayers { get; } = new LayerCollection();

        public IEnumerable<Layer> AllLayers => (Basemap?.BaseLayers ?? Enumerable.Empty<Layer>()).Concat(OperationalLayers).ToList();

        internal Scene CoreScene => this;
    }

    public sealed class Camera
    {
        private Camera(CoreCamera coreCamera)
        {
            CoreCamera = coreCamera;
        }

        public Camera(MapPoint location, double heading, double pitch, double roll)
            : this(new CoreCamera(location.CorePoint, heading, pitch, roll))
        {
        }

        public MapPoint Location => MapPoint.CreateFromCore(CoreCamera.Location);
        public double Heading => CoreCamera.Heading;
        public double Pitch => CoreCamera.Pitch;
        public double Roll => CoreCamera.Roll;

        internal CoreCamera CoreCamera { get; }

        internal static Camera CreateFromCore(CoreCamera coreCamera) => coreCamera == null ? null : new Camera(coreCamera);
    }

    /// <summary>Lets XAML name a map by a string; this stand-in reads no web maps, so no string converts.</summary>
    public class MapConverter : TypeConverter
    {
    }

    /// <summary>Lets XAML name a scene by a string; this stand-in reads no web scenes, so no string converts.</summary>
    public class SceneConverter : TypeConverter
    {
    }
}
