/*
 * Parses colon-separated object URNs into typed values and maps them to REST paths. Each concrete
 * URN passes its expected object type to the Urn base constructor. That constructor rejects
 * strings with fewer than three segments, strings whose first segment is not "urn", and strings
 * that name another type in the second-to-last segment. UrnConverter is attached to each concrete
 * type through its JsonConverter attribute: it writes the raw string and reads by creating a new
 * factory for each value. UrnExtensions turn the stored segments into paths under /service.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Huawei.Dto.Urn
{
    [JsonConverter(typeof(UrnConverter<HostUrn, HostUrnFactory>))]
    public class HostUrn : Urn
    {
        public HostUrn(string urn)
            : base(urn, @"hosts")
        { }
    }

    public class HostUrnFactory : IUrnFactory<HostUrn>
    {
        public HostUrn CreateNew(string urn)
        {
            return new HostUrn(urn);
        }
    }

    [JsonConverter(typeof(UrnConverter<SiteUrn, SiteUrnFactory>))]
    public class SiteUrn : Urn
    {
        public SiteUrn(string urn)
            : base(urn, @"sites")
        { }
    }

    public class SiteUrnFactory : IUrnFactory<SiteUrn>
    {
        public SiteUrn CreateNew(string urn)
        {
            return new SiteUrn(urn);
        }
    }

    public abstract class Urn
    {
        public const char SegmentSeparator = ':';

        protected Urn(string urn, string expectedObjectType)
        {
            var segments = urn.Split(SegmentSeparator);

            // Split keeps empty segments, so "urn::" has three segments and passes this check.
            if (segments.Length < 3
                || segments[0] != @"urn")
            {
                throw new ArgumentException(@"The value is not a valid object URN.", nameof(urn));
            }

            // The object type is the segment just before the last. For "urn:sites:1:hosts:5" the
            // reversed segments are "5", "hosts", …, so "hosts" is compared with the expected
            // type.
            var objectType = segments.Reverse().Skip(1).First();
            if (objectType != expectedObjectType)
            {
                throw new ArgumentException($"The value represents an object of a different type. Expected: {expectedObjectType}, actual: {objectType}.");
            }

            // The original string is kept unchanged for ToString and JSON writing, and the split
            // segments are kept for building URIs.
            AsString = urn;
            Segments = segments;
        }

        public string AsString { get; }

        public IReadOnlyCollection<string> Segments { get; }

        public override string ToString()
        {
            return AsString;
        }
    }

    public static class UrnExtensions
    {
        public static string ToObjectUri(this Urn urn)
        {
            // Drops the leading "urn" and joins the rest under /service, so "urn:sites:1:hosts:5"
            // becomes "/service/sites/1/hosts/5".
            return urn.Segments.Skip(1).Aggregate(
                @"/service",
                (current, part) => current + "/" + part);
        }

        public static string ToSubResourceUri(this Urn urn, string resourceName)
        {
            return urn.ToObjectUri() + "/" + resourceName;
        }

        public static string ToActionUri(this Urn urn, string actionName)
        {
            // For example "urn:sites:1:vms:7" with action "start" gives
            // "/service/sites/1/vms/7/action/start".
            return urn.ToObjectUri() + "/action/" + actionName;
        }
    }

    public class UrnConverter<TUrn, TUrnFactory> : JsonConverter<TUrn>
        where TUrn : Urn
        where TUrnFactory : IUrnFactory<TUrn>, new()
    {
        public override void Write(Utf8JsonWriter writer, TUrn value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.AsString);
        }

        public override TUrn Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            // The new() constraint allows a fresh factory for each value; a malformed string makes
            // the URN constructor throw ArgumentException during deserialization.
            var factory = new TUrnFactory();
            return factory.CreateNew(reader.GetString()!);
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches only the exact URN type, not types derived from it.
            return objectType == typeof(TUrn);
        }
    }

    [JsonConverter(typeof(UrnConverter<VmUrn, VmUrnFactory>))]
    public class VmUrn : Urn
    {
        public VmUrn(string urn)
            : base(urn, @"vms")
        { }
    }

    public class VmUrnFactory : IUrnFactory<VmUrn>
    {
        public VmUrn CreateNew(string urn)
        {
            return new VmUrn(urn);
        }
    }
}
