/*
 * Two point features. PointAddress exposes read-only address and link data from a two-entry
 * location array. Its street location (entry 0) feeds the geometry text, while its display
 * location (entry 1) feeds distance. PointFeature holds a LatLon array whose first entry serves as
 * its point for both geometry text and distance, and its name setter writes through to the
 * attribute table.
 */
namespace Zennetia.SyraLor {
	using System;

	using Zennetia.SyraLor.Geometry;
	using Zennetia.SyraLor.IO;
	using Zennetia.SyraLor.Internal;
	using Zennetia.SyraLor.Measurement;
	using System.Windows.Forms;

	[JSONSerializable]
	public partial class PointAddress : GISObject, IMapFeature {
		private string address;
		private ulong linkId;
		private ulong arrivalLinkId;
		private bool isRightSide;
		private bool isArrivalRightSide;

		/// <summary>
		/// Both location properties index this array directly, so it must hold at least two
		/// entries.
		/// </summary>
		[Serialize, OptionalMember]
		private LatLon[] geometries;

		public override FeatureType FeatureType { get { return FeatureType.Point; } }

		public string AddressNumber {
			get { return address; }
		}
		public LatLon StreetLocation {
			get { return geometries[0]; }
		}
		public LatLon DisplayLocation {
			get { return geometries[1]; }
		}
		public ulong LinkId {
			get { return linkId; }
		}
		public ulong ArrivalLinkId {
			get { return arrivalLinkId; }
		}
		public bool IsRightSide {
			get { return isRightSide; }
		}
		public bool IsArrivalRightSide {
			get { return isArrivalRightSide; }
		}

		public override string WKT {
			get { return "POINT(" + StreetLocation.WKT + ")"; }
		}
		public override double DistanceTo(LatLon location, DistanceUnit units){
			return DisplayLocation.DistanceTo(location, units);
		}
	}

	[JSONSerializable]
	public partial class PointFeature : GISObject, IMapFeature {

		[Serialize,Unobfuscated]
		internal string m_name;

        [Serialize]
        public int Flags;

		[OptionalMember,Serialize]
        public LatLon[] Geometries;

		internal int Population;

		#region Constructors
		public PointFeature ()
			: this (new LatLon[0]) {
		}

		public PointFeature (params LatLon[] points) {
			Geometries = points;
		}

		#endregion

		public override FeatureType FeatureType { get { return FeatureType.Point; } }


		public string Name {
			get {
				if (m_name == null)
					return (string)this["name"];
				return m_name;
			}
			// Writing through the indexer also adds "name" to Columns, and keeps the getter's
			// attribute fallback consistent with the field.
			set {
				this["name"] = value;
				m_name = value;
			}
		}

        [Serialize(StopAtVersion = "3.7.0")]
		public LatLon Point {
            // Returns the first entry, so a feature built with the default constructor's empty
            // array throws here.
            get { return Geometries[0]; }
		}

		public override string WKT {
			get { return "POINT(" + Point.WKT + ")"; }
		}

		public override double DistanceTo(LatLon location, DistanceUnit units){
			return Point.DistanceTo(location, units);
		}
	}
}
