using zalnetec.Road_Network.Objects.Geo;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace zalnetec.Road_Network.Objects
{
    /// <summary>
    /// Arc containing general attributes. Extend for source specific extensions
    /// </summary>
    public class Arc
	{
		/// <summary>
		/// Id of the arc (provided by creating method)
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// street name of the arc or "NA" if not set
		/// </summary>
		public string Street { get; set; }

		/// <summary>
		/// zipcode of the arc or "NA" if not set
		/// </summary>
		public string Zipcode { get; set; }

		/// <summary>
		/// name of the city or "NA" if not set
		/// </summary>
		public string City { get; set; }

		/// <summary>
		/// name of the country or "NA" if not set
		/// </summary>
		public string Country { get; set; }

		/// <summary>
		/// flag indicating whether the arc is one directional or bidirectional
		/// </summary>
		public bool IsOneway { get; set; }

		/// <summary>
		/// optional field containing the id of an arc parallel to this one in the opposite direction.
		/// Will be left out in case of a oneway arc.
		/// </summary>
		public string ReverseArcId { get; set; }

		/// <summary>
		/// id of the intersection at one end of the arc
		/// </summary>
		public string StartIntersectionId { get; set; }

		/// <summary>
		/// id of the intersection at the other end of the arc
		/// </summary>
		public string EndIntersectionId { get; set; }

		/// <summary>
		/// Full details of the other end of the arc
		/// </summary>
		[JsonIgnore]
		public Intersection StartIntersection { get; set; }

		/// <summary>
		/// Full details of the other end of the arc
		/// </summary>
		[JsonIgnore]
		public Intersection EndIntersection { get; set; }

		/// <summary>
		/// ordered list of nodes representing the geometry of the arc
		/// </summary>
		public List<Node> Nodes { get; set; } = new List<Node>();
	}
}
