/*
 * Typed accessors for the KVM scripts container, one per script file. Each method looks up a
 * single hard-coded file name through the container's indexer, so a script is located purely by
 * the exact string written here, extension included. The method names follow the file names:
 * snake_case becomes PascalCase, and the extension becomes a suffix such as _Sh or _Awk. Renaming
 * or adding a script file means changing or adding the matching literal and method here, keeping
 * that naming pattern.
 */
namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions
{
    using Daldario.Viis.Hypervisors.Kvm.Scripts;

    public static class KvmScriptsContainerExtensions
    {
        /// <summary>
        /// The lookup key is matched exactly as written, including the .sh extension.
        /// </summary>
        public static KvmScript GetScript_Unmount_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["unmount.sh"];
        }

        public static KvmScript GetScript_RefreshPool_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["refresh_pool.sh"];
        }

        /// <summary>
        /// This key ends in .awk rather than .sh, and the method name carries the _Awk suffix to
        /// match.
        /// </summary>
        public static KvmScript GetScript_GetColumnValues_Awk(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_column_values.awk"];
        }

        public static KvmScript GetScript_GetVmState_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_vm_state.sh"];
        }

        /// <summary>
        /// Three similar keys exist: decompress_gz.sh, decompress_gz_lvm.sh and
        /// decompress_gz_core.sh. Each accessor returns only the entry named in its own literal.
        /// </summary>
        public static KvmScript GetScript_DecompressGzLvm_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["decompress_gz_lvm.sh"];
        }

        public static KvmScript GetScript_CreateLvmVolume_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["create_lvm_volume.sh"];
        }

        public static KvmScript GetScript_GetVmInformation_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_vm_information.sh"];
        }

        public static KvmScript GetScript_GetRamInfo_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_ram_info.sh"];
        }

        /// <summary>
        /// The image-mounting script is looked up by this key; changing the file name requires
        /// changing this literal too.
        /// </summary>
        public static KvmScript GetScript_MountRawSvmImage_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["mount_raw_svm_image.sh"];
        }

        public static KvmScript GetScript_GetNamedNetworks_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_named_networks.sh"];
        }

        public static KvmScript GetScript_GetVirshVersion_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_virsh_version.sh"];
        }

        public static KvmScript GetScript_GetVmNames_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_vm_names.sh"];
        }

        public static KvmScript GetScript_GetPoolInformation_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_pool_information.sh"];
        }

        public static KvmScript GetScript_GetCapabilities_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_capabilities.sh"];
        }

        /// <summary>
        /// The address-table keys are get_arp_ip_addresses.sh, get_mac_to_ip_mapping.sh and
        /// delete_arp_entry.sh, each reached only through its own accessor.
        /// </summary>
        public static KvmScript GetScript_GetArpIpAddresses_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_arp_ip_addresses.sh"];
        }

        public static KvmScript GetScript_GetLvmDevicePath_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_lvm_device_path.sh"];
        }

        public static KvmScript GetScript_DecompressGz_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["decompress_gz.sh"];
        }

        public static KvmScript GetScript_MakeVmAutostartable_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["make_vm_autostartable.sh"];
        }

        public static KvmScript GetScript_GetVmTitles_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_vm_titles.sh"];
        }

        public static KvmScript GetScript_UndefineDomain_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["undefine_domain.sh"];
        }

        public static KvmScript GetScript_DeleteLvmVolume_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["delete_lvm_volume.sh"];
        }

        public static KvmScript GetScript_GetNetworkAdapters_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_network_adapters.sh"];
        }

        public static KvmScript GetScript_GetActivePoolTitles_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_active_pool_titles.sh"];
        }

        public static KvmScript GetScript_GetMacToIpMapping_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_mac_to_ip_mapping.sh"];
        }

        /// <summary>
        /// This key differs from the other decompress entries only by its _core part, so a typo
        /// here silently selects a different lookup.
        /// </summary>
        public static KvmScript GetScript_DecompressGzCore_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["decompress_gz_core.sh"];
        }

        public static KvmScript GetScript_DefineSvmDomain_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["define_svm_domain.sh"];
        }

        public static KvmScript GetScript_GetOsVersion_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_os_version.sh"];
        }

        public static KvmScript GetScript_DeleteArpEntry_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["delete_arp_entry.sh"];
        }

        public static KvmScript GetScript_ChangeVmState_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["change_vm_state.sh"];
        }

        /// <summary>
        /// The last accessor follows the same single-key lookup as all the others.
        /// </summary>
        public static KvmScript GetScript_GetOsInfo_Sh(this KvmScriptsContainer scriptsContainer)
        {
            return scriptsContainer["get_os_info.sh"];
        }
    }
}
