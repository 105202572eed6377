/*
 * Plain holder for the TSP settings: maximum distance to nodes, a common service time and a common
 * vehicle capacity. All are ints that start at 0 and have no range checks.
 */
namespace zalnetec.awm.Optimizations.Salesman
{
    public class TravellingSalesmanProblemParameters
    {
        #region Fields
        /// <summary>
        /// TravellingSalesmanProblem.Validate rejects only a negative MaxDistanceToNodes.
        /// </summary>
        private int maxDistanceToNodes;
        private int commonServiceTime;
        private int commonVehicleCapacity;

        #endregion
        #region Constructors

        //Leerer Konstruktor, damit die Klasse XmlSerializable ist.
        public TravellingSalesmanProblemParameters()
        {
        }
        #endregion
        #region Properties
        public int MaxDistanceToNodes
        {
            get { return maxDistanceToNodes; }
            set { maxDistanceToNodes = value;}
        }

        public int CommonServiceTime
        {
            get { return commonServiceTime; }
            set { commonServiceTime = value; }
        }

        public int CommonVehicleCapacity
        {
            get { return commonVehicleCapacity; }
            set { commonVehicleCapacity = value; }
        }
        #endregion
    }
}
