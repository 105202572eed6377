/*
 * Turns a GeoJSON-like GIP road export into a RoadNetwork. Read deserializes the file into a
 * GipRoadNetworkModel. Convert then keeps motor-traffic features, builds one arc per kept feature
 * through CreateArc, and drops duplicates between the two TYPE_NAME groups. After adding the arcs,
 * it creates or links opposite-direction arcs and finally adds U-turn connections between each arc
 * and its reverse. CreateArc takes every arc's Begin and End from the one IntersectionController,
 * and Convert's duplicate and reverse lookups compare those intersections.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.Intersections;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.GIP
{
    public class GipRoadNetworkFactory : Verbose
    {
        /// <summary>
        /// Kept for the factory's lifetime, so every CreateArc call of one Convert run goes through
        /// the same controller.
        /// </summary>
        private IntersectionController intersectionController;

        public GipRoadNetworkFactory(ResourceManager resources)
            :base(false)
        {
            this.intersectionController = new IntersectionController(resources);
            // Convert offsets created reverse arcs and shifts forward arcs by half of this width,
            // 1.5 with this default.
            this.RoadWidth = 3;
        }
        public double RoadWidth { get; set; }

        public string Name { get; set; }

        public GipRoadNetworkModel Read(string filename)
        {
            using (var reader = new StreamReader(filename, System.Text.Encoding.UTF8))
            {
                // The whole file is read into memory and deserialized in one step with
                // Newtonsoft.Json.
                return JsonConvert.DeserializeObject<GipRoadNetworkModel>(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// Returns null when the feature yields no position or lies outside filterRegion; otherwise
        /// its first and last points become the Begin and End intersections and only the points
        /// between them stay as nodes.
        /// </summary>
        private Arc CreateArc(GipFeature feature, GeographicRegion filterRegion)
        {
            var arc = new Arc();
            arc.ExternalId = feature.Id.ToString();
            arc.Address.Street = feature.Properties.EDGE_NAME;
            var arcNodes = new List<Node>();
            for (int i = 0; i < feature.Geometry.Coordinates.Count; i++)
            {
                for (int j = 0; j < feature.Geometry.Coordinates[i].Count; j++)
                {
                    // Values 0 and 1 are read as longitude and latitude. Each position gives at
                    // most one node; further values such as elevation are ignored.
                    if (feature.Geometry.Coordinates[i][j].Count > 1)
                    {
                        var node = new Node();
                        node.Position = new LatLon(feature.Geometry.Coordinates[i][j][1], feature.Geometry.Coordinates[i][j][0]);
                        arcNodes.Add(node);
                    }
                }
            }

            if (arcNodes.Count == 0)
                return null;

            // Without a filterRegion every arc is kept. With one, an arc is kept only if at least
            // one of its points lies in the region.
            bool skip = filterRegion != null;
            if (filterRegion != null)
            {
                // The bounding-box test rejects far-away arcs before the point-by-point Contains
                // check runs.
                if (!arcNodes.GetBoundingBox().Intersects(filterRegion.GetBoundingBox()))
                    skip = true;
                else
                {
                    foreach (var coord in arcNodes.GetCoordinates())
                    {
                        if (filterRegion.Contains(coord))
                        {
                            skip = false;
                            break;
                        }
                    }
                }
            }
            if (skip)
                return null;

            // DIRECTION 0 reverses the point order, so Begin comes from the geometry's last
            // position; 0 and 1 both give a one-way BothSides arc, 2 leaves the arc's direction
            // settings untouched and any other value throws.
            if (feature.Properties.DIRECTION == 0)
            {
                arcNodes.Reverse();
                arc.Type = ArcType.BothSides;
                arc.IsOneway = true;
            }
            else if (feature.Properties.DIRECTION == 1)
            {
                arc.Type = ArcType.BothSides;
                arc.IsOneway = true;
            }
            else if (feature.Properties.DIRECTION != 2)
            {
                throw new Exception("DIRECTION " + feature.Properties.DIRECTION + " wird nicht unterstützt!");
            }

            // The first call passes the configured IntersectionDistance; when it returns null, a
            // second call with the position alone supplies Begin. End is found the same way.
            arc.Begin = intersectionController.AddIntersection(arcNodes.First().Position, PrisatraLibraryConfiguration.Instance.Intersections.IntersectionDistance, false, false);
            if (arc.Begin == null)
            {
                arc.Begin = intersectionController.AddIntersection(arcNodes.First().Position, false);
            }
            arc.End = intersectionController.AddIntersection(arcNodes.Last().Position, PrisatraLibraryConfiguration.Instance.Intersections.IntersectionDistance, false, false);
            if (arc.End == null)
            {
                arc.End = intersectionController.AddIntersection(arcNodes.Last().Position, false);
            }
            // The end points are now carried by Begin and End, so they leave the node list; a line
            // of 5 points keeps 3 inner nodes.
            arcNodes.RemoveAt(0);
            arcNodes.RemoveLast();
            arc.Nodes.AddRange(arcNodes);
            return arc;
        }

        /// <summary>
        /// Builds and returns the network; usedFeatures lists each feature whose arc was sorted
        /// into one of the two TYPE_NAME lists. The new network is registered in
        /// Impl.Instance.Resources before any arc is created.
        /// </summary>
        public RoadNetwork Convert(GipRoadNetworkModel model, GeographicRegion region, out List<GipFeature> usedFeatures)
        {
            var roadNetwork = new RoadNetwork();
            roadNetwork.Name = this.Name;
            roadNetwork.IsActive = true;
            Impl.Instance.Resources.Add(roadNetwork);
            usedFeatures = new List<GipFeature>(); 

            var list2wayForward = new List<Arc>();
            var list2wayReverse = new List<Arc>();
            var filter = new GipFeatureFilter();
            // Only features whose DEFVAL_NAME equals this exact string pass; TYPE_NAME and VALUE
            // stay unset and so match anything.
            filter.DEFVAL_NAME = "Motorisierter Straßenverkehr";

            for (int i = 0; i < model.Features.Count; i++)
            {
                var feature = model.Features[i];
                if (!filter.Match(feature.Properties))
                    continue;

                var arc = CreateArc(feature, region);
                if (arc != null)
                {
                    // Arcs with any other TYPE_NAME still create their intersections but are never
                    // added to the network. Only features whose arc is kept are recorded as used.
                    if (feature.Properties.TYPE_NAME == "Geschwindigkeitsbeschränkung")
                    {
                        list2wayForward.Add(arc);
                        usedFeatures.Add(feature);
                    }
                    else if (feature.Properties.TYPE_NAME == "Erlaubt")
                    {
                        list2wayReverse.Add(arc);
                        usedFeatures.Add(feature);
                    }
                }

                OnProgressChanged(i, model.Features.Count);
                OnMessageAnnounced("{0} von {1} Features verarbeitet", i, model.Features.Count);
            }
            OnProgressChanged(0);
            OnMessageAnnounced("Entferne doppelte Streckenabschnitte");
            // Iterates over a copy because arcs are removed from list2wayForward inside the loop.
            // A forward arc is dropped when any reverse-list arc joins the same two intersections
            // in either order, so for such a pair only the "Erlaubt" arc remains; the dropped
            // arc's feature stays in usedFeatures.
            foreach(var a in list2wayForward.ToList())
            {
                OnProgressChanged(list2wayForward.IndexOf(a), list2wayForward.Count);
                var reverse = list2wayReverse.FirstOrDefault(x => (x.Begin == a.Begin && x.End == a.End) || (x.Begin == a.End && x.End == a.Begin));
                if (reverse != null)
                {
                    list2wayForward.Remove(a);
                }
            }
           
            OnProgressChanged(0);
            OnMessageAnnounced("Füge Streckenabschnitte zum Streckennetz hinzu");
            // Reverse-list arcs are added first, then the remaining forward arcs, with progress
            // set to 50 in between.
            foreach (var arc in list2wayReverse)
            {
                roadNetwork.Add(arc);
            }

            OnProgressChanged(50);

            foreach (var arc in list2wayForward)
            {
                roadNetwork.Add(arc);
            }

            OnMessageAnnounced("Erstelle Gegenfahrbahnen");
            var backwardArcs = new List<Arc>();
            // An existing arc from End back to Begin without its own Reverse is adopted as the
            // reverse; if none exists and the arc is two-way, ArcToolHelper builds one offset by
            // half the road width. Both become two-way RightSide arcs, and the arc's nodes are
            // shifted by the same half width. An exception while pairing one arc is caught and the
            // loop goes on with the next.
            foreach (var arc in roadNetwork)
            {
                
                try
                {
                    var backward = roadNetwork.WithIntersections(arc.End, arc.Begin);
                    if ( (backward != null && backward.Reverse == null) || (backward == null && arc.IsOneway == false))
                    {
                        if(backward == null)
                            backward = new ArcToolHelper().CreateReverse(arc, RoadWidth / 2);
                        arc.Reverse = backward;
                        arc.IsOneway = false;
                        arc.Reverse.IsOneway = false;
                        arc.Type = ArcType.RightSide;
                        arc.Reverse.Type = ArcType.RightSide;
                        RoadNetworkHelper.CreateAnchorNodes(arc, 3, true, true);
                        var nodesToMove = new List<Node>(arc.Nodes);
                        // The start point is put in front as a new Node built from arc.Begin, so
                        // the shift works on the line from its beginning; arc.End is not part of
                        // the list.
                        nodesToMove.Insert(0, new Node(arc.Begin));
                        GeographicHelper.Shift(nodesToMove, RoadWidth / 2);
                        backwardArcs.Add(backward);
                    }
                }catch(Exception)
                {
                    
                }
            }
            // Collected arcs are added only after the loop, so roadNetwork is not changed while it
            // is being enumerated.
            roadNetwork.AddRange(backwardArcs);
            OnProgressChanged(80);
            OnMessageAnnounced("Berechne Abbiegungen");
            // Every arc that has a Reverse gets a zero-cost U-turn connection to it.
            foreach (var arc in roadNetwork)
            {
                if(arc.Reverse != null)
                {
                    arc.AddConnection(arc.Reverse, new ArcConnectionAttribute { TurnType = TurnType.UTURN, Costs = 0 }, true);
                }
            }
            OnProgressChanged(100);
            OnMessageAnnounced("Streckennetz erstellt");
            return roadNetwork;
        }
    }
}
