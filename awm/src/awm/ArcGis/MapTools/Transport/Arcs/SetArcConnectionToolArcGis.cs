using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library.Controllers;

namespace zalnetec.awm.ArcGis.MapTools.Transport.Arcs
{
    /// <summary>
    /// Abbiegehinweise bearbeiten: a click selects the incoming arc, Ctrl+click picks the outgoing
    /// arc among those starting at its end and raises CustomChanged with both, Alt+click removes
    /// the connection from the incoming to the last picked outgoing arc.
    /// </summary>
    public class SetArcConnectionToolArcGis : LineObjectToolArcGis<Arc>
    {
        private static readonly Color outgoingColor = Color.Blue;

        /// <summary>
        /// <see cref="RoadNetwork"/>
        /// </summary>
        public RoadNetwork RoadNetwork { get; set; }

        /// <summary>
        /// Ausgehender Arc bei Turns
        /// </summary>
        public Arc Outgoing { get; private set; }

        /// <summary>
        /// Eingehender und ausgehender Abschnitt wurden gewählt
        /// </summary>
        public event DataEventHandler<(Arc, Arc)> CustomChanged;

        public SetArcConnectionToolArcGis(EsriRenderingService renderingService, int clickRadius)
            : base("Abbiegehinweise bearbeiten", renderingService, clickRadius)
        {
            HasSelectUac = true;
            HasChangeUac = HasDeleteUac = Impl.Instance.IsUacAllowed("RoadNetworks.Change");
            IsSelectEnabled = IsChangeEnabled = IsDeleteEnabled = true;
            StartupHint = "Wählen Sie mit einem Klick den ersten Streckenabschnitt aus";

            // A new (or cleared) selection drops the outgoing arc and its highlight.
            Selected += (sender, items) =>
            {
                Outgoing = null;
                RenderingService.RemoveHighlightedLines(Owner ?? this, outgoingColor);
            };
        }

        protected override void SelectImplementation(MapPoint p)
        {
            base.SelectImplementation(p);
            if (SelectedObjects.Any())
            {
                OnMessage("Wählen Sie jetzt mit Strg+Klick den zweiten Streckenabschnitt!");
            }
        }

        protected override void ChangeImplementation(MapPoint p)
        {
            var incoming = SelectedObjects.FirstOrDefault();
            if (incoming == null)
            {
                OnError("Sie müssen zuerst mit einem Klick den ersten Streckenabschnitt auswählen!");
                return;
            }

            // Only arcs starting at the incoming arc's end are candidates, so the pair is always a
            // valid turn.
            var outgoing = p.GetNearestLine(RoadNetwork.WithBeginIntersection(incoming.End).ToList(), ClickRadius).Element;
            if (outgoing == null)
            {
                OnError($"Es wurde kein Streckenabschnitt im Umkreis von {ClickRadius} Metern gefunden!");
                return;
            }

            Outgoing = outgoing;
            RenderingService.RemoveHighlightedLines(Owner ?? this, outgoingColor);
            RenderingService.SetHighlightedLines(Owner ?? this, new List<Arc> { outgoing }, outgoingColor, null, true);
            CustomChanged?.Invoke(this, (incoming, outgoing));
        }

        protected override void DeleteImplementation(MapPoint p)
        {
            var incoming = SelectedObjects.FirstOrDefault();
            if (incoming == null)
            {
                OnError("Sie müssen zuerst mit einem Klick den ersten Streckenabschnitt auswählen!");
                return;
            }

            if (System.Windows.MessageBox.Show(
                    "Sind Sie sicher, dass Sie die Abbiegeinformationen für diesen Streckenabschnitt löschen wollen?",
                    "Abbiegehinweis löschen",
                    System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                incoming.RemoveConnection(Outgoing);
                OnDeleteRequested(new List<Arc> { incoming });
                // Both selections are cleared so the next edit starts with the incoming arc.
                SelectedObjects = null;
            }
        }
    }
}
