/*
 * Defines the Glance image client: create an image record by name, upload a local file to an image
 * UUID, and list, get or delete images.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using OpenstackClient.Model;

namespace OpenstackClient.Interfaces
{
    internal interface IGlanceServiceClient : IServiceClient
    {
        Task<Image> CreateImage(string name);

        /// <summary>
        /// The progress callback is obtained through a factory function; the token allows the
        /// upload to be cancelled.
        /// </summary>
        Task UploadImage(Func<Action<int>> getProgressChangedAction, CancellationToken cancellationToken, string imageUuid,
            string imagePath);

        Task<IEnumerable<Image>> GetImageList(IDictionary<string, string> parameters = null);

        Task<Image> GetImage(string imageId, IDictionary<string, string> parameters = null);

        Task DeleteImage(string imageId);
    }
}
