/*
 * Gives only guidance for marking arcs as both-sided. A plain click, and any keyed click without
 * Ctrl, reports StartupHint as an error, while a Ctrl+click passes without an error. The candidate
 * list is copied from the network with ToList at construction, so arcs added later are not among
 * the candidates.
 */
using zalnetec.awm.Transport.RoadNetworks;
using Zennetia.SyraLor;
using System.Linq;
using System.Windows.Forms;
using zalnetec.awm.Data;

namespace zalnetec.awm.Maps.Tools.Transport.Arcs
{
    /// <summary>
    /// Streckenabschnitt als beidseitig markieren
    /// </summary>
    public class SetBothSidesArcTool : SelectLineObjectTool<Arc>
    {
        
        private IMapHost mapHost;
       
        private ResourceManager resources;

        private RoadNetwork network;

        /// <summary>
        /// Konstruktor 
        /// </summary>
        /// <param name="network">Streckennetz</param>
        public SetBothSidesArcTool(ResourceManager resources, RoadNetwork network, IMapHost mapHost) 
            : base(network.ToList(), "Streckenabschnitt als BEIDSEITIG markieren")
        {
            this.resources = resources;
            this.network = network;
            this.mapHost = mapHost;
            StartupHint = "Verwenden Sie Strg + Klick um Streckenabschnitte als BEIDSEITIG zu markieren";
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
            // Ctrl is the only modifier accepted here; Shift or Alt alone just bring up the hint
            // again.
            if (!IsKeyPressed(k, Keys.Control))
            {
                OnError(StartupHint);
            }
        }

    }
}
