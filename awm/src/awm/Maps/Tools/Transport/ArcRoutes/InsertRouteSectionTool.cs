/*
 * Map tool that builds arc route sections from clicks on the road network and hands each new
 * section to SectionCreated subscribers. A plain click creates a section without demand, and a
 * Shift+click creates one with demand. When a current section is set, only arcs near the click
 * that begin where that section's arc ends are accepted, so the route stays connected. Otherwise
 * the nearest arc within the click radius is used. The tool never changes CurrentSection itself,
 * so subscribers must update it to extend the chain.
 */
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library.Controllers;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Transport.ArcRoutes
{
    public class InsertRouteSectionTool : SelectLineObjectTool<Arc>
    {
        /// <summary>
        /// When true, a route that already has sections can be extended only from a chosen current
        /// section.
        /// </summary>
        private bool checkCurrentSection;
        private zalnetec.awm.Planning.Clustering.Cluster cluster;
        /// <summary>
        /// The section the next one must connect to; null means no connectivity constraint once the
        /// check has passed.
        /// </summary>
        private ArcRouteSection currentSection;

        public InsertRouteSectionTool(RoadNetwork roadNetwork, zalnetec.awm.Planning.Clustering.Cluster cluster, bool checkCurrentSection) : base(roadNetwork)
        {
            // Selection is turned off; clicks only insert sections.
            IsSelectEnabled = false;
            this.cluster = cluster;
            this.checkCurrentSection = checkCurrentSection;
            Name = "Routenabschnitt einfügen";
            StartupHint = "Mit einfachen Klicks Routenabschnitte als Verbindungen hinzufügen, mit Shift + Klick als Sammlung hinzufügen";
        }

        public ArcRouteSection CurrentSection
        {
            get { return currentSection; }
            set { currentSection = value; }
        }

        /// <summary>
        /// Raised with each new section; the section is not added to any route here.
        /// </summary>
        public event DataEventHandler<ArcRouteSection> SectionCreated;
        protected void OnSectionCreated(ArcRouteSection section)
        {
            SectionCreated?.Invoke(this, section);
        }

        private void InsertSection(LatLon c, bool demand)
        {
            // This reports the error and returns, so execution does not reach the
            // nearest-line branch below.
            if ((checkCurrentSection) && (CurrentSection == null) && (cluster.Route.Sections.Count > 0))
            {
                OnError("Es wurde kein Streckenabschnitt ausgewählt");
                return;
            }

            if (CurrentSection != null)
            {
                // Candidate arcs are limited to ClickRadius around the click.
                var lines = GetLinesInRange(c, ClickRadius);
                if (lines.Count > 0)
                {
                    List<Arc> connectingLines = new List<Arc>();
                    foreach (var l in lines)
                    {
                        // An arc connects when its Begin is the same Intersection as the current
                        // arc's End, compared with ==.
                        Intersection start = CurrentSection.Arc.End;
                        if (l.Begin == start)
                            connectingLines.Add(l);
                    }

                    // The candidates are already within ClickRadius, so no further distance limit
                    // is applied when picking the nearest connecting arc.
                    Arc nearestLine = c.GetNearestArc(connectingLines, double.MaxValue);
                    if (nearestLine != null)
                    {
                        ArcRouteSection section = new ArcRouteSection();
                        section.Arc = nearestLine;
                        section.Demand = demand;
                        OnSectionCreated(section);
                        return;
                    }
                }
                // Reached both when no arc is in range and when none of the arcs in range
                // connects.
                OnError("Es wurde kein Streckenabschnitt im Umkreis von {0} Metern gefunden!", ClickRadius);
            }
            else
            {
                // Unconstrained path, used when there is no current section, including a first
                // section on an empty route.
                var l = GetNearestLine(c);
                if (l == null)
                {
                    OnError("Es wurde kein Streckenabschnitt im Umkreis von {0} Metern gefunden!", ClickRadius);
                    return;
                }
                ArcRouteSection section = new ArcRouteSection();
                section.Arc = l;
                section.Demand = demand;
                OnSectionCreated(section);
            }
        }

        public override void LeftMouseClick(Point p, LatLon c)
        {
            // A plain click inserts a section with Demand false.
            InsertSection(c, false);
        }

        public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
        {
            // Only Shift inserts, with Demand true; other modifiers are ignored.
            if (IsKeyPressed(k, Keys.Shift))
                InsertSection(c, true);
        }
    }
}
