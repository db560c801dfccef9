using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.SettingsManagement;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// The local SVM image to upload, its size in bytes and the disk it goes to.
/// </summary>
public class ImageUploadingSettings : SimplexSettings
{
    private readonly Func<IVirtualDisk?> _getDestinationDisk;

    public ImageUploadingSettings(string imagePath, long imageSize, Func<IVirtualDisk?> getDestinationDisk)
    {
        ImagePath = imagePath;
        ImageSize = imageSize;
        _getDestinationDisk = getDestinationDisk;
    }

    public string ImagePath { get; }

    public long ImageSize { get; }

    /// <summary>
    /// Asked for on each read.
    /// </summary>
    [JsonIgnore]
    public IVirtualDisk? DestinationDisk => _getDestinationDisk();
}
