/*
 * Typed server lease URN that passes the singular "serverlease" segment name to the base Urn; JSON
 * conversion builds instances through ServerLeaseUrnFactory, whose CreateNew wraps the string.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns
{
    [JsonConverter(typeof(UrnConverter<ServerLeaseUrn, ServerLeaseUrnFactory>))]
    public class ServerLeaseUrn : Urn
    {
        public ServerLeaseUrn(string urn) : base(urn, "serverlease")
        {
        }
    }

    public class ServerLeaseUrnFactory : IUrnFactory<ServerLeaseUrn>
    {
        public ServerLeaseUrn CreateNew(string urn) => new ServerLeaseUrn(urn);
    }
}
