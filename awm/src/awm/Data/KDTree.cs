using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Gis;
using Zennetia.SyraLor;

namespace zalnetec.awm.Data
{
    /// <summary>
    /// Zweidimensionaler Suchbaum über die Positionen (Breite, Länge) von Punktobjekten.
    /// Ebenen mit geradem Index teilen nach Breite, ungerade nach Länge.
    /// Distanzen und Suchradien sind in Metern.
    /// </summary>
    public class KDTree<T>
        where T : PointObject
    {
        /// <summary>
        /// Länge eines Breitengrades in Metern.
        /// </summary>
        private const double MetersPerDegree = 111319.49079327358;

        private KDTreeNode<T> root;
        private int count;

        /// <summary>
        /// Anzahl der Objekte im Baum.
        /// </summary>
        public int Count
        {
            get { return count; }
        }

        /// <summary>
        /// Erstellt einen ausgeglichenen Baum aus den Objekten (null-Einträge werden übersprungen).
        /// </summary>
        public static KDTree<T> Construct(IEnumerable<T> objects)
        {
            var tree = new KDTree<T>();
            var list = objects == null ? new List<T>() : objects.Where(o => o != null).ToList();
            tree.root = Build(list, 0);
            tree.count = list.Count;
            return tree;
        }

        private static KDTreeNode<T> Build(List<T> objects, int depth)
        {
            if (objects.Count == 0)
                return null;

            var sorted = depth % 2 == 0 ? objects.OrderBy(o => o.Position.Lat).ToList() : objects.OrderBy(o => o.Position.Lon).ToList();
            int median = sorted.Count / 2;
            var node = new KDTreeNode<T>(sorted[median]);
            node.LeftChild = Build(sorted.GetRange(0, median), depth + 1);
            node.RightChild = Build(sorted.GetRange(median + 1, sorted.Count - median - 1), depth + 1);
            return node;
        }

        private static double Key(T value, int depth)
        {
            return depth % 2 == 0 ? value.Position.Lat : value.Position.Lon;
        }

        private static double Key(LatLon position, int depth)
        {
            return depth % 2 == 0 ? position.Lat : position.Lon;
        }

        /// <summary>
        /// Fügt ein Objekt in den Baum ein.
        /// </summary>
        public void Add(T value)
        {
            if (value == null)
                return;

            count++;
            if (root == null)
            {
                root = new KDTreeNode<T>(value);
                return;
            }

            var node = root;
            int depth = 0;
            while (true)
            {
                if (Key(value, depth) < Key(node.Value, depth))
                {
                    if (node.LeftChild == null)
                    {
                        node.LeftChild = new KDTreeNode<T>(value);
                        return;
                    }
                    node = node.LeftChild;
                }
                else
                {
                    if (node.RightChild == null)
                    {
                        node.RightChild = new KDTreeNode<T>(value);
                        return;
                    }
                    node = node.RightChild;
                }
                depth++;
            }
        }

        /// <summary>
        /// Entfernt ein Objekt aus dem Baum; der Teilbaum unter dem Objekt wird neu aufgebaut.
        /// Liefert false, wenn das Objekt nicht im Baum ist.
        /// </summary>
        public bool Remove(T value)
        {
            if (value == null)
                return false;

            KDTreeNode<T> parent = null;
            var node = root;
            int depth = 0;
            // Bei gleichen Schlüsseln kann das Objekt in beiden Teilbäumen liegen, daher wird es
            // im ganzen Baum gesucht.
            if (!Find(root, null, value, 0, ref parent, ref node, ref depth))
                return false;

            var rest = new List<T>();
            Collect(node.LeftChild, rest);
            Collect(node.RightChild, rest);
            var rebuilt = Build(rest, depth);

            if (parent == null)
                root = rebuilt;
            else if (parent.LeftChild == node)
                parent.LeftChild = rebuilt;
            else
                parent.RightChild = rebuilt;

            count--;
            return true;
        }

        private static bool Find(KDTreeNode<T> current, KDTreeNode<T> currentParent, T value, int currentDepth, ref KDTreeNode<T> parent, ref KDTreeNode<T> node, ref int depth)
        {
            if (current == null)
                return false;
            if (ReferenceEquals(current.Value, value))
            {
                parent = currentParent;
                node = current;
                depth = currentDepth;
                return true;
            }

            return Find(current.LeftChild, current, value, currentDepth + 1, ref parent, ref node, ref depth)
                || Find(current.RightChild, current, value, currentDepth + 1, ref parent, ref node, ref depth);
        }

        private static void Collect(KDTreeNode<T> node, List<T> result)
        {
            if (node == null)
                return;
            result.Add(node.Value);
            Collect(node.LeftChild, result);
            Collect(node.RightChild, result);
        }

        /// <summary>
        /// Liefert alle Objekte, die höchstens range Meter von location entfernt liegen, nach
        /// Entfernung aufsteigend. exactDistance: true misst die Entfernung auf der Kugel,
        /// false mit der schnellen Näherung.
        /// </summary>
        public List<T> FindInRange(LatLon location, double range, bool exactDistance = false)
        {
            var candidates = new List<KeyValuePair<T, double>>();
            if (root == null)
                return new List<T>();

            double latDelta = range / MetersPerDegree;
            double cos = Math.Cos(location.Lat * Math.PI / 180.0);
            double lonDelta = cos > 1e-9 ? range / (MetersPerDegree * cos) : 360;
            // Ein wenig Spielraum, damit Rundungen der Näherung keine Treffer am Rand verlieren.
            latDelta *= 1.01;
            lonDelta *= 1.01;

            var min = new[] { location.Lat - latDelta, location.Lon - lonDelta };
            var max = new[] { location.Lat + latDelta, location.Lon + lonDelta };
            SearchBox(root, 0, min, max, location, range, exactDistance, candidates);

            return candidates.OrderBy(c => c.Value).Select(c => c.Key).ToList();
        }

        private static void SearchBox(KDTreeNode<T> node, int depth, double[] min, double[] max, LatLon location, double range, bool exactDistance, List<KeyValuePair<T, double>> result)
        {
            if (node == null)
                return;

            var position = node.Value.Position;
            if (position.Lat >= min[0] && position.Lat <= max[0] && position.Lon >= min[1] && position.Lon <= max[1])
            {
                double distance = Distance(location, position, exactDistance);
                if (distance <= range)
                    result.Add(new KeyValuePair<T, double>(node.Value, distance));
            }

            int axis = depth % 2;
            double key = Key(position, depth);
            // Gleiche Schlüssel können in beiden Teilbäumen liegen (Aufbau über den Median).
            if (min[axis] <= key)
                SearchBox(node.LeftChild, depth + 1, min, max, location, range, exactDistance, result);
            if (max[axis] >= key)
                SearchBox(node.RightChild, depth + 1, min, max, location, range, exactDistance, result);
        }

        /// <summary>
        /// Liefert das nächste Objekt, das höchstens maxDistance Meter entfernt liegt, oder null.
        /// </summary>
        public T FindNearestNeighbor(LatLon location, bool exactDistance = false, double maxDistance = double.MaxValue)
        {
            if (root == null)
                return null;

            if (maxDistance < double.MaxValue)
                return FindInRange(location, maxDistance, exactDistance).FirstOrDefault();

            // Ohne Grenze wird der Suchradius verdoppelt, bis ein Objekt gefunden ist: ein
            // näheres Objekt läge immer im bereits durchsuchten Umkreis.
            for (double radius = 100; radius < 4.1e7; radius *= 2)
            {
                var found = FindInRange(location, radius, exactDistance);
                if (found.Count > 0)
                    return found[0];
            }

            var all = new List<T>();
            Collect(root, all);
            return all.OrderBy(o => Distance(location, o.Position, exactDistance)).FirstOrDefault();
        }

        private static double Distance(LatLon a, LatLon b, bool exactDistance)
        {
            return exactDistance ? a.DistanceTo(b, DistanceUnit.METERS) : a.QuickDistanceTo(b, DistanceUnit.METERS);
        }
    }
}
