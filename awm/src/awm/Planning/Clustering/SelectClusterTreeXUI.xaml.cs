/*
 * A WPF dialog that shows clusters in a tree grouped by scenario, then cluster set, then parent
 * cluster, and lets the user pick one cluster or check several. Setting Items or EditingCluster,
 * or starting a search, rebuilds the whole tree through UpdateList, which filters by the search
 * text, builds and sorts the nodes and, in single-select mode, puts an argument-less node first.
 * The SelectedItems setter marks nodes of the current tree, so it must run after Items is set,
 * because any later rebuild replaces every node and loses those marks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Planning.Scenarios;

namespace zalnetec.awm.Planning.Clustering {
    public partial class SelectClusterTreeXUI : Window {
        /// <summary>
        /// Fixed at construction; it decides whether SelectedItems reads checked nodes or the
        /// tree's selected node, and whether the argument-less first node is added.
        /// </summary>
        private readonly bool multiSelect;
        private Cluster editingCluster;
        private IEnumerable<Cluster> items;
        /// <summary>
        /// Root nodes of the current tree; check and selection state lives on these nodes and is
        /// discarded when UpdateList replaces them.
        /// </summary>
        private List<ClusterTreeNode> treeNodes = new List<ClusterTreeNode>();

        public SelectClusterTreeXUI(bool multiSelect = false) {
            InitializeComponent();
            this.multiSelect = multiSelect;
        }

        public IEnumerable<Cluster> Items {
            get => items;
            set {
                items = value;
                // Rebuilds at once, so it needs txtSearch and tree from InitializeComponent.
                UpdateList();
            }
        }

        public Cluster EditingCluster {
            get => editingCluster;
            set {
                editingCluster = value;
                // The edited cluster changes which nodes get a disabled reason, so the tree is
                // rebuilt.
                UpdateList();
            }
        }

        public ICollection<Cluster> SelectedItems {
            get {
                if (multiSelect) {
                    // Walks nodes at every depth; scenario and set nodes have no Cluster, and
                    // disabled clusters are not selectable, so both are left out.
                    return Flatten(treeNodes)
                        .Where(n => n.IsChecked && n.Cluster != null && n.IsSelectable)
                        .Select(n => n.Cluster)
                        .ToList();
                } else {
                    var node = tree?.SelectedItem as ClusterTreeNode;
                    // Nothing selected, a scenario or set node, the argument-less node or a
                    // disabled cluster all yield an empty list.
                    if (node?.Cluster == null || !node.IsSelectable) {
                        return new List<Cluster>();
                    }
                    return new List<Cluster> { node.Cluster };
                }
            }
            set {
                if (value == null) {
                    return;
                }
                var valueSet = new HashSet<Cluster>(value);
                bool anySelected = false;
                foreach (var node in Flatten(treeNodes)) {
                    bool selected = node.Cluster != null && node.IsSelectable && valueSet.Contains(node.Cluster);
                    node.IsChecked = selected;
                    // Both modes set IsChecked; only single-select also sets IsSelected.
                    node.IsSelected = !multiSelect && selected;
                    anySelected |= node.IsSelected;
                    if (node.IsChecked || node.IsSelected) {
                        // Opens every ancestor so a marked node deep in the tree is visible.
                        ExpandParents(node);
                    }
                }

                if (!multiSelect && !anySelected) {
                    // Only the roots are searched, because BuildTree inserts that node at index 0
                    // of the root list.
                    var firstNode = treeNodes.FirstOrDefault(node => node.IsNoSelection);
                    if (firstNode != null) {
                        firstNode.IsSelected = true;
                    }
                }
            }
        }

        private void UpdateList() {
            // A null Items gives an empty tree; Distinct drops duplicate clusters.
            var clusters = items?.Distinct().ToList() ?? new List<Cluster>();
            var visibleClusters = GetVisibleClusters(clusters, txtSearch.Text);
            treeNodes = BuildTree(visibleClusters);
            tree.ItemsSource = treeNodes;
        }

        private List<ClusterTreeNode> BuildTree(ISet<Cluster> visibleClusters) {
            var clusterNodes = visibleClusters.ToDictionary(
                cluster => cluster,
                cluster => new ClusterTreeNode(cluster, multiSelect, GetDisabledReason(cluster))
            );

            var visibleSets = visibleClusters
                .Select(cluster => cluster.Set)
                .Where(clusterSet => clusterSet != null)
                .Distinct()
                .ToList();
            var setNodes = visibleSets.ToDictionary(
                clusterSet => clusterSet,
                clusterSet => new ClusterTreeNode(clusterSet)
            );

            var scenarioNodes = visibleSets
                .Select(clusterSet => clusterSet.Scenario)
                .Where(scenario => scenario != null)
                .Distinct()
                .ToList()
                .ToDictionary(
                    scenario => scenario,
                    scenario => new ClusterTreeNode(scenario)
                );

            var rootNodes = new List<ClusterTreeNode>();
            foreach (var scenarioNode in scenarioNodes.Values) {
                rootNodes.Add(scenarioNode);
            }

            foreach (var clusterSet in visibleSets) {
                var setTreeNode = setNodes[clusterSet];
                // A set whose scenario is null becomes a root node.
                if (clusterSet.Scenario != null && scenarioNodes.TryGetValue(clusterSet.Scenario, out var scenarioNode)) {
                    AddChild(scenarioNode, setTreeNode);
                } else {
                    rootNodes.Add(setTreeNode);
                }
            }

            foreach (var cluster in visibleClusters) {
                var node = clusterNodes[cluster];
                // A cluster hangs under its parent only if the parent is not itself, is in the
                // same set, is visible and has no cycle in its visible parent chain; otherwise it
                // goes under its set node, or becomes a root. For example, a cluster whose parent
                // belongs to another set appears directly under its own set.
                if (cluster.Parent != null && cluster.Parent != cluster && cluster.Parent.Set == cluster.Set && !HasParentCycle(cluster, visibleClusters) && clusterNodes.TryGetValue(cluster.Parent, out var parent)) {
                    AddChild(parent, node);
                } else if (cluster.Set != null && setNodes.TryGetValue(cluster.Set, out var setParent)) {
                    AddChild(setParent, node);
                } else {
                    rootNodes.Add(node);
                }
            }

            // Sorting before the insert keeps the argument-less node first.
            SortNodes(rootNodes);
            if (!multiSelect) {
                rootNodes.Insert(0, new ClusterTreeNode());
            }
            // During a search every node with children is opened so matches and their ancestors
            // show.
            if (!string.IsNullOrWhiteSpace(txtSearch.Text)) {
                foreach (var node in Flatten(rootNodes)) {
                    node.IsExpanded = node.Children.Count > 0;
                }
            }
            return rootNodes;
        }

        /// <summary>
        /// Returns null when the cluster may be chosen; any text marks the node as disabled.
        /// </summary>
        private string GetDisabledReason(Cluster candidate) {
            if (candidate.Id == Zalnetec.Library.Data.IdObject.NoId) {
                return "Dieses Abfuhrgebiet kann nicht ausgewählt werden, da es noch nicht gespeichert wurde.";
            }
            if (editingCluster == null) {
                return null;
            }
            var cluster = candidate;
            // Walks the candidate and its ancestors; if the edited cluster is among them, making
            // the candidate its parent would close a loop. Editing A, candidate C with C.Parent =
            // A is disabled, and so is A itself. The visited set stops the walk on an existing
            // loop.
            for (var visited = new HashSet<Cluster>(); cluster != null && visited.Add(cluster); cluster = cluster.Parent) {
                if (cluster == editingCluster) {
                    return "Dieses Abfuhrgebiet kann nicht ausgewählt werden, da dadurch eine zirkuläre Beziehung entstehen würde.";
                }
            }
            return null;
        }

        private static void AddChild(ClusterTreeNode parent, ClusterTreeNode child) {
            child.Parent = parent;
            parent.Children.Add(child);
        }

        private static bool HasParentCycle(Cluster cluster, ISet<Cluster> clusters) {
            var parent = cluster.Parent;
            // Follows parents only while they are in the visible set; reaching an already visited
            // cluster, as in A → B → A, returns true.
            for (var visited = new HashSet<Cluster> { cluster }; parent != null && clusters.Contains(parent); parent = parent.Parent) {
                if (!visited.Add(parent)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Without a search term every cluster is visible; with one, each match plus its ancestor
        /// chain within the given list is kept, so matches keep their place under their parents.
        /// </summary>
        private static HashSet<Cluster> GetVisibleClusters(ICollection<Cluster> clusters, string searchTerm) {
            if (string.IsNullOrWhiteSpace(searchTerm)) {
                return new HashSet<Cluster>(clusters);
            }

            var knownClusters = new HashSet<Cluster>(clusters);
            var visibleClusters = new HashSet<Cluster>();
            foreach (var cluster in clusters.Where(cluster => MatchesSearch(cluster, searchTerm))) {
                // The chain stops at an ancestor outside the list or on a repeat, which also ends
                // parent loops.
                for (var (current, visited) = (cluster, new HashSet<Cluster>()); current != null && knownClusters.Contains(current) && visited.Add(current); current = current.Parent) {
                    visibleClusters.Add(current);
                }
            }
            return visibleClusters;
        }

        private static bool MatchesSearch(Cluster cluster, string searchTerm) => Contains(cluster.Name, searchTerm)
            || Contains(cluster.GroupName, searchTerm)
            || Contains(cluster.Comment, searchTerm);

        /// <summary>
        /// A null value makes the lifted comparison null &gt;= 0, which is false, so null fields
        /// never match.
        /// </summary>
        private static bool Contains(string value, string searchTerm) => value?.IndexOf(searchTerm, StringComparison.CurrentCultureIgnoreCase) >= 0;

        /// <summary>
        /// Lazy depth-first pre-order: each node comes before its children.
        /// </summary>
        private static IEnumerable<ClusterTreeNode> Flatten(IEnumerable<ClusterTreeNode> nodes) {
            foreach (var node in nodes) {
                yield return node;
                foreach (var child in Flatten(node.Children)) {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Sorts recursively by DisplayName, case-insensitive in the current culture.
        /// </summary>
        private static void SortNodes(List<ClusterTreeNode> nodes) {
            nodes.Sort((left, right) => string.Compare(left.DisplayName, right.DisplayName, StringComparison.CurrentCultureIgnoreCase));
            foreach (var node in nodes) {
                SortNodes(node.Children);
            }
        }

        private static void ExpandParents(ClusterTreeNode node) {
            for (var parent = node.Parent; parent != null; parent = parent.Parent) {
                parent.IsExpanded = true;
            }
        }

        private void buttonOk_MouseUp(object sender, MouseButtonEventArgs e) {
            // In single-select, a selected scenario or set node is refused; no selection, the
            // argument-less node or a cluster node all close the dialog.
            if (!multiSelect && tree.SelectedItem is ClusterTreeNode node && node.Cluster == null && !node.IsNoSelection) {
                MessageBox.Show("Bitte wählen Sie ein Abfuhrgebiet oder den Eintrag zum Entfernen des übergeordneten Abfuhrgebiets aus.", "Abfuhrgebiet auswählen", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            DialogResult = true;
            Close();
        }

        private void SearchBox_SearchStart() {
            // Errors while rebuilding during a search are shown in a dialog instead of leaving the
            // search handler.
            try {
                UpdateList();
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Suchen in der Abfuhrgebietsliste", ex);
            }
        }
    }
}
