/*
 * Defines the Cinder client: it lists volume types and creates, reads and deletes volumes. Every
 * method takes an optional parameters dictionary that defaults to null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using OpenstackClient.Model;

namespace OpenstackClient.Interfaces
{
    internal interface ICinderServiceClient : IServiceClient
    {
        Task<IEnumerable<VolumeTypeDetails>> GetVolumeTypesAsync(IDictionary<string, string> parameters = null);

        Task<VolumeDetails> CreateVolumeAsync(VolumeDetails volumeDetails, IDictionary<string, string> parameters = null);

        Task<VolumeDetails> GetVolumeAsync(string volumeId, IDictionary<string, string> parameters = null);

        Task DeleteVolumeAsync(string volumeId, IDictionary<string, string> parameters = null);
    }
}
