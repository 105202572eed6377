/*
 * Edits turn information between two consecutive arcs. A plain click selects the incoming arc
 * through the base class. Ctrl+click then picks the outgoing arc among those starting where the
 * incoming one ends, and it invokes the handler passed to the constructor, which can read
 * Outgoing. Alt+click, after confirmation, removes the connection from the incoming arc to
 * Outgoing and clears both selections. Render shows the incoming arc in red and the outgoing one
 * in blue.
 */
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.RoadNetworks;
using System;
using System.Linq;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Transport.Arcs
{
    /// <summary>
    /// Vereinigt Streckenabschnitte
    /// </summary>
    public class SetArcConnectionTool : SelectLineObjectTool<Arc>
    {
        /// <summary>
        /// Ereignis umgelenkt 
        /// </summary>
        public event Action ArcConnectionCreated;

        /// <summary>
        /// Umlenkung setzen
        /// </summary>
        protected void OnArcConnectionCreated()
        {
            this.ArcConnectionCreated?.Invoke();
        }

        /// <summary>
        /// Handler zum setzen der Streckenabschnitts-Verbindung
        /// </summary>
        private Action arcConnectionHandler;

        private RoadNetwork network;

        /// <summary>
        /// Ausgehender Arc bei Turns
        /// </summary>
        public Arc Outgoing { get; set; }

        /// <summary>
        /// Renderer für ausgewählte Strecken
        /// </summary>
        private Maps.Rendering.SelectedLineRenderer renderer = new Maps.Rendering.SelectedLineRenderer();

        /// <summary>
        /// Konstruktor 
        /// </summary>
        /// <param name="network">Streckennetz</param>
        /// <param name="arcConnectionHandler">Handler ArcConnection anzeigen</param>
        public SetArcConnectionTool(RoadNetwork network, Action arcConnectionHandler) 
            : base(network, "Abbiegehinweise bearbeiten")
        {
            this.network = network;
            // The handler is called only after an outgoing arc was found, so it can rely on both
            // SelectedObject and Outgoing being set.
            this.arcConnectionHandler = arcConnectionHandler;
            StartupHint = "Wählen Sie mit einem Klick den ersten Streckenabschnitt aus";
        }

        /// <summary>
        /// Linksklick
        /// </summary>
        /// <param name="p">Bildschirmkoordinaten</param>
        /// <param name="c">Koordinate</param>
        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            // The base click decides the selection; the follow-up hint is only shown when an arc
            // was selected.
            base.LeftMouseClick(p, c);
            if (SelectedObject != null)
            {
                OnMessage("Wählen Sie jetzt mit Strg+Klick den zweiten Streckenabschnitt!");
            }
        }

        /// <summary>
        /// Linksklick mit gedrückter Taste
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        /// <param name="k"></param>
        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            // Both the Ctrl and the Alt action need the incoming arc, so without it the click only
            // reports an error.
            if (SelectedObject == null)
            {
                OnError("Sie müssen zuerst mit einem Klick den ersten Streckenabschnitt auswählen!");
                return;
            }

            if (IsKeyPressed(k, Keys.Control))
            {
                // Only arcs whose begin intersection is the end of the selected arc qualify, so
                // the outgoing arc continues from the incoming one.
                Outgoing = ArcExtensions.GetNearestArc(c, network.WithBeginIntersection(SelectedObject.End).ToList(), ClickRadius);
                if (Outgoing == null)
                {
                    OnError("Es wurde kein Streckenabschnitt im Umkreis von {0} Metern gefunden!", ClickRadius);
                    return;
                }
                else
                {
                    // The map is refreshed with the new Outgoing highlight before the handler
                    // runs.
                    this.OnUpdateMap();
                    this.arcConnectionHandler();
                }
            }
            else if (IsKeyPressed(k, Keys.Alt))
            {
                // This confirmation uses the WPF MessageBox, unlike the Windows Forms dialogs used
                // by the other tools.
                if (System.Windows.MessageBox.Show(
                        "Sind Sie sicher, dass Sie die Abbiegeinformationen für diesen Streckenabschnitt löschen wollen?",
                        "Abbiegehinweis löschen",
                        System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    SelectedObject.RemoveConnection(Outgoing);
                    SelectedObject = null;
                    Outgoing = null;
                }
            }
        }

        /// <summary>
        /// Zeichnen
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="rc"></param>
        public override void Render(System.Drawing.Graphics graphics, RenderContext rc)
        {
            if (SelectedObject != null)
            {
                // One renderer serves both arcs, so its colour is set right before each draw;
                // alpha 200 of 255 keeps the highlight slightly transparent.
                renderer.PenColor = System.Drawing.Color.FromArgb(200, System.Drawing.Color.Red);
                renderer.Render(graphics, rc, SelectedObject);
            }

            if (Outgoing != null)
            {
                renderer.PenColor = System.Drawing.Color.FromArgb(200, System.Drawing.Color.Blue);
                renderer.Render(graphics, rc, Outgoing);
            }
        }
    }
}
