namespace Zennetia.SyraLor.Routing
{
   /// <summary>
   /// Interface implemented by objects that receive route events from an asynchronous directions request.
   /// </summary>
   public interface IAsyncDirectionsHandler
   {
      /// <summary>
      /// Called when directions are appended.
      /// </summary>
      void OnDirectionsAppended( AsyncDirectionsEventArgs args );
      
      /// <summary>
      /// Called when uncommitted directions are cleared.
      /// </summary>
      void OnDirectionsClearUncommitted( AsyncDirectionsEventArgs args );
      
      /// <summary>
      /// Called when directions are committed.
      /// </summary>
      void OnDirectionsCommitted( AsyncDirectionsEventArgs args );
      
      
      /// <summary>
      /// Called after calculate call returns.
      /// </summary>
      void OnDirectionsCompleted( AsyncDirectionsEventArgs args );
   }
}
