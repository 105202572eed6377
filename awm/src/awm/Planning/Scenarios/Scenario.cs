using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.RuleEngine.Models;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;

namespace zalnetec.awm.Planning.Scenarios
{
    /// <summary>
    /// Planungsprojekt: die mit dem Streckennetz verknüpften Sammelstellen (Szenariolinks), die
    /// Planungsvarianten und die Regeln.
    /// </summary>
    [FriendlyName("Das", "Planungsprojekt", "Die", "Planungsprojekte")]
    public class Scenario : LayerObject
    {
        public delegate void ScenarioLinkEventHandler(object sender, ScenarioLink link);

        /// <summary>
        /// Die Links je Sammelstelle. Eine Sammelstelle gehört zum Szenario, solange sie hier
        /// einen Eintrag hat.
        /// </summary>
        private readonly Dictionary<CollectionPoint, List<ScenarioLink>> links = new Dictionary<CollectionPoint, List<ScenarioLink>>();

        private bool linkEventsEnabled = true;
        private bool linksModified;

        private RoadNetwork network;
        private string generalSpecification;
        private BindingList<ClusterSet> clusterings;
        private BindingList<Rule> rules;

        public Scenario()
        {
            CreationParameters = new ScenarioParameters();
            Clusterings = new BindingList<ClusterSet>();
            Rules = new BindingList<Rule>();
        }

        /// <summary>
        /// Wird ausgelöst, wenn sich die Links des Szenarios geändert haben.
        /// </summary>
        public event Action LinksChanged;

        public ScenarioParameters CreationParameters { get; set; }

        public RoadNetwork Network
        {
            get { return network; }
            set { SetDirty(network, value); network = value; OnPropertyChanged("Network"); }
        }

        public string GeneralSpecification
        {
            get { return generalSpecification; }
            set { SetDirty(generalSpecification, value); generalSpecification = value; OnPropertyChanged("GeneralSpecification"); }
        }

        public BindingList<ClusterSet> Clusterings
        {
            get { return clusterings; }
            set
            {
                clusterings = value;
                if (clusterings != null)
                {
                    clusterings.ListChanged += (sender, e) =>
                    {
                        if (e.ListChangedType == ListChangedType.ItemAdded)
                        {
                            clusterings[e.NewIndex].Scenario = this;
                        }
                        if (e.ListChangedType != ListChangedType.ItemChanged)
                        {
                            base.HasDirtyComponents = true;
                            OnPropertyChanged("Clusterings");
                        }
                    };
                }
                OnPropertyChanged("Clusterings");
            }
        }

        public BindingList<Rule> Rules
        {
            get { return rules; }
            set
            {
                rules = value;
                if (rules != null)
                {
                    rules.ListChanged += (sender, e) =>
                    {
                        if (e.ListChangedType == ListChangedType.ItemAdded)
                        {
                            rules[e.NewIndex].Scenario = this;
                        }
                        if (e.ListChangedType != ListChangedType.ItemChanged)
                        {
                            base.HasDirtyComponents = true;
                        }
                    };
                }
                OnPropertyChanged("Rules");
            }
        }

        /// <summary>
        /// Alle Sammelstellen des Szenarios.
        /// </summary>
        public IEnumerable<CollectionPoint> CollectionPoints
        {
            get { return links.Keys; }
        }

        /// <summary>
        /// Alle Kanten, mit denen mindestens eine Sammelstelle verknüpft ist.
        /// </summary>
        public IEnumerable<Arc> LinkedArcs
        {
            get { return GetLinks().Where(l => l.Arc != null).Select(l => l.Arc).Distinct().ToList(); }
        }

        /// <summary>
        /// True, wenn das Szenario nur Sammelstellen ohne Behälter berücksichtigt.
        /// </summary>
        public bool NoBins
        {
            get { return CreationParameters.NoVats && !CreationParameters.HasVats; }
        }

        public override bool HasDirtyComponents
        {
            get
            {
                if (base.HasDirtyComponents || linksModified || CreationParameters.IsDirty)
                {
                    return true;
                }
                if (clusterings != null && clusterings.Any(c => c.IsDirty || c.HasDirtyComponents))
                {
                    return true;
                }
                if (rules != null && rules.Any(r => r.IsDirty || r.HasDirtyComponents))
                {
                    return true;
                }
                return GetLinks().Any(l => l.IsDirty);
            }
            protected set { base.HasDirtyComponents = value; }
        }

        public override void MarkAsNotDirty()
        {
            base.MarkAsNotDirty();
            linksModified = false;
        }

        public bool Contains(CollectionPoint collectionPoint)
        {
            return collectionPoint != null && links.ContainsKey(collectionPoint);
        }

        /// <summary>
        /// Verknüpft die Sammelstelle über den Node mit der Kante.
        /// </summary>
        public ScenarioLink AddLink(CollectionPoint collectionPoint, Arc arc, Node node)
        {
            var link = new ScenarioLink(this) { CollectionPoint = collectionPoint, Arc = arc, Node = node };
            AddLink(link);
            return link;
        }

        public void AddLink(ScenarioLink link)
        {
            link.Scenario = this;
            if (!links.TryGetValue(link.CollectionPoint, out var list))
            {
                list = new List<ScenarioLink>();
                links.Add(link.CollectionPoint, list);
            }
            list.Add(link);
            OnLinksChanged();
        }

        /// <summary>
        /// Entfernt die Sammelstelle mit allen ihren Links aus dem Szenario.
        /// </summary>
        public void RemoveLinks(CollectionPoint collectionPoint)
        {
            if (collectionPoint != null && links.Remove(collectionPoint))
            {
                OnLinksChanged();
            }
        }

        public void RemoveLinks(IEnumerable<CollectionPoint> collectionPoints)
        {
            bool removed = false;
            foreach (var collectionPoint in collectionPoints.ToList())
            {
                removed |= collectionPoint != null && links.Remove(collectionPoint);
            }
            if (removed)
            {
                OnLinksChanged();
            }
        }

        /// <summary>
        /// Entfernt nur den Link der Sammelstelle auf die Kante. Ohne weitere Links verlässt die
        /// Sammelstelle das Szenario.
        /// </summary>
        public void RemoveLinks(CollectionPoint collectionPoint, Arc arc)
        {
            if (collectionPoint != null && links.TryGetValue(collectionPoint, out var list))
            {
                if (list.RemoveAll(l => l.Arc == arc) > 0)
                {
                    if (list.Count == 0)
                    {
                        links.Remove(collectionPoint);
                    }
                    OnLinksChanged();
                }
            }
        }

        /// <summary>
        /// Entfernt die Kanten aus allen Links; die Links bleiben (ungültig) erhalten.
        /// </summary>
        public void RemoveArcsFromLinks()
        {
            foreach (var link in GetLinks())
            {
                link.Arc = null;
            }
            OnLinksChanged();
        }

        /// <summary>
        /// Entfernt alle Sammelstellen und Links.
        /// </summary>
        public void Clear()
        {
            links.Clear();
            OnLinksChanged();
        }

        /// <summary>
        /// Überträgt die Links der Sammelstelle oldPoint auf newPoint.
        /// </summary>
        public void Replace(CollectionPoint oldPoint, CollectionPoint newPoint)
        {
            if (oldPoint == null || newPoint == null || oldPoint == newPoint || !links.TryGetValue(oldPoint, out var oldLinks))
            {
                return;
            }
            links.Remove(oldPoint);
            if (!links.TryGetValue(newPoint, out var newLinks))
            {
                newLinks = new List<ScenarioLink>();
                links.Add(newPoint, newLinks);
            }
            foreach (var link in oldLinks)
            {
                if (!newLinks.Any(l => l.Arc == link.Arc && l.Node == link.Node))
                {
                    link.CollectionPoint = newPoint;
                    newLinks.Add(link);
                }
            }
            OnLinksChanged();
        }

        public List<ScenarioLink> GetLinks()
        {
            return links.Values.SelectMany(l => l).ToList();
        }

        public List<ScenarioLink> GetLinks(CollectionPoint collectionPoint)
        {
            if (collectionPoint != null && links.TryGetValue(collectionPoint, out var list))
            {
                return list.ToList();
            }
            return new List<ScenarioLink>();
        }

        /// <summary>
        /// Die Links der Sammelstellen in der Region; ohne Region alle Links.
        /// </summary>
        public List<ScenarioLink> GetLinks(GeographicRegion region)
        {
            return links.Where(p => region == null || region.Contains(p.Key.Position)).SelectMany(p => p.Value).ToList();
        }

        public List<ScenarioLink> GetLinks(Arc arc)
        {
            return GetLinks().Where(l => l.Arc == arc).ToList();
        }

        public List<ScenarioLink> GetLinks(Node node)
        {
            return GetLinks().Where(l => l.Node == node).ToList();
        }

        public List<ScenarioLink> GetValidLinks(GeographicRegion region)
        {
            return GetLinks(region).Where(l => l.IsValid).ToList();
        }

        public List<ScenarioLink> GetBrokenLinks(GeographicRegion region)
        {
            return GetLinks(region).Where(l => !l.IsValid).ToList();
        }

        public bool IsLinked(Arc arc)
        {
            return arc != null && links.Values.Any(list => list.Any(l => l.Arc == arc));
        }

        public bool IsLinked(Node node)
        {
            return node != null && links.Values.Any(list => list.Any(l => l.Node == node));
        }

        /// <summary>
        /// True, wenn mit der Kante eine Sammelstelle verknüpft ist, die einen Behälter der Fraktion
        /// (oder einer ihrer Unterfraktionen) hat.
        /// </summary>
        public bool IsLinked(Arc arc, Fraction fraction)
        {
            return arc != null && links.Any(p => p.Value.Any(l => l.Arc == arc)
                && p.Key.Vats.Any(v => FractionHelper.IsEqualOrInHierarchy(v.Fraction, fraction)));
        }

        /// <summary>
        /// True, wenn die Sammelstelle Links hat und alle gültig sind.
        /// </summary>
        public bool IsCompletelyLinked(CollectionPoint collectionPoint)
        {
            var list = GetLinks(collectionPoint).ToList();
            return list.Count > 0 && list.All(l => l.IsValid);
        }

        public List<Arc> GetLinkedArcs(CollectionPoint collectionPoint)
        {
            return GetLinks(collectionPoint).Where(l => l.Arc != null).Select(l => l.Arc).Distinct().ToList();
        }

        public IEnumerable<Node> GetLinkedNodes(CollectionPoint collectionPoint)
        {
            return GetLinks(collectionPoint).Where(l => l.Node != null).Select(l => l.Node).Distinct().ToList();
        }

        public IEnumerable<Node> GetLinkNodes(CollectionPoint collectionPoint)
        {
            return GetLinkedNodes(collectionPoint);
        }

        /// <summary>
        /// Der Node, über den die Sammelstelle mit der Kante verknüpft ist, oder null.
        /// </summary>
        public Node GetLinkNode(Arc arc, CollectionPoint collectionPoint)
        {
            return GetLinks(collectionPoint).Where(l => l.Arc == arc).Select(l => l.Node).FirstOrDefault();
        }

        public IEnumerable<CollectionPoint> GetCollectionPoints(Node node)
        {
            return links.Where(p => p.Value.Any(l => l.Node == node)).Select(p => p.Key).ToList();
        }

        public IEnumerable<CollectionPoint> GetCollectionPoints(Arc arc)
        {
            return links.Where(p => p.Value.Any(l => l.Arc == arc)).Select(p => p.Key).ToList();
        }

        public IEnumerable<CollectionPoint> GetCollectionPoints(IEnumerable<Arc> arcs)
        {
            var arcSet = new HashSet<Arc>(arcs);
            return links.Where(p => p.Value.Any(l => l.Arc != null && arcSet.Contains(l.Arc))).Select(p => p.Key).ToList();
        }

        public void DisableLinkEvents()
        {
            linkEventsEnabled = false;
        }

        /// <summary>
        /// Schaltet die Link-Events wieder ein und meldet auf Wunsch die Änderungen.
        /// </summary>
        public void EnableLinkEvents(bool raiseLinksChanged = true)
        {
            linkEventsEnabled = true;
            if (raiseLinksChanged)
            {
                LinksChanged?.Invoke();
            }
        }

        protected void OnLinksChanged()
        {
            linksModified = true;
            if (linkEventsEnabled)
            {
                LinksChanged?.Invoke();
            }
        }
    }
}
