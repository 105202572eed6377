/*
 * Picks a map position: each left click stores the clicked coordinate in SelectedPosition and
 * raises Finished with it.
 */
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools
{
    public class SelectCoordinateTool : MapTool
    {
        public SelectCoordinateTool()
            : base("Position auswählen")
        { }

        public LatLon SelectedPosition { get; private set; }

        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            SelectedPosition = c;
            OnFinished(c);
        }
    }
}
