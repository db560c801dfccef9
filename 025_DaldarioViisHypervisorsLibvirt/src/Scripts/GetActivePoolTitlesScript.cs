using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    /// <summary>
    /// No constructor passes a script to the base here, unlike the sibling declarations.
    /// </summary>
    public class GetActivePoolTitlesScript : ScriptDeclarationBase,
                                             IConnectionSessionScriptDeclaration<IEnumerable<string>>
    {
        /// <summary>
        /// One pool title per non-empty line with surrounding whitespace trimmed; with "\n" as the
        /// separator, a trailing "\r" is removed by the trim.
        /// </summary>
        public IEnumerable<string> ParseScriptOutput(string rawScriptOutput) =>
            rawScriptOutput
               .Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries)
               .Select(rawStoragePoolName => rawStoragePoolName.Trim());

        /// <summary>
        /// This is never assigned, so it stays null.
        /// </summary>
        public override IEnumerable<IScriptDeclaration> Dependencies { get; }
    }
}
