/*
 * Polygon region on a map, backed by a BindingList of LatLon vertices and exposed through
 * IList<LatLon>, with a colour, a group, a point-in-polygon test and text conversions. Members
 * that change the vertices clear the cached bounding box, so GetBoundingBox rebuilds it lazily,
 * and they raise PropertyChanged("Coordinates"). The ListChanged handler marks the region dirty on
 * any list change. Contains rejects points outside the bounding box and then runs an even-odd ray
 * cast over the vertex edges. FromWKT and ToWKT use a "lat lon;" list, while ToWktPolygon emits a
 * closed POLYGON in lon-lat order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using zalnetec.awm.ArcGis;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Gis;
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;

namespace zalnetec.awm.Geographic.Regions
{
    /// <summary>
    /// Stellt eine Region auf er Landkarte dar
    /// </summary>
    [Serializable]
    [FriendlyName("Die", "Region", "Die", "Regionen")]
    public class GeographicRegion : AreaObject, IComparable<GeographicRegion>, IList<LatLon>
    {
        /// <summary>
        /// Vertex order defines the edges. Contains joins the last vertex back to the first, so the
        /// ring doesn't need to be closed explicitly.
        /// </summary>
        private BindingList<LatLon> coordinates = new BindingList<LatLon>();
        private Color color = Color.Empty;
        private String group = "";

        public GeographicRegion()
        {
            // Default fill is red with alpha 125 of 255, so it is semi-transparent.
            Color = Color.FromArgb(125, Color.Red);
            coordinates.ListChanged += new ListChangedEventHandler(coordinates_ListChanged);
        }

        public GeographicRegion(GeographicRegion copy)
        {
            Name = copy.Name;
            Color = copy.Color;
            Group = copy.Group;
            // The copy gets its own vertex list, so later inserts or removals on either region
            // don't affect the other.
            coordinates.AddRange(copy.coordinates);
            coordinates.ListChanged += new ListChangedEventHandler(coordinates_ListChanged);
        }

        /// <summary>
        /// Any list change marks the region dirty, including add, insert, remove, replace and
        /// reset. This is how Clear, Insert, RemoveAt and the indexer reach the dirty state without
        /// calling SetDirty themselves.
        /// </summary>
        private void coordinates_ListChanged(object sender, ListChangedEventArgs e)
        {
            SetDirty();
        }

        private bool ignoreUserConfiguration = false;

        /// <summary>
        /// Returns a snapshot copy; changing the returned list doesn't change the region.
        /// </summary>
        public override List<LatLon> GetCoordinates()
        {
            return new List<LatLon>(coordinates);
        }

        public void Clear()
        {
            coordinates.Clear();
            boundingBox = null;
            OnPropertyChanged("Coordinates");
        }

        public void Add(LatLon position)
        {
            coordinates.Add(position);
            boundingBox = null;
            SetDirty();
            OnPropertyChanged("Coordinates");
        }

        /// <summary>
        /// Invalidates the cache and raises PropertyChanged once for the whole batch. Each inner
        /// Add still triggers ListChanged, and with it SetDirty, per point.
        /// </summary>
        public void Add(IEnumerable<LatLon> positions)
        {
            foreach (var position in positions)
            {
                coordinates.Add(position);
                boundingBox = null;
            }

            SetDirty();
            OnPropertyChanged("Coordinates");
        }

        /// <summary>
        /// Farbe der Region
        /// </summary>
        public Color Color
        {
            get { return color; }
            set
            {
                SetDirty(color, value);
                color = value;

                OnPropertyChanged("Color");
            }
        }

        /// <summary>
        /// Gruppe der Region
        /// </summary>
        public String Group
        {
            get { return group; }
            set
            {
                SetDirty(group, value);
                group = value;

                OnPropertyChanged("Group");
            }
        }

        public bool IgnoreUserConfiguration
        {
            get { return ignoreUserConfiguration; }
            // Unlike the other setters, this one neither marks the region dirty nor raises
            // PropertyChanged.
            set { ignoreUserConfiguration = value; }
        }

        /// <summary>
        /// Null means stale. Every member that changes the vertices resets it, and GetBoundingBox
        /// rebuilds it from the current vertices on demand.
        /// </summary>
        private BoundingBox boundingBox;

        public override BoundingBox GetBoundingBox()
        {
            if (boundingBox == null)
            {
                boundingBox = new BoundingBox(coordinates.ToArray());
            }

            return boundingBox;
        }

        public override Envelope Extent
        {
            // Computed from the vertices on every read; it is not cached like the bounding box.
            get { return ArcGisHelper.Extent(coordinates.Select(c => new PointObject(c))); }
        }

        /// <summary>
        /// Prüft ob eine Position innerhalb der Region liegt
        /// </summary>
        /// <param name="pt">Zu prüfende Position</param>
        /// <returns>Richtig wenn die Position innerhalb der Region liegt, ansonsten falsch</returns>
        public override bool Contains(Zennetia.SyraLor.LatLon pt)
        {
            var inside = false;

            if (this.GetBoundingBox().Contains(pt))
            {
                // i starts at the last vertex, so the first edge checked is last-to-first, which
                // closes the ring.
                var i = coordinates.Count - 1;

                // i = j++ keeps i one vertex behind j, so each pass examines the edge from vertex
                // i to vertex j.
                for (var j = 0; j < coordinates.Count; i = j++)
                {
                    // The half-open latitude test counts a vertex lying exactly on the ray for
                    // only one of its edges. It also rejects horizontal edges, which keeps the
                    // division below away from zero. Example with vertices (lat,lon)
                    // (0,0),(1,0),(1,1),(0,1) and point (0.5,0.5): the edge at lon 0 is crossed
                    // but 0.5<0 fails, the edge at lon 1 passes 0.5<1 and toggles once, so the
                    // point is inside.
                    if (((coordinates[j].Lat <= pt.Lat && pt.Lat < coordinates[i].Lat) || (coordinates[i].Lat <= pt.Lat && pt.Lat < coordinates[j].Lat)) &&
                         pt.Lon < (coordinates[i].Lon - coordinates[j].Lon) * (pt.Lat - coordinates[j].Lat) / (coordinates[i].Lat - coordinates[j].Lat) + coordinates[j].Lon)
                    {
                        inside = !inside;
                    }
                }
            }

            return inside;
        }

        public override string ToString()
        {
            return Name;
        }

        public int CompareTo(GeographicRegion other)
        {
            // Compares by Name with string.CompareTo, so Name must be set and other must not be
            // null.
            return Name.CompareTo(other.Name);
        }

        /// <summary>
        /// Returns true at the first region that contains the position; an empty sequence gives
        /// false.
        /// </summary>
        public static bool Contain(IEnumerable<GeographicRegion> regions, LatLon position)
        {
            foreach (var region in regions)
            {
                if (region.Contains(position))
                {
                    return true;
                }
            }

            return false;
        }

        # region IList<Coordinates> members

        public int IndexOf(LatLon item)
        {
            return coordinates.IndexOf(item);
        }

        public void Insert(int index, LatLon item)
        {
            // Insert, RemoveAt and the indexer setter get their dirty marking from the ListChanged
            // handler.
            coordinates.Insert(index, item);
            boundingBox = null;
            OnPropertyChanged("Coordinates");
        }

        public void RemoveAt(int index)
        {
            coordinates.RemoveAt(index);
            boundingBox = null;
            OnPropertyChanged("Coordinates");
        }

        public LatLon this[int index]
        {
            get { return coordinates[index]; }
            set
            {
                coordinates[index] = value;
                boundingBox = null;
                OnPropertyChanged("Coordinates");
            }
        }

        # endregion

        # region ICollection<Coordinates> Members

        public void CopyTo(LatLon[] array, int arrayIndex)
        {
            coordinates.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return coordinates.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// The cache is only invalidated and the event only raised when an item was actually
        /// removed.
        /// </summary>
        public bool Remove(LatLon item)
        {
            if (coordinates.Remove(item))
            {
                boundingBox = null;
                OnPropertyChanged("Coordinates");
                return true;
            }

            return false;
        }

        # endregion

        #region IEnumerable<Coordinates> Members

        /// <summary>
        /// Enumerates the live list, so changing the region while iterating makes the enumerator
        /// throw.
        /// </summary>
        public IEnumerator<LatLon> GetEnumerator()
        {
            return coordinates.GetEnumerator();
        }

        # endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return coordinates.GetEnumerator();
        }

        # endregion

        public void Validate()
        {
            // Example: a region with two coordinates throws, and one with three passes.
            if (coordinates.Count <= 2)
            {
                throw new ValidationException("Eine Region muss aus mindestens drei Koordinaten bestehen", "GetCoordinates");
            }
        }

        /// <summary>
        /// Expects "lat lon;" pairs, with a single space between latitude and longitude, such as
        /// "52.5 13.4;52.6 13.5;". An entry without a space fails on values[1].
        /// </summary>
        public static GeographicRegion FromWKT(string text)
        {
            var region = new GeographicRegion();

            foreach (var line in text.Split(new char[] { ';' }, StringSplitExtendedOptions.RemoveEmptyEntries))
            {
                var values = line.Split(' ');
                var latLon = new LatLon(values[0].ToDouble(), values[1].ToDouble());
                region.Add(latLon);
            }

            return region;
        }

        public String ToWKT()
        {
            var builder = new StringBuilder();

            foreach (var c in coordinates)
            {
                // Example: vertices (52.5, 13.4) and (52.6, 13.5) produce "52.5 13.4;52.6 13.5;",
                // which FromWKT reads back in the same order.
                builder.AppendFormat("{0} {1};", c.Lat.ToInvariantString(), c.Lon.ToInvariantString());
            }

            return builder.ToString();
        }

        public String ToWktPolygon()
        {
            // Works on a copy, so the closing point is never added to the region itself.
            var coordList = coordinates.ToList();
            if (coordList.Count > 0)
            {
                // Repeats the first vertex at the end when the ring isn't already closed, since a
                // WKT polygon ring must end where it starts.
                if (coordList[0].Lat != coordList[coordList.Count - 1].Lat ||
                    coordList[0].Lon != coordList[coordList.Count - 1].Lon)
                {
                    coordList.Add(coordList[0]);
                }
            }

            // Writes longitude before latitude. Example: vertices (lat 1, lon 2) and (lat 3, lon
            // 4) give "POLYGON((2 1, 4 3, 2 1))", and an empty region gives "POLYGON(())".
            return $"POLYGON(({string.Join(", ", coordList.Select(point => $"{point.Lon.ToInvariantString()} {point.Lat.ToInvariantString()}"))}))";
        }
    }
}
