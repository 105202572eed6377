/*
 * Plain data holders filled by GipOgdSerializer: a link refers to its two end nodes and collects
 * its shape points in Nodes.
 */
using zalnetec.awm.Geographic.Addresses;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.GipOgd
{
    public class GipOgdLink
    {
        public int Id { get; set; }
        public GipOgdNode FromNode { get; set; }
        public GipOgdNode ToNode { get; set; }
        public List<GipOgdNode> Nodes { get; set; } = new List<GipOgdNode>();
        public bool IsAllowedFromToForCars { get; set; }
        public bool IsAllowedToFromForCars { get; set; }
        public OnewayType Oneway { get; set; }
        public long EdgeId { get; set; }
        /// <summary>
        /// ReadLinks casts the file's integer straight to this type, so a value other than -1, 0, 1
        /// or 2 gives an unnamed enum value rather than an error.
        /// </summary>
        public enum OnewayType
        {
            InDirection = 1, //from to 
            ReverseDirection = 0, //to from
            BothDirections = 2,
            Unknown = -1
        }
    }

    public class GipOgdNode
    {
        public int Id { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
