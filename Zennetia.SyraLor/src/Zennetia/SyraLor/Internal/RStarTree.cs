/*
 * Wraps one tree held by the native r-star tree library behind a handle, turning managed calls
 * into RStarTreeInterop calls. The constructor creates or opens the tree files and stores both the
 * handle and the file name. Insert, Query, All, Dump and GetRects then use that handle. The query
 * methods pass lambdas that the library calls once per visited rectangle, and those lambdas gather
 * results in captured lists. SaveAs moves the handle to copied files, while Dispose, the finalizer
 * and CloseAndRemove close the handle and set the disposed flag that most other methods check
 * before use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using NativeInterop;

namespace Zennetia.SyraLor.Internal
{
    /// <summary>
    ///     Wraps an r-star tree held by the unmanaged r-star tree library. Each
    ///     instance maps to a handle in the library.
    /// </summary>
    [Unobfuscated]
    internal class RStarTree : IDisposable
    {
        /// <summary>
        ///     Initializes a new instance of the Zennetia.SyraLor.Internal.RStarTree
        ///     class. This opens or creates a new r-star tree for manipulation.
        /// </summary>
        /// <param name="name">
        ///     File name that the tree is stored in.
        /// </param>
        /// <param name="method">
        ///     Whether to create a new tree, or open an existing one.
        /// </param>
        [Unobfuscated]
        public RStarTree(string name, RSTreeOpenMethod method)
        {
            // Both branches record the name and pass _RSTree to FreeRStarTree before opening. Only
            // CreateNew has the library create the tree file first, and the two branches pass
            // different final flags to OpenRStarTree.
            if (method == RSTreeOpenMethod.CreateNew)
            {
                _RSTreeName = name;

                RStarTreeInterop.FreeRStarTree(ref _RSTree);
                RStarTreeInterop.CreateRStarTree(name, 4096, 0);
                RStarTreeInterop.OpenRStarTree(ref _RSTree, name, 0);
            }
            else
            {
                _RSTreeName = name;

                RStarTreeInterop.FreeRStarTree(ref _RSTree);
                RStarTreeInterop.OpenRStarTree(ref _RSTree, name, 1);
            }

            _disposed = false;
        }

        /// <summary>
        ///     Inserts a box/data item into the tree
        /// </summary>
        /// <param name="rectangle">Bounding box</param>
        /// <param name="info">Data item</param>
        /// <returns>Whether or not the item was inserted.</returns>
        [Unobfuscated]
        public bool Insert(typrect rectangle, typinfo info)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("The RStarTree has been disposed.");
            }

            var result = 0;
            // The library's return value overwrites result, so only a return of exactly 1 counts
            // as an inserted item.
            result = RStarTreeInterop.InsertRecord(_RSTree, ref rectangle, ref info, ref result);

            return result == 1;
        }

        /// <summary>
        ///     Queries the tree, for items that intersects the input bounding box.
        /// </summary>
        /// <param name="rect">Input bounding box</param>
        /// <returns>Results of the query</returns>
        [Unobfuscated]
        public KeyValuePair<typrect, typinfo>[] Query(typrect rect)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("The RStarTree has been disposed.");
            }

            var results = new List<KeyValuePair<typrect, typinfo>>();

            // The same Intersects test is given for both directory and data rectangles, and rect
            // is passed as both query rectangles. The callback copies each matching rectangle and
            // info into results and reports 0 for modify and finish.
            RStarTreeInterop.RegionQuery(_RSTree, ref rect, ref rect, Intersects, Intersects, (IntPtr pthis, ref typrect drect, ref typinfo info, IntPtr pointer, out int modify, out int finish) =>
            {
                results.Add(new KeyValuePair<typrect, typinfo>(drect, info));
                modify = 0;
                finish = 0;
            }, IntPtr.Zero, IntPtr.Zero);

            return results.ToArray();
        }

        /// <summary>
        ///     Returns every item stored in the tree.
        /// </summary>
        [Unobfuscated]
        public KeyValuePair<typrect, typinfo>[] All()
        {
            var results = new List<KeyValuePair<typrect, typinfo>>();

            // Every item the library reports reaches the callback, which collects it in the order
            // visited and reports 0 for modify and finish.
            RStarTreeInterop.AllQuery(_RSTree, (IntPtr pthis, ref typrect drect, ref typinfo info, IntPtr pointer, out int modify, out int finish) =>
            {
                results.Add(new KeyValuePair<typrect, typinfo>(drect, info));
                modify = 0;
                finish = 0;
            }, IntPtr.Zero);

            return results.ToArray();
        }

        /// <summary>
        ///     Dump the rectangles of the tree into one file of WKT polygons
        ///     per level.
        /// </summary>
        [Unobfuscated]
        public void Dump()
        {
            // Writers are opened lazily, one per depth, under a file name relative to the current
            // directory, and all of them are closed once the traversal ends.
            var files = new Dictionary<string, StreamWriter>();

            if (_disposed)
            {
                throw new ObjectDisposedException("The RStarTree has been disposed.");
            }

            RStarTreeInterop.AllRectQuery(_RSTree, (IntPtr pthis, ref typrect drect, uint depth, IntPtr pointer, out int modify, out int finish) =>
            {
                modify = 0;
                finish = 0;

                // A rectangle at depth 2, for example, is written to level2.txt.
                var key = "level" + depth + ".txt";
                if (!files.ContainsKey(key))
                {
                    files[key] = new StreamWriter(key);
                }

                var sw = files[key];

                // The ring lists four corners and repeats the first one at the end, as WKT
                // polygons require. The coordinates are the raw uint values, not degrees: MinX 1,
                // MinY 2, MaxX 3, MaxY 4 gives POLYGON((1 2,1 4,3 4,3 2,1 2)).
                var coordinates = string.Join(",", new[] {
                                                    drect.MinX + " " + drect.MinY,
                                                    drect.MinX + " " + drect.MaxY,
                                                    drect.MaxX + " " + drect.MaxY,
                                                    drect.MaxX + " " + drect.MinY,
                                                    drect.MinX + " " + drect.MinY });
                sw.WriteLine("POLYGON(({0}))", coordinates);
            }, IntPtr.Zero);

            foreach (var stream in files)
            {
                stream.Value.Close();
            }
        }

        /// <summary>
        /// Collects unscaled boxes per tree depth. The result holds maxDepth lists, and depth d
        /// goes into index d - 1, so depth 1 lands at index 0. Boxes wider than HemisphereDegrees
        /// are not kept; their depth is remembered instead, and narrower boxes reported later at
        /// deeper levels are also copied into the list of each remembered depth.
        /// </summary>
        [Unobfuscated]
        internal List<List<BoundingBox>> GetRects(int maxDepth)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("The RStarTree has been disposed.");
            }

            var results = new List<List<BoundingBox>>();

            for (var i = 0; i < maxDepth; ++i)
            {
                results.Add(new List<BoundingBox>());
            }

            // Maps the full uint range linearly onto -180 to 180 degrees: 0 gives -180, 0xFFFFFFFF
            // gives 180, and half of 0xFFFFFFFF gives 0.
            Func<uint, double> unscale = u =>
                ((double)u / (double)0xFFFFFFFF) * 360.0D - 180.0D;

            // Holds the depths of remembered wide boxes, newest first, because entries are always
            // inserted at index 0.
            List<uint> prevSeenDepth = new List<uint>();

            RStarTreeInterop.AllRectQuery(_RSTree, (IntPtr pthis, ref typrect drect, uint depth, IntPtr pointer, out int modify, out int finish) =>
            {
                modify = 0;
                finish = 0;

                // Remove depths we hadn't reached in our tree when this datapoint came along
                while (prevSeenDepth.Count > 0 && depth <= prevSeenDepth[0])
                {
                    prevSeenDepth.RemoveAt(0);
                }

                // A box is handled if it lies within maxDepth, or if it sits exactly one level
                // under the newest remembered wide box. Example with maxDepth 2: wide boxes at
                // depths 1 and 2 leave [2, 1]. A narrow box at depth 3 then passes because 3 == 2
                // + 1; it is not added to a list of its own, but it is added to results[1] and
                // results[0]. Had only depth 1 been remembered, that depth-3 box would be skipped.
                if (depth <= maxDepth || prevSeenDepth.Count > 0 && depth == prevSeenDepth[0] + 1)
                {
                    var rc = new BoundingBox
                    {
                        P1 = new LatLon(unscale(drect.MinY), unscale(drect.MinX)),
                        P2 = new LatLon(unscale(drect.MaxY), unscale(drect.MaxX))
                    };

                    // Boxes wider than a hemisphere are not collected; remember their depth instead
                    if (rc.Width > HemisphereDegrees)
                    {
                        // Inserting at the front keeps the newest depth at index 0, which both the
                        // pop loop and the one-level-below test read.
                        prevSeenDepth.Insert(0, depth);
                        return;
                    }

                    // Add result to the list of its own depth
                    if (depth <= maxDepth)
                    {
                        results[(int)depth - 1].Add(rc);
                    }

                    // Add results to the top lists for coarse searches
                    foreach (var suggestedDepth in prevSeenDepth)
                    {
                        // Remembered depths beyond maxDepth have no list, so they are skipped
                        // here.
                        if (suggestedDepth <= maxDepth)
                        {
                            results[(int)suggestedDepth - 1].Add(rc);
                        }
                    }
                }
            }, IntPtr.Zero);

            return results;
        }

        /// <summary>
        ///     Saves the R-star tree into a new location.
        /// </summary>
        /// <param name="name">
        ///     New file name to write to.
        /// </param>
        [Unobfuscated]
        public void SaveAs(string name)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("The RStarTree has been disposed.");
            }

            // The handle is closed before copying and reopened on the copy with flag 0, so later
            // calls act on the new files while the old ones stay on disk. The main file and its
            // .data, .datapd and .dirpd companions are copied, overwriting any existing targets.
            RStarTreeInterop.CloseRStarTree(ref _RSTree);

            File.Copy(_RSTreeName, name, true);
            File.Copy(_RSTreeName + ".data", name + ".data", true);
            File.Copy(_RSTreeName + ".datapd", name + ".datapd", true);
            File.Copy(_RSTreeName + ".dirpd", name + ".dirpd", true);

            RStarTreeInterop.OpenRStarTree(ref _RSTree, name, 0);
            _RSTreeName = name;
        }

        /// <summary>
        /// These callback signatures match the library's Cdecl function pointers. Intersects fits
        /// both DirQueryProc and DataQueryProc, and the query lambdas fit QueryManageProc or
        /// RectQueryManageProc.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate Boolean DirQueryProc(IntPtr rstree,
                                             ref typrect dirrect,
                                             ref typrect queryrect1,
                                             ref typrect queryrect2);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate Boolean DataQueryProc(IntPtr rstree,
                                              ref typrect datarect,
                                              ref typrect queryrect1,
                                              ref typrect queryrect2);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void QueryManageProc(IntPtr rstree,
                                             ref typrect rectangle,
                                             ref typinfo info,
                                             IntPtr pointer,
                                             out int modify,
                                             out int finish);

        /// <summary>
        /// Like QueryManageProc, but it carries the rectangle's tree depth instead of an info item;
        /// Dump and GetRects key their output by that depth.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void RectQueryManageProc(IntPtr rstree,
                                                 ref typrect rectangle,
                                                 uint depth,
                                                 IntPtr pointer,
                                                 out int modify,
                                                 out int finish);

        [Unobfuscated]
        public struct typinfo
        {
            [Unobfuscated]
            public uint contents;
        }

        /// <summary>
        /// Coordinates are uint values, and GetRects reads the full uint range as -180 to 180
        /// degrees.
        /// </summary>
        [Unobfuscated]
        public struct typrect
        {
            [Unobfuscated]
            public uint MinX;

            [Unobfuscated]
            public uint MaxX;

            [Unobfuscated]
            public uint MinY;

            [Unobfuscated]
            public uint MaxY;

            /// <summary>
            /// Copies the raw _x and _y fields: P1 supplies the Min values and P2 the Max values,
            /// with no range checks or reordering.
            /// </summary>
            [Unobfuscated]
            public static typrect FromBoundingBox(BoundingBox boundingBox)
            {
                return new typrect()
                                 {
                                     MaxX = boundingBox.P2._x,
                                     MinX = boundingBox.P1._x,
                                     MaxY = boundingBox.P2._y,
                                     MinY = boundingBox.P1._y
                                 };
            }
        }

        [Unobfuscated]
        public enum RSTreeOpenMethod
        {
            [Unobfuscated]
            CreateNew,

            [Unobfuscated]
            OpenExisting
        }

        /// <summary>
        /// The finalizer runs Dispose, which closes the handle but leaves the files on disk.
        /// </summary>
        ~RStarTree()
        {
            Dispose();
        }

        /// <summary>
        ///     Closes the tree and removes its files from disk.
        /// </summary>
        [Unobfuscated]
        public void CloseAndRemove()
        {
            // Once the tree is disposed this does nothing, so after Dispose the files are not
            // removed.
            if (!_disposed)
            {
                RStarTreeInterop.CloseRStarTree(ref _RSTree);
                RStarTreeInterop.RemoveRStarTree(_RSTreeName);
                _RSTree = IntPtr.Zero;
                _disposed = true;
            }
        }

        /// <summary>
        /// A closed-interval overlap test against queryrect. Edges that touch count as
        /// intersecting: X ranges 10..20 and 20..30 pass, because neither 10 &gt; 30 nor 20 &lt; 20
        /// holds.
        /// </summary>
        [Unobfuscated]
        private static bool Intersects(IntPtr rstree, ref typrect rstRect, ref typrect queryrect,
                                       ref typrect queryrect2)
        {
            if (rstRect.MinX > queryrect.MaxX ||
                rstRect.MaxX < queryrect.MinX ||
                rstRect.MinY > queryrect.MaxY ||
                rstRect.MaxY < queryrect.MinY)
            {
                return false;
            }

            return true;
        }

        private IntPtr _RSTree; // RSTree Handle (pointer)
        /// <summary>
        /// The width threshold above which GetRects skips a box and records its depth.
        /// </summary>
        private const int HemisphereDegrees = 180;

        private string _RSTreeName;
        private bool _disposed;

        #region IDisposable Members

        /// <summary>
        /// Only the first call closes the handle, clears the name and sets _disposed; later calls
        /// do nothing, and the tree files stay on disk.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                RStarTreeInterop.CloseRStarTree(ref _RSTree);
                _RSTree = IntPtr.Zero;
                _RSTreeName = String.Empty;
                _disposed = true;
            }
        }

        #endregion
    }
}
