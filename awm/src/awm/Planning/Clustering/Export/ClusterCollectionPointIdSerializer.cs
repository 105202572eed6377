/*
 * Saves a cluster's collection point ids as plain text, one per line, and reads such a file back
 * into collection point objects.
 */
using Zalnetec.Library.Extensions;
using zalnetec.awm.Waste.CollectionPoints;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class ClusterCollectionPointIdSerializer
    {
        public void Write(Cluster cluster, string filename)
        {
            using (StreamWriter writer = new StreamWriter(filename, false, Encoding.Default))
            {
                foreach (CollectionPoint cp in cluster.CollectionPoints)
                {
                    writer.WriteLine(cp.Id);
                }
            }
        }

        public List<CollectionPoint> Read(ResourceManager resources, string filename)
        {
            List<CollectionPoint> allCps = resources.GetAll<CollectionPoint>();
            List<CollectionPoint> newList = new List<CollectionPoint>();
            using (StreamReader reader = new StreamReader(filename, Encoding.Default))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    // Each line is parsed with ToInt and matched against all collection points
                    // from the resource manager. Ids with no match are skipped silently, the order
                    // follows the file, and a repeated id produces a repeated entry.
                    int id = line.ToInt();
                    CollectionPoint cp = allCps.Where(p => p.Id == id).FirstOrDefault();
                    if (cp != null)
                    {
                        newList.Add(cp);
                    }
                }
            }
            return newList;
        }
    }
}
