/*
 * Carries the screen position and map location of a pointer event on a geo view, with the device
 * type, pointer id and pointer count taken from the pointing device when the event is created. The
 * interface members expose the same data, with the position converted to integer System.Drawing
 * coordinates. The manipulation subclass adds gesture translation, scale, rotation and flick data
 * and keeps the device itself for internal use. Handled is settable so a handler can mark the
 * event as consumed.
 */
namespace Esri.ArcGISRuntime.UI.Controls
{
    using System;
    using System.Windows;
    using Esri.ArcGISRuntime.Geometry;
    using Esri.ArcGISRuntime.Internal;
    using Esri.ArcGISRuntime.UI;

    /// <summary>
    /// Provides access to input event information.
    /// </summary>
    public class GeoViewInputEventArgs : EventArgs, IGeoViewInputEventArgs
    {
        private int _pointerCount;
        private int _pointerId;
        private DeviceType _deviceType;

        internal GeoViewInputEventArgs(Point position, MapPoint location, DeviceIndependentPointingDevice device)
        {
            Position = position;
            Location = location;
            // Device values are read once here; the args expose these stored values rather than
            // querying the device again.
            _deviceType = device.Type;
            _pointerId = device.PointerID;
            _pointerCount = device.PointerCount;
        }

        #region IGeoViewInputEventArgs
        DeviceType IGeoViewInputEventArgs.DeviceType
        {
            get { return _deviceType; }
        }

        System.Drawing.Point IGeoViewInputEventArgs.Position
        {
            // The cast truncates toward zero, so a position of (10.7, 3.2) becomes (10, 3).
            get { return new System.Drawing.Point((int)Position.X, (int)Position.Y); }
        }

        int IGeoViewInputEventArgs.PointerID
        {
            get { return _pointerId; }
        }

        int IGeoViewInputEventArgs.PointerCount
        {
            get { return _pointerCount; }
        }
        #endregion IGeoViewInputEventArgs

        /// <summary>
        /// Gets the screen coordinates in device-independent pixels at which the event occurred.
        /// </summary>
        public Point Position { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the event has been handled.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// Gets the map coordinates at which the event occurred.
        /// </summary>
        public MapPoint Location { get; private set; }
    }

    /// <summary>
    /// Adds the translation, scale and rotation of a gesture step and whether it came from a flick.
    /// </summary>
    internal class GeoViewManipulationInputEventArgs : GeoViewInputEventArgs, IGeoViewManipulationInputEventArgs
    {
        internal GeoViewManipulationInputEventArgs(Point position, MapPoint location, DeviceIndependentPointingDevice device, double translateX, double translateY, double scale, double rotation, bool isFlick) : base(position, location, device)
        {
            Scale = scale;
            Rotation = rotation;
            // Kept as the device object itself, unlike the base class, which stores only three of
            // its values.
            Device = device;
            IsFlick = isFlick;
            TranslationX = translateX;
            TranslationY = translateY;
        }

        #region IGeoViewManipulationInputEventArgs

        public double TranslationX { get; }

        public double TranslationY { get; }

        public double Scale { get; }

        public double Rotation { get; }

        public bool IsFlick { get; }

        internal DeviceIndependentPointingDevice Device { get; }

        #endregion IGeoViewManipulationInputEventArgs
    }
}
