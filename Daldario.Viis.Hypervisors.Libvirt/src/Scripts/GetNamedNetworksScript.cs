/*
 * Declares the connection-session script that lists libvirt named networks, one name per output
 * line, and parses each line into a LibvirtNamedNetwork. The script has no dependencies, and it
 * returns a single shared empty array for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;
using Daldario.Viis.Hypervisors.Libvirt.Network;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    public class GetNamedNetworksScript : ScriptDeclarationBase,
                                          IConnectionSessionScriptDeclaration<IEnumerable<LibvirtNamedNetwork>>
    {
        /// <summary>
        /// The script needs no other scripts uploaded with it.
        /// </summary>
        private readonly IScriptDeclaration[] _dependencies = { };

        public GetNamedNetworksScript() : base(
            Kvm.Scripts.KvmScriptsContainer.GetInstance().GetScript_GetNamedNetworks_Sh())
        {
        }

        /// <summary>
        /// Splits on "\n" only and drops empty pieces, but does not trim, so a "\r" or surrounding
        /// spaces stay in the network name; for example "default\nbr0\n" gives two networks,
        /// "default" and "br0". ToArray builds all networks at once, so every enumeration of the
        /// returned value sees the same objects.
        /// </summary>
        public IEnumerable<LibvirtNamedNetwork> ParseScriptOutput(string rawScriptOutput) => rawScriptOutput
                                                                                             .Split(
                                                                                                  new[] { "\n" },
                                                                                                  StringSplitOptions
                                                                                                     .RemoveEmptyEntries)
                                                                                             .Select(
                                                                                                  namedNetworkName =>
                                                                                                      new
                                                                                                          LibvirtNamedNetwork(
                                                                                                                  namedNetworkName))
                                                                                             .ToArray();

        /// <summary>
        /// Every call returns the same empty array instance.
        /// </summary>
        public override IEnumerable<IScriptDeclaration> Dependencies => _dependencies;
    }
}
