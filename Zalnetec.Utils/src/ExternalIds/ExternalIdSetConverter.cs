/*
 * Serialises an ExternalIdSet with Json.NET as an array of strings in ExternalId's "#id@postfix;"
 * form. It reads such an array back by parsing each string loosely.
 */
using System;
using Newtonsoft.Json;

namespace Zalnetec.Utils.ExternalIds;

public sealed class ExternalIdSetConverter : JsonConverter<ExternalIdSet>
{
    public override void WriteJson(JsonWriter writer, ExternalIdSet value, JsonSerializer serializer)
    {
        writer.WriteStartArray();
        foreach (ExternalId externalId in value.GetAll())
        {
            writer.WriteValue(externalId.ToString());
        }

        writer.WriteEndArray();
    }

    public override ExternalIdSet ReadJson(JsonReader reader, Type objectType, ExternalIdSet existingValue,
        bool hasExistingValue, JsonSerializer serializer)
    {
        var externalIdSet = new ExternalIdSet();
        if (reader.TokenType != JsonToken.StartArray)
        {
            // The interpolated string turns {{0}} into {0}, which string.Format then fills with
            // the token type.
            throw new JsonSerializationException(
                string.Format($"Expected “{nameof(JsonToken.StartArray)}”, found “{{0}}” instead.", reader.TokenType));
        }

        while (reader.Read() && reader.TokenType != JsonToken.EndArray)
        {
            // ParseLoose lowercases the postfix, so "#123@RE;" is read back as id "123" with
            // postfix "re".
            externalIdSet.Add(ExternalId.ParseLoose(reader.Value?.ToString()));
        }

        return externalIdSet;
    }
}
