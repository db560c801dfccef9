/*
 * Typed datastore URN that passes the "datastores" segment name to the base Urn; JSON conversion
 * builds instances through DatastoreUrnFactory, whose CreateNew wraps the string.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns
{
    [JsonConverter(typeof(UrnConverter<DatastoreUrn, DatastoreUrnFactory>))]
    public class DatastoreUrn : Urn
    {
        public DatastoreUrn(string urn) : base(urn, "datastores")
        {
        }
    }

    public class DatastoreUrnFactory : IUrnFactory<DatastoreUrn>
    {
        public DatastoreUrn CreateNew(string urn) => new DatastoreUrn(urn);
    }
}
