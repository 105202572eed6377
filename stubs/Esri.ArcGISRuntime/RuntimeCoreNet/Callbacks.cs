// Stand-in for the ArcGIS Runtime core (RuntimeCoreNet.GeneratedWrappers): the callback contracts of the core views,
// the small value types passed across and the enumerations of the core.
using System;

namespace RuntimeCoreNet.GeneratedWrappers
{
    public interface ICoreCallback_GeoView_LockSurface
    {
        void LockSurfaceRequested(bool wasResized);
        void UnlockSurfaceRequested(bool wasResized);
    }

    public interface ICoreCallback_GeoView_PauseCompleted { void PauseCompleted(); }
    public interface ICoreCallback_GeoView_NavigationChanged { void NavigationChanged(bool isNavigating); }
    public interface ICoreCallback_GeoView_DrawStatusChanged { void DrawStatusChanged(CoreDrawStatus status); }
    public interface ICoreCallback_GeoView_LayerViewStateChanged { void LayerViewStateChanged(CoreLayer coreLayer, CoreLayerViewState layerViewState); }
    public interface ICoreCallback_GeoView_SpatialReferenceChanged { void SpatialReferenceChanged(); }
    public interface ICoreCallback_GeoView_ViewpointChanged { void ViewpointChanged(); }
    public interface ICoreCallback_GeoView_AttributionChanged { void AttributionChanged(); }
    public interface ICoreCallback_GeoView_TimeExtentChanged { void TimeExtentChanged(); }
    public interface ICoreCallback_MapView_RotationChanged { void RotationChanged(); }
    public interface ICoreCallback_MapView_ScaleChanged { void ScaleChanged(); }

    public delegate void PrivateCoreGeoView_LockSurfaceRequested([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)] bool wasResized);
    public delegate void PrivateCoreGeoView_UnlockSurfaceRequested([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)] bool wasResized);
    public delegate void PrivateCoreGeoView_PauseCompleted();

    public enum CoreGraphicAPIType { Unknown = 0, DirectX = 1, OpenGL = 2 }

    public enum CoreGraphicsHardwareResources { Unspecified = 0, Release = 1 }

    /// <summary>Which thread pulses the view: the current (UI) thread or a secondary render thread.</summary>
    public enum CorePulseThread { Off = 0, On = 1, CorePulseThreadCurrent = 0, CorePulseThreadSecondary = 1 }

    public enum CoreSpaceEffect { Stars = 0, Transparent = 1 }

    /// <summary>A point on the draw surface in device independent pixels.</summary>
    public struct CoreCoordinate2D
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct CoreInsets
    {
        public CoreInsets(double left, double right, double top, double bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }
    }

    /// <summary>The draw status of the core; converts to and from the public <see cref="Esri.ArcGISRuntime.UI.DrawStatus"/>.</summary>
    public readonly struct CoreDrawStatus : IEquatable<CoreDrawStatus>
    {
        private readonly Esri.ArcGISRuntime.UI.DrawStatus _value;

        private CoreDrawStatus(Esri.ArcGISRuntime.UI.DrawStatus value)
        {
            _value = value;
        }

        public static readonly CoreDrawStatus InProgress = new CoreDrawStatus(Esri.ArcGISRuntime.UI.DrawStatus.InProgress);
        public static readonly CoreDrawStatus Completed = new CoreDrawStatus(Esri.ArcGISRuntime.UI.DrawStatus.Completed);

        public static implicit operator Esri.ArcGISRuntime.UI.DrawStatus(CoreDrawStatus status) => status._value;
        public static implicit operator CoreDrawStatus(Esri.ArcGISRuntime.UI.DrawStatus status) => new CoreDrawStatus(status);
        public static bool operator ==(CoreDrawStatus a, CoreDrawStatus b) => a._value == b._value;
        public static bool operator !=(CoreDrawStatus a, CoreDrawStatus b) => a._value != b._value;
        public bool Equals(CoreDrawStatus other) => _value == other._value;
        public override bool Equals(object obj) => obj is CoreDrawStatus other && Equals(other);
        public override int GetHashCode() => (int)_value;
        public override string ToString() => _value.ToString();
    }

    /// <summary>An ARGB color as the core keeps it.</summary>
    public struct CoreColor
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }

    public sealed class CoreDateTime
    {
        public CoreDateTime(DateTimeOffset value)
        {
            Value = value;
        }

        public DateTimeOffset Value { get; }
    }

    public static class CoreArcGISRuntimeEnvironment
    {
        public static void SetGraphicsAPI(CoreGraphicAPIType type)
        {
        }
    }
}
