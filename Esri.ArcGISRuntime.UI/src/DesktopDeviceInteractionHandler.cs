using Esri.ArcGISRuntime.UI;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime.UI
{
    /// <summary>
    /// Adapts WPF mouse, touch manipulation, stylus gesture and keyboard events on one attached
    /// element into the GeoView callbacks of the base class, and simulates a flick after a fast
    /// left-button drag.
    /// </summary>
    internal class DesktopDeviceInteractionHandler : UserInteractionHandler
    {
        #region Constructor

        public DesktopDeviceInteractionHandler(UI.Controls.GeoView element) : base(element) { }

        #endregion

        #region Public Functions

        /// <summary>
        /// Detaches every handler from the previous element before attaching to the new one, so a
        /// null argument simply detaches. The handler set removed must match the set added, or the
        /// old element keeps calling into this handler.
        /// </summary>
        public void UpdateEventElement(FrameworkElement element)
        {
            #region Remove handlers
            if (_eventElement != null)
            {
                // Remove mouse handlers.
                // Using RemoveHandler method to detach events from the existing instance.
                _eventElement.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(HandleDoubleClick));
                _eventElement.RemoveHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(HandleDoubleClick));
                _eventElement.MouseDown -= MouseDown;
                _eventElement.MouseUp -= MouseUp;
                _eventElement.MouseMove -= MouseMove;
                _eventElement.MouseWheel -= MouseWheel;
                _eventElement.LostMouseCapture -= LostMouseCapture;

                // Manipulation (touch) handlers
                _eventElement.ManipulationStarted -= ManipulationStarted;
                _eventElement.ManipulationDelta -= ManipulationDelta;
                _eventElement.ManipulationCompleted -= ManipulationCompleted;

                // Keyboard handlers
                _eventElement.PreviewKeyDown -= KeyDown;
                _eventElement.PreviewKeyUp -= KeyUp;

                // Stylus handlers
                _eventElement.StylusSystemGesture -= StylusSystemGesture;

                _eventElement.ManipulationInertiaStarting -= ManipulationInertiaStarting;
                _eventElement.ManipulationStarting -= ManipulationStarting;

                _eventElement = null;
            }
            #endregion

            #region Attach handlers
            if (element != null)
            {
                // Mouse handlers
                // Using AddHandler method to attach events to the existing instance.
                element.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(HandleDoubleClick), true /*Handle events even if they have been marked as handled*/);
                element.AddHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(HandleDoubleClick), true /*Handle events even if they have been marked as handled*/);
                element.MouseDown += MouseDown;
                element.MouseUp += MouseUp;
                element.MouseMove += MouseMove;
                element.MouseWheel += MouseWheel;
                element.LostMouseCapture += LostMouseCapture;

                // Manipulation (touch) handlers
                element.ManipulationStarted += ManipulationStarted;
                element.ManipulationDelta += ManipulationDelta;
                element.ManipulationCompleted += ManipulationCompleted;

                // Keyboard handlers
                element.PreviewKeyDown += KeyDown;
                element.PreviewKeyUp += KeyUp;

                // Stylus handlers
                element.StylusSystemGesture += StylusSystemGesture;

                element.ManipulationInertiaStarting += ManipulationInertiaStarting;
                element.ManipulationStarting += ManipulationStarting;

                //Ensure the element can accept key events. 
                element.Focusable = true;

                // Ensure that the control doesn't consume the control tab or arrow keys
                KeyboardNavigation.SetControlTabNavigation(element, KeyboardNavigationMode.None);
                KeyboardNavigation.SetDirectionalNavigation(element, KeyboardNavigationMode.None);

                _eventElement = element;
            }
            #endregion
        }

        #endregion

        #region Manipulation
        private void ManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
        {
            // A value to decelerate the manipulation
            e.TranslationBehavior.DesiredDeceleration = 3.84 / 1000d;
        }
        private void ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Marking the event handled accepts the manipulation; without it WPF does not go on to
            // raise the later manipulation events for this element.
            e.Handled = true;
        }
        #endregion

        #region Overrides of UserInteractionHandler methods

        /// <summary>
        /// The add and subtract names each cover both the main keyboard key and the numeric keypad
        /// key. Any other name must parse as a WPF Key name, otherwise the result is false.
        /// </summary>
        public override bool IsKeyPressed(string keyName)
        {
            if (keyName == AddKeyName)
                return Keyboard.IsKeyDown(Key.OemPlus) || Keyboard.IsKeyDown(Key.Add);
            if (keyName == SubtractKeyName)
                return Keyboard.IsKeyDown(Key.OemMinus) || Keyboard.IsKeyDown(Key.Subtract);

            Key key;
            return Enum.TryParse(keyName, out key) && Keyboard.IsKeyDown(key);
        }

        public override bool IsModifierKeyPressed(string modifierKeyName)
        {
            ModifierKeys key;
            // The name must parse as a ModifierKeys value; a combined name such as "Control,
            // Shift" is true when any one of the flags is down.
            return Enum.TryParse(modifierKeyName, out key) && (Keyboard.Modifiers & key) > 0;
        }

        public override bool SimulatesFlick { get { return true; } }

        #endregion

        #region Private Members

        private FlickCalculationHandler _flickHandler = new FlickCalculationHandler();

        private bool _isActiveMouseButtonDown;

        private bool _isActiveManipulation;

        private Point _originPosition;

        private Point _lastMousePosition;

        private CancellationTokenSource _flickLoopCancellation;

        #endregion

        #region World over map interface

        private FrameworkElement _eventElement;

        /// <summary>
        /// Touch is ignored while a mouse button drag is active, so the two input paths never drive
        /// the view at once.
        /// </summary>
        private void ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            CancelFlick();
            if (!_isActiveMouseButtonDown)
            {
                _isActiveManipulation = true;
                _eventElement?.Focus();
                e.Handled = OnPointerDown();
            }
        }

        private void ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            CancelFlick();
            // Any touch movement ends a pending mouse tap, because WPF also promotes touch to
            // mouse events.
            _isTapInProgress = false;
            if (!_isActiveManipulation)
                return;

            DeviceIndependentPointingDevice deviceForEvent = new DeviceIndependentPointingDevice(e.Device);
            deviceForEvent.PointerCount = e.Manipulators.Count();

            // The manipulation origin is relative to the manipulation container, so it is
            // transformed into the coordinates of the GeoView before use.
            Point position = ((UIElement)e.ManipulationContainer).TransformToVisual(Element).Transform(e.ManipulationOrigin);

            // The first argument is the start point of the gesture, found by subtracting the total
            // translation from the current position. Scale is the mean of the X and Y scale
            // factors, so 1.2 and 1.0 give 1.1.
            OnManipulationDelta(position - e.CumulativeManipulation.Translation, position,
                               e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y,
                               (e.DeltaManipulation.Scale.X + e.DeltaManipulation.Scale.Y) * .5,
                               e.DeltaManipulation.Rotation,
                               e.IsInertial, deviceForEvent);
        }

        private void ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (_isActiveManipulation)
            {
                // Inertial completions can report no manipulators, so the manipulation origin is
                // the fallback position.
                Point? manipulatorPosition = e.Manipulators?.FirstOrDefault()?.GetPosition(e.ManipulationContainer);
                #region Set the end of interaction position and device
                Point pointerLocation = manipulatorPosition.HasValue ? manipulatorPosition.Value : e.ManipulationOrigin;

                /* 
                 * For the manipulation event, the pointerLocation is specified as the location of the first manipulation.
                 * We should really be using the average position of all manipulators but we need to wait for WPF to fix the 
                 * inertia manipulation issue where it does not populate ManipulationView for this event. 
                 * 
                 * DotNet bug: https://github.com/dotnet/corefx/issues/934
                 */

                #endregion

                // Recast the ManipulationPointer to a DeviceIndependentPointingDevice for the end manipulation event.
                OnInteractionCompleted(pointerLocation, new DeviceIndependentPointingDevice(e.Device));
            }
            // Reset on every completion, including ones that arrive while the manipulation was not
            // owned, so the next ManipulationStarted begins clean.
            _isActiveManipulation = false;
        }

        private void StylusSystemGesture(object sender, StylusSystemGestureEventArgs e)
        {
            CancelFlick();
            bool handled = false;

            if (e.SystemGesture == SystemGesture.TwoFingerTap)
            {
                handled = OnTwoFingerTap(e.GetPosition(Element));
            }
            else if (e.SystemGesture == SystemGesture.Tap)
            {
                // WPF touch gestures are sometimes returned in place of mouse gestures
                // Seems to be a bug in WPF where a double-tap might be reported and then 
                // some time later actual mouse events for the same event are also reported.
                Point thisPoint = e.GetPosition(Element);
                // The timestamp is an int in milliseconds and can wrap, but int subtraction still
                // gives the right interval across the wrap. The starting value int.MinValue makes
                // the first tap a single tap in the usual case.
                int timeStamp = e.Timestamp;
                int timeSinceLastTouchTapEvent = timeStamp - _lastTouchTapEventTime;
                double dsquared = Math.Pow((thisPoint.X - _lastTouchTapPosition.X), 2) + Math.Pow((thisPoint.Y - _lastTouchTapPosition.Y), 2);

                _lastTouchTapEventTime = timeStamp;
                _lastTouchTapPosition = thisPoint;

                // A second tap counts as a double tap only within the system double-click time and
                // less than 10 pixels away, because 100 is the squared distance.
                if (timeSinceLastTouchTapEvent < DoubleClickTime && dsquared < 100)
                {
                    handled = OnDoubleTapped(thisPoint, new DeviceIndependentPointingDevice(e.Device));
                }
                else
                {
                    handled = OnTapped(e.GetPosition(Element), new DeviceIndependentPointingDevice(e.Device));
                }
                _isTapInProgress = false;
            }
            else if (e.SystemGesture == SystemGesture.HoldEnter)
            {
                handled = OnHoldBegin(e.GetPosition(Element), new DeviceIndependentPointingDevice(e.Device));
            }
            else if (e.SystemGesture == SystemGesture.HoldLeave)
            {
                handled = OnHoldEnd(e.GetPosition(Element), new DeviceIndependentPointingDevice(e.Device));
            }

            if (handled)
            {
                e.Handled = handled;
                _eventElement?.Focus();
            }
        }

        /// <summary>
        /// Returns the user's double-click interval in milliseconds from the Windows setting.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetDoubleClickTime();

        private int _lastTouchTapEventTime = int.MinValue;

        private int _doubleClickTime = -1;
        /// <summary>
        /// Read from the system once and then cached; -1 marks a value that has not been read yet.
        /// </summary>
        private int DoubleClickTime
        {
            // WPF doesn't report a double-click for system level gesture events like touch taps (WPF bug?)
            // so we calculate our own double-taps by tracking the system double-click time
            get
            {
                if (_doubleClickTime < 0)
                {
                    _doubleClickTime = GetDoubleClickTime();
                }
                return _doubleClickTime;
            }
        }

        private Point _lastTouchTapPosition;

        private void KeyUp(object sender, KeyEventArgs e)
        {
            // OemPlus and OemMinus are mapped to the same names as the keypad keys, so the base
            // class sees one name for each zoom key.
            if (e.Key == Key.OemPlus)
                e.Handled = OnKeyUp(AddKeyName);
            else if (e.Key == Key.OemMinus)
                e.Handled = OnKeyUp(SubtractKeyName);
            else
                e.Handled = OnKeyUp(e.Key.ToString());
        }

        private void KeyDown(object sender, KeyEventArgs e)
        {
            CancelFlick();

            // This must use the same key name mapping as KeyUp, or repeat keys registered on key
            // down are never removed on key up.
            if (e.Key == Key.OemPlus)
                e.Handled = OnKeyDown(AddKeyName, e.IsRepeat);
            else if (e.Key == Key.OemMinus)
                e.Handled = OnKeyDown(SubtractKeyName, e.IsRepeat);
            else
                e.Handled = OnKeyDown(e.Key.ToString(), e.IsRepeat);
        }

        // Convert from WPF Mouse button to DeviceIndependentPointingDevice.Button
        private DeviceIndependentPointingDevice.Button ToButton(MouseButton mouseButton)
        {
            if (mouseButton == MouseButton.Left)
                return DeviceIndependentPointingDevice.Button.Left;
            if (mouseButton == MouseButton.Middle)
                return DeviceIndependentPointingDevice.Button.Middle;
            if (mouseButton == MouseButton.Right)
                return DeviceIndependentPointingDevice.Button.Right;
            return DeviceIndependentPointingDevice.Button.None;
        }

        private DateTime _leftMouseButtonDownTime = DateTime.MinValue;

        private bool _isTapInProgress;

        /// <summary>
        /// MouseButton identifies the button of latest mouse down/touch/tap action
        /// </summary>
        private MouseButton _mouseButton;

        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Note: From http://code.msdn.microsoft.com/wpapps/Tap-Gesture-Sample-d28b9b29/sourcecode?fileId=18184&pathId=1372064151:
            //
            //       "To use the touch and tap stylus gestures, the stylus event device support must be enabled for the target HWND,
            //        which can be done by setting the MultiTouchEnabled property to true. This is done automatically by WPF
            //        for pointer. For touch you should do it manually."
            //
            // Actually this worked for touch down events but did not for tap so instead we now reset our tap processing
            // on mouse down rather than on stylus down

            _flickHandler.Reset();

            CancelFlick();
            e.Handled = OnPointerDown();
            // The press is ignored when the view consumed it, when a button is already down (only
            // the first button owns the drag), or when a touch manipulation is active.
            if (e.Handled || _isActiveMouseButtonDown || _isActiveManipulation)
            {
                return;
            }

            _eventElement?.Focus();

            _mouseButton = e.ChangedButton;
            _originPosition = e.GetPosition(Element);
            _lastMousePosition = _originPosition;
            _isActiveMouseButtonDown = true;
            if (_mouseButton == MouseButton.Left)
            {
                // Only a left button press can become a tap; other buttons go straight to
                // dragging.
                _leftMouseButtonDownTime = DateTime.Now;
                _isTapInProgress = true;
            }

            // Capture keeps move and release events arriving after the pointer leaves the element,
            // until MouseUp or LostMouseCapture.
            _eventElement?.CaptureMouse();
        }

        private void MouseMove(object sender, MouseEventArgs e)
        {
            if (_isActiveMouseButtonDown)
            {
                var position = e.GetPosition(Element);
                // Leaving the tap tolerance turns the press into a drag for good; _isTapInProgress
                // is never set back to true during the drag.
                if (IsWithinFuzzyTapThreshold(_originPosition.X - position.X, _originPosition.Y - position.Y, DateTime.Now - _leftMouseButtonDownTime))
                {
                    _isTapInProgress = false;
                }
                if (!_isTapInProgress)
                {
                    DeviceIndependentPointingDevice deviceForEvent = new DeviceIndependentPointingDevice(e.Device);

                    double deltaX = position.X - _lastMousePosition.X;

                    // In right-to-left layout, X grows to the left, so the horizontal delta is
                    // flipped to keep the pan direction on screen.
                    if (Element.FlowDirection == FlowDirection.RightToLeft)
                    {
                        deltaX = -deltaX;
                    }

                    // The history gets the same flipped delta as the view, so a later flick
                    // follows the drag direction.
                    _flickHandler.Enqueue(e.Timestamp, deltaX, position.Y - _lastMousePosition.Y);

                    deviceForEvent.PointingDeviceButton = ToButton(_mouseButton);

                    // Mouse drags only pan, so the scale is always 1 and the rotation 0.
                    e.Handled = OnManipulationDelta(_originPosition, position,
                                                    deltaX, position.Y - _lastMousePosition.Y,
                                                    1, 0, false, deviceForEvent);

                    _lastMousePosition = position;
                }
            }
        }

        /// <summary>
        /// Returns true once the movement is too large to be a tap. The limit is on the squared
        /// distance; it starts at 9 (3 pixels) and grows for quick moves, up to 900 (30 pixels).
        /// </summary>
        private bool IsWithinFuzzyTapThreshold(double dx, double dy, TimeSpan time)
        {
            const int constantThreshold = 9;
            const int gestureViolationSquare = 30 * 30;

            double threshold = constantThreshold;

            // time.Milliseconds is only the milliseconds part of the interval (0 to 999), not its
            // total length. A value of 0 skips the scaling and also avoids dividing by zero.
            if (time.Milliseconds != 0 && dx * dx + dy * dy > constantThreshold)
            {
                // Scale the threshold by how quickly the pointer moved
                const int maxTapTime = 500;
                int boundedConstantThreshold = constantThreshold;
                // This is integer division. For example, a move at 100 ms gives 500 / 100 * 9 =
                // 45; at 600 ms it gives 0 * 9 = 0, which is then raised to 9.
                threshold = Convert.ToInt32((maxTapTime / time.Milliseconds) * boundedConstantThreshold);
                threshold = Math.Min(Math.Max(threshold, constantThreshold), gestureViolationSquare);
            }

            return dx * dx + dy * dy > threshold;
        }

        private void MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Cancel any flick from prior action
            CancelFlick();

            // A touch tap emulates a left button mouse up and down 
            // Calculate the time between now and when we started a potential tap and check 500ms
            // as the maximum since WPF touch for pens seems to be more lenient in this regards.
            bool isTouchSimulatedMouseTap = _isTapInProgress && (DateTime.Now - _leftMouseButtonDownTime).TotalMilliseconds < 500;
            // Only the release of the button that started the drag ends the interaction.
            if (!_isActiveMouseButtonDown || _mouseButton != e.ChangedButton)
            {
                return;
            }

            _isActiveMouseButtonDown = false;
            _isTapInProgress = false;

            _eventElement?.ReleaseMouseCapture();

            DeviceIndependentPointingDevice vireo = new DeviceIndependentPointingDevice(e.Device);
            if (isTouchSimulatedMouseTap)
            {
                vireo.PointingDeviceButton = ToButton(_mouseButton);
                // If the mouse down was considered a tap when the mouse moved, treat it as a tap
                OnTapped(_originPosition, vireo);
                OnInteractionCompleted(e.GetPosition(Element), vireo);
            }
            else
            {
                if (_mouseButton == MouseButton.Left)
                {
                    // Stylus input keeps a longer window of recent movement (250 ms) than the
                    // mouse (100 ms) when the flick speed is measured.
                    var gestureAge = e.StylusDevice == null ? 100 : 250;
                    var flickSpeed = _flickHandler.GetFlickSpeed(e.Timestamp, gestureAge);
                    // A speed above 0.5 on either axis starts a flick; a slower release simply
                    // ends the interaction.
                    if (Math.Abs(flickSpeed.X) > .5 || Math.Abs(flickSpeed.Y) > .5)
                    {
                        SimulateFlick(e, flickSpeed);
                    }
                    else
                    {
                        OnInteractionCompleted(e.GetPosition(Element), vireo);
                    }
                }
                else
                {
                    OnInteractionCompleted(e.GetPosition(Element), vireo);
                }
            }
        }

        /// <summary>
        /// Replays the release speed as inertial deltas every 16 ms, about one frame. Each step
        /// keeps 95% of the previous step, so a speed of 1 (step 20) takes about 73 steps to fall
        /// to 0.5 or below. The loop stops early when the flick is cancelled or when the view
        /// returns false.
        /// </summary>
        private async void SimulateFlick(MouseButtonEventArgs e, Point flickSpeed)
        {
            // Only the latest source is stored, so CancelFlick can stop this loop before a new
            // press, key, wheel or gesture takes over.
            _flickLoopCancellation = new CancellationTokenSource();
            var token = _flickLoopCancellation.Token;

            var factor = 20;
            double x = flickSpeed.X * factor;
            double y = flickSpeed.Y * factor;

            DeviceIndependentPointingDevice deviceForEvent = new DeviceIndependentPointingDevice(e.Device);

            var origin = e.GetPosition(Element);
            var position = origin;

            while (!token.IsCancellationRequested && (Math.Abs(x) > .5 || Math.Abs(y) > .5) &&
                OnManipulationDelta(origin, position, x, y, 1, 0, true, deviceForEvent))
            {
                position = new Point(position.X + x, position.Y + y);
                x *= 0.95;
                y *= 0.95;
                
                await Task.Delay(16);
            }

            // The interaction is completed whether the loop ended by cancellation, by slowing
            // down, or because the view refused the delta.
            OnInteractionCompleted(position, deviceForEvent);
        }

        /// <summary>
        /// Cancel any simulated flick and triggers a cancel of the flick loop
        /// </summary>
        public override void CancelFlick()
        {
            // Cancels the token and then clears the field, so a later call does not cancel a new
            // flick's source twice.
            base.CancelFlick();

            if (_flickLoopCancellation != null)
            {
                _flickLoopCancellation.Cancel();
                _flickLoopCancellation = null;
            }
        }

        /// <summary>
        /// Called when the Capture to the MapView (for mouse pan events in progress) has been taken, such as when another
        /// popup or Window is displayed and takes the Mouse Capture (for its Pan events in progress).
        /// </summary>
        private void LostMouseCapture(object sender, MouseEventArgs e)
        {
            // This gets called when the overlay shows up and grabs capture.  If the user was
            // doing something with the MouseView such as panning, we need to stop that operation.

            // Reset the mouse states
            bool wasActiveMouseButtonDown = _isActiveMouseButtonDown;
            _isActiveMouseButtonDown = false;
            _isTapInProgress = false;

            _eventElement?.ReleaseMouseCapture();

            // _isActiveManipulation belongs to touch manipulation, so only an active mouse button
            // interaction is completed here.
            if (wasActiveMouseButtonDown)
            {
                OnInteractionCompleted(e.GetPosition(Element), new DeviceIndependentPointingDevice(e.Device));
            }
        }

        private void MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reset any flick
            CancelFlick();

            // Ensure double clicks are never interpreted as taps (double-taps are still valid)
            _isTapInProgress = false;

            DeviceIndependentPointingDevice vireo = new DeviceIndependentPointingDevice(e.Device);
            vireo.PointingDeviceButton = ToButton(_mouseButton);
            e.Handled = OnDoubleTapped(e.GetPosition(Element), vireo);
        }

        /// <summary>
        /// For attached event handlers. Using hack to make double click work!
        /// When using the method UIElement.AddHandler to attach event handlers 
        /// to their existing instance, the ClickCount of MouseButtonEventArgs is 
        /// always 1, no matter how fast the user clicks twice. 
        /// See http://msdn.microsoft.com/en-us/library/ms742806.aspx
        /// </summary>
        private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // ClickCount reports 2 here, unlike the MouseDoubleClick event for handlers added with
            // AddHandler. The new args copy the event so that its Handled flag can be passed back
            // without changing the original event first.
            if (e.ClickCount == 2 && sender is UIElement)
            {
                MouseButtonEventArgs newArgs = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton, e.StylusDevice);
                newArgs.RoutedEvent = e.RoutedEvent;
                newArgs.Source = e.Source;
                MouseDoubleClick(sender, newArgs);
                if (newArgs.Handled)
                {
                    e.Handled = true;
                }
            }
        }

        private void MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Reset any flick
            CancelFlick();

            // One standard wheel notch is 120 units, so the view receives notches, for example
            // -240 gives -2.
            e.Handled = OnPointerWheel(e.GetPosition(Element), e.Delta / 120d, new DeviceIndependentPointingDevice(e.Device));
            _eventElement?.Focus();
        }

        #endregion
    }
}
