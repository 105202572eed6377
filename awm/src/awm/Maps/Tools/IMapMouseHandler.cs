/*
 * Callbacks for map mouse events. Each call gets the screen Point and the map LatLon, and the key
 * variants also get the held Keys.
 */
using System.Drawing;
using System.Windows.Forms;
using Zennetia.SyraLor;



namespace zalnetec.awm.Maps.Tools
{
    public interface IMapMouseHandler
    {
        void LeftMouseClick(Point p, LatLon c);
        void RightMouseClick(Point p, LatLon c);
        void KeyLeftMouseClick(Point p, LatLon c, Keys k);
        void KeyRightMouseClick(Point p, LatLon c, Keys k);
        void MouseMove(Point p, LatLon c);
    }
}
