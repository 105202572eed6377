// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime.UI): the view settings, options and event data the
// map and scene view controls use. They hold values; the core views read them.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI.Controls;
using RuntimeCoreNet.GeneratedWrappers;

namespace Esri.ArcGISRuntime.UI
{
    public enum DrawStatus
    {
        InProgress = 0,
        Completed = 1,
    }

    public sealed class DrawStatusChangedEventArgs : EventArgs
    {
        internal DrawStatusChangedEventArgs(DrawStatus status)
        {
            Status = status;
        }

        public DrawStatus Status { get; }
    }

    public enum LocationVisibility
    {
        Unspecified = 0,
        Unknown = 1,
        Visible = 2,
        Hidden = 3,
        HiddenByScale = 4,
        HiddenByElevation = 5,
        OutsideOfViewport = 6,
        NotOnScreen = 7,
        NotOnScreenAboveHorizon = 8,
        NotOnScreenBelowHorizon = 9,
    }

    /// <summary>Where the leader of a callout points from; the aligned values combine as flags.</summary>
    [Flags]
    public enum CalloutLeaderPosition
    {
        Undefined = 0,
        Bottom = 1,
        Top = 2,
        Left = 4,
        Right = 8,
        TopAlignedVertically = 16,
        BottomAlignedVertically = 32,
        CenteredVertically = 64,
        LeftAlignedHorizontally = 128,
        RightAlignedHorizontally = 256,
        CenteredHorizontally = 512,
        Automatic = Bottom | Top | Left | Right,
    }

    public enum WrapAroundMode
    {
        EnabledWhenSupported = 0,
        Disabled = 1,
    }

    public enum AnimationCurve
    {
        Linear = 0,
        EaseInCirc = 1,
        EaseOutCirc = 2,
        EaseInOutCirc = 3,
    }

    public enum WheelZoomDirection
    {
        Default = 0,
        Reversed = 1,
        Inverted = 1,
    }

    public enum AtmosphereEffect
    {
        None = 0,
        HorizonOnly = 1,
        Realistic = 2,
    }

    public enum LightingMode
    {
        NoLight = 0,
        Light = 1,
        LightAndShadows = 2,
    }

    public enum SpaceEffect
    {
        Stars = 0,
        Transparent = 1,
    }

    public enum DeviceOrientation
    {
        Portrait = 0,
        LandscapeRight = 1,
        ReversePortrait = 2,
        LandscapeLeft = 3,
    }

    public class MapViewInteractionOptions
    {
        public bool IsEnabled { get; set; } = true;
        public bool CanPan { get; set; } = true;
        public bool CanZoom { get; set; } = true;
        public bool CanRotate { get; set; } = true;
        public bool CanMouseWheelZoom { get; set; } = true;
        public bool IsFlickEnabled { get; set; } = true;
        public bool IsMagnifierEnabled { get; set; }
        public bool AllowMagnifierToPan { get; set; } = true;
        public bool ResetRotation { get; set; } = true;
        public double SnapToNorthThreshold { get; set; } = 10;
        public double ZoomFactor { get; set; } = 2;
        public WheelZoomDirection WheelZoomDirection { get; set; }
    }

    public class SceneViewInteractionOptions
    {
        public bool IsEnabled { get; set; } = true;
        public bool CanZoom { get; set; } = true;
        public bool CanMouseWheelZoom { get; set; } = true;
        public bool IsFlickEnabled { get; set; } = true;
        public double ZoomFactor { get; set; } = 2;
        public WheelZoomDirection WheelZoomDirection { get; set; }
    }

    public enum LocationDisplayAutoPanMode
    {
        Off = 0,
        Recenter = 1,
        Navigation = 2,
        CompassNavigation = 3,
    }

    /// <summary>The device location shown on the map; no location source is read in this stand-in.</summary>
    public sealed class LocationDisplay
    {
        private LocationDisplay(CoreLocationDisplay coreLocationDisplay)
        {
            CoreLocationDisplay = coreLocationDisplay;
        }

        public bool IsEnabled { get; set; }

        public LocationDisplayAutoPanMode AutoPanMode { get; set; }

        internal CoreLocationDisplay CoreLocationDisplay { get; }

        internal static LocationDisplay CreateFromCore(CoreLocationDisplay coreLocationDisplay) => new LocationDisplay(coreLocationDisplay);
    }

    /// <summary>Draws and edits geometries on a map view; this stand-in only keeps the view it is bound to.</summary>
    public class SketchEditor
    {
        internal IMapView MapView { get; set; }

        internal bool DisableNavigationOnPointerMove => false;

        public bool IsEnabled { get; set; } = true;
    }

    public sealed class BackgroundGrid : INotifyPropertyChanged
    {
        private System.Drawing.Color _color;
        private System.Drawing.Color _gridLineColor;
        private float _gridLineWidth;
        private float _gridSize;
        private bool _isVisible = true;

        public BackgroundGrid(System.Drawing.Color color, System.Drawing.Color gridLineColor, float gridLineWidth, float gridSize)
        {
            _color = color;
            _gridLineColor = gridLineColor;
            _gridLineWidth = gridLineWidth;
            _gridSize = gridSize;
        }

        public System.Drawing.Color Color { get => _color; set { _color = value; OnPropertyChanged(nameof(Color)); } }
        public float GridSize { get => _gridSize; set { _gridSize = value; OnPropertyChanged(nameof(GridSize)); } }
        public bool IsVisible { get => _isVisible; set { _isVisible = value; OnPropertyChanged(nameof(IsVisible)); } }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        internal CoreBackgroundGrid CoreBackgroundGrid =>
            new CoreBackgroundGrid(Internal.GraphicUtils.FromColorToCore(_color), Internal.GraphicUtils.FromColorToCore(_gridLineColor), _gridLineWidth, _gridSize) { IsVisible = _isVisible };
    }

    /// <summary>A coordinate grid over the map.</summary>
    public abstract class Grid
    {
        public bool IsVisible { get; set; } = true;

        internal Grid CoreGrid => this;
    }

    public sealed class SelectionProperties
    {
        private SelectionProperties(CoreSelectionProperties coreSelectionProperties)
        {
            CoreSelectionProperties = coreSelectionProperties;
        }

        public SelectionProperties() : this(new CoreSelectionProperties())
        {
        }

        public System.Drawing.Color Color
        {
            get => CoreSelectionProperties.Color;
            set => CoreSelectionProperties.Color = value;
        }

        internal CoreSelectionProperties CoreSelectionProperties { get; }

        internal static SelectionProperties CreateFromCore(CoreSelectionProperties core) => core == null ? null : new SelectionProperties(core);
    }

    public sealed class ViewLabelProperties
    {
        private ViewLabelProperties(CoreViewLabelProperties coreViewLabelProperties)
        {
            CoreViewLabelProperties = coreViewLabelProperties;
        }

        public ViewLabelProperties() : this(new CoreViewLabelProperties())
        {
        }

        public bool AnimateFadeTransitions
        {
            get => CoreViewLabelProperties.AnimateFadeTransitions;
            set => CoreViewLabelProperties.AnimateFadeTransitions = value;
        }

        internal CoreViewLabelProperties CoreViewLabelProperties { get; }

        internal static ViewLabelProperties CreateFromCore(CoreViewLabelProperties core) => core == null ? null : new ViewLabelProperties(core);
    }

    public class ImageOverlayCollection : ObservableCollection<object>
    {
        internal ImageOverlayCollection CoreReference => this;

        internal static ImageOverlayCollection CreateFromCore(ImageOverlayCollection core) => core;
    }

    public abstract class CameraController
    {
        internal CameraController CoreCameraController => this;

        internal static CameraController CreateFromCore(CameraController core) => core;
    }

    public class GlobeCameraController : CameraController
    {
    }

    /// <summary>What a callout shows: title, detail, an icon and a button image.</summary>
    public class CalloutDefinition
    {
        public CalloutDefinition(string text)
        {
            Text = text;
        }

        public CalloutDefinition(string text, string detailText) : this(text)
        {
            DetailText = detailText;
        }

        public string Text { get; set; }
        public string DetailText { get; set; }
        public RuntimeImage Icon { get; set; }
        public RuntimeImage ButtonImage { get; set; }
        public Action<object> OnButtonClick { get; set; }
        public object Tag { get; set; }
        public double LeaderOffsetX { get; set; }
        public double LeaderOffsetY { get; set; }
        public double MaxWidth { get; set; } = double.NaN;

        /// <summary>A swatch of the symbol would be drawn by the renderer; with none here the icon stays unset.</summary>
        public Task SetIconFromSymbolAsync(Symbol symbol, float dpi) => Task.CompletedTask;
    }
}

namespace Esri.ArcGISRuntime.UI.GeoAnalysis
{
    public class AnalysisOverlayCollection : ObservableCollection<object>
    {
        internal AnalysisOverlayCollection CoreReference => this;
    }
}
