using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;
using NativeInterop;
namespace Zennetia.SyraLor.GeoFence
{
    /// <summary>
    /// A geofence defined by a closed polygon of points.
    /// </summary>
    [JSONSerializable]
    [Unobfuscated]
    public class PolygonFence : IMapRenderer, IGeoFence, ISerializable, ICollection<LatLon>, IEnumerable<LatLon>, IEnumerable
    {
        /// <summary>
        /// A list of points which exclusively define this PolygonFence.
        /// </summary>
        [Serialize(SerializeAs = "points", StopAtVersion = "3.7.0.0")]
        private List<LatLon> m_points;

        /// <summary>
        /// The number of steps that make up each half circle around an inflated line end.
        /// </summary>
        private const int POINTS_PER_HALF_CIRCLE = 4;

        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonFence"/> class.
        /// </summary>
        public PolygonFence()
        {
            SyraLorLicense.RequireGeofences();
            m_points = new List<LatLon>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonFence"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected PolygonFence(SerializationInfo info, StreamingContext context)
        {
            SyraLorLicense.RequireGeofences();
            LatLon[] points = (LatLon[])info.GetValue("Points", typeof(LatLon[]));
            m_points = new List<LatLon>(points);
            RecalculateBoundingBox();
        }

        /// <summary>
        /// Gets or sets the render pen. The PolygonFence will be outlined with this pen. If this value is null
        /// the fence will not be outlined.
        /// </summary>
        /// <value>A pen which contains the style information used 
        /// to outline the PolygonFence.</value>
        public Pen RenderPen
        {
            get
            {
                return m_pen;
            }
            set
            {
                m_pen = value;
            }
        }

        /// <summary>
        /// Gets or sets the render brush. The PolygonFence will be filled with this brush. If this value is null
        /// the fence will not be filled.
        /// </summary>
        /// <value>A brush which contains the style information used to fill the PolygonFence.</value>
        public Brush RenderBrush
        {
            get
            {
                return m_brush;
            }
            set
            {
                m_brush = value;
            }
        }

        /// <summary>
        /// Gets the required rendermodes.
        /// </summary>
        /// <value>The required rendermodes.</value>
        public RenderMode RequiredRendermodes
        {
            get { return RenderMode.PreLabelling; }
        }

        /// <summary>
        /// Renders the specified graphics.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        /// <param name="rc">The Drawing context.</param>
        public void Render(Graphics graphics, RenderContext rc)
        {
            if (rc.Mode == RenderMode.PreLabelling)
            {
                IMap map = rc.Map;

                // shortcircuits

                if (m_points.Count < 1)
                    return;
                if (!boundingBox.Intersects(map.XYtoBoundingBox(0, 0, map.Size.Width, map.Size.Height)))
                    return;

                if (m_points.Count == 1 && RenderPen != null)
                {
                    int x, y;
                    map.LatLontoXY(out x, out y, m_points[0]);
                    graphics.FillEllipse(new SolidBrush(RenderPen.Color), x - 1, y - 1, 3, 3);
                    return;
                }

                if (m_points.Count == 2 && RenderPen != null)
                {
                    int x1, y1, x2, y2;
                    map.LatLontoXY(out x1, out y1, m_points[0]);
                    map.LatLontoXY(out x2, out y2, m_points[1]);
                    graphics.DrawLine(RenderPen, x1, y1, x2, y2);
                    return;
                }

                // draw a line for each edge
                Point[] points = new Point[m_points.Count];
                int point_index = 0;
                foreach (LatLon point in m_points)
                {
                    int x, y;
                    map.LatLontoXY(out x, out y, point);
                    points[point_index++] = new Point(x, y);
                }

                // draw the polygon
                if (RenderBrush != null)
                {
#if WindowsCE
                    GraphicsWrapper.FillPolygon(graphics, RenderBrush, points);
#else
                    graphics.FillPolygon(RenderBrush, points);
#endif
                }

                if (RenderPen != null)
                {
                    graphics.DrawPolygon(RenderPen, points);
                }
            }
        }

        /// <summary>
        /// A list of points which exclusively define this PolygonFence.
        /// </summary>
        /// <value>The points.</value>
        [Serialize(SerializeAs = "points", StartAtVersion="3.7.0.0")]
        public LatLon[] Points
        {
            get
            {
                return m_points.ToArray();
            }
            set
            {
                m_points = new List<LatLon>(value);
                RecalculateBoundingBox();
            }
        }

        [Serialize]
        private BoundingBox boundingBox = new BoundingBox();

        /// <summary>
        /// Gets the bounding box for this polygon.
        /// </summary>
        /// <value>The bounding box.</value>
        public BoundingBox BoundingBox
        {
            get
            {
                if (boundingBox.IsValid)
                {
                    return new BoundingBox(boundingBox);
                }
                return new BoundingBox();
            }
        }

        /// <summary>
        /// Builds the bounding box.
        /// </summary>
        private void BuildBoundingBox()
        {
            boundingBox = new BoundingBox();
            foreach (LatLon ll in m_points)
            {
                boundingBox.Add(ll);
            }
        }

        private Pen m_pen = new Pen(Color.Blue, 2.0f);
        private Brush m_brush = new SolidBrush(Color.FromArgb(50 << 24 | Color.Blue.ToArgb() & 0xffffff));

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            m_points.Clear();
            boundingBox = new BoundingBox();
        }

        ArrayList all_links = new ArrayList();

        /// <summary>
        /// Creates a collection of GeoFences which conform to roads within 
        /// the bounding box of this instance. It should be noted that the results
        /// of this function are entirely dependent on the contents of the 
        /// database from which SyraLor is using street information. In order for this
        /// function to return any results there must be sufficient coverage in your
        /// map database to reconstruct a sort of best guess as to what roads are within
        /// the bounding box.
        /// </summary>
        /// <returns></returns>
        public GeoFenceCollection SnapToStreets()
        {
            if (Repository.IsGeoStreamRepositoryActive)
            {
                if (m_points.Count == 0)
                    return null;

                GeoStreamRepository repository = Repository.CurrentThreadRepository as GeoStreamRepository;
                object rVal = repository.Invoke("GeoFence.ashx", "SnapToStreets", this);
                GeoFenceCollection colRes = new GeoFenceCollection();

                foreach (PolygonFence ret in (rVal as ArrayList))
                {
                    colRes.Add(ret);
                }

                return colRes;
            }
            else
            {
                if (m_points.Count == 0)
                    return null;

                all_links = new ArrayList();
                RoutingNativeBridge.CountFeaturesInRectangle(BoundingBox.Rectangle, new RouteLinkResultCallback(OnLink));
                return CreateFromStreetLinks(all_links);
            }
        }

        /// <summary>
        /// Creates from street links.
        /// </summary>
        /// <param name="all_links">All_links.</param>
        /// <returns></returns>
        public static GeoFenceCollection CreateFromStreetLinks(System.Collections.ArrayList all_links)
        {
            System.Collections.ArrayList polys = new System.Collections.ArrayList();

            foreach (LocalStreetLink link in all_links)
            {
                for (int i = 0; i < link.Points.Length - 1; i++)
                {
                    ArrayList polygon = inflateLine(link.Points[i], link.Points[i + 1], 0.0001);
                    polys.Add(polygon);
                }
            }

            ArrayList[] merged_polygons = GpcWrapper.unionToMultiPolygon((ArrayList[])polys.ToArray(typeof(ArrayList)));
            GeoFenceCollection coll = new GeoFenceCollection();

            for (int i = 0; i < merged_polygons.Length; i++)
            {
                PolygonFence re = new PolygonFence();
                foreach (LatLon ll in merged_polygons[i])
                {
                    re.m_points.Add(ll);
                }
                coll.Add(re);
                re.BuildBoundingBox();
            }
            return coll;
        }

        /// <summary>
        /// Called when [link].
        /// </summary>
        /// <param name="nul">The nul.</param>
        /// <param name="rect">The rect.</param>
        /// <param name="dist">The dist.</param>
        /// <param name="flags">The flags.</param>
        /// <param name="street">The street.</param>
        /// <param name="link_no">The link_no.</param>
        /// <param name="link_id">The link_id.</param>
        private void OnLink(IntPtr nul, Rectangle rect, UInt16 dist, UInt16 flags, FeatureInfo street, byte link_no, UInt64 link_id)
        {
            LocalStreetLink ls = LocalStreetLink.GetStreetLink(street, link_no);

            if (EntirelyContains(ls))
            {
                all_links.Add(ls);
            }
        }

        /// <summary>
        /// Inflates the line.
        /// </summary>
        /// <param name="p1">The p1.</param>
        /// <param name="p2">The p2.</param>
        /// <param name="dist">The dist.</param>
        /// <returns></returns>
        private static System.Collections.ArrayList inflateLine(LatLon p1, LatLon p2, double dist)
        {
            double rad = (Math.Atan2(p2.y - p1.y, p2.x - p1.x) + Math.PI / 2);

            ArrayList res = new ArrayList();

            bool p_are_equal = p1.x == p2.x && p1.y == p2.y;

            for (int i = 0; i < 8; i++)
            {
                double direction = rad + (Math.PI / 4) * i;

                double xRes = dist * Math.Cos(direction);

                double yRes = dist * Math.Sin(direction);

                if (p_are_equal)
                {
                    //fix for when the two points that define the edge of a bounding box are the same.
                    LatLon xy1 = new LatLon(p1.y + yRes, p1.x + xRes);
                    res.Add(xy1);
                }
                else
                {
                    if (i == 0)
                    {
                        LatLon xy2 = new LatLon(p2.y + yRes, p2.x + xRes);
                        res.Add(xy2);
                    }

                    if (i <= POINTS_PER_HALF_CIRCLE)
                    {
                        LatLon xy1 = new LatLon(p1.y + yRes, p1.x + xRes);
                        res.Add(xy1);
                    }
                    if (i >= POINTS_PER_HALF_CIRCLE)
                    {
                        LatLon xy2 = new LatLon(p2.y + yRes, p2.x + xRes);
                        res.Add(xy2);
                    }
                }
            }
            res.Add(res[0]);
            return res;
        }

        /// <summary>
        /// Determines whether [contains] [the specified link].
        /// </summary> 
        /// <param name="link">The link.</param>
        /// <returns>
        /// 	<c>true</c> if [contains] [the specified link]; otherwise, <c>false</c>.
        /// </returns>
        private bool EntirelyContains(StreetLink link)
        {
            foreach (LatLon point in link.Points)
            {
                if (!Contains(point))
                {
                    return false;
                }
            }
            return true;
        }
        #region Object serialization

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            LatLon[] ll = new LatLon[m_points.Count];
            m_points.CopyTo(ll);
            info.AddValue("Points", ll);
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Adds the specified point.
        /// </summary>
        /// <param name="point">The point.</param>
        public void Add(LatLon point)
        {
            m_points.Add(point);
            if (boundingBox == null)
                boundingBox = new BoundingBox();
            boundingBox.Add(point);
        }

        /// <summary>
        /// Determines whether the fence contains the specified coordinate.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns></returns>
        public bool Contains(LatLon point)
        {
            if (!boundingBox.Contains(point))
                return false;

            int i, j, totalPoints = m_points.Count, lastPoint = totalPoints - 1, npol = 0;
            if (m_points == null || m_points.Count < 3)
                return false;
            double fromX, fromY, toX, toY;
            LatLon t;
            LatLon last = ((LatLon)m_points[0]);
            for (j = 0; j < lastPoint; j++)
            {
                //Gets the point following the last
                t = last;
                last = ((LatLon)m_points[j + 1]);

                fromX = t.x;
                fromY = t.y;
                toX = last.x;
                toY = last.y;

                //If the point is equal to any of the points of the polygon then it is not contained.
                if (fromX == point.x && fromY == point.y)
                    return false;
                if (((fromY <= point.y) && (toY > point.y)) || ((fromY > point.y) && (toY <= point.y)))
                {
                    double vt = (double)(point.y - fromY) / (toY - fromY);
                    if (point.x < fromX + vt * (toX - fromX))
                        ++npol;
                }
            }

            {
                //Gets the point following the last
                t = last;
                last = ((LatLon)m_points[0]);

                fromX = t.x;
                fromY = t.y;
                toX = last.x;
                toY = last.y;

                //If the point is equal to any of the points of the polygon then it is not contained.
                if (fromX == point.x && fromY == point.y)
                    return false;
                if (((fromY <= point.y) && (toY > point.y)) || ((fromY > point.y) && (toY <= point.y)))
                {
                    double vt = (double)(point.y - fromY) / (toY - fromY);
                    if (point.x < fromX + vt * (toX - fromX))
                        ++npol;
                }
            }

            return (npol & 1) == 1;
        }

        #endregion

        #region IList Members

        /// <summary>
        /// Indexes the of.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public int IndexOf(LatLon value)
        {
            return m_points.IndexOf(value);
        }

        /// <summary>
        /// Inserts the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        public void Insert(int index, LatLon value)
        {
            m_points.Insert(index, value);
            if (boundingBox == null)
                boundingBox = new BoundingBox();
            boundingBox.Add(value);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is fixed size.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is fixed size; otherwise, <c>false</c>.
        /// </value>
        public bool IsFixedSize
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public bool Remove(LatLon value)
        {
            return m_points.Remove(value);
        }

        /// <summary>
        /// Removes at.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveAt(int index)
        {
            m_points.RemoveAt(index);
        }

        /// <summary>
        /// Gets or sets the <see cref="Zennetia.SyraLor.GeoFence.PolygonFence"/> with the specified index.
        /// </summary>
        /// <value></value>
        public object this[int index]
        {
            get
            {
                return m_points[index];
            }
            set
            {
                m_points[index] = (LatLon)value;
            }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="index">The index.</param>
        public void CopyTo(LatLon[] array, int index)
        {
            m_points.CopyTo(array, index);
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value></value>
        public int Count
        {
            get
            {
                return m_points.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is synchronized.
        /// </summary>
        /// <value></value>
        public bool IsSynchronized
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the sync root.
        /// </summary>
        /// <value></value>
        public object SyncRoot
        {
            get { return m_points; }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.IEnumerator<LatLon> GetEnumerator()
        {
            return m_points.GetEnumerator();
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns></returns>
        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Recalculates the bounding box.
        /// </summary>
        public void RecalculateBoundingBox()
        {
            boundingBox = new BoundingBox();
            for (int a = 0; a < m_points.Count; a++)
            {
                boundingBox.Add(m_points[a]);
            }
        }
    }
}
