/*
 * Declares the shell script that lists the host's network adapters and parses its output into
 * adapters. The script has no dependencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Scripts;
using Daldario.Viis.Hypervisors.Libvirt.Network;


namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    public class GetNetworkAdaptersScript : ScriptDeclarationBase, IConnectionSessionScriptDeclaration<IEnumerable<LibvirtNetworkAdapter>>
    {
        public GetNetworkAdaptersScript()
            : base(KvmScriptsContainer.GetInstance().GetScript_GetNetworkAdapters_Sh())
        {
        }

        public IEnumerable<LibvirtNetworkAdapter> ParseScriptOutput(string rawScriptOutput)
        {
            // Empty lines are skipped, and each remaining line is trimmed and then split on tabs.
            // The first field is the name, and the second is parsed as a MAC address whose
            // IsLoopback is carried over. A line without a tab fails at parts[1], and ToArray
            // makes such errors surface here rather than later, when the result is enumerated.
            return rawScriptOutput.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(scriptOutputLine => scriptOutputLine.Trim())
                .Select(trimmedScriptOutputLine =>
                {
                    var parts = trimmedScriptOutputLine.Split('\t');
                    var name = parts[0];
                    var macAddress = UnixPhysicalAddress.Parse(parts[1]);
                    return new LibvirtNetworkAdapter(name, macAddress.IsLoopback);
                }).ToArray();
        }

        public override IEnumerable<IScriptDeclaration> Dependencies => _dependencies;

        private readonly IScriptDeclaration[] _dependencies = {
        };
    }
}
