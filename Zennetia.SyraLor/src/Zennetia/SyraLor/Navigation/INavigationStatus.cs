using System;
using Zennetia.SyraLor.Mapping;

namespace Zennetia.SyraLor.Navigation
{
    /// <summary>
    /// This interface is the normal drawing interface for any of the Navigation module components.
    /// </summary>
    public interface INavigationStatus : IMapRenderer, IMapMouseHandler
    {
        /// <summary>
        /// Provide information relating to the address of the destination
        /// </summary>
        /// <param name="address">The address of the destination</param>
        /// <param name="displayNameMode">How to display the address</param>
        void SetAddress(Address address, DisplayNameMode displayNameMode);

        /// <summary>
        /// Provides information about the speed limit according to the route,
        /// and also what the vehicle speed is.
        /// </summary>
        void SetSpeed(int speedLimit, bool limitIsPosted, int vehicleSpeed, SpeedUnit units);

        /// <summary>
        /// Provide information relating to the next instruction or events on the journey
        /// </summary>
        /// <param name="distance">Small string indicated distance to next instruction event</param>
        /// <param name="instruction">Next instruction or event</param>
        void SetInstruction(string distance, string instruction);

        /// <summary>
        /// Provide information relating to the current position and status of the GPS system
        /// </summary>
        /// <param name="info"></param>
        void SetGpsInfo(string info);

        /// <summary>
        /// Provide the estimated time of arrival and the remaining distance
        /// </summary>
        void SetEta(TimeSpan eta, string distRemaining);

        /// <summary>
        /// Shows the next turn on the display; HideUpcomingTurn is the matching call that clears
        /// it.
        /// </summary>
        void SetUpcomingTurn(NavigationEvent navigationEvent);

        /// <summary>
        /// Display a status message on the UI
        /// </summary>
        /// <param name="major">A key message</param>
        /// <param name="minor">Some minor qualification</param>
        void SetStatusMessage(string major, string minor);

        /// <summary>
        /// Hides the instruction ui
        /// </summary>
        void HideInstructions();

        /// <summary>
        /// Hides the ETA ui
        /// </summary>
        void HideEta();

        /// <summary>
        /// Clears what SetUpcomingTurn showed; the other Hide calls leave this display alone.
        /// </summary>
        void HideUpcomingTurn();
        /// <summary>
        /// Shows that navigation is off.
        /// </summary>
        void SetNavigationOff();

        /// <summary>
        /// Raised if the user requests directions to the currently specified destination.
        /// </summary>
        event EventHandler RequestDirections; 
    }
}
