/*
 * Lets the user click together a chain of consecutive road arcs and merge it into one arc in the
 * RoadNetwork. A plain click builds the chain in SelectedObjects. The first click uses the base
 * selection. Each later click accepts only an unselected arc near the click that joins the chain's
 * first begin or last end, and only if the longer chain passes a trial join in TryConcat.
 * Shift+click runs the same step and, if the chain grew, DoConcat swaps the chained arcs and their
 * reverses for the joined arc and its reverse, then raises Concated and clears the selection.
 */
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport.RoadNetworks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace zalnetec.awm.ArcGis.MapTools.Transport.Arcs
{
    /// <summary>
    /// Tool zum Verbinden von Abschnitten
    /// </summary>
	public class ConcatArcToolArcGis : LineObjectToolArcGis<Arc>
    {
        /// <summary>
        /// <see cref="RoadNetwork"/>
        /// </summary>
        public RoadNetwork RoadNetwork { get; set; }

        /// <summary>
        /// Ist das Attribut 'IsConcatEnabled' gesetzt
        /// </summary>
        public bool IsConcatEnabled { get; set; }

        /// <summary>
        /// Ist das Attribut 'hasConcatUac' gesetzt
        /// </summary>
        public bool HasConcatUac { get; set; }

        /// <summary>
        /// Abschnitte wurden verbunden
        /// </summary>
        public event Zalnetec.Library.Controllers.DataEventHandler<Arc> Concated;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="renderingService">RenderingService</param>
        /// <param name="clickRadius">Radius für das Erkennen einer Kante in Metern</param>
        public ConcatArcToolArcGis(EsriRenderingService renderingService, int clickRadius) :
            base("Abschnitte verbinden", renderingService, clickRadius)
        {
            // Joining depends on the "RoadNetworks.Change" permission, while deleting is switched
            // off for this tool.
            HasSelectUac = true;
            HasConcatUac = Impl.Instance.IsUacAllowed("RoadNetworks.Change");
            HasDeleteUac = false;
            IsSelectEnabled = true;
            IsConcatEnabled = true;
        }

        /// <summary>
        /// <see cref="InputToolBaseArcGis.MapClick"/>
        /// </summary>
        /// <param name="e"><see cref="GeoViewTappedEventArgs"/></param>
        public override void MapClick(GeoViewTappedEventArgs e)
        {
            ShowHint();

            // Reads the live WPF keyboard state and compares it exactly, so a combination such as
            // Ctrl+Shift matches no branch and the click does nothing beyond showing the hint.
            if (Keyboard.Modifiers == ModifierKeys.None && IsSelectEnabled)
            {
                Select(e.Location);
            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift && IsConcatEnabled)
            {
                Concat(e.Location);
            }
            else if (Keyboard.Modifiers == ModifierKeys.Alt && IsDeleteEnabled)
            {
                Delete(e.Location);
            }
        }

        /// <summary>
        /// <see cref="Select"/>
        /// </summary>
        /// <param name="p"></param>
        protected override void SelectImplementation(MapPoint p)
        {
            // With nothing selected yet, the base selection picks the arc under the click and
            // starts the chain.
            if (!SelectedObjects.Any())
            {
                base.SelectImplementation(p);
            }
            else
            {
                // Already chained arcs are excluded, so a candidate can only extend the chain and
                // never repeat one of its arcs.
                var neighbors =
                    ArcGisHelper.GetNeighbourhoodLines(p,
                        Candidates.Except(SelectedObjects).ToList(), ClickRadius);
                bool success = false;
                foreach ((var arc, var _, double _) in neighbors)
                {
                    // Prepend test. For a chain whose first arc runs A→B, a candidate X→A
                    // qualifies, but that arc's own reverse B→A also ends at A, so it is excluded
                    // to keep the chain from folding back on itself.
                    bool isAppendedFirst =
                        arc.End == SelectedObjects.First().Begin &&
                        arc != SelectedObjects.First().Reverse;

                    // Append test, the mirror of the prepend test: the candidate must start where
                    // the last arc ends and must not be that arc's reverse.
                    bool isAppendedLast =
                        arc.Begin == SelectedObjects.Last().End &&
                        arc != SelectedObjects.Last().Reverse;

                    // Works on a copy so that SelectedObjects changes only when the trial join
                    // below succeeds.
                    var arcs = new LinkedList<Arc>(SelectedObjects);
                    if (isAppendedFirst)
                    {
                        arcs.AddFirst(arc);
                    }
                    else if (isAppendedLast)
                    {
                        arcs.AddLast(arc);
                    }
                    else
                    {
                        continue;
                    }

                    // Only the success flag is used here. A failed trial reports its error through
                    // TryConcat before the next candidate is tried, and the first candidate that
                    // joins wins.
                    if (TryConcat(arcs, out _, out _))
                    {
                        success = true;
                        this.SelectedObjects = arcs;
                        break;
                    }
                }

                if (success)
                {
                    OnSelected(SelectedObjects);
                }
                else
                {
                    OnError("Es wurde kein Abschnitt gefunden, der auf die zuvor gewählten Abschnitte folgt.");
                }
            }
        }

        /// <summary>
        /// Item wurde verbunden / zusammengefügt
        /// </summary>
        /// <param name="item"></param>
        private void OnConcated(Arc item)
        {
            // The selection is cleared before the event, so handlers see an empty chain and the
            // next click starts a new one.
            SelectedObjects = null;
            Concated?.Invoke(this, item);
        }

        /// <summary>
        /// Item verbinden
        /// </summary>
        /// <param name="p"></param>
        private void Concat(MapPoint p)
        {
            if (!HasConcatUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Verbinden'.");
                return;
            }
            ConcatImplementation(p);
        }

        /// <summary>
        /// Item wird verbunden
        /// </summary>
        /// <param name="p"></param>
        private void ConcatImplementation(MapPoint p)
        {
            // With nothing selected, the base selection runs instead, and any arc it picks raises
            // the count from 0, so a join is attempted on that single arc.
            var countBefore = SelectedObjects?.Count() ?? 0;
            SelectImplementation(p);
            // The chain did not grow because no fitting arc was found, so there is nothing new to
            // join; SelectImplementation has already reported why.
            if ((SelectedObjects?.Count() ?? 0) <= countBefore)
            {
                return;
            }
            // A null result means TryConcat failed and already raised an error, so the chain stays
            // selected for another try.
            var concat = DoConcat(SelectedObjects);
            if (concat != null)
            {
                OnConcated(concat);
                OnFinished();
            }
        }

        /// <summary>
        /// Gibt einen Hinweis für den User zurück
        /// </summary>
        /// <returns>Hint</returns>
        protected override string GetHint()
        {
            if (!string.IsNullOrEmpty(startupHint)) return startupHint;

            return "Mit Klick aufeinanderfolgende Abschnitte selektieren und mit Shift + Klick letzten Abschnitt wählen und verbinden";
        }

        /// <summary>
        /// Verbindet Abschnitte
        /// </summary>
        /// <param name="arcs"></param>
        /// <returns></returns>
        private Arc DoConcat(ICollection<Arc> arcs)
        {
            // TryConcat runs again so that the real joined arc and its reverse are built from the
            // final chain.
            if (TryConcat(arcs, out var concat, out var concatenatedReverse))
            {
                // Map redraws are suspended while the batch of removals and additions runs and are
                // switched back on before returning.
                RenderingService.MapUpdateDisabled = true;
                // Each chained arc and then each of their reverses leaves the network before the
                // replacements are added.
                foreach (var arc in arcs)
                {
                    RoadNetwork.Remove(arc);
                }
                foreach (var arc in arcs.Select(a => a.Reverse))
                {
                    RoadNetwork.Remove(arc);
                }

                RoadNetwork.Add(concat);
                if (concatenatedReverse != null)
                {
                    RoadNetwork.Add(concatenatedReverse);
                }
                // Runs only after both new arcs are in the network.
                RoadNetwork.UpdateReverses(concat);

                RenderingService.MapUpdateDisabled = false;
                return concat;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Verbindet Abschnitte
        /// </summary>
        /// <param name="selectedArcs"></param>
        /// <param name="concatenatedArc"></param>
        /// <param name="concatenatedReverseArc"></param>
        /// <returns></returns>
        private bool TryConcat(ICollection<Arc> selectedArcs, out Arc concatenatedArc, out Arc concatenatedReverseArc)
        {
            try
            {
                concatenatedArc = RoadNetworkHelper.Concat(selectedArcs.ToList(), RoadNetwork);
                // Walks the chain backwards, taking each arc's reverse. For example, [a1, a2, a3]
                // becomes [a3.Reverse, a2.Reverse, a1.Reverse], which runs from the chain's end
                // back to its start.
                var reversed = selectedArcs.Reverse().Select(a => a.Reverse).ToList();
                // Right-side arcs get their reverse by joining the reversed arcs in reverse order;
                // other arcs get a new reverse built from the joined arc and the configured road
                // size.
                concatenatedReverseArc = concatenatedArc.Type == ArcType.RightSide
                    ? RoadNetworkHelper.Concat(reversed, RoadNetwork)
                    : new ArcToolHelper().CreateReverse(concatenatedArc, PrisatraLibraryConfiguration.Instance.RoadNetworks.RoadSize);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from either helper becomes an error message and a false result
                // with both outputs null; this includes the trial joins made during selection.
                OnError(ex.Message);
                concatenatedArc = null;
                concatenatedReverseArc = null;
                return false;
            }
        }
    }
}
