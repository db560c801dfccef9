/*
 * Groups an infrastructure's admin account with its read-only account. Only the read-only account
 * carries PropertyMetadata, with write set and read cleared.
 */
using Common.Attributes;

using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3
{
    public class InfrastructureAccountsDto
    {
        [JsonPropertyName("admin")]
        public InfrastructureAdminAccountDto AdminAccount { get; set; }

        [JsonPropertyName("readOnly")]
        [PropertyMetadata(all: false, read: false, write: true)]
        public InfrastructureReadOnlyAccountDto ReadOnlyAccount { get; set; }
    }
}
