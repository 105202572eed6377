/*
 * Draws a planning scenario on the map: an optional road network, then one dot per collection
 * point, coloured and sized by whether the point belongs to the scenario and is completely linked,
 * plus lines from linked points to their transport nodes. Brushes and the link pen are built from
 * the shared scenario configuration in the constructor. They are rebuilt whenever that
 * configuration raises PropertyChanged, so drawing uses its current colours. Six boolean switches,
 * each raising PropertyChanged when set, decide which layers appear. The scenario overload of
 * Render calls the single-node Render for each linked node, which draws a waypoint marker and a
 * line back to the collection point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using zalnetec.awm.Configuration;
using zalnetec.awm.Syralor;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Data;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Rendering
{
    public class ScenarioRenderer : PropertyChangedNotifier
    {
        public ScenarioRenderer()
        {
            // The handler ties this instance to the configuration singleton's event, so later
            // edits to colours, sizes or line thickness reach the brushes and pen.
            PrisatraLibraryConfiguration.Instance.Scenarios.PropertyChanged += Scenarios_PropertyChanged;
            PreparePens();
        }

        private void Scenarios_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PreparePens();
        }

        /// <summary>
        /// These library brushes are only initial values; PreparePens replaces all four in the
        /// constructor.
        /// </summary>
        private Brush collectionPointBrush = Brushes.Lime;
        private Brush unlinkedCollectionPointBrush = Brushes.Orange;
        private Brush linkPointBrush = Brushes.Black;
        private Brush defectPointBrush = Brushes.Red;
        private readonly Font font = new Font("Arial", 10, FontStyle.Regular);

        /// <summary>
        /// Stays null until PreparePens runs, which the constructor does before any Render call can
        /// use it.
        /// </summary>
        private Pen linkLinePen;

        /// <summary>
        /// Creates new brush and pen objects from the current configuration on each call; it runs
        /// in the constructor and on every configuration change.
        /// </summary>
        private void PreparePens()
        {
            collectionPointBrush = new SolidBrush(PrisatraLibraryConfiguration.Instance.Scenarios.CollectionPointColor);
            unlinkedCollectionPointBrush = new SolidBrush(PrisatraLibraryConfiguration.Instance.Scenarios.UnlinkedCollectionPointColor);
            defectPointBrush = new SolidBrush(PrisatraLibraryConfiguration.Instance.Scenarios.DefectCollectionPointColor);
            linkPointBrush = new SolidBrush(PrisatraLibraryConfiguration.Instance.Scenarios.WaypointRendering.Color);
            linkLinePen = new Pen(PrisatraLibraryConfiguration.Instance.Scenarios.LineColor, PrisatraLibraryConfiguration.Instance.Scenarios.LineThickness);
        }

        private bool renderLinks = true;
        public bool RenderLinks
        {
            get { return renderLinks; }
            set
            {
                renderLinks = value;
                OnPropertyChanged("RenderLinks");
            }
        }

        private bool renderUnlinkedCollectionPoints = true;
        public bool RenderUnlinkedCollectionPoints
        {
            get { return renderUnlinkedCollectionPoints; }
            set
            {
                renderUnlinkedCollectionPoints = value;
                OnPropertyChanged("RenderUnlinkedCollectionPoints");
            }
        }

        private bool renderDefectLinks = true;
        public bool RenderDefectLinks
        {
            get { return renderDefectLinks; }
            set
            {
                renderDefectLinks = value;
                OnPropertyChanged("RenderDefectLinks");
            }
        }

        private bool renderRoadNetwork = true;
        public bool RenderRoadNetwork
        {
            get { return renderRoadNetwork; }
            set
            {
                renderRoadNetwork = value;
                OnPropertyChanged("RenderRoadNetwork");
            }
        }

        private bool renderCollectionPoints = true;
        public bool RenderCollectionPoints
        {
            get { return renderCollectionPoints; }
            set
            {
                renderCollectionPoints = value;
                OnPropertyChanged("RenderCollectionPoints");
            }
        }

        private bool renderLinkDistance = false;
        public bool RenderLinkDistance
        {
            get { return renderLinkDistance; }
            set
            {
                renderLinkDistance = value;
                OnPropertyChanged("RenderLinkDistance");
            }
        }

        /// <summary>
        /// Built once from the configuration's road network and intersection settings; used only
        /// when RenderRoadNetwork is on.
        /// </summary>
        private readonly RoadNetworkRenderer roadNetworkRenderer = new RoadNetworkRenderer(PrisatraLibraryConfiguration.Instance.RoadNetworks, PrisatraLibraryConfiguration.Instance.Intersections);

        /// <summary>
        /// Converts the node's lat/lon to map pixels, lets the configured waypoint renderer draw
        /// its marker there, then draws a straight link line from the collection point pixel (cpX,
        /// cpY) to that marker.
        /// </summary>
        public void Render(int cpX, int cpY, Transport.Node node, Graphics graphics, RenderContext rc)
        {
            int otherX;
            int otherY;
            rc.Map.LatLontoXY(out otherX, out otherY, node.Position);
            PrisatraLibraryConfiguration.Instance.Scenarios.WaypointRendering.Render(otherX, otherY, graphics);
            graphics.DrawLine(linkLinePen, cpX, cpY, otherX, otherY);
        }

        /// <summary>
        /// Zeichnet alle Nodes auf der Karte
        /// </summary>
        /// <param name="cpX">Pixel X des Startknotens</param>
        /// <param name="cpY">Pixel Y des Startknotens</param>
        /// <param name="nodes">Die Knoten die zu zeichnen sind</param>
        /// <param name="g">Graphics Objekt der Karte</param>
        /// <param name="rc">RenderContext der Karte</param>
        public void Render(int cpX, int cpY, IEnumerable<Transport.Node> nodes, Graphics g, RenderContext rc)
        {
            foreach (var node in nodes)
            {
                Render(cpX, cpY, node, g, rc);
            }
        }

        public void Render(Scenario scenario, IEnumerable<CollectionPoint> collectionPoints, Graphics graphics, RenderContext rc)
        {
            // The network is drawn only when the switch is on, the scenario has a network and that
            // network reports IsActive as false.
            if (RenderRoadNetwork && scenario.Network != null && !scenario.Network.IsActive)
            {
                roadNetworkRenderer.Render(scenario.Network, graphics, rc);
            }

            foreach (var cp in collectionPoints)
            {
                LinkMode linkMode;
                bool draw = false;

                LatLon position = cp.Position;
                // A nonzero shift moves only the drawn position that many meters along heading
                // 270; the link distance label below still measures from the unshifted
                // cp.Position.
                if (PrisatraLibraryConfiguration.Instance.CollectionPoints.CoordinateRenderShift != 0)
                {
                    position = MathUtil.MoveAhead(position, 270, PrisatraLibraryConfiguration.Instance.CollectionPoints.CoordinateRenderShift, DistanceUnit.Meters);
                }
                int cpX;
                int cpY;
                rc.Map.LatLontoXY(out cpX, out cpY, position);

                // Classification: not contained gives Unlinked; contained and completely linked
                // gives CompletelyLinked; contained otherwise gives DefectLink. PartOfScenario is
                // set first and replaced inside this block in both branches.
                if (scenario.Contains(cp))
                {
                    linkMode = LinkMode.PartOfScenario;
                    if (scenario.IsCompletelyLinked(cp))
                    {
                        linkMode = LinkMode.CompletelyLinked;
                        // Links of completely linked points are drawn only with RenderLinks on,
                        // and their dot additionally needs RenderCollectionPoints; with
                        // RenderLinks off, neither the links nor the dot appear.
                        if (RenderLinks)
                        {
                            if (RenderCollectionPoints)
                            {
                                draw = true;
                            }
                            // After the loop lastnode holds the final node returned by
                            // GetLinkedNodes, and the distance label refers to that node alone.
                            Transport.Node lastnode = null;
                            foreach (var node in scenario.GetLinkedNodes(cp))
                            {
                                Render(cpX, cpY, node, graphics, rc);
                                lastnode = node;
                            }
                            if (RenderLinkDistance)
                            {
                                double linkDistance = cp.Position.DistanceTo(lastnode.Position, DistanceUnit.Meters);
                                // The distance is rounded to whole meters, e.g. 123.6 becomes "124
                                // m", and the text is placed 5 pixels right of and below the
                                // point's pixel.
                                graphics.DrawString(string.Format("{0} m", Math.Round(linkDistance)), font, Brushes.Black, (float)cpX + 5, (float)cpY + 5);
                            }

                        }

                    }
                    else
                    {
                        linkMode = LinkMode.DefectLink;
                        if (RenderDefectLinks)
                        {
                            draw = true;
                        }
                    }
                }
                else
                {
                    linkMode = LinkMode.Unlinked;
                    if (RenderUnlinkedCollectionPoints)
                    {
                        draw = true;
                    }
                }

                if (draw)
                {
                    Brush brush = collectionPointBrush;
                    // Defaults that every named case below overwrites with its own brush and size.
                    int size = PrisatraLibraryConfiguration.Instance.Scenarios.CollectionPointSize;
                    switch (linkMode)
                    {
                        case LinkMode.Unlinked:
                            {
                                brush = unlinkedCollectionPointBrush;
                                size = PrisatraLibraryConfiguration.Instance.Scenarios.UnlinkedCollectionPointSize;
                                break;
                            }
                        case LinkMode.PartOfScenario:
                            {
                                brush = defectPointBrush;
                                size = PrisatraLibraryConfiguration.Instance.Scenarios.DefectCollectionPointSize;
                                break;
                            }
                        case LinkMode.DefectLink:
                            {
                                brush = defectPointBrush;
                                size = PrisatraLibraryConfiguration.Instance.Scenarios.DefectCollectionPointSize;
                                break;
                            }
                        case LinkMode.CompletelyLinked:
                            {
                                brush = collectionPointBrush;
                                size = PrisatraLibraryConfiguration.Instance.Scenarios.CollectionPointSize;
                                break;
                            }
                        default:
                            throw new Exception("Der LinkMode " + linkMode.ToString() + " ist nicht gültig");
                    }
                    // Centres the circle on the point: with size 9 and cpX 100 the left edge is
                    // (int)(100 - 4.5) = 95 and the width is 9.
                    graphics.FillEllipse(brush, (int)(cpX - size / 2.0), (int)(cpY - size / 2.0), size, size);
                }
            }
        }

        /// <summary>
        /// Classifies a collection point relative to the scenario; only used to pick the brush and
        /// size of its dot.
        /// </summary>
        private enum LinkMode
        {
            Unlinked,
            PartOfScenario,
            CompletelyLinked,
            DefectLink
        }


    }
}
