/*
 * Reconciles an imported set of intersections and arcs with existing arcs that are keyed by
 * external id, and records the result in a RoadNetworkImportChanges. GetChanges runs three steps
 * in a fixed order. Intersections come first, because their import-id mapping is needed by
 * UpdateArc. Arcs are then created or updated, with reverse links resolved before and after. Last,
 * existing arcs that are absent from the import are marked for removal. Subclasses supply the
 * format-specific parts: the external-id postfix, the arc update and type rules, and the
 * intersection positions.
 */
using zalnetec.awm.Gis;
using Zalnetec.Library.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Transport.Intersections;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Creation
{
    public abstract class RoadNetworkImportService<TIntersection, TArc, TImportModel> : Verbose
        where TArc : zalnetec.Road_Network.Objects.Arc
    {
        /// <summary>
        /// Altitudes closer than this are treated as equal when intersections are reconciled.
        /// </summary>
        protected const double NodeTolerance = 0.000_01;

        /// <summary>
        /// Created when the instance is built, so Impl.Instance.Resources must already exist before
        /// any subclass is constructed.
        /// </summary>
        private readonly IntersectionController intersectionController = new IntersectionController(Impl.Instance.Resources);

        private const double IntersectionDistance = 0.1; // Meter

        protected RoadNetworkImportService() :
            base(false) { }

        public abstract string ExternalIdPostfix { get; }

        public RoadNetworkImportChanges GetChanges(TImportModel importModel, IReadOnlyDictionary<string, TArc> importArcs, IReadOnlyDictionary<string, TIntersection> importIntersections, IReadOnlyDictionary<string, Arc> existingArcs)
        {
            var result = new RoadNetworkImportChanges();

            // The same result object is passed through and returned by each step.
            var (changesIntersections, intersectionMapping) = HandleUpdateOrCreateOfIntersections(importIntersections, result);
            result = changesIntersections;

            result = HandleUpdateOrCreateOfArcs(intersectionMapping, importArcs, existingArcs, result, importModel);

            result = HandleDeleteOfArcs(importArcs, existingArcs, result);

            return result;
        }

        /// <summary>
        /// Every existing arc whose key is missing from the import goes to RemovedArcs. Progress is
        /// reported every 50 items, which shows 1, 51, 101, and so on, and ends at count/count.
        /// </summary>
        private RoadNetworkImportChanges HandleDeleteOfArcs(IReadOnlyDictionary<string, TArc> importArcs, IReadOnlyDictionary<string, Arc> existingArcs, RoadNetworkImportChanges result)
        {
            var i = 0;
            var count = existingArcs.Count;

            foreach (var existingArc in existingArcs)
            {
                if (i % 50 == 0)
                {
                    OnMessageAnnounced($"Ungenutzte Streckenabschnitte werden entfernt… ({i + 1} / {count})");
                    OnProgressChanged(i + 1, count, true);
                }

                ++i;

                if (importArcs.ContainsKey(existingArc.Key))
                {
                    continue;
                }

                result.RemovedArcs.Add(existingArc.Value);
            }

            OnProgressChanged(count, count, true);

            return result;
        }

        /// <summary>
        /// For each arc that has an import entry, this sets Reverse to the arc named by
        /// ReverseArcId within arcsByImportId, or to null when that id is empty or unknown. It
        /// returns only the arcs whose Reverse reference actually changed. Each call sets one
        /// direction only; the partner is linked when its own entry names it.
        /// </summary>
        private static HashSet<Arc> LinkReverseArcs(IReadOnlyDictionary<string, Arc> arcsByImportId, IReadOnlyDictionary<string, TArc> importArcs)
        {
            var linkedArcs = new HashSet<Arc>();

            foreach (var arcPair in arcsByImportId)
            {
                if (importArcs.TryGetValue(arcPair.Key, out var importArc))
                {
                    Arc reverseArc = null;

                    if (!string.IsNullOrEmpty(importArc.ReverseArcId))
                    {
                        arcsByImportId.TryGetValue(importArc.ReverseArcId, out reverseArc);
                    }

                    if (!ReferenceEquals(arcPair.Value.Reverse, reverseArc))
                    {
                        arcPair.Value.Reverse = reverseArc;
                        linkedArcs.Add(arcPair.Value);
                    }
                }
            }

            return linkedArcs;
        }

        private RoadNetworkImportChanges HandleUpdateOrCreateOfArcs(IReadOnlyDictionary<string, Intersection> intersectionMapping, IReadOnlyDictionary<string, TArc> importArcs, IReadOnlyDictionary<string, Arc> existingArcs, RoadNetworkImportChanges result, TImportModel importModel)
        {
            // Reverse links on existing arcs are set before their before-update hash is taken, so
            // a change that only concerns the reverse link leaves the hash unchanged.
            // alreadyLinkedArcs makes sure such arcs are saved anyway.
            var alreadyLinkedArcs = LinkReverseArcs(existingArcs, importArcs);
            var arcsByImportId = new Dictionary<string, Arc>();

            var i = 0;
            var count = importArcs.Count;

            foreach (var importArcPair in importArcs)
            {
                if (i % 50 == 0)
                {
                    OnMessageAnnounced($"Streckenabschnitte werden importiert… ({i + 1} / {count})");
                    OnProgressChanged(i + 1, count, true);
                }

                ++i;

                if (existingArcs.TryGetValue(importArcPair.Key, out var existingArc))
                {
                    arcsByImportId.Add(importArcPair.Key, existingArc);

                    var beforeUpdate = GetArcHashCode(existingArc);
                    UpdateArc(existingArc, importArcPair.Value, importModel, intersectionMapping);
                    var afterUpdate = GetArcHashCode(existingArc);

                    if (beforeUpdate != afterUpdate || alreadyLinkedArcs.Contains(existingArc))
                    {
                        result.ArcsToSave.Add(existingArc);
                    }
                }
                else
                {
                    var newArc = new Arc();
                    UpdateArc(newArc, importArcPair.Value, importModel, intersectionMapping);

                    arcsByImportId.Add(importArcPair.Key, newArc);
                    result.ArcsToSave.Add(newArc);
                }
            }

            OnProgressChanged(0, 100, true);
            OnMessageAnnounced("Streckenabschnitte werden nachbearbeitet...");

            // This second pass runs over every arc, including the new ones, so reverse links to
            // arcs created in this import are resolved. The set keeps arcs that are already queued
            // from being added twice.
            var arcsToSave = result.ArcsToSave.ToHashSet();

            foreach (var arcToSave in LinkReverseArcs(arcsByImportId, importArcs).Where(arc => !arcsToSave.Contains(arc)))
            {
                result.ArcsToSave.Add(arcToSave);
            }

            OnProgressChanged(100, 100, true);

            return result;
        }

        abstract protected void UpdateArc(Arc arc, TArc importArc, TImportModel importModel, IReadOnlyDictionary<string, Intersection> intersectionMapping);
        abstract protected ArcType DetermineArcType(TArc importArc, TImportModel importModel);
        abstract protected (LatLon position, double? altitude) GetIntersectionPosition(TIntersection importIntersection);

        private (RoadNetworkImportChanges result, Dictionary<string, Intersection> intersectionByImportId) HandleUpdateOrCreateOfIntersections(IReadOnlyDictionary<string, TIntersection> importIntersections, RoadNetworkImportChanges result)
        {
            var intersectionByImportId = new Dictionary<string, Intersection>();

            var i = 0;
            var count = importIntersections.Count;

            foreach (var importIntersectionPair in importIntersections)
            {
                if (i % 50 == 0)
                {
                    OnMessageAnnounced($"Kreuzungen werden importiert… ({i + 1} / {count})");
                    OnProgressChanged(i + 1, count, true);
                }

                ++i;

                var (position, altitude) = GetIntersectionPosition(importIntersectionPair.Value);
                var intersection = intersectionController.AddIntersection(position, IntersectionDistance, false, out var alreadyExists, false);

                // Altitude is overwritten only when exactly one side is null, or when both differ
                // by more than NodeTolerance. For example, 12.000004 against 12.0 differs by
                // 0.000004 and is kept as it is.
                if ((intersection.Altitude == null) != (altitude == null)
                    || intersection.Altitude != null && altitude != null && Math.Abs(intersection.Altitude.Value - altitude.Value) > NodeTolerance)
                {
                    intersection.Altitude = altitude;
                }

                intersectionByImportId.Add(importIntersectionPair.Key, intersection);

                // Only intersections newly created by the controller are reported, not existing
                // ones that were reused.
                if (!alreadyExists)
                {
                    result.CreatedIntersections.Add(intersection);
                }
            }

            OnProgressChanged(count, count, true);

            return (result, intersectionByImportId);
        }

        /// <summary>
        /// Summarises the reverse arc's stripped external id ("0" when there is none), the address,
        /// category, type, one-way flag and the nodes ordered by Sequence. Comparing the value
        /// before and after UpdateArc shows whether any of these changed.
        /// </summary>
        private int GetArcHashCode(Arc arc)
        {
            var reverseArcExternalId = string.IsNullOrEmpty(arc.Reverse?.ExternalId)
                ? "0"
                : Zalnetec.Utils.ExternalIds.ExternalIdHelperService.GetExternalId(arc.Reverse.ExternalId, ExternalIdPostfix);

            // Guards against GetExternalId returning null so that GetHashCode below is always
            // called on a string.
            reverseArcExternalId ??= "";

            var reverseArcHashCode = reverseArcExternalId.GetHashCode();

            var attributesHashCode = $"{arc.Address.Street}\r\n{arc.Address.Zipcode}\r\n{arc.Address.City}\r\n{arc.Address.Country}\r\n{arc.Category}\r\n{arc.Type}\r\n{arc.IsOneway}".GetHashCode();

            var nodesHashCode = string.Join(",", arc.Nodes.OrderBy(x => x.Sequence).Select(x => $"{x.Latitude}{x.Longitude}{x.Sequence}".GetHashCode())).GetHashCode();

            return $"{reverseArcHashCode}{attributesHashCode}{nodesHashCode}".GetHashCode();
        }
    }
}
