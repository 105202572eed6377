/*
 * Carries a map tap for the map tools: the tapped location and the modifier keys held during the
 * tap.
 */
using zalnetec.awm.ArcGis.Objects;
using System.Windows.Input;

namespace zalnetec.awm.ArcGis
{
    public class GeoViewTappedEventArgs
    {
        public ModifierKeys Modifiers { get; set; }
        public MapPoint Location { get; set; }
    }
}
