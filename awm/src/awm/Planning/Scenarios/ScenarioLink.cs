using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.RoadNetworks;
using System;


namespace zalnetec.awm.Planning.Scenarios
{
    /// <summary>
    /// Klasse, welche die Verbindung des Scenarios beinhaltet.
    /// </summary>
    [Serializable]
    [FriendlyName("Der", "Szenario-Link", "Die", "Szenario-Links")]
    public class ScenarioLink : LayerObject
    {
        /// <summary>
        /// Arc, auf dem sich der Szenario-Link befindet.
        /// </summary>
        private Arc arc;

        /// <summary>
        /// Node, zu welchem die Sammelstelle des Szenario-Links verbunden ist.
        /// </summary>
        private Node node;

        /// <summary>
        /// Sammelstelle, zu welcher der Szenario-Link verbunden wird.
        /// </summary>
        private CollectionPoint collectionPoint;


        /// <summary>
        /// Getter und Setter für Scenario.
        /// </summary>
        public Scenario Scenario { get; set; }

        /// <summary>
        /// Getter und Setter für Arc.
        /// </summary>
        public Arc Arc  
        {
            get { return arc;   }
            // SetDirty receives the old and new value before the field is overwritten, so the
            // comparison sees the previous state.
            set { SetDirty(arc, value); arc = value; OnPropertyChanged("Arc"); }
        }

        /// <summary>
        /// Getter und Setter für Node.
        /// </summary>
        public Node Node 
        {
            get { return node;  }
            set { SetDirty(node, value); node = value; OnPropertyChanged("Node"); }
        }

        /// <summary>
        /// Getter und Setter für CollectionPoint.
        /// </summary>
        public CollectionPoint CollectionPoint
        {
            get { return collectionPoint;  }
            set { SetDirty(collectionPoint, value); collectionPoint = value; OnPropertyChanged("CollectionPoint"); }
        }



        /// <summary>
        /// Informiert, ob der Szenario-Link gültig ist, d.h. Arc, Node und Sammelstelle nicht null sind.
        /// </summary>
        public bool IsValid
        {
            // A link created with only a scenario stays invalid until arc, node and collection
            // point are all set.
            get { return Arc != null && Node != null && CollectionPoint != null; }
        }



        /// <summary>
        /// Event, welches ausgelöst wird, falls der Szenario-Link sich ändert.
        /// </summary>
        public event Scenario.ScenarioLinkEventHandler LinkChanged;

        /// <summary>
        /// Löst das Event LinkChanged aus.
        /// </summary>
        protected void OnLinkChanged()
        {
            if (LinkChanged != null)
            {
                // The link is passed both as sender and as the changed link.
                LinkChanged(this, this);
            }
        }

        /// <summary>
        /// Initialisiert einen neuen Scenario-Link.
        /// </summary>
        /// <param name="scenario">Szenario.</param>
        public ScenarioLink(Scenario scenario)
        {
            Scenario = scenario;
        }

        /// <summary>
        /// Initialisiert einen neuen Scenario-Link.
        /// </summary>
        /// <param name="link">Der zu kopierende ScenarioLink.</param>
        public ScenarioLink(ScenarioLink link)
        {
            Scenario = link.Scenario;
            // Copies through the setters, so the copy is marked dirty and raises property changes.
            // Arc, node and point are shared with the source, not cloned.
            Arc = link.arc;
            Node = link.node;
            CollectionPoint = link.CollectionPoint;
        }
    }
}
