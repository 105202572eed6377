/*
 * Static wrappers that send spatial and routing queries to the "DataQuery.ashx" service through
 * the GeoStream repository bound to the current thread. Methods without a cancellation token call
 * the repository's Invoke directly. Single queries with a token go through Call, and batched ones
 * go through PostCall. Both build their JSONCall in CreateJSONCall, which ties the token to
 * aborting that call, and both turn an aborted request into DataQueryCanceledException. Results
 * arrive as object or object[] and are cast element by element to typed arrays with
 * ArrayUtils.ConvertAll.
 */
using System;

namespace NativeInterop
{
   internal class DataQueryClient
   {
      /// <summary>
      /// Read on every access, so each query uses whichever repository is current for the calling
      /// thread at that moment. The explicit cast throws InvalidCastException if that repository is
      /// not a GeoStreamRepository. If it is null, the cast gives null and the next member access
      /// throws.
      /// </summary>
      private static Zennetia.SyraLor.Repositories.GeoStreamRepository CurrentThreadRepository {
            get {
               return (Zennetia.SyraLor.Repositories.GeoStreamRepository)Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository;
            }
      }

      public static Zennetia.SyraLor.SpeedLimit GetSpeedLimit(Zennetia.SyraLor.LatLon point, double bearing, Zennetia.SyraLor.Routing.VehicleSpec vehicle, System.DateTime time) {
            // ToUniversalTime treats a Kind of Local or Unspecified as local time and leaves a Utc
            // value unchanged. The invariant culture keeps the digits and separators fixed, and
            // 'T' and 'Z' are copied literally. For example, 14:30 local at UTC+2 on a given day
            // becomes "…T12:30:00Z".
            string utcTime = time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);
            return (Zennetia.SyraLor.SpeedLimit)CurrentThreadRepository.Invoke("DataQuery.ashx", "QuerySpeedLimit",point,bearing,vehicle,utcTime);
      }
      
      public static Zennetia.SyraLor.Street[] GetStreetsInBox(Zennetia.SyraLor.BoundingBox bounds, Zennetia.SyraLor.StreetType streetType, Zennetia.SyraLor.Concurrency.CancellationToken token) {
            // The (object[]) cast throws if the service returns a non-array, and each element cast
            // throws if an item is not a Street. An empty result array yields an empty Street
            // array.
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])Call("DataQuery.ashx", "QueryStreets", token, bounds,streetType), delegate(object obj) { return ((Zennetia.SyraLor.Street)obj); });
      }
      public static Zennetia.SyraLor.StreetLink[] GetStreetLinks(Zennetia.SyraLor.LatLon[] points) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])CurrentThreadRepository.Invoke("DataQuery.ashx", "QueryStreetLinks",points), delegate(object obj) { return ((Zennetia.SyraLor.StreetLink)obj); });
      }
      /// <summary>
      /// Sends the same "QueryStreets" method name as GetStreetsInBox; only the first argument
      /// differs, a point array instead of a bounding box.
      /// </summary>
      public static Zennetia.SyraLor.Street[] GetStreetsAlongPoints(Zennetia.SyraLor.LatLon[] points, Zennetia.SyraLor.StreetType streetType, Zennetia.SyraLor.Concurrency.CancellationToken token) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])Call("DataQuery.ashx", "QueryStreets", token, points,streetType), delegate(object obj) { return ((Zennetia.SyraLor.Street)obj); });
      }
      public static Zennetia.SyraLor.Polygon[] FindNearestPolygons(Zennetia.SyraLor.LatLon point, string propertyName, double buffer, Zennetia.SyraLor.Concurrency.CancellationToken token) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])Call("DataQuery.ashx", "FindNearestPolygons", token, point,propertyName,buffer), delegate(object obj) { return ((Zennetia.SyraLor.Polygon)obj); });
      }
      public static Zennetia.SyraLor.Polygon[] GetPolygonsAtPoint(Zennetia.SyraLor.LatLon point, string propertyName, double buffer, Zennetia.SyraLor.Concurrency.CancellationToken token) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])Call("DataQuery.ashx", "QueryPolygonsAtPoint", token, point,propertyName,buffer), delegate(object obj) { return ((Zennetia.SyraLor.Polygon)obj); });
      }
      public static Zennetia.SyraLor.Line[] FindNearestLines(Zennetia.SyraLor.LatLon point, string propertyName, double buffer, Zennetia.SyraLor.Concurrency.CancellationToken token) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])Call("DataQuery.ashx", "FindNearestLines", token, point,propertyName,buffer), delegate(object obj) { return ((Zennetia.SyraLor.Line)obj); });
      }
      public static Zennetia.SyraLor.PointFeature[] FindNearestPoints(Zennetia.SyraLor.LatLon point, string propertyName, Zennetia.SyraLor.Concurrency.CancellationToken token) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])Call("DataQuery.ashx", "FindNearestPoints", token, point,propertyName), delegate(object obj) { return ((Zennetia.SyraLor.PointFeature)obj); });
      }
      /// <summary>
      /// Returns a single object rather than an array, so the whole result is cast directly to
      /// Address.
      /// </summary>
      public static Zennetia.SyraLor.Address FindNearbyPopulationCenter(Zennetia.SyraLor.LatLon point, double spread, uint maximum, double bias, Zennetia.SyraLor.Concurrency.CancellationToken token) {
            return (Zennetia.SyraLor.Address)Call("DataQuery.ashx", "FindNearbyPopulationCenter", token, point,spread,maximum,bias);
      }
      /// <summary>
      /// Shares the "QueryPointAddress" method name with GetPointAddressesInBox; only the argument
      /// differs, a numeric id here and a bounding box there.
      /// </summary>
      public static Zennetia.SyraLor.PointAddress[] GetPointAddressById(ulong address) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])CurrentThreadRepository.Invoke("DataQuery.ashx", "QueryPointAddress",address), delegate(object obj) { return ((Zennetia.SyraLor.PointAddress)obj); });
      }
      public static Zennetia.SyraLor.PointAddress[] GetPointAddressesInBox(Zennetia.SyraLor.BoundingBox bounds) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])CurrentThreadRepository.Invoke("DataQuery.ashx", "QueryPointAddress",bounds), delegate(object obj) { return ((Zennetia.SyraLor.PointAddress)obj); });
      }
      public static Zennetia.SyraLor.GISObject[] QueryIndex(string index, Zennetia.SyraLor.QueryType queryType, object query, double buffer) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])CurrentThreadRepository.Invoke("DataQuery.ashx", "QueryIndex",index,queryType,query,buffer), delegate(object obj) { return ((Zennetia.SyraLor.GISObject)obj); });
      }
      /// <summary>
      /// Same "QueryIndex" method as QueryIndex above, but with an extra searchField argument
      /// placed before queryType, and routed through Call so it can be cancelled.
      /// </summary>
      public static Zennetia.SyraLor.GISObject[] QueryIndexInArea(string index, string searchField, Zennetia.SyraLor.QueryType queryType, object query, double buffer, Zennetia.SyraLor.Concurrency.CancellationToken token) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])Call("DataQuery.ashx", "QueryIndex", token, index,searchField,queryType,query,buffer), delegate(object obj) { return ((Zennetia.SyraLor.GISObject)obj); });
      }
      public static Zennetia.SyraLor.Polygon[] GetPolygons(Zennetia.SyraLor.BoundingBox bounds, string propertyName, double buffer, Zennetia.SyraLor.Concurrency.CancellationToken token) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])Call("DataQuery.ashx", "QueryPolygons", token, bounds,propertyName,buffer), delegate(object obj) { return ((Zennetia.SyraLor.Polygon)obj); });
      }
      public static Zennetia.SyraLor.Line[] GetLines(Zennetia.SyraLor.BoundingBox bounds, string propertyName, double buffer, Zennetia.SyraLor.Concurrency.CancellationToken token) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])Call("DataQuery.ashx", "QueryLines", token, bounds,propertyName,buffer), delegate(object obj) { return ((Zennetia.SyraLor.Line)obj); });
      }
      public static Zennetia.SyraLor.PointFeature[] GetPoints(Zennetia.SyraLor.BoundingBox bounds, string propertyName, Zennetia.SyraLor.Concurrency.CancellationToken token) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])Call("DataQuery.ashx", "QueryPoints", token, bounds,propertyName), delegate(object obj) { return ((Zennetia.SyraLor.PointFeature)obj); });
      }
      public static Zennetia.SyraLor.Poi[] GetPois(Zennetia.SyraLor.BoundingBox bounds, Zennetia.SyraLor.PoiType[] categories, string subCategoryPrefix, Zennetia.SyraLor.Concurrency.CancellationToken token) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])Call("DataQuery.ashx", "QueryPoi", token, bounds,categories,subCategoryPrefix), delegate(object obj) { return ((Zennetia.SyraLor.Poi)obj); });
      }
      public static Zennetia.SyraLor.StreetLink[] GetLinksInBox(Zennetia.SyraLor.BoundingBox bounds, Zennetia.SyraLor.Concurrency.CancellationToken token) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])Call("DataQuery.ashx", "QueryLinks", token, bounds), delegate(object obj) { return ((Zennetia.SyraLor.StreetLink)obj); });
      }
      public static Zennetia.SyraLor.StreetLink[][] GetLinksInBoxes(Zennetia.SyraLor.BoundingBox[] bounds, int concurrency, Zennetia.SyraLor.Concurrency.CancellationToken token) {
            // The boxes are sent as a single argument column, so every batch entry gets one box.
            // Each JSONResponse's result is taken as an object[] and cast to StreetLink[]. For
            // example, three boxes give a StreetLink[][] built from the responses in the order
            // BatchInvoke returns them.
            return Zennetia.SyraLor.ArrayUtils.ConvertAll<object,Zennetia.SyraLor.StreetLink[]>(Zennetia.SyraLor.ArrayUtils.ConvertAll((Zennetia.SyraLor.GeoStream.JSONResponse[])PostCall("DataQuery.ashx", "QueryLinks", concurrency, token, new object[][]{bounds}), delegate(Zennetia.SyraLor.GeoStream.JSONResponse obj){ return obj.result; }), delegate(object obj) {return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])obj, delegate(object link) { return ((Zennetia.SyraLor.StreetLink)link); } );});;
      }
      public static Zennetia.SyraLor.StreetLink[] GetLinksOnPath(Zennetia.SyraLor.QueryLinksOnPathArgs arg, Zennetia.SyraLor.Concurrency.CancellationToken token) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])Call("DataQuery.ashx", "QueryLinksOnPath", token, arg), delegate(object obj) { return ((Zennetia.SyraLor.StreetLink)obj); });
      }
      /// <summary>
      /// Packs the point and link ids into a QueryLinksOnPathArgs and reuses GetLinksOnPath, so
      /// both entry points share one cancellable request path.
      /// </summary>
      public static Zennetia.SyraLor.StreetLink[] GetLinksOnPathByIds(Zennetia.SyraLor.LatLon point, ulong[] linkIds, Zennetia.SyraLor.Concurrency.CancellationToken token) {
         Zennetia.SyraLor.QueryLinksOnPathArgs queryArgs = new Zennetia.SyraLor.QueryLinksOnPathArgs(point, linkIds);
            return GetLinksOnPath(queryArgs, token);
      }
      public static Zennetia.SyraLor.Routing.ConstraintLinks[] GetConstraintsAtPoint(Zennetia.SyraLor.LatLon point) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])CurrentThreadRepository.Invoke("DataQuery.ashx", "QueryConstraintsAtPoint",point), delegate(object obj) { return ((Zennetia.SyraLor.Routing.ConstraintLinks)obj); });
      }
      public static Zennetia.SyraLor.Routing.ConstraintLinks[] GetConstraintsAtLink(Zennetia.SyraLor.LatLon[] points, ulong linkId) {
            return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])CurrentThreadRepository.Invoke("DataQuery.ashx", "QueryConstraintsAtLink",points,linkId), delegate(object obj) { return ((Zennetia.SyraLor.Routing.ConstraintLinks)obj); });
      }
		/// <summary>
		/// Unpacks the argument object into the same two service arguments that
		/// GetConstraintsAtLink sends.
		/// </summary>
		public static Zennetia.SyraLor.Routing.ConstraintLinks[] GetConstraintsAtLinkByArgs(Zennetia.SyraLor.QueryConstraintsArgs arg) {
			return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])CurrentThreadRepository.Invoke("DataQuery.ashx", "QueryConstraintsAtLink",arg.Points,arg.LinkId), delegate(object obj) { return ((Zennetia.SyraLor.Routing.ConstraintLinks)obj); });
		}
		public static Zennetia.SyraLor.Routing.ConstraintLinks[][] GetConstraintsAtLinksBatch(Zennetia.SyraLor.QueryConstraintsArgs[] args, int concurrency, Zennetia.SyraLor.Concurrency.CancellationToken token) {
			// The arguments are split into two parallel columns, all Points in one and all LinkIds
			// in the other, so entry i of each column comes from args[i]. LinkId is converted to
			// object because params object[][] needs object[] elements, and a ulong[] cannot
			// convert to object[]. Each response's result is cast to ConstraintLinks[].
			return Zennetia.SyraLor.ArrayUtils.ConvertAll((Zennetia.SyraLor.GeoStream.JSONResponse[])PostCall("DataQuery.ashx", "QueryConstraintsAtLink", concurrency, token, Zennetia.SyraLor.ArrayUtils.ConvertAll(args, delegate(Zennetia.SyraLor.QueryConstraintsArgs arg) {return arg.Points;}), Zennetia.SyraLor.ArrayUtils.ConvertAll<Zennetia.SyraLor.QueryConstraintsArgs, object>(args, delegate(Zennetia.SyraLor.QueryConstraintsArgs arg) {return arg.LinkId;})), delegate(Zennetia.SyraLor.GeoStream.JSONResponse obj) { return Zennetia.SyraLor.ArrayUtils.ConvertAll((object[])obj.result, delegate(object link) {return ((Zennetia.SyraLor.Routing.ConstraintLinks)link);});});
		}
      public static Zennetia.SyraLor.CorrectedLocation GetCorrectedLocation(Zennetia.SyraLor.LatLon location, string jurisdiction) {
            return (Zennetia.SyraLor.CorrectedLocation)CurrentThreadRepository.Invoke("DataQuery.ashx", "GetCorrectedLocation",location,jurisdiction);
      }
      /// <summary>
      /// Same "GetCorrectedLocation" method as the overload above, but with a street name and
      /// postcode instead of a jurisdiction.
      /// </summary>
      public static Zennetia.SyraLor.CorrectedLocation GetCorrectedLocationWithSuffix(Zennetia.SyraLor.LatLon location, string streetName, string postcode) {
            return (Zennetia.SyraLor.CorrectedLocation)CurrentThreadRepository.Invoke("DataQuery.ashx", "GetCorrectedLocation",location,streetName,postcode);
      }

      /// <summary>
      /// token may be null; CreateJSONCall substitutes one. GeoStreamMode.NotSpecified is passed
      /// unchanged on every single call.
      /// </summary>
      private static object Call(string service, string method, Zennetia.SyraLor.Concurrency.CancellationToken token, params object[] args) {
            Zennetia.SyraLor.GeoStream.JSONCall call = CreateJSONCall(service, token);
            try {
               return call.Invoke(CurrentThreadRepository, method, Zennetia.SyraLor.Internal.GeoStreamMode.NotSpecified, args);
            } catch(Zennetia.SyraLor.GeoStream.GeoStreamRequestAbortedException) {
               throw new Zennetia.SyraLor.Exceptions.DataQueryCanceledException();
            }
      }

      /// <summary>
      /// args holds one array per service parameter, as in the batch callers above. The whole batch
      /// shares one JSONCall, so a single cancellation aborts all of its requests.
      /// </summary>
      private static object PostCall(string service, string method, int concurrency, Zennetia.SyraLor.Concurrency.CancellationToken token, params object[][] args) {
            Zennetia.SyraLor.GeoStream.JSONCall call = CreateJSONCall(service, token);
            try {
               return CurrentThreadRepository.BatchInvoke(call, method, concurrency, true, args);
            } catch(Zennetia.SyraLor.GeoStream.GeoStreamRequestAbortedException) {
               throw new Zennetia.SyraLor.Exceptions.DataQueryCanceledException();
            }
      }

      private static Zennetia.SyraLor.GeoStream.JSONCall CreateJSONCall(string service, Zennetia.SyraLor.Concurrency.CancellationToken token) {
			// A null token is replaced by a local one that no caller holds, so such a request
			// cannot be cancelled from outside.
			token = token ?? new Zennetia.SyraLor.Concurrency.CancellationToken();
			Zennetia.SyraLor.GeoStream.JSONCall call = new Zennetia.SyraLor.GeoStream.JSONCall(service, CurrentThreadRepository.Connection);
			// The handler captures the local variable call, not its value, so setting call to null
			// below turns the handler into a no-op. The handler is never detached, so the token
			// keeps referencing this call after the request ends.
			token.CancelledHandler += delegate (object sender, EventArgs e) { if (call != null) call.Abort(); };
			// Checked after subscribing so no cancellation is missed. One that happened earlier is
			// caught here, and a later one fires the handler and aborts the call.
			if (token.IsCancellationRequested) {
				call = null;
				throw new Zennetia.SyraLor.Exceptions.DataQueryCanceledException();
			} else {
				return call;
			}
      }
   }
}
