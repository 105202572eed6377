/*
 * Wraps a REST cost-matrix service with two independent calls. A GET fetches one cost entry
 * between two coordinates, and a POST stores an entry. Each call builds its own client from the
 * OptimusWebServiceUrl app setting, or a built-in base address when that setting is missing.
 */
using zalnetec.awm.Optimus.Model;
using Zalnetec.Library.Extensions;
using RestSharp;
using System;
using System.Net;
using Zennetia.SyraLor;

namespace zalnetec.awm.Optimus
{
    public class ZalnetecOptimusWebServiceApi
    {
        public CostMatrixEntry GetRemoteCostMatrixEntry(LatLon from, LatLon to)
        {
            // A new client is created for every call.
            var client = new RestClient(System.Configuration.ConfigurationManager.AppSettings["OptimusWebServiceUrl"] ?? "https://services.example/optimus/api/");

            var request = new RestRequest("costmatrix/zennetia/", Method.GET);
            // Each point is sent as two query parameters, latitude then longitude, giving four in
            // all.
            request.AddParameter("fromLatitude", from.Lat.ToInvariantString());
            request.AddParameter("fromLongitude", from.Lon.ToInvariantString());
            request.AddParameter("toLatitude", to.Lat.ToInvariantString());
            request.AddParameter("toLongitude", to.Lon.ToInvariantString());
            // RestSharp does not throw on transport failures. They show up as a non-OK status, so
            // they also lead to null below.
            var response = client.Execute<CostMatrixEntry>(request);

            // Any status other than 200 gives null, so callers must handle a missing entry.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            return null;
        }

        public void SaveEntry(CostMatrixEntry entry)
        {
            var client = new RestClient(System.Configuration.ConfigurationManager.AppSettings["OptimusWebServiceUrl"] ?? "https://services.example/optimus/api/");

            var request = new RestRequest("costmatrix/", Method.POST);
            request.AddHeader("Content-type", "application/json");
            request.RequestFormat = DataFormat.Json;
            // The entry is serialized into a JSON body, matching the content type header above.
            request.AddJsonBody(entry);
            var response = client.Execute(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                // Saving treats any status other than 200 as failure and throws.
                throw new Exception(response.ErrorMessage);
            }
        }
    }
}
