/*
 * Builds one new arc over several clicks and adds it to the road network. The arc field holds the
 * arc under construction between calls. A plain click first picks the start intersection nearest
 * to the click, and later plain clicks append intermediate nodes. Alt+click drops the last node.
 * Shift+click picks or creates the end intersection, checks for loops and duplicates, links or
 * creates the opposite arc, adds everything to Network and clears the field. Render draws the
 * current state after each step, so the start click must come before the nodes and the finishing
 * click.
 */
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Transport.Arcs
{
    /// <summary>
    /// Dient zum Einfügen von Streckenabschnitten
    /// </summary>
    public class DrawArcTool : MapTool
    {
        /// <summary>
        /// Resourcen
        /// </summary>
        private ResourceManager resources;

        /// <summary>
        /// Streckenabschnitt, das gerade erzeugt wird
        /// </summary>
        private Arc arc;

        /// <summary>
        /// Stift für den Streckenabschnitt
        /// </summary>
        private Pen pen;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="resources">Resourcen</param>
        /// <param name="network">Streckennetz</param>
        /// <param name="clickRadius">Radius für die Suche von Objekten (Kreuzungen)</param>
        /// <param name="arcType">Aoolatyp des Streckenabschnitts</param>
        public DrawArcTool(ResourceManager resources, RoadNetwork network, int clickRadius, ArcType arcType)
            : base("Streckenabschnitt einfügen", clickRadius)
        {
            Network = network;
            this.resources = resources;
            StartupHint = "Wählen Sie mit einem Klick die Startkreuzung";
            // Red at alpha 188 of 255 lets the map show through, and the width of 5 with a round
            // start cap and an arrow end cap makes the drawn direction of travel visible.
            pen = new Pen(Color.FromArgb(188, Color.Red), 5);
            pen.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;
            pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
            ArcType = arcType;
        }

        /// <summary>
        /// Gibt das Streckennetz zurück
        /// </summary>
        public RoadNetwork Network { get; private set; }

        /// <summary>
        /// Aoloatyp des Streckenabschnitts
        /// </summary>
        public ArcType ArcType { get; set; }

        /// <summary>
        /// Benutzer klickt die Karte an
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            try
            {
                // A new arc is only created when none is in progress; after a failed start search
                // the arc without Begin is kept and the next click tries again.
                if (arc == null)
                {
                    arc = new Arc();
                    // The type is copied once at creation, so changing ArcType while drawing only
                    // affects the next arc.
                    arc.Type = ArcType;
                }
                if (arc.Begin == null)
                {
                    // Searches all intersections of the resources within ClickRadius of the
                    // clicked coordinate; a null result means none was close enough and Begin
                    // stays unset.
                    arc.Begin = Data.KDTreeController.Instance.GetNearestNeighbour<Intersection>(c, ClickRadius, resources.GetAll<Intersection>());
                    if (arc.Begin == null)
                    {
                        OnError("Es wurde keine Kreuzung in der Nähe gefunden, wählen Sie eine andere Koordinate!");
                    }
                    else
                    {
                        OnMessage(
                                "Mit Klicks die Zwischenpunkte erstellen, mit Shift + Klick den Streckenabschnitt abschließen. " +
                                "Zusätzlich Strg für die Gegenfahrbahn drücken.");
                    }
                }
                else
                {
                    arc.Nodes.Add(new Node(c));
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Linksklick abgeschlossen
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        /// <param name="k"></param>
        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            try
            {
                // Shift is tested first, so Shift+Alt finishes the arc instead of dropping a node.
                if (IsKeyPressed(k, Keys.Shift))
                {
                    // Each finishing click searches again and replaces any End left from an
                    // earlier attempt.
                    arc.End = Data.KDTreeController.Instance.GetNearestNeighbour<Intersection>(c, ClickRadius, resources.GetAll<Intersection>());
                    if (arc.End == null)
                    {
                        // Benutzer fragen ob Intersection erzeugt werden soll
                        OnUpdateMap();
                        if (System.Windows.Forms.MessageBox.Show(
                                $"Es wurde keine Kreuzung im Umkreis von {ClickRadius} Metern gefunden.\r\nWollen Sie eine neue Kreuzung an der ausgewählten Koordinate erstellen?", 
                                "Kreuzung", 
                                MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            arc.End = new IntersectionController(resources).AddIntersection(c, ClickRadius, false, false);
                        }
                        else
                        {
                            // Declining throws; the catch below shows the message while Begin and
                            // the nodes stay, so the user can Shift+click at another spot.
                            throw new Zalnetec.Library.UserErrorException("Abgebrochen");
                        }
                    }
                    if (arc.Begin == null)
                    {
                        throw new Zalnetec.Library.UserErrorException("Es wurde keine Startkreuzung ausgewählt");
                    }
                    // End can still be null here only if AddIntersection returned null; the arc is
                    // kept and no exception is raised.
                    if (arc.End == null)
                    {
                        OnError("Es wurde keine Endkreuzung ausgewählt");
                        return;
                    }
                    // On a loop or a duplicate, End is cleared before throwing, so the arc in
                    // progress returns to its unfinished state and can be finished again.
                    if (arc.IsLoop())
                    {
                        arc.End = null;
                        throw new ArcLoopException("Schleifen sind nicht erlaubt!");
                    }
                    if (Network.WithIntersections(arc.Begin, arc.End) != null)
                    {
                        arc.End = null;
                        throw new Zalnetec.Library.UserErrorException("Es existiert bereits ein Streckenabschnitt zwischen diesen beiden Kreuzungen");
                    }
                    arc.SetDirty();

                    // The opposite direction is looked up before the Ctrl check, so an existing
                    // opposite arc gets linked as the reverse even when Ctrl is not held.
                    Arc reverse = Network.WithIntersections(arc.End, arc.Begin);

                    // ggf. Gegenrichtung erstellen
                    if (IsKeyPressed(k, Keys.Control))
                    {
                        // With Ctrl the user asks for a new opposite arc, which is refused when
                        // one already exists; the new arc is then not added.
                        if (reverse != null)
                        {
                            throw new Zalnetec.Library.UserErrorException("Es existiert bereits ein Streckenabschnitt in Gegenrichtung.");
                        }
                        // The opposite arc is built from this arc with an offset of half the
                        // configured road size, e.g. a RoadSize of 8 gives 4.
                        reverse = new ArcToolHelper().CreateReverse(arc, Configuration.PrisatraLibraryConfiguration.Instance.RoadNetworks.RoadSize / 2.0);
                    }

                    if (reverse != null)
                    {
                        // The Reverse links are set on both arcs so each can reach the other,
                        // whether the opposite arc is new or already in the network.
                        reverse.Reverse = arc;
                        reverse.SetDirty();
                        arc.Reverse = reverse;

                        //Ränder der Streckenabschnitte tauschen!
                        List<Node> reverseNodes = new List<Node>(arc.Nodes);
                        reverseNodes.Insert(0, new Node(arc.Begin));
                        GeographicHelper.Shift(reverseNodes, Configuration.PrisatraLibraryConfiguration.Instance.RoadNetworks.RoadSize / 2.0);
                    }

                    // Streckenabschnitt(e) zum Graph hinzufügen:
                    Network.Add(arc);
                    // An opposite arc found in Network is already contained, so only a newly
                    // created one is added.
                    if (reverse != null && !Network.Contains(reverse))
                    {
                        Network.Add(reverse);
                    }

                    // prüfen ob Streckenabschnitt in Teilstrecken eingefügt wurde, evtl. Angaben aktualisieren
                    Network.UpdateReverses(arc);
                    OnMessage("Der Streckenabschnitt wurde zum Streckennetz hinzugefügt.");

                    // Clearing the field ends this arc; the next plain click starts a new one with
                    // the current ArcType.
                    arc = null;
                }
                else if (IsKeyPressed(k, Keys.Alt))
                {
                    // Nodes are removed from the end one at a time; with no arc or no nodes the
                    // click does nothing.
                    if (arc != null && arc.Nodes.Count > 0)
                    {
                        // letzten Punkt entfernen
                        arc.Nodes.RemoveLast();
                    }
                }
                else
                {
                    OnError("Mit Shift + Klick den Streckenabschnitt abschließen, zusätzlich Strg drücken für die Gegenfahrbahn!");
                }
            }
            catch (Exception ex)
            {
                OnError(ex.Message);
            }
        }

        /// <summary>
        /// Entsprechenden Change zeichnen
        /// </summary>
        /// <param name="graphics">Zeichenbereich</param>
        /// <param name="rc">Render context</param>
        public override void Render(Graphics graphics, RenderContext rc)
        {
            try
            {
                if (arc != null)
                {
                    List<LatLon> l = new List<LatLon>();
                    if (arc.Begin != null)
                    {
                        // runden Kreuzungskreis zeichnen
                        System.Drawing.Point start = zalnetec.awm.Syralor.SyralorHelper.Convert(rc.Map, arc.Begin.Position, 0, 0);
                        // Draws a 20-pixel dot centred on the start: a start at screen point (100,
                        // 50) fills the rectangle from (90, 40) with width and height 20.
                        graphics.FillEllipse(pen.Brush, start.X - 10, start.Y - 10, 20, 20);

                        l.Add(arc.Begin.Position);
                    }
                    foreach (Node n in arc.Nodes)
                    {
                        l.Add(n.Position);
                    }
                    if (arc.End != null)
                    {
                        l.Add(arc.End.Position);
                    }
                    System.Drawing.Point[] points = awm.Syralor.SyralorHelper.Convert(rc.Map, l);
                    // DrawLines needs at least two points, so with only Begin set the dot alone is
                    // drawn; after the first node a line appears from the start.
                    if (points.Length >= 2)
                    {
                        graphics.DrawLines(pen, points);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rendering errors are logged instead of shown, so a failed draw does not
                // interrupt the user.
                this.GetLogger().Error(ex);
            }
        }
    }
}
