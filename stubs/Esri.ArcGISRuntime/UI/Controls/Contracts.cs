// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime.UI.Controls): the contracts by which the core's editors
// (sketch editor) reach the platform's map view and its input.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;

namespace Esri.ArcGISRuntime.UI.Controls
{
    public enum DeviceType
    {
        Mouse = 0,
        Pen = 1,
        Touch = 2,
    }

    internal interface IDeviceIndependentPointingDevice
    {
        DeviceType Type { get; }
        int PointerCount { get; }
    }

    internal interface IGeoViewInputEventArgs
    {
        DeviceType DeviceType { get; }
        System.Drawing.Point Position { get; }
        int PointerID { get; }
        int PointerCount { get; }
    }

    internal interface IGeoViewManipulationInputEventArgs : IGeoViewInputEventArgs
    {
        double TranslationX { get; }
        double TranslationY { get; }
        double Scale { get; }
        double Rotation { get; }
        bool IsFlick { get; }
    }

    internal interface IGeoView
    {
        event EventHandler<IGeoViewInputEventArgs> GeoViewTapped;
        event EventHandler<IGeoViewInputEventArgs> GeoViewDoubleTapped;
        event EventHandler<IGeoViewInputEventArgs> DragCompleted;
    }

    internal interface IMapView : IGeoView
    {
        void RefreshSketchOverlay();
        double GetScaleFactor();
        MapPoint ScreenToLocation(double x, double y);
        Task<IdentifyGraphicsOverlayResult> IdentifyGraphicsOverlayAsync(GraphicsOverlay overlay, double x, double y, double tolerance, bool popups, int count);
        GraphicsOverlay SketchOverlay { get; }
        SpatialReference SpatialReference { get; }
        double MapRotation { get; }
        bool IsWrapAroundEnabled { get; }
        event EventHandler<IGeoViewManipulationInputEventArgs> MapViewPointerMoving;
        event EventHandler<IDeviceIndependentPointingDevice> MapViewPointerReleased;
    }

    internal interface ITouchEventArgs
    {
        IEnumerable<MapPoint> GetIntermediateTouchPoints(IMapViewWPF view);
    }

    internal interface IMapViewWPF
    {
        bool IsProcessPerMonitorDpiAware { get; }
        event EventHandler<ITouchEventArgs> TouchMove;
    }
}
