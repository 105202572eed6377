/*
 * Callback that gets a message and the already assigned clusters, and returns a mode, a cluster
 * collection and a bool.
 */
using System;
using System.Collections.Generic;

namespace zalnetec.awm.Planning.Clustering
{
    public delegate Tuple<ClusterAssignmentMode, IReadOnlyCollection<Cluster>, bool> ClusterAssignmentModeRequestedEventHandler(string message, IReadOnlyCollection<Cluster> assignedClusters);
}
