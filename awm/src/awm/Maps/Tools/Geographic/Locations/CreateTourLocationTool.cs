/*
 * Turns the tour-location editor into a create-only tool. Deleting, moving and selecting are
 * switched off, and a plain left click only reports the startup hint as an error. A Shift + left
 * click creates a tour location at the clicked coordinate through the inherited Create. The
 * parameterless base constructor is used, so no ResourceManager is passed.
 */
using System.Drawing;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Tools;
using Zennetia.SyraLor;
using zalnetec.awm.Gis;
using System.Windows.Forms;

namespace zalnetec.awm.Maps.Tools.Geographic.Locations
{
    /// <summary>
    /// Tool for creation of <see cref="TourLocation"/>
    /// </summary>
    public class CreateTourLocationTool : EditTourLocationTool
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public CreateTourLocationTool()
        {
            Name = "Tourstandort erstellen";
            StartupHint = "Mit Shift + Klick neuen Tourstandort erstellen";
            HelpPage = "Tourstandorte erstellen";
            IsDeleteEnabled = false;
            IsMoveEnabled = false;
            IsSelectEnabled = false;           
        }

        #endregion

        #region Methods

        public override void LeftMouseClick(Point p, LatLon c)
        {
            OnError(StartupHint);
        }

        public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
        {
            if (IsKeyPressed(k, Keys.Shift))
            {
                // Only the map coordinate c is passed on; the screen point p is not used.
                Create(c);
            }
            else
            {
                OnError(StartupHint);
            }
        }

        #endregion
    }
}
