/*
 * Models a polygon as an outer ring plus zero or more inner rings, built either from WKT text
 * (parsed through the native-interop parser) or from line strings. Point containment runs a
 * ray-cast test on each ring; every inner ring that contains the point flips the result. The
 * intersection, distance and area members build on that containment test and on the rings' edges.
 * WKT output, distance, area and ToNative all visit the outer ring first, then the inner rings in
 * array order, mostly through AllRings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Collections;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Util;
namespace Zennetia.SyraLor.Geometry{
    [JSONSerializable]
    public class Polygon: Geometry{
        private const string WktTypeName = "POLYGON";
        /// <summary>
        /// Encodes the text as UTF-8, parses it and copies the rings of the first parsed object;
        /// the cast throws if that object is not a Polygon, and any later objects are ignored.
        /// </summary>
        public Polygon(string wkt)
        {
            using(var wktStream = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(wkt))){
                var reader = new NativeInterop.WktParser(new NativeInterop.WktScanner(wktStream));
                reader.Parse();
                var poly = (Polygon)reader.WktObjects[0];
                OuterRing = poly.OuterRing;
                InnerRings = poly.InnerRings;
            }
        }
        /// <summary>
        /// Leaves OuterRing and InnerRings null; they must be assigned before any geometry member
        /// is used.
        /// </summary>
        internal Polygon()
        { }
        /// <summary>
        /// For example, three line strings give an outer ring from rings[0] and a two-element
        /// InnerRings from rings[1] and rings[2].
        /// </summary>
        public Polygon(params LineString[] rings)
        {
            // With no arguments both ring properties stay null.
            if(0 == rings.Length)
                return;
            OuterRing = new Ring(rings[0]);
            InnerRings = new Ring[rings.Length-1];
            for(int i = 0; i < InnerRings.Length; i++)
                InnerRings[i] = new Ring(rings[i+1]);
        }

        /// <summary>
        /// Gets the outer ring of the polygon.
        /// </summary>
        /// <value>The outer ring.</value>
        [Serialize]
        public Ring OuterRing{get; set; }
        /// <summary>
        /// Gets the inner rings of the polygon.
        /// </summary>
        /// <value>The inner rings.</value>
        [Serialize]
        public Ring[] InnerRings{get; set; }

        /// <summary>
        /// Gets the WKT for this polygon.
        /// </summary>
        public override string WKT {
            get {
                // The type name is followed directly by the ring list, with no space between them.
                var sb = new StringBuilder(WktTypeName);
                GetBareWKT(sb);
                return sb.ToString();
            }
        }

        internal void GetBareWKT(StringBuilder sb)
        {
            // One pair of parentheses encloses the outer ring's text, then each inner ring's text
            // after a comma.
            sb.Append('(');

            OuterRing.Points.GetBareWKT(sb);
                        
            foreach(Ring ring in InnerRings){
                sb.Append(',');
                ring.Points.GetBareWKT(sb);
            }            
            sb.Append(')');
        }

        /// <summary>
        /// Gets the WKT for this polygon with its Z Values.
        /// </summary>
        public string WKTWithZ
        {
            get
            {
                var sb = new StringBuilder(WktTypeName);
                GetBareWKTWithZ(sb);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Same layout as GetBareWKT, but each ring writes its Z values too.
        /// </summary>
        internal void GetBareWKTWithZ(StringBuilder sb)
        {
            sb.Append('(');

            OuterRing.Points.GetBareWKTWithZ(sb);

            foreach (Ring ring in InnerRings)
            {
                sb.Append(',');
                ring.Points.GetBareWKTWithZ(sb);
            }
            sb.Append(')');
        }

        /// <summary>
        /// Gets the bounding box that contains this object.
        /// </summary>
        public override BoundingBox BoundingBox {
            get {
                // Only the outer ring is measured, because inner rings lie inside it.
                return OuterRing.BoundingBox;
            }
        }

        public bool Intersects(BoundingBox bbox)
        {
            // Cheap acceptance: the polygon holds the box centre, or the box holds the first outer
            // vertex.
            if(
                Contains(bbox.Center) ||
                bbox.Contains(OuterRing.Points.Points[0])
            )
                return true;
            
            // Any outer edge that clips the box means the outlines cross.
            if (OuterRing.BoundaryIntersects(bbox))
                return true;
            
            // With no crossing edge and the centre outside the outer ring, the box cannot overlap
            // the polygon.
            if (!OuterRing.Contains(bbox.Center))
                return false;

            // Each inner ring that contains the centre flips the flag, as in Contains, so the
            // result is true when an even number of them contain it.
            bool contained = true;
            foreach (var innerRing in InnerRings)
            {
                if (innerRing.BoundaryIntersects(bbox))
                    return true;

                if(innerRing.Contains(bbox.Center)){
                    contained = !contained;
                }
            }

            return contained;
        }

        public bool Intersects(LatLon[] line) {
            // A vertex inside the polygon is enough; otherwise some segment must cross the
            // boundary of the outer ring or of an inner ring.
            foreach(var pnt in line)
                if (Contains(pnt))
                    return true;

            if (OuterRing.BoundaryIntersects(line))
                return true;

            foreach (var innerRing in InnerRings)
                if (innerRing.BoundaryIntersects(line))
                    return true;

            return false;
        }

        public bool Contains(LatLon point)
        {
            // Inside the outer ring and inside one inner ring gives false; inside two nested inner
            // rings gives true again.
            if (!OuterRing.Contains(point))
                return false;
            
            bool contained = true;
            foreach(var ring in InnerRings){
                if (ring.Contains(point))
                {
                    contained = !contained;
                }
            }
            return contained;
        }

        /// <summary>
        /// Gets the distance from this shape to the given point.
        /// </summary>
        [Obsolete("Polygon.PythagoreanDistanceTo() is obsolete. Please use Polygon.QuickDistanceTo() instead.")]
        public double PythagoreanDistanceTo(LatLon loc, DistanceUnit units) { return QuickDistanceTo(loc, units); }

        /// <summary>
        /// Gets the distance from this shape to the given point.
        /// </summary>
        public double QuickDistanceTo(LatLon loc, DistanceUnit units)
        {
            // Points inside the polygon are at distance 0; otherwise the result is the smallest
            // distance to any ring's line string, converted from degrees. The segment index is
            // discarded.
            if (Contains(loc))
                return 0;

            var minDist = double.MaxValue;
            int segment;
            foreach (var ring in AllRings)
                minDist = Math.Min(minDist, ring.Points.QuickDistanceTo(loc,out segment));

            return MathUtil.ConvertUnits(minDist, DistanceUnit.DEGREES, units);
        }

        /// <summary>
        /// Same as QuickDistanceTo, but uses the LineString DistanceTo overload.
        /// </summary>
        public double DistanceTo(LatLon loc, DistanceUnit units)
        {
            if (Contains(loc))
                return 0;

            double minDist = double.MaxValue;

            foreach (var ring in AllRings)
                minDist = Math.Min(minDist, ring.Points.DistanceTo(loc));

            return MathUtil.ConvertUnits(minDist, DistanceUnit.DEGREES, units);
        }

        /// <summary>
        /// Yielded lazily, outer ring first, so the outer ring is always element 0.
        /// </summary>
        internal IEnumerable<Ring> AllRings{
            get{
                yield return OuterRing;
                foreach(var innerRing in InnerRings)
                    yield return innerRing;
            }
        }

        [Obsolete("Polygon.GetPythagoreanArea() is obsolete. Please use Polygon.QuickArea() instead.")]
        public double GetPythagoreanArea() { return QuickArea(); }

        /// <summary>
        /// Adds the signed area of each ring. Inner rings wound opposite to the outer ring
        /// therefore subtract from the total.
        /// </summary>
        public double QuickArea() {
            double total = 0;

            foreach (var ring in AllRings)
                total+= ring.QuickArea();

            return total;
        }
        
        /// <summary>
        /// Allocates the native polygon and every ring's native points from the same allocator
        /// handle; the native ring list keeps the AllRings order.
        /// </summary>
        internal unsafe GBMarshalHelper.NativePolygon* ToNative(IntPtr alloc){
            var np = (GBMarshalHelper.NativePolygon*)GBMarshalHelper.Alloc(alloc, sizeof(GBMarshalHelper.NativePolygon));

            np->rings = GBMarshalHelper.ToNativeList(alloc,AllRings,ring=>new IntPtr(ring.Points.ToNative(alloc)));
            return np;
        }

        [JSONSerializable]
        public class Ring{
            internal Ring()
            {
            }
            public Ring(LineString points)
            {
                Points = points;
            }
            public Ring(params LatLon[] points)
            {
                Points = new LineString(points);
            }
            [Serialize]
            public LineString Points{get; internal set;}

            public BoundingBox BoundingBox{
                get { return Points.BoundingBox; }
            }

            /// <summary>
            /// Performs a pt in polygon test
            /// </summary>
            public bool Contains(LatLon point)
            {
                //2d raycast, target check
                var count = 0;
                // An edge counts only if it straddles the point's y, using a half-open test so a
                // vertex exactly at that y is counted once. For point (0.5,0.5) and edge
                // (1,0)-(1,1): vt=0.5, crossX=1, and 0.5<=1 counts one crossing.
                for (int i = 0; i < Points.Length-1; i++)
                {
                    if ((Points[i]._y <= point._y && Points[i + 1]._y > point._y) ||
                        (Points[i]._y > point._y && Points[i + 1]._y <= point._y))
                    {
                        // vt is the fraction along the edge where it reaches the point's y; the
                        // straddle test keeps the denominator non-zero.
                        var vt = ((double)point._y - (double)Points[i]._y)/(Points[i + 1]._y - (double)Points[i]._y);

                        var crossX = Points[i]._x + vt * (Points[i + 1]._x - (double)Points[i]._x);

                        if (point._x <= crossX)
                        {
                            count++;
                        }
                    }
                }

                // An odd number of crossings at or to the right of the point means it is inside.
                return 0 != (count & 1);
            }

            public bool BoundaryIntersects(BoundingBox bbox)
            {
                var points = Points.Points;
                // Stops at the first edge that clips the box.
                for(int i = 0; i+1 < points.Length; i++)
                    if (MathUtil.ClipLine(bbox, points[i], points[i+1]))
                        return true;
                
                return false;
            }

            public bool BoundaryIntersects(LatLon[] line)
            {
                return MathUtil.SegmentsIntersect(Points.Points, line);
            }

            internal double QuickArea()
            {
                // Shoelace formula. The counter-clockwise unit square
                // (0,0),(1,0),(1,1),(0,1),(0,0) gives terms 0+1+1+0=2, so the area is 1; clockwise
                // order gives -1.
                var points = Points.Points;
                var total = 0.0;
                for(int i = 0; i+1 < points.Length; i++){
                    total+= points[i].x * points[i+1].y;
                    total-= points[i].y * points[i+1].x;
                }
                return total / 2;
            }

            [Obsolete("Ring.PythagoreanDistanceTo() is obsolete. Please use Ring.QuickDistanceTo() instead.")]
            public double PythagoreanDistanceTo(LatLon loc, DistanceUnit units) { return QuickDistanceTo(loc, units); }
            
            public double QuickDistanceTo(LatLon loc, DistanceUnit units)
            {
                // Tests this ring alone, ignoring any sibling rings of the polygon.
                if (Contains(loc)) {
                    return 0;
                }

                int t;
                return MathUtil.ConvertUnits(Points.QuickDistanceTo(loc, out t), DistanceUnit.DEGREES, units);
            }

            public double DistanceTo(LatLon loc, DistanceUnit units)
            {
                if (Contains(loc))
                    return 0;
                
                int segment;
                return MathUtil.ConvertUnits(Points.DistanceTo(loc, out segment), DistanceUnit.DEGREES, units);
            }
        }
    }
}
