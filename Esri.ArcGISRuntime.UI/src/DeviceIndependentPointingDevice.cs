/*
 * Wraps a WPF input device as a device-independent pointer, reading its pointer ID and device
 * category once in the constructor. Stylus, tablet and touch inputs go through their tablet device
 * type; mouse input is marked directly. Callers set the button and pointer count afterwards.
 */
using System.Windows;
using System.Windows.Input;

namespace Esri.ArcGISRuntime.UI
{
    // This class provides device independent pointing device.
    internal sealed class DeviceIndependentPointingDevice : Controls.IDeviceIndependentPointingDevice
    {
        internal enum Button
        {
            /// <summary>
            /// Zero makes None the default value of an unset Button.
            /// </summary>
            None = 0,
            Left,
            Middle,
            Right,
        }

        public DeviceIndependentPointingDevice(InputDevice device)
        {
            // Stays -1 for mouse and unrecognised devices, since only the stylus, tablet and touch
            // branches assign an ID.
            PointerID = -1;

            TabletDeviceType? stylusType = null;
            // Both Stylus and Touch support multiple tablet device types.
            if (device is StylusDevice && ((StylusDevice)device).TabletDevice != null)
            {
                // A stylus with a null TabletDevice matches no branch, keeping ID -1 and the
                // default Type.
                PointerID = ((StylusDevice)device).Id;
                stylusType = ((StylusDevice)device).TabletDevice.Type;
            }
            else if (device is TabletDevice)
            {
                PointerID = ((TabletDevice)device).Id;
                stylusType = ((TabletDevice)device).Type;
            }
            else if (device is TouchDevice)
            {
                PointerID = ((TouchDevice)device).Id;
                stylusType = TabletDeviceType.Touch;
            }
            else if (device is MouseDevice)
            {
                Type = Controls.DeviceType.Mouse;
            }

            if (stylusType.HasValue)
            {
                switch (stylusType.Value)
                {
                    case TabletDeviceType.Stylus:
                        Type = Controls.DeviceType.Pen;
                        break;
                    case TabletDeviceType.Touch:
                        Type = Controls.DeviceType.Touch;
                        break;
                    // Other tablet types leave Type at its default value.
                    default:
                        break;
                }
            }
        }

        internal int PointerID { get; private set; }

        /// <summary>
        /// Never set by the constructor; callers assign it.
        /// </summary>
        public Button PointingDeviceButton { get; set; }

        public Controls.DeviceType Type { get; set; }

        public int PointerCount { get; set; }
    }
}
