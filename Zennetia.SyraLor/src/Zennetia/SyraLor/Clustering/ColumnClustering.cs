using System;
using System.Collections.Generic;
using System.Drawing;
using Zennetia.SyraLor.DataSources;
using Zennetia.SyraLor.Utilities;
using NativeInterop;

namespace Zennetia.SyraLor.Clustering
{
    /// <summary>
    /// A grid-based clustering algorithm.
    /// </summary>
    public class ColumnClustering : IClusteringAlgorithm
    {
        private const int GRID_SIZE_MULTIPLIER = 2;
        private const int QUERY_BOUNDS_MULTIPLIER = 3;

        /// <summary>
        /// Each call to CalculateClusters replaces both grids, so no cell or cluster state carries
        /// over between calls.
        /// </summary>
        private FeatureGrid m_board;
        private ClusterBuilder m_cloudsGrid;

        #region Public Members

        /// <summary>
        /// Calculates the clusters that are represented by the set of points.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="features">The point features.</param>
        /// <param name="visualization">The clustering information.</param>
        public IEnumerable<Cluster> CalculateClusters(IMap map, IEnumerable<IPointFeature> features, IClusterVisualization visualization)
        {
			if (map == null) throw new ArgumentNullException("map");
            if (features == null) throw new ArgumentNullException("features");
            if (visualization == null) throw new ArgumentNullException("visualization");
            SyraLor.Internal.SyraLorLicense.RequireClustering();

            // Built from the visualization, so cell size follows MinimumClusterSize and
            // FeatureSize.
            ClusterSettings clusterSettings = new ClusterSettings(visualization.MinimumClusterSize, visualization.FeatureSize);

            // Passed to the feature grid and to each cluster's dimensions as a wrap width.
            // int.MaxValue means no wrap; only at world zoom is it the map width in pixels.
            int wrapWidth = int.MaxValue;

            if (map.Zoom == ZoomLevel.World) // joins north/south ends of world.
                wrapWidth = map.Size.Width;

            m_board = new FeatureGrid(wrapWidth, clusterSettings);
            m_cloudsGrid = new ClusterBuilder(m_board, GRID_SIZE_MULTIPLIER, clusterSettings);

            foreach (IPointFeature feature in features)
            {
                int x, y;
                map.LatLontoXY(out x, out y, feature.Location);
                Point point = new Point(x, y);
                m_board.AddFeature(feature, point);
            }

            List<GridCell> cells = new List<GridCell>();
            foreach (GridCell cell in m_board.CellValues)
            {
                // The center of gravity must be current before any cell is tested, because the
                // detached and edge checks below read per-cell state.
                cell.UpdateCenterOfGravity();
                cells.Add(cell);
            }

            // Order matters. Cells absorbed into a square cluster here are removed from the list,
            // so the pair and triplet pass below never places them a second time.
            RemoveCellsThatDataPointsBelongTo(cells);
            CheckForPairsOrTripplets(cells);

            foreach (ClusterCell row in m_cloudsGrid.Clusters)
            {
                row.InitClusterDims(wrapWidth);
            }

            List<Cluster> clusters = new List<Cluster>();
            foreach (ClusterCell row in m_cloudsGrid.Clusters)
            {
                clusters.Add(row.ToCluster(map));
            }

            return clusters;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Removes the cells that data points belong to.
        /// </summary>
        /// <param name="cells">The cells.</param>
        private void RemoveCellsThatDataPointsBelongTo(List<GridCell> cells)
        {
            // RemoveAll runs the predicate once per cell, and the predicate creates clusters as a
            // side effect. Removed cells are those that ended up in a cluster.
            cells.RemoveAll(new Predicate<GridCell>(CheckCellsInCloudVicinity));
        }

        /// <summary>
        /// Checks the cells in cloud vicinity.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <returns></returns>
        private bool CheckCellsInCloudVicinity(GridCell cell)
        {
            Point pt = m_cloudsGrid.SnapToGrid(cell.Index);

            if (CheckForCloudsInQuad(pt))
            {
                // With GRID_SIZE_MULTIPLIER 2 this is 1, so the range covers a 2 by 2 block of
                // cells starting at the snapped point.
                int sizeMulti = m_cloudsGrid.SizeMultiplier - 1;
                Size sz = new Size(sizeMulti, sizeMulti);
                CellRange testRow = new CellRange(pt, sz);
                return m_cloudsGrid.TryCreateCluster(testRow);
            }
            return false;
        }

        /// <summary>
        /// Checks the for clouds in quad.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns></returns>
        private bool CheckForCloudsInQuad(Point p)
        {
            bool bTestTL = CheckForCloudAtPoint(p.X, p.Y);
            bool bTestTR = CheckForCloudAtPoint(p.X + m_cloudsGrid.SizeMultiplier - 1, p.Y);
            bool bTestBL = CheckForCloudAtPoint(p.X, p.Y + m_cloudsGrid.SizeMultiplier - 1);
            bool bTestBR = CheckForCloudAtPoint(p.X + m_cloudsGrid.SizeMultiplier - 1, p.Y + m_cloudsGrid.SizeMultiplier - 1);
            // A cluster is attempted only when detached cells sit at both ends of a diagonal of
            // the block. Two cells side by side do not qualify.
            if ((bTestTL && bTestBR) || (bTestTR && bTestBL))
                return true;
            return false;
        }

        /// <summary>
        /// Checks for cloud at point.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns></returns>
        private bool CheckForCloudAtPoint(int x, int y)
        {
            Point pt = new Point(x, y);
            // Coordinates outside the board are checked with ContainsCell before the indexer is
            // used, so the corners of a block at the grid edge count as no cloud.
            if (m_board.ContainsCell(pt))
            {
                GridCell cell = m_board[pt];
                if (cell.IsDetached())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks for pairs or triplets.
        /// </summary>
        /// <param name="cells">The cells.</param>
        private void CheckForPairsOrTripplets(List<GridCell> cells)
        {
            // Cells that become attached while pairs and triplets are arranged are dropped. Only
            // cells still detached are left for the loop below.
            cells.RemoveAll(new Predicate<GridCell>(ArrangeAndCheckAttached));

            foreach (GridCell cell in cells)
            {
                Point p = cell.Index;

                if (cell.IsDetached())
                {
                    CellRange test = new CellRange(p, p);
                    // An edge cell's new cluster gets a second pass to pull in neighbours. Other
                    // detached cells just get a cluster of one cell.
                    if (cell.IsOnEdge())
                    {
                        ClusterCell master = m_cloudsGrid.CreateCluster(test);

                        DoubleCheckForCells(master);
                    }
                    else
                    {
                        m_cloudsGrid.CreateCluster(test);
                    }
                }
            }
        }

        /// <summary>
        /// Arranges the pairs or triplets for the cell and determines whether it is no longer detached.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <returns></returns>
        private bool ArrangeAndCheckAttached(GridCell cell)
        {
            ArrangePairsOrTripplets(cell);
            return !cell.IsDetached();
        }

        /// <summary>
        /// Arranges the pairs or triplets.
        /// </summary>
        /// <param name="cell">The cell.</param>
        private void ArrangePairsOrTripplets(GridCell cell)
        {
            // Dig out all directions which connect to other directions, if so create a cloud
            Point pt = cell.Index;
            // Only detached cells on an edge are arranged. The three strategies run in order, and
            // the first one that succeeds ends the search.
            if (cell.IsDetached() && cell.IsOnEdge())
            {
                if (FindPossibleCloud(cell, pt))
                    return;
                if (FindSingleUnconnectedCell(cell, pt))
                    return;
                FindConnectionsForEachHash(cell, pt, false);
            }
        }

        /// <summary>
        /// Finds the single unconnected cell.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <param name="pt">The pt.</param>
        /// <returns></returns>
        private bool FindSingleUnconnectedCell(GridCell cell, Point pt)
        {
            bool bTestCenters = true;
            return FindConnectionsForEachHash(cell, pt, bTestCenters);
        }

        /// <summary>
        /// Finds the possible cloud.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <param name="pt">The pt.</param>
        /// <returns></returns>
        private bool FindPossibleCloud(GridCell cell, Point pt)
        {
            // If an overlapping hash has a cluster maker as well, 
            // bridge and create a cloud between the two markers
            foreach (Direction vDir in Enum.GetValues(typeof(Direction)))
            {
                Direction intermidate = DirectionHelper.GetIntermidateDirection(vDir);
                // The first loop tries to bridge two neighbours, one in a direction and one in its
                // intermediate direction, when the cell lies on both of those edges.
                if (cell.IsOnEdge(vDir) && cell.IsOnEdge(intermidate))
                {
                    CellRange testRow = CellRange.CreateTesterRow;
                    Point p1 = DirectionHelper.Plus(pt, vDir);
                    Point p2 = DirectionHelper.Plus(pt, intermidate);
                    testRow.AddPoint(p1);
                    testRow.AddPoint(p2);
                    bool bGotCloud = m_cloudsGrid.TryCreateCluster(testRow);
                    if (bGotCloud)
                    {
                        return true;
                    }
                }
            }

            foreach (Direction hDir in Enum.GetValues(typeof(Direction)))
            {
                Direction intermediate = DirectionHelper.GetIntermidateDirection(hDir);
                Direction opposite = DirectionHelper.GetOppositeDirection(hDir);

                // The second loop pairs the cell with a single neighbour, only when it lies on
                // that one edge and on neither the intermediate nor the opposite edge.
                if (cell.IsOnEdge(hDir)
                    && !cell.IsOnEdge(intermediate)
                    && !cell.IsOnEdge(opposite))
                {
                    CellRange testRow = CellRange.CreateTesterRow;
                    Point p1 = DirectionHelper.Plus(pt, hDir);
                    testRow.AddPoint(p1);
                    testRow.AddPoint(pt);
                    bool bGotCloud = m_cloudsGrid.TryCreateCluster(testRow);
                    if (bGotCloud)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the connections for each hash.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <param name="pt">The pt.</param>
        /// <param name="bTestCenters">If set to <c>true</c> [b test centers].</param>
        private bool FindConnectionsForEachHash(GridCell cell, Point pt, bool bTestCenters = false)
        {
            // if any of the surrounding hashes have a marker as well, create a cloud
            foreach (Direction vDir in Enum.GetValues(typeof(Direction)))
            {
                // With bTestCenters set, only directions whose edge the cell lies on are tried.
                // Otherwise all eight neighbours are tried.
                if (bTestCenters && !cell.IsOnEdge(vDir))
                    continue;
                Point newPoint = DirectionHelper.Plus(pt, vDir);
                if (m_cloudsGrid.HasClusterAt(newPoint))
                {
                    bool bGotCloud = m_cloudsGrid.TryMoveCluster(m_cloudsGrid[newPoint], DirectionHelper.RotateClockwise(vDir));
                    if (bGotCloud)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Double checks for cells.
        /// </summary>
        /// <param name="master">The master.</param>
        private void DoubleCheckForCells(ClusterCell master)
        {
            // check the master cell again to see if there are any other surrounding hashes that have markers, if so link them
            bool bGotGood = m_cloudsGrid.TryMoveCluster(master, Direction.Up);
            // The opposite vertical direction is tried only if the first fails, and the same holds
            // for horizontal. The vertical and horizontal results do not depend on each other.
            if (!bGotGood) { m_cloudsGrid.TryMoveCluster(master, Direction.Down); }
            bGotGood = m_cloudsGrid.TryMoveCluster(master, Direction.Left);
            if (!bGotGood) { m_cloudsGrid.TryMoveCluster(master, Direction.Right); }
        }

        public BoundingBox GetQueryBounds(IMap map, BoundingBox viewport, IClusterVisualization visualization)
        {
            if (viewport.Equals(BoundingBox.WorldBounds))
            {
                return BoundingBox.WorldBounds;
            }
            
            int left, top;
            map.LatLontoXY(out left, out top, viewport.P1);

            int right, bottom;
            map.LatLontoXY(out right, out bottom, viewport.P2);

            // MinimumClusterSize is copied into bounds and then scaled, so the visualization's
            // value is left unchanged. For example, a 20 by 30 size gives a 60 by 90 pixel margin.
            var bounds = visualization.MinimumClusterSize;
            bounds.Width *= QUERY_BOUNDS_MULTIPLIER;
            bounds.Height *= QUERY_BOUNDS_MULTIPLIER;

            // If the viewport plus a margin on each side would span the map width, world bounds
            // are returned instead of a box that would wrap around.
            if ((right - left) >= (map.Size.Width - (2 * bounds.Width)))
            {
                return BoundingBox.WorldBounds;
            }

            // right < left means the viewport crosses the horizontal seam. If the gap between the
            // two sides is within twice the margin, widening would close it.
            if (right < left && (left - right) <= (2 * bounds.Width))
            {
                return BoundingBox.WorldBounds;
            }

            left = left - bounds.Width;
            right = right + bounds.Width;
            // Screen y grows downward, so top moves up by adding the margin and bottom moves down
            // by subtracting it.
            top = top + bounds.Height;
            bottom = bottom - bounds.Height;

            return new BoundingBox { P1 = map.XYtoLatLon(left, top), P2 = map.XYtoLatLon(right, bottom) };
        }

        #endregion 
    }
}
