/*
 * Declares a class with only a parameterless constructor and no fields or methods.
 */
namespace zalnetec.awm.Planning.Clustering
{
	public class ClusterCollectionPointMapping
	{
		public ClusterCollectionPointMapping() { }
	}
}
