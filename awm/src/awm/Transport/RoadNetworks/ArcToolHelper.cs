/*
 * Builds and removes arcs in a road network. CreateReverse makes the opposite-direction twin of a
 * two-way arc, offsets its nodes and links the two arcs to each other. RemoveArcFromGraph breaks
 * that link in both directions, removes the arc from the network and resets its IdRoadNetwork to
 * -1. Before removing, it can ask the user through a Yes/No dialog when scenarios or clusters use
 * the arc.
 */
using Zalnetec.Library.Extensions;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Database.Brokers;
using zalnetec.awm.Gis;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Visuals;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace zalnetec.awm.Transport.RoadNetworks
{
    public class ArcToolHelper
    {
        /// <summary>
        /// Returns null without changing anything for a one-way arc or one that already has a
        /// reverse; shift is handed to GeographicHelper.Shift as the offset.
        /// </summary>
        public Arc CreateReverse(Arc edge, double shift)
        {
            if (edge.IsOneway || edge.Reverse != null)
                return null;

            // Begin and End are swapped, and only street, zip code and city are copied into the
            // reverse's address.
            var reverse = new Arc
            {
                IdRoadNetwork = edge.IdRoadNetwork,
                Begin = edge.End,
                End = edge.Begin,
                Type = edge.Type,
                Address =
                {
                    Street = edge.Address.Street,
                    Zipcode = edge.Address.Zipcode,
                    City = edge.Address.City
                }
            };

            var nodes = new ObservableCollection<Node>();

            foreach (var node in edge.Nodes)
            {
                // Nodes whose type is outside PointBaseTypes.Collection are copied;
                // collection-type nodes are shared with the forward arc for a BothSides arc and
                // otherwise replaced by a WEGPUNKT node at the same position.
                if (!PointBaseTypes.Collection.Contains(node.Type))
                {
                    nodes.Add(new Node(node));
                    continue;
                }

                if (edge.Type == ArcType.BothSides)
                    nodes.Add(node);
                else
                    nodes.Add(new Node(node.Position, PointBaseType.WEGPUNKT));
            }

            // Reversing the list makes the node order follow the swapped Begin and End.
            reverse.Nodes.AddRange(new ObservableCollection<Node>(nodes).Reverse().ToList());
            // Only the nodes selected by PointBaseTypes.NoCollection are shifted, with a node at
            // the reverse's begin placed in front of them first.
            var shadowReverse = reverse.Nodes.WithPointBaseTypes(PointBaseTypes.NoCollection);

            shadowReverse.Insert(0, new Node(reverse.Begin)); // hack to keep shift easy :)
            GeographicHelper.Shift(shadowReverse, shift);

            edge.Reverse = reverse;
            reverse.Reverse = edge;

            return reverse;
        }

        public bool RemoveArcFromGraph(ResourceManager resources, RoadNetwork network, Arc arc, bool askForRemoval = true)
        {
            // With askForRemoval false the scenario check and dialog are skipped and the arc is
            // removed directly.
            if (!askForRemoval || AllowArcRemoval(arc, resources))
            {
                if (arc.Reverse != null)
                {
                    arc.Reverse.Reverse = null;
                }

                arc.Reverse = null;

                network.Remove(arc);
                arc.IdRoadNetwork = -1;
                return true;
            }

            return false;
        }

        public void Merge(Arc master, Arc slave)
        {

        }

        private bool AllowArcRemoval(Arc arc, ResourceManager resources)
        {
            // The broker maps scenario names to the names of clusters that use the arc; when the
            // map is empty, removal is allowed without a prompt.
            var broker = resources.Database.GetBroker<Scenario>() as ScenarioBroker;
            var dict = broker.GetScenariosAndClustersByArc(arc);

            if (dict.Count > 0)
            {
                var content = new StringBuilder("Wenn Sie diesen Streckenabschnitt löschen, werden dadurch folgende Szenarien" +
                                                " und Cluster verändert:\r\n");
                content.AppendLine();

                foreach (var scenario in dict.Keys)
                {
                    content.Append("Scenario:\t\t");
                    content.AppendLine(scenario);

                    foreach (var cluster in dict[scenario])
                    {
                        content.Append("Cluster:\t\t");
                        content.AppendLine(cluster);
                    }

                    content.AppendLine();
                }

                content.AppendLine("Wollen Sie den Streckenabschnitt wirklich löschen?");

                // Only an explicit No blocks the removal; the message lists each scenario followed
                // by its clusters.
                if (MessageBox.Show(content.ToString(), "Streckenabschnitt löschen", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
