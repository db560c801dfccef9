/*
 * Initializable service that registers, lists, looks up and deletes SVM images. It maps an
 * infrastructure type to its image file type, and starts image validation as a task.
 */
using Common;
using Daldario.Virtualization3.Interfaces.Models.Image;
using Daldario.Viis.Hypervisors.ImageValidation;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Tasks.Interfaces;

namespace Daldario.Virtualization3.Interfaces;

public interface ISvmImageManager : IInitializableService
{
    SvmImageInfo RegisterSvmImage(RegisterSvmImageRequest checkSvmImageRequest);

    SvmImageInfo GetSvmImageInfo(string imageId);

    SvmImageInfo[] GetAllSvmImages();

    void DeleteSvmImage(string imageId);

    /// <summary>
    /// The ImageFileType it returns matches the keys of SvmImageManifestInfo.ImageTypeToFileInfo.
    /// </summary>
    ImageFileType GetImageFileType(InfrastructureType infrastructureType);

    /// <summary>
    /// Returns a TaskInfo rather than a result, so validation runs as a tracked task.
    /// </summary>
    TaskInfo ValidateImage(string imageId);
}
