/*
 * Area feature made of one or more geometry polygons, carrying a name, abbreviation, flags, and
 * height and clearance in meters. Containment is true if any part contains the point, and distance
 * is the minimum over the parts. Geometry text uses a single part's own text or a MULTIPOLYGON
 * join. The obsolete Ring wrapper and Rings property map the first polygon to and from a flat list
 * with the outer ring first.
 */
namespace Zennetia.SyraLor {
	using System;
	using System.Text;
	using System.Windows.Forms;

	using Zennetia.SyraLor.Geometry;
	using Zennetia.SyraLor.Internal;
	using Zennetia.SyraLor.Measurement;

	

	[JSONSerializable]

	public partial class Polygon : GISObject {

		/// <summary>
		/// Members are numbered from 0 upward except that Airports is set to 8, so values 6 and 7
		/// have no name. Type casts Flags without checking, so such values pass through unnamed.
		/// </summary>
		public enum Flag {
			Oceans,
			States,
			Cities,
			Bays,
			Water,
			Buildings,
			Airports = 8,
			Cemeteries,
			Hospitals,
			IndustrialComplexes,
			MilitaryBases,
			NationalParks,
			StateParks,
			CountyParks,
			ShoppingCenters,
			SportsComplexes,
			Colleges,
			AircraftRoads,
			GolfCourses,
			NativeAmericanReservations,
			Countries,
			Counties,
			Islands,
			MergedLandPolygons,
			MergedWaterPolygons,
		};

		
		/// <summary>
		/// Height is held as a short and exposed by Height as a Distance in meters; the same
		/// applies to _clearance.
		/// </summary>
		[Serialize(StartAtVersion="4.41"),OptionalMember]
		internal short _height;

		[Serialize(StartAtVersion="4.41"),OptionalMember]
		internal short _clearance;

		[Serialize]
		internal string m_name;

		[OptionalMember, Serialize]
		internal string m_abbrev;
		
		[Serialize]
		public int Flags;

#region Constructors

		public Polygon ()
			: this (new Zennetia.SyraLor.Geometry.Polygon[0]) {
		}

		public Polygon (params Zennetia.SyraLor.Geometry.Polygon[] polygons) {
			Geometries = polygons;
		}

#endregion

		public override FeatureType FeatureType { get { return FeatureType.Polygon; } }

		public Distance Height {
			get { return new Distance() { Value =  _height, Unit = DistanceUnit.METERS }; }
		}

		public Distance Clearance {
			get { return new Distance() { Value = _clearance, Unit = DistanceUnit.METERS }; }
		}

		public string Name {
			get { return m_name; }
		}

		public string Abbreviation {
			get { return m_abbrev; }
		}

		public Flag Type {
			get { return (Flag)Flags; }
		}

		[Serialize (StartAtVersion="3.8.0.0")]
		public Zennetia.SyraLor.Geometry.Polygon[] Geometries { get; set; }

		[Obsolete ("Use Geometries")]
		public Zennetia.SyraLor.Geometry.Polygon Geometry {
			get {
				return Geometries != null && Geometries.Length > 0 ? Geometries[0] : null;
			}
			set {
				Geometries = new Zennetia.SyraLor.Geometry.Polygon[] { value };
			}
		}
		
		[Serialize (StartAtVersion="3.6.0.5",StopAtVersion="3.8.0.0")]
		[Obsolete ("Use Polygon.Geometries")]
		public Ring[] Rings {
			get {
				// Example: two inner rings give three entries, with the outer ring at index 0 and
				// the inner rings at indexes 1 and 2.
				Ring[] newRings = new Ring[Geometries[0].InnerRings.Length + 1];
				newRings[0] = new Ring(Geometries[0].OuterRing);
				for (int i=0; i < Geometries[0].InnerRings.Length; i++) 
					newRings[i+1] = new Ring(Geometries[0].InnerRings[i]);
				return newRings;
			}
			set {
				// Each legacy ring becomes a LineString. All existing parts are replaced by one
				// polygon built from that list.
				LineString[] rings = ArrayUtils.ConvertAll(value, delegate(Ring r) { return new LineString(r.Points); });
				Geometries = new Zennetia.SyraLor.Geometry.Polygon[] { new Zennetia.SyraLor.Geometry.Polygon(rings) };
			}
		}

		public bool Contains(LatLon point) {
			if (Geometries == null) return false;
			foreach (Zennetia.SyraLor.Geometry.Polygon polygon in Geometries)
				if (polygon.Contains(point)) return true;
			return false;
		}

		public override string WKT {
			get {
				if (Geometries == null) return string.Empty;
				if (Geometries.Length == 1) return Geometries[0].WKT;

				StringBuilder wkt = new StringBuilder("MULTIPOLYGON(");
				string sep = "";
				foreach (Zennetia.SyraLor.Geometry.Polygon polygon in Geometries) {
					wkt.Append(sep);
					polygon.GetBareWKT(wkt);
					sep = ",";
				}
				wkt.Append(")");
				return wkt.ToString();
			}
		}

		public override double DistanceTo(LatLon location, DistanceUnit units) {
			if (Geometries == null) return Double.PositiveInfinity;

			// Unlike Line, each part computes its distance directly in the requested unit, so no
			// conversion follows. An empty array returns Double.MaxValue.
			double dist = Double.MaxValue;
			foreach (Zennetia.SyraLor.Geometry.Polygon polygon in Geometries)
				dist = Math.Min(dist, polygon.DistanceTo(location, units));
			return dist;
		}

		[JSONSerializable,Obsolete]
		public class Ring {
			private Zennetia.SyraLor.Geometry.Polygon.Ring ring;

			internal Ring() {
				ring = new Zennetia.SyraLor.Geometry.Polygon.Ring();
				ring.Points = new Zennetia.SyraLor.Geometry.LineString();
			}

			internal Ring(Zennetia.SyraLor.Geometry.Polygon.Ring ring) {
				this.ring = ring;
			}

			[Serialize (StopAtVersion = "3.8.0.0")]
			public LatLon[] Points { 
				get { return ring.Points.Points; }
				set { ring.Points.Points = value; }
			}
			
			[Obsolete]
			public bool Contains(LatLon point) {
				// Builds a temporary single-ring polygon from the current points on every call.
				return new Zennetia.SyraLor.Geometry.Polygon(new LineString[] { new LineString(Points) }).Contains(point);
			}
		}
	}
}
