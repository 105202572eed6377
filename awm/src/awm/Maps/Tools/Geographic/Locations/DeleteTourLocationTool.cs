/*
 * Restricts the tour-location editor to deletion. Creating, moving and selecting are switched off,
 * and an Alt + left click deletes through the inherited Delete at the clicked coordinate. A plain
 * click, or a click with any other key, reports the startup hint as an error.
 */
using System.Drawing;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Tools;
using Zennetia.SyraLor;
using System.Windows.Forms;

namespace zalnetec.awm.Maps.Tools.Geographic.Locations
{
    /// <summary>
    /// Tool for deletion of <see cref="TourLocation"/>
    /// </summary>
    public class DeleteTourLocationTool : EditTourLocationTool
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DeleteTourLocationTool(ResourceManager resources) : base(resources)
        {
            Name = "Tourstandort löschen";
            StartupHint = "Verwenden Sie Alt + Klick zum Löschen von Tourstandorten!";
            HelpPage = "Standorte#Standort_löschen";
            IsCreateEnabled = false;
            IsMoveEnabled = false;
            IsSelectEnabled = false;
        }

        #endregion

        #region Methods

        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            OnError(StartupHint);
        }

        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            if (IsKeyPressed(k, Keys.Alt))
            {
                // Only the map coordinate c is passed on; the screen point p is not used.
                Delete(c);
            }
            else
            {
                OnError(StartupHint);
            }
        }

        #endregion
    }
}
