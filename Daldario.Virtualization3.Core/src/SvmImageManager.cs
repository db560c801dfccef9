/*
 * Keeps an in-memory registry of svm images, keyed by generated GUID strings and guarded by one
 * reader-writer lock. Initialize, Stop, registration and deletion take the write lock, while
 * lookups and starting a validation take the read lock. Registration parses the image description
 * file and accepts its version if a configured supported version has the same major and minor. It
 * then records one image file entry for each distinct file type that the requested hypervisors
 * need. Initialize must succeed before any registry call, and it needs the task manager to be
 * initialized first; validation runs as a task of the blueprint published by GetBlueprints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Common;
using Common.Exceptions;
using Configuration;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.ImageValidation;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Virtualization3.Core.Tasks;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Exceptions;
using Daldario.Virtualization3.Interfaces.Models.Image;
using Daldario.Viis.Hypervisors.ImageValidation.XmlLoaders;
using Daldario.Viis.Hypervisors.ImageValidation.XmlParsers;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.Synchronization;
using ErrorCode = ErrorResponse.ErrorCode;

namespace Daldario.Virtualization3.Core
{
    [SvmManagementLogTarget]
    public class SvmImageManager : ISvmImageManager, IInitializableService, ITaskBlueprintProvider
    {
        /// <summary>
        /// Covers both the dictionary and IsInitialized. It is built with the default constructor,
        /// which does not allow recursive acquisition, so a method holding it must not call another
        /// public method here that locks again.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        private readonly ITaskManager _taskManager;
        private readonly IConfigDataProvider _configDataProvider;
        private readonly IComponentLogger _logger;
        /// <summary>
        /// A plain Dictionary is not safe for concurrent use, so every read or write of it happens
        /// under _lock.
        /// </summary>
        private readonly Dictionary<string, SvmImageInfo> _svmImageIdToImageInfo;

        /// <summary>
        /// Set only under the write lock. ThrowIfNotInitialized reads it while its callers hold the
        /// lock.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public SvmImageManager(ITaskManager taskManager, IConfigDataProvider configDataProvider, IComponentLogger parentComponentLogger)
        {
            _logger = parentComponentLogger.CreateChildLogger(GetType());

            _configDataProvider = configDataProvider;
            _taskManager = taskManager;
            _svmImageIdToImageInfo = new Dictionary<string, SvmImageInfo>();
        }

        /// <summary>
        /// Repeated calls return early. If the task manager is not ready, the method throws before
        /// setting the flag, so Initialize can be retried later.
        /// </summary>
        public void Initialize()
        {
            using (new WriteLocker(_lock))
            {
                if (IsInitialized)
                {
                    return;
                }

                if (!_taskManager.IsInitialized)
                {
                    _logger.Error($"Cannot start {GetType()} service: {nameof(ITaskManager)} is not started yet");

                    throw new ServiceNotStartedYetException(nameof(ITaskManager));
                }

                IsInitialized = true;
            }
        }

        /// <summary>
        /// Does not check initialization. The parameter type registered here is the one
        /// ValidateImage builds, and a finished task yields a bool.
        /// </summary>
        public TaskBlueprintRegistration[] GetBlueprints()
        {
            return new[]
            {
                new TaskBlueprintRegistration(
                    "ValidateSvmImage",
                    "Validates svm image file",
                    typeof(ValidateSvmImageBlueprint),
                    typeof(ValidateSvmImageBlueprint.ValidateSvmImageBlueprintParameters),
                    typeof(bool),
                    typeof(StagedTaskRollbackInfo)),
            };
        }

        /// <summary>
        /// Reads the image description file named by the request: the product of its first
        /// localization must be of a supported version, and it must name an image file for the
        /// file type of every hypervisor the image is registered for. The image is kept in memory.
        /// </summary>
        public SvmImageInfo RegisterSvmImage(RegisterSvmImageRequest registerSvmImageRequest)
        {
            using (new WriteLocker(_lock))
            {
                ThrowIfNotInitialized();

                // File.Exists returns false for a null or malformed path, so such input gets the
                // not-found error here rather than an argument exception.
                if (!File.Exists(registerSvmImageRequest.ManifestUrl))
                {
                    throw new SvmImageRegistrationException(ErrorCode.DEPLOY_SvmImageDescriptionFileIsNotFound, registerSvmImageRequest.ManifestUrl);
                }

                SvmImageManifestInfo manifestInfo;
                try
                {
                    var parser = CreateXmlFileParser(registerSvmImageRequest.ManifestUrl);
                    var localizations = parser.GetVendorInfoLocalizations();
                    // Product data comes from the first localization only. If the parser returns
                    // no localizations, First throws InvalidOperationException, and the catch
                    // below does not handle that exception.
                    var productInfo = parser.ExtractProductInfo(localizations.First());
                    // Only major and minor are compared. For example, 3.2.7 is accepted when 3.2.0
                    // is configured, but 3.3.0 is not.
                    if (!CheckSvmImageVersion(productInfo.Version))
                    {
                        throw new SvmImageRegistrationException(ErrorCode.DEPLOY_SvmVersionIsNotSupported, productInfo.Version.ToString());
                    }

                    manifestInfo = new SvmImageManifestInfo
                    {
                        SvmVersion = productInfo.Version,
                        ImageSize = productInfo.ImageSize,
                        LanguageToVendorInfo = localizations.ToDictionary(localization => localization, localization =>
                        {
                            var vendorInfo = parser.ExtractVendorInfo(localization);
                            return new SvmImageVendorInfo
                            {
                                ProductName = vendorInfo.ProductName, VendorName = vendorInfo.VendorName,
                                Description = vendorInfo.Description, Publisher = vendorInfo.Publisher
                            };
                        }),
                        ImageTypeToFileInfo = registerSvmImageRequest.RegisterForHypervisors.Select(GetImageFileTypeForRegisterInfo).Distinct()
                            .Select(parser.ExtractImageFileInfo)
                            .ToDictionary(fileInfo => fileInfo.Type, fileInfo => new SvmImageFileInfo { Hash = fileInfo.Hash, SvmImageFilePath = fileInfo.FilePath })
                    };
                }
                catch (DiagnosticsException e)
                {
                    _logger.Info(e, $"Cannot read svm image description file {registerSvmImageRequest.ManifestUrl}");
                    throw new SvmImageRegistrationException(ErrorCode.DEPLOY_SvmImageDescriptionFileFormatIsNotSupported, e);
                }

                // Every call gets a fresh GUID, so registering the same description file twice
                // yields two separate entries.
                var imageInfo = new SvmImageInfo
                {
                    Id = Guid.NewGuid().ToString(), ManifestInfo = manifestInfo, RegisteredForHypervisors = registerSvmImageRequest.RegisterForHypervisors
                };
                _svmImageIdToImageInfo.Add(imageInfo.Id, imageInfo);
                return imageInfo;
            }
        }

        public SvmImageInfo GetSvmImageInfo(string imageId)
        {
            using (new ReadLocker(_lock))
            {
                ThrowIfNotInitialized();

                if (!_svmImageIdToImageInfo.TryGetValue(imageId, out var imageInfo))
                {
                    throw new SvmImageNotFoundException(imageId);
                }

                return imageInfo;
            }
        }

        public SvmImageInfo[] GetAllSvmImages()
        {
            using (new ReadLocker(_lock))
            {
                ThrowIfNotInitialized();

                // Copies the values into an array while the read lock is held. Registrations or
                // deletions made afterwards do not change the returned array.
                return _svmImageIdToImageInfo.Values.ToArray();
            }
        }
        
        /// <summary>
        /// Removes the entry from memory only; no file is touched. An unknown id throws
        /// SvmImageNotFoundException.
        /// </summary>
        public void DeleteSvmImage(string imageId)
        {
            using (new WriteLocker(_lock))
            {
                ThrowIfNotInitialized();

                if (!_svmImageIdToImageInfo.TryGetValue(imageId, out var imageInfo))
                {
                    throw new SvmImageNotFoundException(imageId);
                }
                
                _svmImageIdToImageInfo.Remove(imageId);
            }
        }

        /// <summary>
        /// A pure mapping, so it takes no lock and needs no initialization. Each infrastructure
        /// type not listed below falls through to the ArgumentOutOfRangeException.
        /// </summary>
        public ImageFileType GetImageFileType(InfrastructureType infrastructureType)
        {
            switch (infrastructureType)
            {
                case InfrastructureType.VmWare:
                    return ImageFileType.Ova;

                case InfrastructureType.TionixOpenStack:
                case InfrastructureType.OpenStack:
                case InfrastructureType.VkCloudOpenStack:
                    return ImageFileType.Qcow2;

                case InfrastructureType.NumaVServer:
                case InfrastructureType.Proxmox:
                case InfrastructureType.Xen:
                case InfrastructureType.Libvirt:
                case InfrastructureType.NutanixPrism:
                case InfrastructureType.BasisVControl:
                case InfrastructureType.Rosplatforma:
                case InfrastructureType.ALTVirtualizationServer:
                case InfrastructureType.AstraLinux:
                case InfrastructureType.FusionCompute:
                    return ImageFileType.Zip;
            }

            throw new ArgumentOutOfRangeException(nameof(infrastructureType));
        }

        /// <inheritdoc />
        public TaskInfo ValidateImage(string imageId)
        {
            using (new ReadLocker(_lock))
            {
                ThrowIfNotInitialized();

                // Built from the parent component logger, so it is a sibling of this manager's
                // logger and carries the image id.
                var imageSpecificLogger = _logger.ParentComponentLogger().CreateChildLogger(GetType(), imageId);

                return _taskManager.StartTask<ValidateSvmImageBlueprint>(
                    TaskAccessPolicy.NoRestrictions, 
                    new ValidateSvmImageBlueprint.ValidateSvmImageBlueprintParameters
                    {
                        SvmImageId = imageId, Logger = imageSpecificLogger
                    });
            }
        }
        
        /// <summary>
        /// Repeated calls return early. Registered images stay in the dictionary, but every
        /// registry call throws until Initialize runs again.
        /// </summary>
        public void Stop()
        {
            using (new WriteLocker(_lock))
            {
                if (!IsInitialized)
                {
                    return;
                }

                IsInitialized = false;
            }
        }

        /// <summary>
        /// RegisterSvmImage catches only DiagnosticsException, so failures in parsing reach its
        /// error translation only when they are reported in that form.
        /// </summary>
        private XmlFileParserWithDiagnosticsExceptionOnFailure CreateXmlFileParser(string svmImageDescriptionFilePath)
        {
            return new XmlFileParserWithDiagnosticsExceptionOnFailure(
                XmlFileParserFactory
                    .CreateXmlFileParser(svmImageDescriptionFilePath, new XmlDocumentLoader(), _logger));
        }

        /// <summary>
        /// If no supported versions are configured, Any returns false and every image is rejected.
        /// </summary>
        private bool CheckSvmImageVersion(Version imageVersion)
        {
            return _configDataProvider.Svm.SupportedSvmVersions.Any(
                allowed => allowed.Major == imageVersion.Major &&
                           allowed.Minor == imageVersion.Minor);
        }

        /// <summary>
        /// Takes no lock itself. Each caller invokes it while already holding _lock.
        /// </summary>
        private void ThrowIfNotInitialized()
        {
            if (!IsInitialized)
            {
                throw new ServiceNotStartedYetException(GetType().Name);
            }
        }

        /// <summary>
        /// Lets the hypervisor registration list be projected to file types through a method group
        /// in RegisterSvmImage.
        /// </summary>
        private ImageFileType GetImageFileTypeForRegisterInfo(SvmImageRegisterForHypervisorInfo registerInfo)
        {
            return GetImageFileType(registerInfo.Type);
        }
    }
}
