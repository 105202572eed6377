using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.RoadNetworks;
using System;
using System.Linq;

namespace zalnetec.awm.ArcGis.MapTools.Transport.RoadNetworks
{
    /// <summary>
    ///     Kartentool, um Kommentare zu bearbeiten
    /// </summary>
    public class CommentNodeToolArcGis : PointObjectToolArcGis<Node>
    {
        #region Properties

        /// <summary>
        ///     Straßennetz, auf dem die Kommentare bearbeitet werden sollen
        /// </summary>
        public RoadNetwork RoadNetwork { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        ///     Erstellt eine neue Instanz
        /// </summary>
        /// <param name="renderingService">Interface für die Einstellungen und Darstellung auf der Karte</param>
        /// <param name="clickRadius">Abstand in Metern, der maximal bei einem Klick angenommen wird</param>
        public CommentNodeToolArcGis(EsriRenderingService renderingService, int clickRadius) : base("Fahrerhinweise bearbeiten", renderingService, clickRadius)
        {
            // Select, create and delete all require "RoadNetworks.ChangeNodes".
            HasSelectUac = Impl.Instance.IsUacAllowed("RoadNetworks.ChangeNodes");
            HasCreateUac = Impl.Instance.IsUacAllowed("RoadNetworks.ChangeNodes");
            HasDeleteUac = Impl.Instance.IsUacAllowed("RoadNetworks.ChangeNodes");
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Führt das Selektieren im Kartentool aus
        /// </summary>
        /// <param name="p">Position, an der der Klick auf die Karte stattfand</param>
        /// <param name="candidates">Punkte, die zur Auswahl stehen</param>
        protected override void SelectImplementation(ArcGis.Objects.MapPoint p, System.Collections.Generic.IList<Node> candidates)
        {
            // Only nodes that already have a comment can be selected.
            Node node = ArcGisHelper.GetNearestPoint(p, candidates.Where(n => n.HasComment).ToList(), ClickRadius).Item1;

            if (node == null)
            {
                OnError("Es wurde kein Kommentar im Umkreis von {0} Metern gefunden!", ClickRadius);
                return;
            }

            OnSelected(new[] { node });
        }

        /// <summary>
        ///     Führt das Erstellen im Kartentool aus
        /// </summary>
        /// <param name="p">Position, an der der Klick auf die Karte stattfand</param>
        protected override void CreateImplementation(ArcGis.Objects.MapPoint p)
        {
            Node node = ArcGisHelper.GetNearestPoint(p, Candidates, ClickRadius).Item1;

            if (node == null)
            {
                OnError("Es wurde kein Punkt im Umkreis von {0} Metern gefunden!", ClickRadius);
                return;
            }

            // Any node in range can be given a comment. The comment itself is edited by the
            // OnCreated handler.
            OnCreated(node);
            RenderingService.UpdateLayerItem(RoadNetwork, false);
        }

        /// <summary>
        ///     Führt das Löschen im Kartentool aus
        /// </summary>
        /// <param name="p">Position, an der der Klick auf die Karte stattfand</param>
        /// <param name="candidates">Punkte, die zur Auswahl stehen</param>
        protected override void DeleteImplementation(ArcGis.Objects.MapPoint p, System.Collections.Generic.IList<Node> candidates)
        {
            Node node = ArcGisHelper.GetNearestPoint(p, candidates.Where(n => n.HasComment).ToList(), ClickRadius).Item1;

            if (node == null)
            {
                OnError("Es wurde kein Kommentar im Umkreis von {0} Metern gefunden!", ClickRadius);
                return;
            }

            // Removing a note clears the comment and resets the node type to plain waypoint before
            // the network layer is redrawn.
            node.Comment = string.Empty;
            node.Type = PointBaseType.WEGPUNKT;
            // The return value is ignored. The comment is removed whatever the handler answers.
            OnDeleteRequested(node);
            RenderingService.UpdateLayerItem(RoadNetwork, false);
        }

        #endregion
    }
}
