/*
 * Holds altitude lookup results as nullable altitudes and service names. Both lists start empty,
 * and Required.Default lets JSON omit either one.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace zalnetec.Road_Network.Objects.Altitude
{
    public class AltitudeResultDto
    {
        [JsonProperty(Required = Required.Default)]
        public List<Double?> Altitudes { get; set; } = new List<double?>();

        [JsonProperty(Required = Required.Default)]
        public List<string> AltitudeServiceName { get; set; } = new List<string>();
    }
}
