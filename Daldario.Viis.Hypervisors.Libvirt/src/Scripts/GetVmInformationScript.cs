/*
 * Declares the script that prints a VM's information and parses its whole output as one XML
 * document, from which GetVirtualMachineUuid reads the uuid element. Output that is not
 * well-formed XML makes XDocument.Parse throw. The script has no dependencies.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Scripts;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    public class GetVmInformationScript : ScriptDeclarationBase, IConnectionSessionScriptDeclaration<XDocument>
    {
        public GetVmInformationScript()
            : base(KvmScriptsContainer.GetInstance().GetScript_GetVmInformation_Sh())
        {
        }

        public XDocument ParseScriptOutput(string rawScriptOutput)
        {
            return XDocument.Parse(rawScriptOutput);
        }

        public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
    }
}
