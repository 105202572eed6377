/*
 * Gives only guidance for marking arcs as right-sided. A plain click, and any keyed click without
 * Ctrl, reports StartupHint as an error. The candidates are copied from the network with ToList at
 * construction, so arcs added later are not included.
 */
using zalnetec.awm.Transport.RoadNetworks;
using Zennetia.SyraLor;
using System;
using System.Windows.Forms;
using System.Linq;
using zalnetec.awm.Data;
using System.Drawing;

namespace zalnetec.awm.Maps.Tools.Transport.Arcs
{
    /// <summary>
    /// Streckenabschnitt als Rechtsseitig markieren
    /// </summary>
    public class SetRightSideArcTool : SelectLineObjectTool<Arc>
    {
        private IMapHost map;
 
        private ResourceManager resources;

        private RoadNetwork network;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="resources">Resourcen</param>
        /// <param name="network">Streckennetz</param>
        /// <param name="map">Kartenserver</param>
        public SetRightSideArcTool(ResourceManager resources, RoadNetwork network, IMapHost map)
            : base(network.ToList(), "Streckenabschnitt als RECHTSSEITIG markieren")
        {
            this.network = network;
            this.map = map;
            this.resources = resources;
            StartupHint = "Verwenden Sie Strg + Klick um Streckenabschnitte als RECHTSSEITIG zu markieren";
        }

        /// <summary>
        /// Linksklick
        /// </summary>
        /// <param name="p">Bildschirmkoordinaten</param>
        /// <param name="c">Koordinate</param>
        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            OnError(StartupHint);
        }

        /// <summary>
        /// Linksklick mit gedrückter Taste
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        /// <param name="k"></param>
        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            try
            {
                // Ctrl is the only modifier accepted here; any other keyed click just shows the
                // hint.
                if (!IsKeyPressed(k, Keys.Control))
                {
                    OnError(StartupHint);
                }
            }
            catch (Exception ex)
            {
                // An exception raised while reporting is shown through OnError with its message
                // text.
                OnError(ex.Message);
            }
        }
    }
}
