/*
 * Credentials for an infrastructure; the nullability attributes guide compiler analysis only and
 * are not enforced at runtime.
 */
using System.Diagnostics.CodeAnalysis;

namespace Daldario.Viis.Infrastructures.Model
{
    public class InfrastructureAccount
    {
        [AllowNull]
        public string Domain { get; set; }

        [DisallowNull]
        public string Name { get; set; }

        [DisallowNull]
        public string Password { get; set; }
    }
}
