using Zalnetec.Library.Data;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Damit werden an den Streckenabschnitten die Abbiegekosten definiert.
    /// Der Streckenabschnitt hat in mit der Methode AddConnection dieser Klasse �ber ein Dictionary 
    /// Streckenabschnitte mit einer Kostenverrechnung zuweisen.
    /// </summary>
    public class ArcConnectionAttribute : IdObject
    {
        /// <summary>
        /// TurnCosts for the Arc.
        /// </summary>
        private int costs = 0;

        /// <summary>
        /// Gibt die Kosten-Faktoren f�r das Abbiegen von und auf den Outgoing-Streckenabschnitt an.
        /// Die Faktoren werden als Punkte-Wert in der Wegfindung abgewickelt.
        /// </summary>
        public int Costs
        {
            // Turn costs are points for route finding; int.MaxValue is used by ArcSideHelper to
            // block a turn.
            get
            {
                return costs;
            }
            set
            {
                SetDirty(costs, value);
                costs = value;
            }
        }

        private TurnType turnType;

        /// <summary>
        /// Gibt die Abbiege-Richtung des Streckenabschnitts an.
        /// </summary>
        public TurnType TurnType
        {
            get
            {
                return turnType;
            }
            set
            {
                SetDirty(turnType, value);
                turnType = value;
            }
        }
    }
}
