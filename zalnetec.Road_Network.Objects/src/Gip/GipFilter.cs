using System.Collections.Generic;

namespace zalnetec.Road_Network.Objects.Gip
{
    /// <summary>
    /// Filter containing lists of values wich might be included into the created road network. 
    /// </summary>
    public sealed record GipFilter
    {
        /// <summary>
        /// Statuses which might be included into the road network 
        /// </summary> 
        /// <example>[6]</example>
        public List<int> ConstructionStatusAllowList { get; set; } = new List<int>();

        /// <summary>
        /// Functional road classes which might be included into the road network 
        /// </summary> 
        /// <example>[1,2]</example>
        public List<int> FunctionalRoadClassAllowList { get; set; } = new List<int>();

        /// <summary>
        /// Bit indicies which might be included into the road network
        /// </summary>
        public List<int> InterestBitIndexAllowList { get; set; } = new List<int>();

        /// <summary>
        /// Regional codes which might be included into the road network 
        /// </summary>
        public List<string> RegionalCodeAllowList { get; set; } = new List<string>();

        /// <summary>
        /// Subnet IDs which might be included into the road network 
        /// </summary>
        public List<int> SubnetIdAllowList { get; set; } = new List<int>();
    }
}
