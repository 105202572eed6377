/*
 * Carries a tour-folder export request: a list of clusters, each given by numeric id with its
 * image strings.
 */
using System;
using System.Collections.Generic;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public sealed class TourFolderExportRequest
    {
        public List<TourFolderExportCluster> Data { get; set; } = new List<TourFolderExportCluster>();
    }
    public sealed class TourFolderExportCluster
    {
        public Int32 ClusterId { get; set; }

        public List<string> Images { get; set; } = new List<string>();
    }
}
