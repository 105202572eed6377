/*
 * Converts road-link data between a raw binary list, an R*-tree index and a WKT text dump. Streets
 * are imported from every given directory (raw or R*-tree only), then written out in each
 * requested format under one shared base name. The working directory is switched to the output
 * folder while the exporters write relative file names, and is then switched back. Each imported
 * record holds a link offset, which is resolved to a full street through
 * GBMarshalHelper.QueryStreet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;
using System.IO;

namespace Zennetia.SyraLor.Internal
{
    [Unobfuscated]
    internal static class LinkClassificationSupportUtils
    {
        [Unobfuscated]
        internal enum SupportedType
        {
            WKT,
            RTREE,
            RAW,
        }

        /// <summary>
        /// The input format comes from the file extension. An unknown or missing extension throws
        /// ArgumentException. The name goes on without the extension, which the import adds again.
        /// </summary>
        [Unobfuscated]
        internal static int Convert(string inputFile, string[] inputDirs, SupportedType[] toTypes, string outputDir, Rectangle? restrictToArea)
        {            
            // For example "Roads.IDX" has extension ".IDX", which trims and lowercases to "idx"
            // and gives RTREE, and the name passes on as "Roads".
            SupportedType type = GuessTypeByExtension(inputFile);
            return Convert(Path.ChangeExtension(inputFile, null), type, inputDirs, toTypes, outputDir, restrictToArea);
        }

        [Unobfuscated]
        internal static int Convert(string inputFile, SupportedType inputType, string[] inputDirs, SupportedType[] toTypes, string outputDir, Rectangle? restrictToArea)
        {
            // Saved so the working directory can be put back after the exporters, which write to
            // relative names.
            string currentDirectory = Directory.GetCurrentDirectory();

            // Importing runs before the directory switch, so relative entries in inputDirs resolve
            // against the caller's working directory.
            var streets = ImportFrom(inputType, inputDirs, inputFile, restrictToArea);

            // A null outputDir leaves the files in the current working directory.
            Directory.SetCurrentDirectory(outputDir ?? currentDirectory);

            foreach (var exportTo in toTypes)
            {
                ExportTo(exportTo, inputFile, streets);
            }

            Directory.SetCurrentDirectory(currentDirectory);

            // The count is of imported streets, not of links or records written.
            return streets.Count;
        }

        private static SupportedType GuessTypeByExtension(string indexName)
        {
            string extension = Path.GetExtension(indexName);
            // Path.GetExtension returns an empty string when the name has no extension, which
            // falls through to the second ArgumentException.
            if (extension != string.Empty)
            {
                switch (extension.TrimStart('.').ToLower())
                {
                    case "raw":
                        return SupportedType.RAW;

                    case "wkt":
                        return SupportedType.WKT;

                    case "idx":
                        return SupportedType.RTREE;

                    default:
                        throw new ArgumentException(string.Format("Unknown extension {0}", extension));
                }
            }
            throw new ArgumentException(string.Format("Unable to detect extension of file {0}", indexName));
        }

        private static ICollection<Street> ImportFrom(SupportedType inputType, string[] directories, string idxFileName, Rectangle? restrictToArea)
        {
            // WKT is accepted by GuessTypeByExtension but has no import branch here, so a .wkt
            // input ends in ArgumentException.
            switch (inputType)
            {
                case SupportedType.RTREE:
                    return ImportFromRtree(directories, idxFileName, restrictToArea);
                case SupportedType.RAW:
                    return ImportFromRaw(directories, idxFileName, restrictToArea);
                default:
                    throw new ArgumentException(string.Format("Unsupported import format: {0}", inputType));
            }
        }

        private static void ExportTo(SupportedType exportTo, string fileName, ICollection<Street> streets)
        {
            switch (exportTo)
            {
                case SupportedType.RAW:
                    ExportToRaw(fileName, streets);
                    break; 
                case SupportedType.RTREE:
                    ExportToRtree(fileName, streets);
                    break;
                case SupportedType.WKT:
                    ExportToWkt(fileName, streets);
                    break;                
            }
        }

        private static void ExportToRtree(string fileName, ICollection<Street> streets)
        {
            // ".idx" is added to the whole name given, so "roads" produces "roads.idx".
            string treeFileName = string.Format("{0}.idx", fileName);
            using (RStarTree tree = new RStarTree(treeFileName, RStarTree.RSTreeOpenMethod.CreateNew))
            {
                foreach (Street street in streets)
                {
                    // Each street becomes one tree entry whose payload is the offset of its first
                    // link, and whose rectangle is the street's bounding box.
                    RStarTree.typinfo tinfo = new RStarTree.typinfo { contents = street.Links[0].linkid.offset };
                    RStarTree.typrect trect;
                    trect.MinX = LatLon.from_real(street.BoundingBox.lon1);
                    trect.MinY = LatLon.from_real(street.BoundingBox.lat1);
                    trect.MaxX = LatLon.from_real(street.BoundingBox.lon2);
                    trect.MaxY = LatLon.from_real(street.BoundingBox.lat2);

                    tree.Insert(trect, tinfo);
                }
            }
        }

        private static ICollection<Street> ImportFromRtree(string[] directories, string fileName, Rectangle? restrictToArea)
        {
            // The same name is tried in every directory, and the results of all of them go into
            // one Set.
            string treeFileName = string.Format("{0}.idx", fileName);            
            Set<Street> sts = new Set<Street>();
            foreach(string directory in directories)
            {
                try
                {
                    // OpenExisting on a directory without the index throws FileNotFoundException,
                    // which the catch below swallows, so that directory is just skipped.
                    using (RStarTree tree = new RStarTree(Path.Combine(directory, treeFileName), RStarTree.RSTreeOpenMethod.OpenExisting))
                    {
                        // With no area every entry is read; otherwise only entries matching the
                        // box spanned by the rectangle's p1 and p2 are returned.
                        var all = restrictToArea == null ? tree.All() : tree.Query(RStarTree.typrect.FromBoundingBox(new BoundingBox(restrictToArea.Value.p1, restrictToArea.Value.p2)));
                        foreach (KeyValuePair<RStarTree.typrect, RStarTree.typinfo> entry in all)
                            sts.Add(GBMarshalHelper.QueryStreet(new FeatureInfo { file = 0, offset = entry.Value.contents }));
                    }
                }
                catch (FileNotFoundException)
                {
                }
            }
            return sts;
        }

        private static void ExportToWkt(string fileName, ICollection<Street> streets)
        {
            // The name is in the current directory, which Convert has set to the output folder.
            string wktFileName = string.Format("{0}.wkt", fileName);
            using (StreamWriter sw = File.CreateText(wktFileName))
            {
                // Each link gives one line, drawn straight from its first point to its last; any
                // points in between are dropped.
                foreach (var link in streets.SelectMany(link => link.Links))
                {
                    var start = link.FirstPoint;
                    var end = link.LastPoint;
                    // Longitude is written before latitude, in the X Y order of WKT.
                    sw.WriteLine("LINESTRING({0} {1}, {2} {3})",
                        LatLon.from_real(start.Lon), LatLon.from_real(start.Lat),
                        LatLon.from_real(end.Lon), LatLon.from_real(end.Lat));
                }
            }
        }

        private static ICollection<Street> ImportFromRaw(string[] directories, string local_name, Rectangle? restrictToArea)
        {
            Set<Street> set = new Set<Street>();
            string rawFileName = string.Format("{0}.raw", local_name);

            foreach (string directory in directories)
            {
                try
                {
                    // A missing file in one directory throws FileNotFoundException and is skipped
                    // by the outer catch.
                    string file = Path.Combine(directory, rawFileName);

                    using (FileStream fs = File.OpenRead(file))
                    using (BinaryReader bReader = new BinaryReader(fs))
                    {
                        try
                        {
                            // Records are read until the stream ends: a 4-byte offset followed by
                            // one byte that is read and discarded.
                            while (fs.Position < fs.Length)
                            {
                                // A file ending part-way through a record makes this read throw
                                // EndOfStreamException.
                                uint offset = bReader.ReadUInt32();
                                bReader.ReadByte(); // linkno;

                                // Every link of the same street maps back to a query for a street,
                                // so one street can produce several records.
                                set.Add(GBMarshalHelper.QueryStreet(new FeatureInfo {file = 0, offset = offset}));
                            }
                        }
                        catch (EndOfStreamException)
                        {
                            // The error is thrown again with the file path, and since only
                            // FileNotFoundException is caught outside, it aborts the whole import.
                            throw new EndOfStreamException(string.Format("Unable to import from {0} - file is corrupted", file));
                        }
                    }
                }
                catch (FileNotFoundException)
                {
                }
            }
            return set;
        }

        private static void ExportToRaw(string fileName, ICollection<Street> streets)
        {
            string rawFileName = string.Format("{0}.raw", fileName);
            using (FileStream fs = File.Create(rawFileName))
            using (BinaryWriter bWriter = new BinaryWriter(fs))
            {
                // Records are written per link, not per street, each giving the link's offset and
                // then its link number.
                foreach (var link in streets.SelectMany(link => link.Links))
                {
                    bWriter.Write(link.linkid.offset);
                    bWriter.Write(link.linkno);
                }
            }
        }


    }
}
