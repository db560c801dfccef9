/*
 * Holds a domain description in memory while network interfaces are removed from or added to its
 * devices element. On Dispose it writes the description to a temporary file, defines the domain
 * from that file and then runs the completion callback. Edits change only the XDocument until
 * Dispose. SvmDeclarationConfigurer creates the session after undefining the domain, so Dispose is
 * what registers the domain again.
 */
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Common.Extensions.XDocumentParsing;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Libvirt.Scripts;
using System.Xml.Linq;

namespace Daldario.Viis.Hypervisors.Libvirt
{
    public class SvmDeclarationConfigurationSession : IDisposable
    {
        private readonly XDocument                       _svmDeclaration;
        private readonly ScriptsExecutionSessionBase     _scriptsExecutionSession;
        private readonly Action                          _onSessionCompleted;

        public SvmDeclarationConfigurationSession(XDocument svmDeclaration, ScriptsExecutionSessionBase scriptsExecutionSession, Action onSessionCompleted)
        {
            _svmDeclaration         = svmDeclaration;
            _scriptsExecutionSession = scriptsExecutionSession;
            _onSessionCompleted = onSessionCompleted;
        }

        /// <summary>
        /// Uses Descendants, so interface elements are found at any depth under devices, not only
        /// among its direct children.
        /// </summary>
        public void ClearNetworkInterfaces()
        {
            ApplyDevicesNodeModifications(devicesNode =>
                                              devicesNode.Descendants("interface")
                                                         .ForEach(interfaceNode => interfaceNode.Remove()));
        }

        /// <summary>
        /// The new interface element is appended as the last child of devices.
        /// </summary>
        public void AddNetworkAdapter(INetworkAdapter networkAdapter)
        {
            ApplyDevicesNodeModifications(devicesNode =>
                                          {
                                              var interfaceNode = SvmDomainDeclaration.CreateNetworkInterfaceNode(networkAdapter);
                                              devicesNode.Add(interfaceNode);
                                          });
        }

        /// <summary>
        /// The callback runs only after the define script has returned without throwing, because no
        /// finally block surrounds the steps.
        /// </summary>
        public void Dispose()
        {
            // The temporary file is disposed as soon as the define script returns, so the script
            // must consume the file within that call.
            using (var svmDeclarationFile = _scriptsExecutionSession.TempFilesFactory.CreateFile(_svmDeclaration.ToStream()))
            {
                _scriptsExecutionSession.RunScript<DefineSvmDomainScript>(svmDeclarationFile.Path.AsString);
            }

            //
            // Comment:
            //   Переопределение виртуальной машины приводит к её выключению, если она до этого была запущена
            //   В связи с этим после определения SVM, её необходимо вернуть в исходное состояние
            //   Иначе программа будет считать, что SVM выключена, и не сможет выполнить ни одного запроса
            //
            _onSessionCompleted();
        }

        private void ApplyDevicesNodeModifications(Action<XElement> applyModifications)
        {
            // The devices element is looked up again on every edit, so each modification sees the
            // document as earlier edits left it.
            var devicesNode = SvmDomainDeclaration.GetDevicesNode(_svmDeclaration);
            applyModifications(devicesNode);
        }
    }
}
