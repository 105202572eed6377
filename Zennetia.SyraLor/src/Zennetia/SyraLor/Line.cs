/*
 * Line feature made of one or more LineString parts, plus flags and an optional name. The name
 * falls back to the "name" attribute when no name field is set. Distance takes the minimum over
 * the parts in degrees and converts it once to the requested unit. The obsolete single-geometry
 * and point accessors read or replace only the first part.
 */
namespace Zennetia.SyraLor {
	using System;
	using System.Text;
	using System.Windows.Forms;

	using Zennetia.SyraLor.Geometry;
	using Zennetia.SyraLor.Internal;

	[JSONSerializable]
	
	public partial class Line : GISObject, IMapFeature {

		[Serialize]
		internal string m_name;

		[Serialize]
		public int Flags;

#region Constructors
		public Line ()
			: this (new LineString[0]) {
		}

		public Line (params LineString []lines) {
			Geometries = lines;
		}
#endregion

		public override FeatureType FeatureType { get { return FeatureType.Line; } }

		public string Name {
			get {
				// The fallback casts the attribute, so a non-string value stored under "name"
				// throws InvalidCastException.
				if (m_name == null)
					return (string)this["name"];
				return m_name;
			}
		}

		public LineType Type {
			get { return (LineType)Flags; }
		}

		[Serialize (StartAtVersion = "3.7.0.0")]
		public LineString[] Geometries { get; set; }

		[Obsolete ("Use Geometries")]
		[Serialize (StopAtVersion = "3.7.0.0")]
		public LatLon[] Points {
			// Requires at least one part; the default constructor's empty array makes this getter
			// throw.
			get { return Geometries[0].Points; }
			set { Geometries = new Zennetia.SyraLor.Geometry.LineString[] { new Zennetia.SyraLor.Geometry.LineString(value) }; }
		}

		[Obsolete ("Use Geometries")]
		public LineString Geometry {
			get {
				return Geometries != null && Geometries.Length > 0 ? Geometries[0] : null;
			}
			set {
				Geometries = new LineString[] { value };
			}
		}

		public override double DistanceTo(LatLon location, DistanceUnit units)
		{
			if (Geometries == null)
				return Double.PositiveInfinity;

			// A null array gives positive infinity. An empty array skips the loop, so
			// Double.MaxValue is converted and returned.
			double dist = Double.MaxValue;
            foreach (var geometry in Geometries)
                dist = Math.Min(dist, geometry.DistanceTo(location));

		    return MathUtil.ConvertUnits(dist, DistanceUnit.DEGREES, units);
		}

		public override string WKT {
			get {
				if(Geometries == null) return string.Empty;
				// With two parts, each part's bare text is joined as MULTILINESTRING(a,b). An
				// empty array yields MULTILINESTRING().
				if(Geometries.Length == 1) return Geometries[0].WKT;

				StringBuilder builder = new StringBuilder();
				builder.Append("MULTILINESTRING(");
				string sep = "";
                foreach (LineString geometry in Geometries) {
					builder.Append(sep);
					geometry.GetBareWKT(builder);
					sep = ",";
				}
				builder.Append(")");
				return builder.ToString();
			}
		}

		
	}
}
