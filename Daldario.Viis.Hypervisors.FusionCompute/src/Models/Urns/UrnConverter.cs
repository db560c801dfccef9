/*
 * Reads and writes URN subclasses as plain JSON strings, building them through a factory type so
 * that each subclass's type check runs on deserialization.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

public class UrnConverter<TUrn, TUrnFactory> : JsonConverter<TUrn>
        where TUrn : Urn
        where TUrnFactory : IUrnFactory<TUrn>, new()
{
    public override void Write(Utf8JsonWriter writer, TUrn value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.AsString);
    }

    public override TUrn Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A new factory is created for each read; a string with the wrong type segment makes the
        // Urn constructor throw ArgumentException.
        return new TUrnFactory().CreateNew(reader.GetString());
    }

    public override bool CanConvert(Type objectType)
    {
        // Matches only TUrn itself, not types derived from it.
        return objectType == typeof(TUrn);
    }
}
