using System.Xml.Linq;

namespace Daldario.Viis.Hypervisors.Libvirt.Deployment;

/// <summary>
/// Builds the domain XML from the general and network settings, the image path and the host's
/// emulator path, and writes it to the host.
/// </summary>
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
        // Unlike the other steps, it builds the job and then calls Start.
        return new TaskJob(Name, (_, _) =>
        {
            var deploymentSession = _getDeploymentSession();

            var svmDomainDeclaration = SvmDomainDeclaration.Create(hostSettings.GetSettings<SvmGeneralSettings>(),
                hostSettings.GetSettings<NetworkListSettings>(), _getSvmImagePath(),
                deploymentSession.GetKvmEmulatorPath());

            _logger.Debug("SVM domain declaration has been prepared: " + Environment.NewLine + svmDomainDeclaration);

            deploymentSession.ExecuteViaSsh(client =>
            {
                // Removing and recreating the file gives an empty file, so the append-mode write
                // below holds only the new declaration.
                client.TempCommand("rm -f " + SvmDomainDeclaration.XmlPath);
                client.TempCommand("touch " + SvmDomainDeclaration.XmlPath);
                // Mode 644 lets other host accounts read the declaration when the domain is
                // defined.
                client.RunCommand("chmod 644 " + SvmDomainDeclaration.XmlPath);

                // write domain declaration xml
                var filePath = UnixPath.Combine(deploymentSession.SessionRootDirectory, SvmDomainDeclaration.XmlPath).AsString;
                using var sftpWriteStream = client.GetSftpClient().OpenWriteStream(filePath, append: true);
                using var streamWriter = new StreamWriter(sftpWriteStream);
                svmDomainDeclaration.Save(streamWriter, SaveOptions.OmitDuplicateNamespaces);
                // Assigned only after the XML is saved, so the define step never reads the path of
                // a partly written file.
                SvmDomainDeclarationXmlPath = UnixPath.Combine(deploymentSession.SessionRootDirectory, SvmDomainDeclaration.XmlPath);
            });
        }, _logger).Start();
    }

    public string Name => "SVM's domain declaration file creation";
    public bool TreatErrorAsWarning => false;

    public UnixPath? SvmDomainDeclarationXmlPath { get; private set; }
}
