/*
 * Wraps the image service calls: creating an image record, uploading its file with progress
 * reporting, and listing, reading and deleting images. Each request goes through
 * InvokeAndProcessError. Paths are relative to the client's base address and have no project Id
 * prefix. Creating an image and uploading its file are separate calls, and the upload targets an
 * image by its id in images/{imageUuid}/file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Common.IO;
using CertificateHelper.Interfaces;
using Daldario.VIIS.Logging;
using OpenstackClient.Client.Interfaces;
using OpenstackClient.Dto;
using OpenstackClient.Extensions;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;


namespace OpenstackClient.Client
{
    internal sealed class GlanceServiceClient : ProjectServicesClientBase, IGlanceServiceClient
    {
        #region Public Properties

        public ServiceType ServiceType => ServiceType.Glance;

        #endregion

        #region Constructor

        public GlanceServiceClient(Uri address, string apiVersion, string regionId, string sessionCookie, ProjectDetails projectDetails,
            ICertificateValidator certificateValidator, IOpenstackSettingsProvider settingsProvider, IHttpExtensionsFactory httpExtensionsFactory, IComponentLogger parentLogger) :
            base(address, apiVersion, regionId, sessionCookie, projectDetails, certificateValidator, settingsProvider, httpExtensionsFactory, parentLogger.CreateChildLogger<GlanceServiceClient>())
        {
        }

        #endregion

        #region IGlanceServiceClient

        public async Task<Image> CreateImage(string name)
        {
            var image = await InvokeAndProcessError(() =>
            {
                // Every image created here is declared with container format bare and disk format
                // qcow2, whatever file is uploaded to it later.
                return PostAsync<ImageDto, ImageDto>("images", new ImageDto()
                {
                    ContainerFormat = "bare",
                    DiskFormat = "qcow2",
                    Name = name
                });
            }).ConfigureAwait(false);

            return image.ToModel();
        }

        public async Task UploadImage(Func<Action<int>> getProgressChangedAction, CancellationToken cancellationToken, string imageUuid, string imagePath)
        {
            using (var fileStream = File.OpenRead(imagePath))
            using (var progressStream = new ProgressStream(fileStream))
            {
                // The handler is subscribed before the upload starts, so progress from the first
                // bytes reaches it. getProgressChangedAction is called once per upload to obtain
                // the handler.
                progressStream.OnProgressChanged += getProgressChangedAction();

                // The upload is awaited inside the using blocks, so the file stream and the
                // progress stream are disposed only after the upload finishes or fails.
                await InvokeAndProcessError(() =>
                {
                    return UploadAsync(cancellationToken, progressStream, $"{"images"}/{imageUuid}/file");
                }).ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<Image>> GetImageList(IDictionary<string, string> parameters = null)
        {
            var images = await InvokeAndProcessError(() =>
            {
                return GetChunkedListItems<ImageListDto>(data => data.Next, HttpClient.BaseAddress, "images", parameters);
            }).ConfigureAwait(false);

            // The pages are merged into one ImageListDto with Next set to null, so ToModel sees a
            // single page. If there are no pages, Images is an empty array.
            return new ImageListDto()
            {
                Images = images.SelectMany(e => e.Images).ToArray(),
                Next = null
            }.ToModel();
        }

        public async Task<Image> GetImage(string imageId, IDictionary<string, string> parameters = null)
        {
            var image = await InvokeAndProcessError(() =>
            {
                return GetAsync<ImageDto>($"{"images"}/{imageId}", parameters);
            }).ConfigureAwait(false);

            return image.ToModel();
        }

        public async Task DeleteImage(string imageId)
        {
            await InvokeAndProcessError(() =>
            {
                return DeleteAsync($"{"images"}/{imageId}", null);
            }).ConfigureAwait(false);
        }

        #endregion
    }
}
