/*
 * Declares the connection-session script whose output is parsed into storage pool titles.
 * LibvirtVirtualMachine runs it after a shutdown so it can refresh the ARP table once for each
 * active pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    /// <summary>
    /// Lists the active storage pools, one per line.
    /// </summary>
    public class GetActivePoolTitlesScript : ScriptDeclarationBase,
                                             IConnectionSessionScriptDeclaration<IEnumerable<string>>
    {
        public GetActivePoolTitlesScript() : base(
            Kvm.Scripts.KvmScriptsContainer.GetInstance().GetScript_GetActivePoolTitles_Sh())
        {
        }

        /// <summary>
        /// Splits only on "\n", drops empty pieces, then trims each piece, which also removes a
        /// trailing "\r"; for example "default \r\npool2\n\n" gives "default" and "pool2". The
        /// result is lazy and is parsed again on every enumeration.
        /// </summary>
        public IEnumerable<string> ParseScriptOutput(string rawScriptOutput) =>
            rawScriptOutput
               .Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries)
               .Select(rawStoragePoolName => rawStoragePoolName.Trim());

        public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
    }
}
