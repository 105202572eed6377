namespace Zennetia.SyraLor.Traffic
{
   /// <summary>
   /// Interface representing a traffic source which can provide estimates
   /// for multiple traffic requests created with a TrafficRequester.
   /// Implementations shouldn't necessarily cache all the traffic requested, just the reference link id's. When a request is serviced,
   /// only requests to the traffic source within the object do not contain the requested link ids. Request will be called repeatedly with another
   /// 'fill out' request until all the speed's are filled in.
   /// </summary>
   public interface IBatchTrafficSource
      : IGenericTrafficSource
   {
      /// <summary>
      /// Gets traffic for all stored TrafficRequesters sequentially - ordered by how they were originally added to the IBatchTrafficSource.
      /// This call will sometimes be made with valid TrafficInfo's supplied already - to allow use with time and reference link driven traffic sources
      /// that have speeds still blank to query servers. Also to allow combining multiple GetTraffic calls to allow refinement of the
      /// Traffic source in the future without requerying the object.
      /// The TrafficInfo objects are ordered in the same way as the TrafficItems themselves.
      /// </summary>
      void GetTraffic( ITrafficRequest request );
   }
}
