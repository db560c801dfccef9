/*
 * Declares the connection-session script that lists virtual machine names and parses its output
 * into one name per line, with no dependency scripts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Scripts;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    public class GetVmNamesScript : ScriptDeclarationBase,
                                    IConnectionSessionScriptDeclaration<IEnumerable<string>>
    {
        public GetVmNamesScript() : base(KvmScriptsContainer.GetInstance().GetScript_GetVmNames_Sh())
        {
        }

        public IEnumerable<string> ParseScriptOutput(string rawScriptOutput) =>
            rawScriptOutput.Trim().Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

        public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
    }
}
