/*
 * Declares the script that returns the host's capabilities XML, usable in connection and
 * deployment sessions. It parses that XML and returns the path of the x86_64 emulator, preferring
 * the KVM domain's emulator and otherwise taking the architecture-level one.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Scripts;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    public class GetCapabilitiesScript : ScriptDeclarationBase,
                                         IConnectionSessionScriptDeclaration<UnixPath>,
                                         IDeploymentSessionScriptDeclaration<UnixPath>
    {
        /// <summary>
        /// Matched first: the emulator listed for the kvm domain type under the x86_64 guest
        /// architecture.
        /// </summary>
        private const string KvmEmulatorXPath = "/capabilities/guest/arch[@name = 'x86_64']/domain[@type = 'kvm']/emulator";
        /// <summary>
        /// Used only when the kvm domain path finds no node.
        /// </summary>
        private const string QemuEmulatorXPath = "/capabilities/guest/arch[@name = 'x86_64']/emulator";

        public GetCapabilitiesScript() : base(KvmScriptsContainer.GetInstance().GetScript_GetCapabilities_Sh())
        {
        }

        public UnixPath ParseScriptOutput(string rawScriptOutput)
        {
            var capabilities = new XmlDocument { PreserveWhitespace = false };
            // LoadXml throws XmlException when the script output is not well-formed XML, so no
            // path is returned in that case.
            capabilities.LoadXml(rawScriptOutput);
            return GetEmulatorPath(capabilities);
        }

        public override IEnumerable<IScriptDeclaration> Dependencies =>
            Enumerable.Empty<IScriptDeclaration>().ToReadOnlyCollection();

        /// <summary>
        /// Takes the first of the two XPath matches and wraps that node's inner text as a UnixPath;
        /// when neither path matches, a FileNotFoundException is thrown.
        /// </summary>
        private static UnixPath GetEmulatorPath(XmlNode kvmCapabilities) =>
            (kvmCapabilities.SelectSingleNode(KvmEmulatorXPath) ??
             kvmCapabilities.SelectSingleNode(QemuEmulatorXPath)) switch
            {
                { } node => new UnixPath(node.InnerText),
                _ => throw new FileNotFoundException("Cannot find emulator on kvm host.")
            };
    }
}
