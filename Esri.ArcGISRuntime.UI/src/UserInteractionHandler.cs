using Esri.ArcGISRuntime.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Esri.ArcGISRuntime.UI
{
    /// <summary>
    /// This class serves as the base class for handling user interactions and integrations, including pointer events, mouse, wheel, manipulation events and keyboard events.
    /// </summary>
    /// <remarks>This class provides common base functionality for derived interaction handler classes</remarks>
    internal abstract class UserInteractionHandler
    {
        /// <summary>
        /// String representation for the key name for when Add key is pressed.
        /// </summary>
        internal const string AddKeyName = "Add";

        /// <summary>
        /// String representation for the key name for when Subtract key is pressed.
        /// </summary>
        internal const string SubtractKeyName = "Subtract";

        /// <summary>
        /// String representation for the key name for when Left key is pressed.
        /// </summary>
        internal const string LeftKeyName = "Left";

        /// <summary>
        /// String representation for the key name for when Right key is pressed.
        /// </summary>
        internal const string RightKeyName = "Right";

        /// <summary>
        /// String representation for the key name for when Up key is pressed.
        /// </summary>
        internal const string UpKeyName = "Up";

        /// <summary>
        /// String representation for the key name for when Down key is pressed.
        /// </summary>
        internal const string DownKeyName = "Down";

        /// <summary>
        /// String representation for the key name for when Control key is pressed.
        /// </summary>
        internal const string ControlKeyName = "Control";

        /// <summary>
        /// Base constructor for UserInteractionHandler
        /// </summary>
        /// <remarks>This class is abstract and can only be inherited from various platform-specific interaction handlers.</remarks>
        /// <param name="element"> The map view holds app information and settings.</param>
        protected UserInteractionHandler(UI.Controls.GeoView element)
        {
            _element = element;
        }

        #region Properties

        private UI.Controls.GeoView _element;
        /// <summary>
        /// Map view state-holding information.
        /// </summary>
        protected UI.Controls.GeoView Element { get { return _element; } }

        /// <summary>
        /// Called when the pointer is used for navigating within the map view or
        /// For example, navigating with a mouse or choosing a feature.
        /// </summary>
        /// <param name="screenLocation">A Point that describes the screen point where someone interacts with the map view UI.</param>
        /// <param name="device">A device that describes information about the device being used to interact with map view UI.</param>
        /// <returns>True if the pointer is used to navigate within the map view . Otherwise, returns <see langword="false" />.</returns>
        protected bool OnTapped(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            return Element.OnGeoViewTapped(screenLocation, device);
        }

        /// <summary>
        /// Called when the pointer is double-clicked to initiate a double-click on 
        /// screen location 
        /// For example, navigating with a mouse or choosing a feature.
        /// </summary>
        /// <param name="screenLocation">A Point that describes the screen point where someone interacts with the map view UI.</param>
        /// <param name="device">A device that describes information about the device being used to interact with map view UI.</param>
        /// <returns>True if the pointer is double-clicked to navigate within the map view . Otherwise, returns <see langword="false" />.</returns>
        protected bool OnDoubleTapped(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            return Element.OnGeoViewDoubleTapped(screenLocation, device);
        }

        /// <summary>
        /// Called when the screen is tapped by two fingers.
        /// </summary>
        /// <param name="screenLocation">A Point that describes the screen point where someone interacts with the map view UI.</param>
        /// <returns>True if pointer is used with two fingers on map view. Otherwise, returns <see langword="false" />.</returns>
        protected bool OnTwoFingerTap(Point screenLocation)
        {
            return Element.OnGeoViewTwoFingerTap(screenLocation);
        }

        /// <summary>
        /// Called when someone drags the map with their finger applied to the screen at a double point location to manipulate the geographic map view.
        /// </summary>
        /// <param name="screenLocation">A Point that describes the screen point where someone interacts with the map view UI.</param>
        /// <returns>True if a finger is applied to a double point location on the screen for dragging the map. Otherwise, returns <see langword="false" />.</returns>
        protected bool OnDoubleTapSlideStart(Point screenLocation)
        {
            return Element.OnGeoViewDoubleTapSlideStart(screenLocation);
        }

        /// <summary>
        /// Called when someone drags the map on the screen to during manipulation of a geographic map view.
        /// </summary>
        /// <param name="screenLocation">A Point that describes the screen point where someone interacts with the map view UI.</param>
        /// <param name="translateX">A double that describes the movement in the X-axis from the initial location. Movement to the right is a positive value.</param>
        /// <param name="translateY">A double that describes the movement in the Y-axis from the initial location. Movement to the north is a positive value.</param>
        /// <returns>True if the map is dragged on the screen where someone interacts with the map view UI. Otherwise, returns <see langword="false" />.</returns>
        protected bool OnDoubleTapSlideDrag(Point screenLocation, double translateX, double translateY)
        {
            return Element.OnGeoViewDoubleTapSlideDrag(screenLocation, translateX, translateY);
        }

        /// <summary>
        /// Called when someone releases thier touch on the screen to end the double tap slide to zoom in or out
        /// on the map at screenLocation after the map has been manipulated on the screen.
        /// </summary>
        /// <param name="screenLocation">A Point that describes the screen point where someone interacts with the map view UI.</param>
        /// <param name="translateX">A double that describes the movement in the X-axis from the initial location. Movement to the right is a positive value.</param>
        /// <param name="translateY">A double that describes the movement in the Y-axis from the initial location. Movement to the north is a positive value.</param>
        protected void OnDoubleTapSlideEnd(Point screenLocation, double translateX, double translateY)
        {
            Element.OnGeoViewDoubleTapSlideEnd(screenLocation, translateX, translateY);
        }

        /// <summary>
        /// Called when the map view pointer is pressed down.
        /// </summary>
        /// <returns>True if the pointer has been pressed down on the geographic map view . Otherwise, returns <see langword="false" />.</returns>
        protected bool OnPointerDown()
        {
            return Element.OnGeoViewPointerDown();
        }

        /// <summary>
        /// Called when someone is using the mouse wheel at a specific geographic location on the map.
        /// </summary>
        /// <param name="screenLocation">A Point that describes the screen point where someone interacts with the map view UI.</param>
        /// <param name="rollAmount">A double that describes the amount the mouse wheel was rolled.</param>
        /// <param name="device">A device that describes information about the device being used to interact with map view UI.</param>
        /// <returns>True if the map is dragged on the screen where someone interacts with the map view UI. Otherwise, returns <see langword="false" />.</returns>
        protected bool OnPointerWheel(Point screenLocation, double rollAmount, DeviceIndependentPointingDevice device)
        {
            return Element.OnGeoViewPointerWheel(screenLocation, rollAmount, device);
        }

        /// <summary>
        /// Called when someone uses the mouse and drags across the map to manipulate a geographic map view.
        /// </summary>
        /// <param name="origin">A Point that describes the initial point where a mouse is used to manipulate a geographic map view.</param>
        /// <param name="screenLocation">A Point that describes the screen point where someone interacts with the map view UI.</param>
        /// <param name="translateX">A double that describes the movement in the X-axis from the initial location. Movement to the right is a positive value.</param>
        /// <param name="translateY">A double that describes the movement in the Y-axis from the initial location. Movement to the north is a positive value.</param>
        /// <param name="scale">A double that describes the distance a mouse is used to zoom in or out of a map.</param>
        /// <param name="rotation">A double that describes the degrees a mouse is used to rotate a map.</param>
        /// <param name="isFlick">A boolean that describes if the mouse is used to flick the map to a specific location on the map .</param>
        /// <param name="device">A device that describes information about the device being used to interact with map view UI..</param>
        /// <returns>True if the mouse is dragged on the map to a specific geographic location. Otherwise, returns <see langword="false" />.</returns>
        protected bool OnManipulationDelta(Point origin,
                                             Point screenLocation,
                                             double translateX,
                                             double translateY,
                                             double scale,
                                             double rotation,
                                             bool isFlick,
                                             DeviceIndependentPointingDevice device)
        {
            return Element.OnGeoViewManipulationDelta(origin, screenLocation, translateX, translateY, scale, rotation, isFlick, device);
        }

        /// <summary>
        /// Called when someone manipulates a map on the screen by zooming in and out.
        /// </summary>
        /// <param name="screenLocation">A Point that describes the screen point where someone interacts with the map view UI.</param>
        /// <param name="device">A device that describes information about the device being used to interact with map view UI.</param>
        protected void OnInteractionCompleted(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            Element.OnGeoViewManipulationComplete(screenLocation, device);
        }
        #endregion

        #region Keyboard

        /// <summary>
        /// A protected method to the Key Down. This method is used when the key is first pressed on the keyboard.
        /// </summary>
        /// <param name="keyName">A string containing the key name that is used for the keyboard.</param>
        /// <param name="isRepeat">A boolean that is used to repeat the same key.</param>
        /// <returns>True if the key being pressed on the keyboard is the same.Otherwise, returns <see langword="false" />.</returns>
        protected bool OnKeyDown(string keyName, bool isRepeat)
        {
            bool handled;
            // A key already in the repeat list is reported as handled without calling the view
            // again, because the frame loop is already sending its repeats.
            if (!(handled = repeatKeys.Contains(keyName)))
            {
                bool repeatFirst;
                // Zero times mark the first press. If the view sets repeatFirst, the key joins the
                // per-frame repeat loop.
                handled = Element.OnGeoViewKeyDown(keyName, isRepeat, TimeSpan.Zero, TimeSpan.Zero, out repeatFirst);
                if (repeatFirst)
                {
                    StartKeyLoop(keyName);
                }
            }
            return handled;
        }

        /// <summary>
        /// A protected method to the Key Up. This method is used when a key is released on the keyboard.
        /// </summary>
        /// <param name="keyName">A string containing the key name that is used for the keyboard.</param>
        /// <returns>True if the key is released on the keyboard.Otherwise, returns <see langword="false" />.</returns>
        protected bool OnKeyUp(string keyName)
        {
            // The frame loop stops once the last repeating key is released.
            if (repeatKeys.Contains(keyName))
            {
                repeatKeys.Remove(keyName);
                if (repeatKeys.Count == 0)
                    EndKeyLoop();
            }
            return Element.OnGeoViewKeyUp(keyName);
        }

        /// <summary>
        /// Called to initiate to the key loop. This method is used when the same key is being pressed for an extended period of time.
        /// </summary>
        /// <param name="keyName">A string containing the key name that is used for the keyboard.</param>
        private void StartKeyLoop(string keyName)
        {
            if (!repeatKeys.Contains(keyName))
                repeatKeys.Add(keyName);

            // Only one Rendering subscription exists at a time; isListening guards against adding
            // a second one.
            if (!isListening)
            {

                isListening = true;
                repeatKeyStartFrameTime = TimeSpan.Zero;
                repeatKeyPreviousFrameTime = TimeSpan.Zero;
                // CompositionTarget.Rendering fires once per rendered frame, which gives the
                // repeat loop its pace.
                CompositionTarget.Rendering += CompositionTarget_Rendering;
            }
        }

        /// <summary>
        /// Called to end the key loop. This method is used when the same key is released from a keyboard.
        /// </summary>
        private void EndKeyLoop()
        {
            if (isListening)
            {
                repeatKeys.Clear();
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
                isListening = false;
            }
        }

        /// <summary>
        /// Called to initiate a CompositionTarget_Rendering event from a WPF library. This method is used to render the time when a key is initially pressed.
        /// </summary>
        /// <param name="sender">This sender parameter is used to obtain notification of a CompositionTarget.Render event by providing a rendering callback.</param>
        /// <param name="e">Ths e parameter is used to provide rendering-specific event data.</param>
        private void CompositionTarget_Rendering(object sender, object e)
        {
            // For CompositionTarget.Rendering, WPF passes RenderingEventArgs, so the cast gives
            // the frame time.
            var args = (RenderingEventArgs)e;

            KeyLoop(args.RenderingTime);
        }

        /// <summary>
        /// Called by the keyboard loop while a key is held down to send GeoView key events    
        /// for interactions that involve manipulations over time.
        /// </summary>
        /// <param name="timestamp">The time stamp.</param>
        private void KeyLoop(TimeSpan timestamp)
        {
            // The loop ends as soon as none of the repeating keys is still held, even if its KeyUp
            // was never seen.
            if (repeatKeys.Where(key => IsKeyPressed(key)).Any())
            {
                // Zero ticks means the loop has not started yet. The previous time is stored as a
                // negative value to mark the first 100 ms as a waiting period.
                if (repeatKeyStartFrameTime.Ticks == 0)
                {
                    repeatKeyStartFrameTime = timestamp;
                    repeatKeyPreviousFrameTime = -timestamp;
                    return;
                }
                // Repeats begin only after 100 ms of holding. While waiting, the negative value
                // keeps tracking the latest frame.
                if (repeatKeyPreviousFrameTime.Ticks <= 0 && (timestamp - repeatKeyStartFrameTime).TotalMilliseconds <= 100)
                    repeatKeyPreviousFrameTime = -timestamp;
                else
                {
                    // On the first real repeat, the start and previous times both move to the last
                    // waiting frame. Elapsed time then counts from there, not from the first
                    // press.
                    if (repeatKeyPreviousFrameTime.Ticks < 0)
                        repeatKeyPreviousFrameTime = repeatKeyStartFrameTime = -repeatKeyPreviousFrameTime;
                    bool handled;
                    // Only the most recently added key repeats. The two times passed are the total
                    // time since the repeat start and the time since the previous frame. A false
                    // result from the view stops the loop.
                    if (!Element.OnGeoViewKeyDown(repeatKeys.Last(), true, timestamp - repeatKeyStartFrameTime, timestamp - repeatKeyPreviousFrameTime, out handled))
                        EndKeyLoop();
                    repeatKeyPreviousFrameTime = timestamp;
                }
            }
            else
                EndKeyLoop();
        }
        #endregion

        #region Holding point & release

        /// <summary>
        /// A protected method to the for the Hold event. This method is used when the user presses the screen and holds down
        /// the key for an extended amount of time
        /// </summary>
        /// <param name="screenLocation">A Point that describes the screen point where someone interacts with the map view UI.</param>
        /// <param name="device">A device that describes information about the device being used to interact with map view UI.</param>
        /// <returns>True if the user is pressing and holding down the screen for an extended amount of time for a Geo View point. Otherwise, returns <see langword="false" />.</returns>
        protected bool OnHoldBegin(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            return Element.OnGeoViewHolding(screenLocation, device);
        }

        /// <summary>
        /// A protected method to the for the Hold event. This method is used when the user has stopped holding the screen, resetting 
        /// the Geoview.
        /// </summary>
        /// <param name="screenLocation">A Point that describes the screen point where someone interacts with the map view UI.</param>
        /// <param name="device">A device that describes information about the device being used to interact with map view UI.</param>
        protected bool OnHoldEnd(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            return Element.OnGeoViewHoldEnded(screenLocation, device);
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Determines if a given key name is currently being held (or for a single-click method keys, pressed).
        /// </summary>
        /// <param name="keyName">The name of the key.</param>
        /// <returns><see langword="true"/> if the key is being held. Otherwise, returns <see langword="false" />.</returns>
        public abstract bool IsKeyPressed(string keyName);

        /// <summary>
        /// Determines if the given modifier key is "down".
        /// <remarks>
        /// Modifier keys include:
        /// <list type="bullet">
        /// <item><description>Alt</description></item>
        /// <item><description>Control</description></item>
        /// <item><description>Shift</description></item>
        /// <item><description>Windows</description></item>
        /// </list></remarks>
        /// </summary>
        /// <param name="modifierKeyName">The name of the modifier key.</param>
        public abstract bool IsModifierKeyPressed(string modifierKeyName);

        /// <summary>
        /// Determines if this interaction handler has simulates flick or not. 
        /// </summary>
        public abstract bool SimulatesFlick { get; }

        #endregion

        private bool isListening;

        private TimeSpan repeatKeyStartFrameTime;
        private TimeSpan repeatKeyPreviousFrameTime;
        private List<string> repeatKeys = new List<string>();

        /// <summary>
        /// Cancels any simulated flick. The base implementation does nothing.
        /// </summary>
        public virtual void CancelFlick()
        {
        }
    }
}
