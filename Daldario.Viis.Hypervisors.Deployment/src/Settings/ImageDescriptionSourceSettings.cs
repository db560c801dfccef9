using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// Describes a source of image description.
/// </summary>
public class ImageDescriptionSourceSettings : SimplexSettings
{
    /// <summary>
    /// The path is stored as given and is not checked for existence.
    /// </summary>
    public ImageDescriptionSourceSettings(string imageDescriptionFilePath)
    {
        DescriptionFilePath = imageDescriptionFilePath;
    }

    /// <summary>
    /// Gets the file path of 'description.image' file.
    /// </summary>
    public string DescriptionFilePath { get; }
}
