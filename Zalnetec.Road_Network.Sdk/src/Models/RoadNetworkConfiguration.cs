/*
 * Holds the service base address and the API key that the road network client reads.
 */
using System;

namespace Zalnetec.Road_Network.Sdk.Models
{
    public class RoadNetworkConfiguration
    {
        public Uri RoadNetworkWebServiceBaseUrl { get; set; } = new Uri("https://roadnetwork.example/api");
        public string RoadNetworkApiKey { get; set; }
    }
}
