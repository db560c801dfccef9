/*
 * Exposes the block-storage volume calls of a project: listing volume types, and creating, reading
 * and deleting volumes. Every request path starts with the project's Id. Each call runs inside
 * InvokeAndProcessError from the base class. Responses arrive as DTOs and are mapped to model
 * types with ToModel before they are returned. The base constructor receives the connection
 * settings and a child logger typed to this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CertificateHelper.Interfaces;
using Daldario.VIIS.Logging;
using OpenstackClient.Client.Interfaces;
using OpenstackClient.Dto;
using OpenstackClient.Extensions;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;
using System.Threading.Tasks;


namespace OpenstackClient.Client
{
    internal sealed class CinderServiceClient: ProjectServicesClientBase, ICinderServiceClient
    {
        #region Public Properties

        public ServiceType ServiceType => ServiceType.Cinder;

        #endregion

        #region Constructor

        public CinderServiceClient(Uri address, string apiVersion, string regionId, string sessionCookie, ProjectDetails projectDetails,
            ICertificateValidator certificateValidator, IOpenstackSettingsProvider settingsProvider, IHttpExtensionsFactory httpExtensionsFactory, IComponentLogger parentLogger)
            : base(address, apiVersion, regionId, sessionCookie, projectDetails, certificateValidator, settingsProvider, httpExtensionsFactory, parentLogger.CreateChildLogger<CinderServiceClient>())
        {
        }

        #endregion

        #region ICinderServiceClient

        /// <summary>
        /// Volume types may arrive over several pages, and each element of the chunked result is
        /// one VolumeTypesListDto. SelectMany joins their VolumeTypes into one sequence, so pages
        /// of 3 and 2 types yield 5 models.
        /// </summary>
        public async Task<IEnumerable<VolumeTypeDetails>> GetVolumeTypesAsync(IDictionary<string, string> parameters = null)
        {
            var volumeTypes = await InvokeAndProcessError(() =>
            {
                return GetChunkedListItems<VolumeTypesListDto>(data => data.Links, HttpClient.BaseAddress, $"{ProjectDetails.Id}/types", parameters);

            }).ConfigureAwait(false);

            // The Select mapping is lazy, so ToModel runs each time the caller enumerates the
            // result.
            return volumeTypes.SelectMany(e => e.VolumeTypes.Select(volumeType => volumeType.ToModel()));
        }

        public async Task<VolumeDetails> CreateVolumeAsync(VolumeDetails volumeDetails, IDictionary<string, string> parameters = null)
        {
            var volume = await InvokeAndProcessError(() =>
            {
                // The request body and the response share VolumeDto. The returned model is built
                // from the server's reply, not from the volumeDetails passed in.
                return PostAsync<VolumeDto, VolumeDto>($"{ProjectDetails.Id}/volumes", volumeDetails.ToDto());
            }).ConfigureAwait(false);

            return volume.ToModel();
        }

        public async Task<VolumeDetails> GetVolumeAsync(string volumeId, IDictionary<string, string> parameters = null)
        {
            var volume = await InvokeAndProcessError(() =>
            {
                return GetAsync<VolumeDto>($"{ProjectDetails.Id}/volumes/{volumeId}", parameters);
            }).ConfigureAwait(false);

            return volume.ToModel();
        }

        public async Task DeleteVolumeAsync(string volumeId, IDictionary<string, string> parameters = null)
        {
            await InvokeAndProcessError(() =>
            {
                return DeleteAsync($"{ProjectDetails.Id}/volumes/{volumeId}", parameters);
            }).ConfigureAwait(false);
        }

        #endregion
    }
}
