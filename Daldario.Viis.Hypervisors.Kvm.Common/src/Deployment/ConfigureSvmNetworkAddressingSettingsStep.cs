/*
 * Prepares and later removes a first-boot file inside the SVM disk image, so that a static IP
 * address request reaches the SVM through startup parameters. The base class decides when the add
 * and remove hooks run; this class only supplies them. The add hook returns the path of the
 * uploaded file, and that same UnixPath is later handed to the remove hook. Both hooks mount the
 * image at a fresh random path, work on files inside the mount, and dispose the mount session when
 * their job lambda exits. All dependencies are getters invoked inside the jobs, so they yield
 * whatever values exist when the job runs, not when the step is built.
 */
namespace Daldario.Viis.Hypervisors.Kvm.Common.Deployment
{
    using Daldario.Viis.Hypervisors.Common.Extensions;
    using Daldario.Viis.Hypervisors.Core;
    using Daldario.Viis.Hypervisors.Core.Jobs;
    using Daldario.Viis.Hypervisors.Deployment.DeploymentSteps;
    using Daldario.Viis.Hypervisors.Deployment.SvmStartupCommands;
    using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
    using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
    using Daldario.VIIS.Logging;
    using System;

    public class ConfigureSvmNetworkAddressingSettingsStep : ConfigureSvmNetworkAddressingViaStartupParametersStepBase<UnixPath>
    {
        /// <summary>
        /// Invoked anew in each hook, so both hooks mount whatever image path is current at run
        /// time.
        /// </summary>
        private readonly Func<UnixPath> _getSvmImageFilePath;
        private readonly Func<ScriptsExecutionSessionBase> _getScriptExecutionSession;
        private readonly Func<ActiveKvmSessionBase> _getActiveKvmSession;

        public ConfigureSvmNetworkAddressingSettingsStep(Func<IVirtualMachine> getPoweredOffVirtualMachine,
                                                         Func<UnixPath> getSvmImageFilePath,
                                                         Func<ScriptsExecutionSessionBase> getScriptExecutionSession,
                                                         Func<ActiveKvmSessionBase> getActiveKvmSession,
                                                         IComponentLogger parentComponentLogger)
            : base(getPoweredOffVirtualMachine, true, parentComponentLogger)
        {
            _getSvmImageFilePath = getSvmImageFilePath;
            _getScriptExecutionSession = getScriptExecutionSession;
            _getActiveKvmSession = getActiveKvmSession;
        }

        protected override TaskJob<UnixPath> AddParametersForStaticIpAddressConfigurationRequest(SvmStartupCommand staticIpAddressConfigurationStartupCommand)
        {
            return TaskJob<UnixPath>.StartNew(name: "Preparing KVM first boot file on the SVM", functionToPerform: (progressToken, cancellationToken) =>
            {
                var localSvmImageFilePath = _getSvmImageFilePath();

                // Disposed when the lambda exits, which is after the upload, the owner change and
                // the computation of the return value.
                using var remoteMountSession = RemoteMountSession.Initialize(localSvmImageFilePath,
                                                                             RemoteMountSession.GenerateRandomSvmImageMountPath(),
                                                                             _getScriptExecutionSession(),
                                                                             Logger);

                // This directory must match the one rebuilt in
                // RemoveParametersForStaticIpAddressConfigurationRequest, or removal will target a
                // file that was never written.
                var mountedSvmConfigFilesDirectoryPath = UnixPath.Combine(remoteMountSession.MountPath.AsString, "/var/opt/daldario/la/patches/default_patch_index/bin");

                // The lambda runs only when the uploader asks for content, and it encodes the
                // startup command's text with the shared UTF-8 document encoding.
                var kvmFirstBootCommandsFileContentStreamProvider = new KvmFirstBootCommandsScript(
                    () => staticIpAddressConfigurationStartupCommand.AsString.ToStream(KvmDeploymentConstants.DocumentContentEncoding));

                var kvmFirstBootFilePath = ScriptsUploader.UploadScript(kvmFirstBootCommandsFileContentStreamProvider,
                                                                        mountedSvmConfigFilesDirectoryPath,
                                                                        _getActiveKvmSession());

                // A second getter call is made here; the ownership is set to root:root on the file
                // inside the mounted image.
                RemoteFileAccessManager.ChangeFileOwner(kvmFirstBootFilePath, _getActiveKvmSession(), user: "root", group: "root");
                // Returned to the base class, which later passes it back as firstBootFilePath.
                return kvmFirstBootFilePath;
            });
        }

        /// <summary>
        /// The file path points under the first mount point; the image is mounted again at a new
        /// random path, so the file name is re-resolved under the new mount point.
        /// </summary>
        protected override IJob RemoveParametersForStaticIpAddressConfigurationRequest(UnixPath firstBootFilePath)
        {
            return TaskJob.StartNew(name: "Removing KVM first boot file from SVM image", actionToPerform: (progressToken, cancellationToken) =>
            {
                var localSvmImageFilePath = _getSvmImageFilePath();

                // A new random mount path is generated, so the earlier mount path cannot be reused
                // here.
                using var remoteMountSession = RemoteMountSession.Initialize(localSvmImageFilePath,
                                                            RemoteMountSession.GenerateRandomSvmImageMountPath(),
                                                            _getScriptExecutionSession(),
                                                             Logger);

                // Only the file name is taken from firstBootFilePath; the directory literal must
                // stay in step with the one used when adding.
                var mountedFirstBootFilePath = UnixPath.Combine(remoteMountSession.MountPath.AsString, "/var/opt/daldario/la/patches/default_patch_index/bin/" + UnixPath.GetFileName(firstBootFilePath));

                Logger.Debug($"Removing file '{mountedFirstBootFilePath}'.");
                // The command is rm -f through sudo, so an already missing file does not make the
                // removal fail.
                RemoteFileSystemManager.RemoveFile(mountedFirstBootFilePath, _getActiveKvmSession(), executeThroughSudo: true);
            });
        }
    }
}
