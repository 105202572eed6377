using System;
using System.Windows.Forms;
using System.Drawing;

namespace Zennetia.SyraLor.Clustering
{
    using Rectangle = System.Drawing.Rectangle;
    public class ClusterRenderer : IMapRenderer, IDisposable
    {
        protected IClusterLayer m_layer;
        protected MapCtrl BoundMap
        {
            get { return m_boundMap; }
            set { m_boundMap = value; }
        }

        private MapCtrl m_boundMap;

        protected ClustersUpdatedDelegate OnUpdateDelegate
        {
            get { return m_onUpdateDelegate; }
            set { m_onUpdateDelegate = value; }
        }

        private ClustersUpdatedDelegate m_onUpdateDelegate;

        public ClusterRenderer(IClusterLayer layer)
        {
            // Must be set before Layer, whose setter subscribes this delegate.
            OnUpdateDelegate = OnUpdate;
            Layer = layer;
        }

        ~ClusterRenderer()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        private bool m_disposed = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    Layer = null;
                }
            }
            m_disposed = true;
        }

        public IClusterLayer Layer
        {
            get { return m_layer; }
            protected set
            {
                // Unsubscribe from the old layer first so it stops raising redraws for this
                // renderer.
                if (m_layer != null)
                    m_layer.OnClustersChanged -= OnUpdateDelegate;
                m_layer = value;
                if (m_layer != null)
                    m_layer.OnClustersChanged += OnUpdateDelegate;
            }
        }

        protected void OnUpdate()
        {
            MapCtrl map;
            // OnUpdate may run off the UI thread, so the map is read under the same lock Render
            // writes it with, and kept in a local so it cannot change between the check and the
            // call.
            lock (this) map = BoundMap;
            if (map != null && !map.IsDisposed)
            {
                // Invalidate is marshalled to the UI thread; the map can be disposed before the
                // delegate runs, hence the second check.
                map.BeginInvoke(new MethodInvoker(delegate
                                                      {
                                                          if (!map.IsDisposed)
                                                              map.Invalidate();
                                                      }));
            }
        }

        public void Render(Graphics graphics, RenderContext rc)
        {
            // Only a MapCtrl is remembered, so other IMap implementations are drawn but not
            // redrawn when clusters change.
            if (rc.Map is MapCtrl)
                lock (this)
                    BoundMap = (MapCtrl) rc.Map;

            ClusterSet clusters = GetClusterSet(rc.Map);
            if (clusters != null)
                foreach (Cluster cluster in clusters.Clusters)
                    RenderCluster(graphics, rc, cluster);
        }

        protected virtual void RenderCluster(Graphics graphics, RenderContext rc, Cluster cluster)
        {
            IAsyncResult ar = Layer.BeginGetImage(cluster.ImageId, null, null);
            // An image that is not ready immediately is skipped for this pass; nothing here waits
            // for it.
            if (ar.CompletedSynchronously)
            {
                Image image = Layer.EndGetImage(ar);
                Rectangle clusterRectangle = GetClusterScreenRectangle(rc.Map, cluster);
                graphics.DrawImage(image, clusterRectangle);
            }
        }

        #region IMapRenderer Members

        public virtual RenderMode RequiredRendermodes
        {
            get { return RenderMode.PostLabelling; }
        }

        #endregion

        public ClusterSet GetClusterSet(IMap map)
        {
            int resolution = CalculateResolution(map);
            BoundingBox bounds = CalculateBounds(map);
            IAsyncResult ar = Layer.BeginGetClusters(resolution, bounds, null, null);
            // A result that is not immediately available yields null, which Render and
            // GetClusterAt treat as no clusters.
            if (ar.CompletedSynchronously)
                return Layer.EndGetClusters(ar);
            return null;
        }

        public Cluster GetClusterAt(IMap map, Point point)
        {
            ClusterSet clusters = GetClusterSet(map);
            if (clusters == null)
                return null;

            // The first cluster in list order whose rectangle contains the point wins.
            foreach (Cluster cluster in clusters.Clusters)
                if (GetClusterScreenRectangle(map, cluster).Contains(point))
                    return cluster;

            return null;
        }

        private static Rectangle GetClusterScreenRectangle(IMap map, Cluster cluster)
        {
            int x, y;
            map.LatLontoXY(out x, out y, cluster.CenterOfGravityLatLon);
            // The offset moves the image so its centre-of-gravity point sits on the projected
            // location; only the size of cluster.Rectangle is used.
            x -= cluster.CenterOfGravityOffset.X;
            y -= cluster.CenterOfGravityOffset.Y;
            return new Rectangle(x, y, cluster.Rectangle.Width, cluster.Rectangle.Height);
        }

        private BoundingBox CalculateBounds(IMap map)
        {
            // Calculate the maximum distance for the four corners and the entire edges
            // From the center.  Note: This method of calculation over-estimates.
            double radiusInDegrees = 0;
            // Samples 11 points along each edge, corners included.
            for (int i = 0; i <= 10; i++)
            {
                radiusInDegrees = Math.Max(radiusInDegrees, map.Center.DistanceTo(map.XYtoLatLon(i * map.Size.Width / 10, 0), DistanceUnit.DEGREES));
                radiusInDegrees = Math.Max(radiusInDegrees, map.Center.DistanceTo(map.XYtoLatLon(i * map.Size.Width / 10, map.Size.Height - 1), DistanceUnit.DEGREES));
                radiusInDegrees = Math.Max(radiusInDegrees, map.Center.DistanceTo(map.XYtoLatLon(0, i * map.Size.Height / 10), DistanceUnit.DEGREES));
                radiusInDegrees = Math.Max(radiusInDegrees, map.Center.DistanceTo(map.XYtoLatLon(map.Size.Width - 1, i * map.Size.Height / 10), DistanceUnit.DEGREES));
            }
            BoundingBox bounds = new BoundingBox(map.Center);
            bounds.Inflate(radiusInDegrees, radiusInDegrees);
            bounds.InflateBy(1.1); // Add an extra 10% for good measure.
            return bounds;
        }

        private static int CalculateResolution(IMap map)
        {
            // 1 degree == 1200 STZ. (STZ = Zennetia Spatial Unit, 50 STZ == 1 Latitude Second)
            // mapRadiusInStz is the WIDTH of the map div by 2.
            double mapRadiusInStz = (map.Size.Width) / (map.Zoom*0.02);
            int resolution = (int) (mapRadiusInStz*360);

            // ClusterLayer caches clusters based on resolution.  Storing resolutions vs current resolutions is not efficient
            // because every resolution could be worth caching.  Caching everything that the user has ever seen could be memory
            // expensive.  Thus consider the following equation:
            // resolution == 1200 * 2^(n/50)
            // resolution should be quantised onto integer values of n.

            // In addition to this, filtering always occurs based on the white valued pixels on the cluster map image (symbology).
            // The greater resolution, the greater chance of a small STZ radius being lost because it doesn't hit a white pixel on the symbology map.
            const int K = 50;
            // Quantises onto resolution = 1200 * 2^(n/50), rounding n up. For example, 1300 gives
            // n = 5.77, rounded to 6, so 1200 * 2^0.12 = 1304. Nearby zooms thus share one cached
            // resolution.
            int roundedResolutionMultiplier = (int) Math.Ceiling(K*Math.Log(resolution/1200d)/Math.Log(2));
            int roundedResolution = (int) (1200*Math.Pow(2, roundedResolutionMultiplier/(double) K));
            return roundedResolution;
        }
    }
}
