using Daldario.Virtualization.MultiTenancy.Interfaces.Models;
using Daldario.Virtualization.MultiTenancy.Interfaces;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Models
{
    /// <summary>
    /// Contains the info about tenant to create with <see cref="IMultiTenancyManager.CreateNewTenant(CreateTenantInfo)"/>.
    /// </summary>
    public class CreateTenantInfo : TenantInfo
    {
        /// <summary>
        /// The password of the tenant administrator Base64 encoded string containing user password encrypted with public certificate.
        /// </summary>
        public string TenantAdministratorPassword { get; set; }
    }
}
