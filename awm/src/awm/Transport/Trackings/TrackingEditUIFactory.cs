/*
 * Keeps one open edit window per tracking Id, so repeated requests for the same tracking return
 * the existing window. A new window is created with the shared resources, registered in a static
 * list, and removed from that list when its Closed event fires.
 */
using zalnetec.awm.Maps;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Transport.Trackings
{
    public static class TrackingEditUIFactory
    {

        #region Fields

        private static List<TrackingEditXUI> trackingEditUIs = new List<TrackingEditXUI>();

        #endregion


        #region Static Methods 

        public static TrackingEditXUI GetTrackingEditUI(Tracking t, IMapHost map)
        {
            // Matching is by Id, so a different Tracking instance with the same Id reuses the
            // window built for the first one.
            TrackingEditXUI editUI = trackingEditUIs.FirstOrDefault(u => u.Tracking.Id == t.Id);
            if (editUI == null)
            {
                editUI = new TrackingEditXUI(t, Impl.Instance.Resources, map);
                trackingEditUIs.Add(editUI);
                editUI.Closed += (sender, e) =>
                {
                    // Iterates over a copy because removing from the list being enumerated would
                    // throw; every entry with this tracking's Id is removed.
                    foreach (TrackingEditXUI trackEditUI in trackingEditUIs.ToList())
                    {
                        if (trackEditUI.Tracking.Id == t.Id)
                        {
                            trackingEditUIs.Remove(trackEditUI);
                        }
                    }
                };
            }
            return editUI;
        }

        #endregion
    }
}
