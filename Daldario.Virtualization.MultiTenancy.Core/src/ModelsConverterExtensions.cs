using Daldario.Ksc.Management.Model.KscGroups;
using Daldario.Virtualization.MultiTenancy.Dto.TaskResults;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;
using Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy;
using System;
using System.Linq;
using System.Collections.Generic;
using Common.ErrorHandling;

namespace Daldario.Virtualization.MultiTenancy.Core
{
    /// <summary>
    /// Extension methods for simplifying app business object conversion process.
    /// </summary>
    public static class ModelsConverterExtensions
    {
        /// <summary>
        /// Converting method.
        /// Create a tenant to be saved in a database.
        /// </summary>
        /// <param name="createTenantInfo"> Tenant secontine users and computers. </param>
        /// <param name="tenantGroupId"> Id static group of tenant in KSC. </param>
        /// <returns>Create a tenant to be saved in a database.</returns>
        public static Tenant CreateTenantInfoToTenant(
            this CreateTenantInfo createTenantInfo,
            KscGroupId tenantGroupId)
        {
            // Each call creates a new random GUID as the tenant id. The two UtcNow reads can
            // differ by a few ticks. Status and Type are stored as enum member names, which
            // TenantToTenantInfo later reads back with Enum.Parse. Renaming an enum member
            // therefore makes rows already stored under the old name unreadable.
            return new Tenant
            {
                TenantId = Guid.NewGuid().ToString(),
                Name = createTenantInfo.Name,
                Description = createTenantInfo.Description,
                UserData = createTenantInfo.UserData,
                CreationDate = DateTime.UtcNow,
                StatusChangeDate = DateTime.UtcNow,
                Group = tenantGroupId.AsInt(),
                Status = createTenantInfo.Status.ToString(),
                Type = createTenantInfo.Type.ToString(),
                ViisAddress = "127.0.0.1:7271"
            };
        }

        /// <summary>
        /// Converting method.
        /// Create a KSC virtualization object to be saved in a database.
        /// </summary>
        /// <param name="vKscInfo"> KSC virtualization object containers groups of tenants. </param>
        /// <returns>Create a KSC virtualization object to be saved in a data base.</returns>
        public static VKsc VKscInfoToVKsc(this VKscInfo vKscInfo)
        {
            // Rejects a null object or one without an Id before .Value is read, so these failures
            // surface here instead of as a NullReferenceException or InvalidOperationException.
            Invariant.IsNotNull(vKscInfo, "tenantInfo.VKsc");
            Invariant.IsTrue(vKscInfo.Id.HasValue, "tenantInfo.VKsc.Id must have value");
            return new VKsc
            {
                VKscId = vKscInfo.Id.Value,
                VKscUid = vKscInfo.Uid,
                Name = vKscInfo.Name
            };
        }

        /// <summary>
        /// Converting method.
        /// Create a KSC virtualization object to be saved in a database.
        /// </summary>
        /// <param name="vKscUserInfo"> KSC virtualization user information. </param>
        /// <returns>Create a KSC virtualization object to be saved in a data base.</returns>
        public static VKscUser VKscUserInfoToVKscUser(this VKscUserInfo vKscUserInfo)
        {
            return new VKscUser
            {
                VKscUserId = vKscUserInfo.Id,
                Name = vKscUserInfo.Name
            };
        }

        /// <summary>
        /// Converting method.
        /// Convert Tenant objects from IEnumerable<Tenant> to array TenantInfo[].
        /// </summary>
        /// <param name="tenants"> All tenants. </param>
        /// <returns> All tenants. </returns>
        public static TenantInfo[] TenantsToTenantsInfo(
            this IEnumerable<Tenant> tenants)
        {
            // ToArray runs the conversion immediately. A null element causes a
            // NullReferenceException inside TenantToTenantInfo.
            return tenants.Select(t => t.TenantToTenantInfo()).ToArray();
        }

        /// <summary>
        /// Converting method.
        /// Convert Tenant objects from Tenant to TenantInfo.
        /// </summary>
        /// <param name="tenant"> Tenant. </param>
        /// <returns> Tenant. </returns>
        public static TenantInfo TenantToTenantInfo(this Tenant tenant)
        {
            // A stored date whose Kind is Unspecified is treated as local time by ToUniversalTime
            // and shifted to UTC; a Utc value is kept as it is. Enum.Parse is case-sensitive and
            // throws ArgumentException for a name that is not a defined member, for example a
            // Status string written under an older enum.
            return new TenantInfo
            {
                Id = tenant.TenantId,
                Name = tenant.Name,
                Description = tenant.Description,
                UserData = tenant.UserData,
                CreatedTime = tenant.CreationDate.ToUniversalTime(),
                UpdatedTime = tenant.StatusChangeDate.ToUniversalTime(),
                TenantGroupId = tenant.Group,
                Status = (TenantStatus)Enum.Parse(typeof(TenantStatus), tenant.Status),
                Type = (TenantType)Enum.Parse(typeof(TenantType), tenant.Type),
            };
        }

        /// <summary>
        /// Converting method.
        /// Convert KSC virtualization object from VKsc to VKscInfo.
        /// </summary>
        /// <param name="vKsc"> Virtual KSC server. </param>
        /// <returns> Virtual KSC server. </returns>
        public static VKscInfo VKscToVKscInfo(this VKsc vKsc)
        {
            // Unlike the other converters, this one lets null pass through, so a tenant without a
            // virtual server maps to a null VKscInfo.
            if (vKsc == null)
            {
                return null;
            }

            return new VKscInfo
            {
                Id = vKsc.VKscId,
                Name = vKsc.Name,
                Uid = vKsc.VKscUid
            };
        }

        /// <summary>
        /// Converting method.
        /// Convert KSC virtualization user information from
        /// VKscUser to VKscUserInfo objects.
        /// </summary>
        /// <param name="vKscUser"> Virtual KSC user. </param>
        /// <returns> Virtual KSC user. </returns>
        public static VKscUserInfo VKscUserToVKscUserInfo(this VKscUser vKscUser)
        {
            return new VKscUserInfo
            {
                Id = vKscUser.VKscUserId,
                Name = vKscUser.Name
            };
        }

        /// <summary>
        /// Converting method.
        /// Convert Tenant objects from Tenant to CreateTenantTaskResult.
        /// </summary>
        /// <param name="tenant"> Tenant. </param>
        /// <returns> Tenant creation task result. </returns>
        public static CreateTenantTaskResult TenantToCreateTenantTaskResult(
            this Tenant tenant)
        {
            // Status is kept as the stored string rather than parsed, so this result does not fail
            // on an unknown status name.
            return new CreateTenantTaskResult
            {
                Id = tenant.TenantId,
                Name = tenant.Name,
                Description = tenant.Description,
                UserData = tenant.UserData,
                CreatedTime = tenant.CreationDate.ToUniversalTime(),
                UpdatedTime = tenant.StatusChangeDate.ToUniversalTime(),
                Status = tenant.Status
            };
        }

        /// <summary>
        /// Converting method.
        /// Convert KSC virtualization object from VKsc to CreatedVKsc.
        /// </summary>
        /// <param name="vKsc"> Virtual KSC server. </param>
        /// <returns> Virtual KSC server. </returns>
        public static CreatedVKsc VKscToCreatedVksc(this VKsc vKsc)
        {
            // Only the id is carried over; the name and uid are not part of the result.
            return new CreatedVKsc
            {
                Id = vKsc.VKscId
            };
        }

        /// <summary>
        /// Converting method.
        /// Convert KSC virtualization user from VKscUser to CreatedVKscUser.
        /// </summary>
        /// <param name="vKscUser"> Virtual KSC user. </param>
        /// <returns> Virtual KSC user. </returns>
        public static CreatedVKscUser VKscUserToCreatedVKscUser(this VKscUser vKscUser)
        {
            // Only the name is carried over; the user id is not part of the result.
            return new CreatedVKscUser
            {
                Name = vKscUser.Name
            };
        }

        /// <summary>
        /// Converting method.
        /// Convert VirtualMachine objects from IEnumerable<VirtualMachine>
        /// to array VirtualMachineInfo[].
        /// </summary>
        /// <param name="vms">All VirtualMachine. </param>
        /// <returns> All VirtualMachine. </returns>
        public static VirtualMachineInfo[] VmsToVmsInfo(
            this IEnumerable<VirtualMachine> vms)
        {
            // The conversion runs immediately because of ToArray. An empty sequence gives an empty
            // array.
            return vms.Select(vm => vm.VmToVmInfo()).ToArray();
        }

        /// <summary>
        /// Converting method.
        /// Convert a VirtualMachine object from VirtualMachine to VirtualMachineInfo.
        /// </summary>
        /// <param name="vm"> VirtualMachine. </param>
        /// <returns> VirtualMachine. </returns>
        public static VirtualMachineInfo VmToVmInfo(
            this VirtualMachine vm)
        {
            // Null creation and update times stay null instead of being converted. Values that are
            // present are converted to UTC in the same way as tenant dates.
            return new VirtualMachineInfo
            {
                Id = vm.VmId,
                BiosId = vm.BiosId,
                CreatedTime = vm.CreatedTime?.ToUniversalTime(),
                UpdatedTime = vm.UpdatedTime?.ToUniversalTime(),
                Name = vm.Name,
                UserData = vm.UserData,
                HostName = vm.HostName,
                NetBios = vm.NetBiosName,
                Domain = vm.Domain,
                DnsName = vm.DnsName,
                DnsDomain = vm.DnsDomain,
                IpAddress = vm.IpAddress,
            };
        }
    }
}
