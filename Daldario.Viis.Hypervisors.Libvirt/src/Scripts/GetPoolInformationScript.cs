/*
 * Declares the connection-session script that dumps a storage pool's XML description and returns
 * it parsed as an XDocument, with no dependency scripts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Scripts;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    public class GetPoolInformationScript : ScriptDeclarationBase, IConnectionSessionScriptDeclaration<XDocument>
    {
        public GetPoolInformationScript() : base(KvmScriptsContainer.GetInstance().GetScript_GetPoolInformation_Sh())
        {
        }

        public XDocument ParseScriptOutput(string rawScriptOutput)
        {
            // XDocument.Parse throws XmlException if the output is not well-formed XML.
            return XDocument.Parse(rawScriptOutput);
        }

        public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
    }
}
