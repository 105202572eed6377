using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using Xunit;
using zalnetec.awm.Waste.CollectionEvents;
using zalnetec.awm.WebService;
using zalnetec.awm.WebService.JsonObjects;
using Zalnetec.Library.Data.Layers;
using RestJson = RestSharp.Serialization.Json.JsonSerializer;

namespace awm.Tests
{
    public class ProtocolsAwmJsonTests
    {
        // RestSharp's JSON handler, which client.Get<T> / Execute<T> use for an application/json answer.
        private static T Read<T>(string json) => new RestJson().Deserialize<T>(new RestResponse { Content = json, ContentType = "application/json" });

        [Fact]
        public void CollectionEventsPageReadsIntoCollectionEventsAndWritesBackCamelCase()
        {
            // Shape of the awm web service answer (stubs/AwmWebService): items, times in UTC.
            var page = Read<AwmWebService.GetPageResponse<CollectionEvent>>(
                "{\"items\":[{\"id\":7,\"time\":\"2024-03-05T06:30:00Z\",\"weight\":12.5,\"chipnumber\":\"E004\",\"isLocked\":true,\"latitude\":48.1,\"longitude\":11.5,\"vehicleId\":3}]}");

            var e = Assert.Single(page.Items);
            Assert.Equal(new object[] { 7, 12.5m, "E004", true }, new object[] { e.Id, e.Weight, e.Chipnumber, e.IsLocked });
            // Positions are kept in fixed point (LatLon).
            Assert.Equal(48.1, e.Latitude, 5);
            Assert.Equal(11.5, e.Longitude, 5);
            Assert.Equal(new DateTime(2024, 3, 5, 6, 30, 0, DateTimeKind.Utc).ToLocalTime(), e.Time.ToLocalTime());

            // Request bodies go out through RestSharp's SimpleJson with the strategy AwmWebService sets.
            var json = SimpleJson.SerializeObject(new AwmAppCollectionEvent { Time = 1709620200, ChipNb = "E004", VehicleId = 3, BinId = null }, new CamelCaseJsonSerializationStrategy());
            Assert.Contains("\"chipNb\":\"E004\"", json);
            Assert.Contains("\"vehicleId\":3", json);
            var back = Read<AwmAppCollectionEvent>(json);
            Assert.Equal(new object[] { -1, 1709620200, "E004", 3, null, 0.0 }, new object[] { back.Id, back.Time, back.ChipNb, back.VehicleId, back.BinId, back.FillLevel });
        }

        [Fact]
        public void ImportedNotesBecomeNotesWithTextAndGroupMapped()
        {
            var notes = Read<List<NoteJsonObject>>("[{\"id\":5,\"groupname\":\"Sperrmüll\",\"creationDate\":\"2024-03-05T06:30:00\",\"processedDate\":null,"
                + "\"trackingId\":7,\"waypointId\":null,\"text\":\"Sack offen\",\"latitude\":48.1,\"longitude\":11.5,\"editState\":1},{\"id\":6,\"groupname\":null}]")
                .Select(AwmJsonConverter.Convert).ToList();

            var note = notes[0];
            Assert.Equal(new object[] { 5, "Sperrmüll", "Sack offen", 7, null, null, LayerObjectEditState.Processed }, new object[] { note.Id, note.Group, note.Description, note.TrackingId, note.WaypointId, note.ProcessedDate, note.EditState });
            Assert.Equal(new DateTime(2024, 3, 5, 6, 30, 0), note.CreationDate);
            Assert.Equal(48.1, note.Position.Lat, 5);
            Assert.Equal(11.5, note.Position.Lon, 5);
            Assert.Equal("", notes[1].Group);
        }

        [Fact]
        public void ErrorBodyOfTheServiceBecomesMessageAndTrace()
        {
            var error = AwmJsonConverter.ConvertToException("{\"message\":\"Unbekannte Route\",\"trace\":\"at X\"}");
            Assert.Equal(new[] { "Unbekannte Route", "at X" }, new[] { error.Message, error.Trace });
        }
    }
}
