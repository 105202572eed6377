namespace zalnetec.Road_Network.Objects.Gip
{
    /// <summary>
    /// Extension of the generall Arc class containing Gip specific types.
    /// </summary>
    public class GipArc : Arc
    {
        /// <summary>
        /// Construction status code, matched against the filter's status allow list.
        /// </summary>
        public int ConstructionStatus { get; set; }

        public int FunctionalRoadClass { get; set; }

        public string RegionalCode { get; set; }

        /// <summary>
        /// Subnet id, matched against the filter's subnet allow list.
        /// </summary>
        public int SubnetId { get; set; }
    }
}
