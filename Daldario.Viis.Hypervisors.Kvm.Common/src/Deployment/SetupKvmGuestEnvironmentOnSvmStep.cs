/*
 * Deploy step that writes a guest actions shell script into the SVM disk image. For each KVM host
 * address, the script records the eth0 interface state and pings the host, appending the output to
 * a boot log. Run returns a job that mounts the image at a random path, uploads the generated
 * script into a directory of the mounted image, and sets its owner to root:root. The script body
 * is generated only when the uploader reads the content, so the address getter is called at that
 * point.
 */
namespace Daldario.Viis.Hypervisors.Kvm.Common.Deployment
{
    using Daldario.Viis.Hypervisors.Common.Extensions;
    using Daldario.Viis.Hypervisors.Core;
    using Daldario.Viis.Hypervisors.Core.Jobs;
    using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
    using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
    using Daldario.Viis.Hypervisors.SettingsManagement;
    using Daldario.VIIS.Logging;
    using System;
    using System.Linq;
    using System.Net;
    using System.Collections.Generic;

    public class SetupKvmGuestEnvironmentOnSvmStep : IDeployStep
    {
        /// <summary>
        /// Becomes the ping -c count; each host address is pinged five times per line of the
        /// script.
        /// </summary>
        private const int PingsCountPerKvmHostIpAddress = 5;

        private readonly Func<UnixPath> _getRemoteSvmImageFilePath;
        private readonly Func<IEnumerable<IPAddress>> _getKvmHostIpAddresses;
        private readonly Func<ScriptsExecutionSessionBase> _getScriptsExecutionSession;
        private readonly IComponentLogger _logger;

        public SetupKvmGuestEnvironmentOnSvmStep(Func<UnixPath> getSvmImageFilePath,
                                                          Func<IEnumerable<IPAddress>> getKvmHostIpAddresses,
                                                          Func<ScriptsExecutionSessionBase> getScriptsExecutionSession,
                                                          IComponentLogger parentComponentLogger)
        {
            _getRemoteSvmImageFilePath = getSvmImageFilePath;
            _getKvmHostIpAddresses = getKvmHostIpAddresses;
            _getScriptsExecutionSession = getScriptsExecutionSession;
            // The child logger is created for the runtime type, so a subclass would log under its
            // own name.
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        /// <summary>
        /// The runtime class name, not a fixed string.
        /// </summary>
        public string Name => GetType().Name;

        /// <summary>
        /// This step shall:
        /// - prepare KVM guest actions shell script file: its content only logs the network interface state
		///   and pings the KVM host IP addresses
        /// </summary>
        public IJob Run(ISettingsProvider settingsProvider)
        {
            return TaskJob.StartNew(name: "Preparing KVM guest actions script on the SVM image", actionToPerform: (progressToken, cancellationToken) =>
            {
                var scriptsExecutionSession = _getScriptsExecutionSession();

                // The image path getter is invoked only when the job runs, and the mount session
                // is disposed at the end of the lambda, after the ownership change.
                using var remoteMountSession = RemoteMountSession.Initialize(_getRemoteSvmImageFilePath(),
                                                                             RemoteMountSession.GenerateRandomSvmImageMountPath(),
                                                                             scriptsExecutionSession,
                                                                             _logger);

                var shellScriptFileContainerDirectoryPath = UnixPath.Combine(remoteMountSession.MountPath.AsString, "/var/opt/daldario/la/patches/default_patch_index/bin");
                // Content is produced lazily as UTF-8, through the shared document encoding.
                var kvmGuestActionsScript = new KvmGuestActionsScript(
                    () => PrepareKvmGuestActionsScriptContent().AsString().ToStream(KvmDeploymentConstants.DocumentContentEncoding));

                _logger.Debug($"Upload file '{kvmGuestActionsScript.ScriptFileName}' to '{shellScriptFileContainerDirectoryPath}'.");
                // The same scripts session that performed the mount also performs the upload.
                var kvmGuestActionsScriptOnSvm = ScriptsUploader.UploadScript(kvmGuestActionsScript, shellScriptFileContainerDirectoryPath, scriptsExecutionSession);

                RemoteFileAccessManager.ChangeFileOwner(kvmGuestActionsScriptOnSvm,
                                                        scriptsExecutionSession,
                                                        user: "root",
                                                        group: "root");
            }, _logger);
        }

        public bool TreatErrorAsWarning => false;


        private string PrepareKvmGuestActionsScriptContent()
        {
            return ShellScriptContentGenerator.Generate(scriptBody: _getKvmHostIpAddresses.Invoke()
                                                                                                                  .Select(ipAddress => $"(ifconfig eth0; ping -c {PingsCountPerKvmHostIpAddress} {ipAddress};) 2>&1 >>/var/log/daldario/la/boot_config.log")
                                                                                                                  .JoinToString("\n"),
                                                        stopOnError: false);
        }
    }
}
