/*
 * Tour-location tool whose Ctrl + left click calls the inherited Move with the clicked coordinate;
 * any other key combination reports the startup hint as an error. Plain left clicks are not
 * overridden and stay with the base tool, and the hint tells the user to choose the location with
 * such a click first.
 */
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Tools;
using Zennetia.SyraLor;
using zalnetec.awm.Gis;
using System.Windows.Forms;

namespace zalnetec.awm.Maps.Tools.Geographic.Locations
{
    /// <summary>
    /// Tool for moving of <see cref="TourLocation"/>
    /// </summary>
    public class MoveTourLocationTool : EditTourLocationTool
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public MoveTourLocationTool(ResourceManager resources) : base(resources)
        {
            Name = "Tourstandorte verschieben";
            HelpPage = "Standorte#Standort_verschieben";
            StartupHint = "Mit einem Klick den Tourstandort auswählen den Sie verschieben möchten, mit Strg + Klick die neue Koordinate wählen";
            IsCreateEnabled = false;
            IsMoveEnabled = false;
            IsDeleteEnabled = false;
        }

        #endregion

        #region Methods

        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            if (IsKeyPressed(k, Keys.Control))
            {
                Move(c);
            }
            else
            {
                // Without Ctrl, the click is reported as an error with the startup hint instead of
                // moving anything.
                OnError(StartupHint);
            }
        }

        #endregion
    }
}
