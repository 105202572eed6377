/*
 * Holds a mutable list of StreetLink objects and serves it three ways: as a map layer that draws
 * each link as a polyline after labelling, as a non-generic collection forwarding to its internal
 * ArrayList, and as a geofence. The geofence test reverse-geocodes a point and accepts it only
 * when it snaps to one of the held links within a tolerance that grows with that link's lane
 * category. The bounding box is rebuilt from every point on each read, so it follows Add, AddRange
 * and Clear without extra bookkeeping.
 */
using System;
using System.Drawing;
using System.Collections;
using Zennetia.SyraLor.GeoFence;

namespace Zennetia.SyraLor
{
    public class StreetLinkCollection : IMapRenderer, ICollection, IGeoFence
    {
        /// <summary>
        /// Semi-transparent blue, alpha 100 of 255, 4 pixels wide, so highlighted links leave the
        /// street underneath visible.
        /// </summary>
        private Pen _renderPen = new Pen(Color.FromArgb(100, Color.Blue), 4f);
        private Brush _renderBrush = null;
        private ArrayList _lines;

        public StreetLinkCollection(StreetLink[] l)
            : base()
        {
            // The array's elements are copied into a new list, so later changes to the caller's
            // array do not affect the collection.
            _lines = new ArrayList(l);
        }

        #region Rendering
        public Pen RenderPen
        {
            get { return _renderPen; }
            set { _renderPen = value; }
        }

        public Brush RenderBrush
        {
            get { return _renderBrush; }
            set { _renderBrush = value; }
        }

        public void Render(Graphics graphics, RenderContext rc)
        {
            IMap map = rc.Map;
            int x, y;

            foreach (StreetLink s in _lines)
            {
                // Each point is projected to screen coordinates through the map in the render
                // context, and the points are joined in order as one polyline.
                Point[] p = new Point[s.Points.Length];
                int i;
                for (i = 0; i < s.Points.Length; i++)
                {
                    map.LatLontoXY(out x, out y, s.Points[i]);
                    p[i] = new Point(x, y);
                }

                graphics.DrawLines(RenderPen, p);
            }
        }

        public RenderMode RequiredRendermodes
        {
            get
            {
                return RenderMode.PostLabelling;
            }
        }

        #endregion

        #region CRUD 
        public void Add(StreetLink l)
        {
            _lines.Add(l);
        }

        public void AddRange(StreetLink[] l)
        {
            _lines.AddRange(l);
        }

        public void Clear()
        {
            _lines.Clear();
        }
        #endregion

        #region ICOLLECTION INTERFACE
        public bool IsSynchronized
        {
            get { return _lines.IsSynchronized; }
        }

        public int Count
        {
            get { return _lines.Count; }
        }

        public void CopyTo(Array array, int index)
        {
            _lines.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get { return _lines.SyncRoot; }
        }

        public IEnumerator GetEnumerator()
        {
            return _lines.GetEnumerator();
        }
        #endregion

        #region IGeoFence Members

        public bool Contains(LatLon point)
        {
            GeoCodeFull gcf = GeoCoder.ReverseGeoCodeFull(point);
            if (gcf == null)
            {
                return false;
            }

            foreach (StreetLink l in _lines)
            {
                if (gcf.StreetLink.Equals(l))
                {
                    DistanceMeter m = new DistanceMeter(point, 0);
                    m.Add(gcf.Intersection);

                    double dist = m.Distance(DistanceUnit.METERS);

                    const int lengthPerSection = 10;
                    const int lengthPerCat = 5;

                    // The tolerance grows 10 metres per lane category: a LANE_CAT of 2 gives 10 +
                    // 5 * 2 * 2 = 30, so a point 29 metres from its snapped location matches and
                    // one at 30 does not.
                    int allowed = lengthPerSection + lengthPerCat * gcf.StreetLink.Flags.LANE_CAT * 2;

                    if (dist < allowed)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public BoundingBox BoundingBox
        {
            get
            {
                BoundingBox b = new BoundingBox();
                foreach (StreetLink l in _lines)
                {
                    foreach (LatLon p in l.Points)
                    {
                        b.Add(p);
                    }
                }

                return b;
            }
        }
        #endregion
    }
}
