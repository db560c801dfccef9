/*
 * Builds the libvirt domain XML for the SVM and places it in the deployment session's working
 * directory on the host. The declaration combines the general SVM settings, the network list, the
 * decompressed image path and the emulator path reported by the session. It is uploaded over SSH,
 * given mode 644 through sudo, and its path is published for DefineSvmDomainStep.
 */
using Daldario.Unix.Ssh.Extensions;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Common.DataUploading;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Libvirt.Extensions;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;
using System.Xml.Linq;

namespace Daldario.Viis.Hypervisors.Libvirt.Deployment;

public class PrepareXmlDeclarationForSvmDomainStep : IDeployStep
{
    private readonly Func<UnixPath> _getSvmImagePath;
    private readonly Func<LibvirtDeploymentSession> _getDeploymentSession;
    private readonly IComponentLogger _logger;

    public PrepareXmlDeclarationForSvmDomainStep(Func<UnixPath> getSvmImagePath, Func<LibvirtDeploymentSession> getDeploymentSession, IComponentLogger parentComponentLogger)
    {
        _getSvmImagePath = getSvmImagePath;
        _getDeploymentSession = getDeploymentSession;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    public IJob Run(ISettingsProvider hostSettings)
    {
        // The job is created and then started explicitly, and its progress and cancellation tokens
        // are ignored.
        return new TaskJob(Name, (_, _) =>
        {
            var deploymentSession = _getDeploymentSession();

            // _getSvmImagePath is read here, so DecompressSvmImageStep must already have published
            // its path.
            var svmDomainDeclaration = SvmDomainDeclaration.Create(hostSettings.GetSettings<SvmGeneralSettings>(),
                hostSettings.GetSettings<NetworkListSettings>(), _getSvmImagePath(),
                deploymentSession.GetKvmEmulatorPath());

            _logger.Debug("SVM domain declaration has been prepared: " + Environment.NewLine + svmDomainDeclaration);

            deploymentSession.ExecuteViaSsh(client =>
            {
                // write domain declaration xml; uploading replaces a file left by an earlier run
                var filePath = UnixPath.Combine(deploymentSession.SessionRootDirectory, SvmDomainDeclaration.XmlPath);
                DataUploader.Upload(svmDomainDeclaration.ToStream, filePath, deploymentSession.SessionRootDirectory, client)
                    .WaitCompletion()
                    .LogAndThrowIfFailed(_logger);
                // Mode 644 lets every account on the host read the file while only its owner can
                // write it.
                client.GetCommandResultOrThrow("chmod 644 " + filePath, executeThroughSudo: true);
                // Set only after both the upload and chmod succeed, so any failure leaves the
                // property null.
                SvmDomainDeclarationXmlPath = filePath;
            });
        }, _logger).Start();
    }

    public string Name => "SVM's domain declaration file creation";
    public bool TreatErrorAsWarning => false;

    public UnixPath? SvmDomainDeclarationXmlPath { get; private set; }
}
