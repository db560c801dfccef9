namespace Daldario.Viis.Hypervisors.Kvm.Scripts.Properties
{
    /// <summary>
    ///   Class to represent strongly typed access to resources.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan is null))
                {
                    var temp = new global::System.Resources.ResourceManager("Daldario.Viis.Hypervisors.Kvm.Scripts.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static byte[] change_vm_state_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("change_vm_state_sh", resourceCulture)));
            }
        }


        internal static byte[] create_lvm_volume_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("create_lvm_volume_sh", resourceCulture)));
            }
        }


        internal static byte[] decompress_gz_core_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("decompress_gz_core_sh", resourceCulture)));
            }
        }


        internal static byte[] decompress_gz_lvm_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("decompress_gz_lvm_sh", resourceCulture)));
            }
        }


        internal static byte[] decompress_gz_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("decompress_gz_sh", resourceCulture)));
            }
        }


        internal static byte[] define_svm_domain_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("define_svm_domain_sh", resourceCulture)));
            }
        }


        internal static byte[] delete_arp_entry_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("delete_arp_entry_sh", resourceCulture)));
            }
        }


        internal static byte[] delete_lvm_volume_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("delete_lvm_volume_sh", resourceCulture)));
            }
        }


        internal static byte[] get_active_pool_titles_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("get_active_pool_titles_sh", resourceCulture)));
            }
        }


        internal static byte[] get_arp_ip_addresses_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("get_arp_ip_addresses_sh", resourceCulture)));
            }
        }


        internal static byte[] get_capabilities_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("get_capabilities_sh", resourceCulture)));
            }
        }


        internal static byte[] get_column_values_awk
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("get_column_values_awk", resourceCulture)));
            }
        }


        internal static byte[] get_lvm_device_path_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("get_lvm_device_path_sh", resourceCulture)));
            }
        }


        internal static byte[] get_mac_to_ip_mapping_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("get_mac_to_ip_mapping_sh", resourceCulture)));
            }
        }


        internal static byte[] get_named_networks_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("get_named_networks_sh", resourceCulture)));
            }
        }


        internal static byte[] get_network_adapters_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("get_network_adapters_sh", resourceCulture)));
            }
        }


        internal static byte[] get_pool_information_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("get_pool_information_sh", resourceCulture)));
            }
        }


        internal static byte[] get_ram_info_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("get_ram_info_sh", resourceCulture)));
            }
        }


        internal static byte[] get_virsh_version_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("get_virsh_version_sh", resourceCulture)));
            }
        }


        internal static byte[] get_vm_information_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("get_vm_information_sh", resourceCulture)));
            }
        }


        internal static byte[] get_vm_names_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("get_vm_names_sh", resourceCulture)));
            }
        }


        internal static byte[] get_vm_state_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("get_vm_state_sh", resourceCulture)));
            }
        }


        internal static byte[] get_vm_titles_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("get_vm_titles_sh", resourceCulture)));
            }
        }


        internal static byte[] make_vm_autostartable_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("make_vm_autostartable_sh", resourceCulture)));
            }
        }


        internal static byte[] mount_raw_svm_image_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("mount_raw_svm_image_sh", resourceCulture)));
            }
        }


        internal static byte[] refresh_pool_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("refresh_pool_sh", resourceCulture)));
            }
        }


        internal static byte[] undefine_domain_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("undefine_domain_sh", resourceCulture)));
            }
        }


        internal static byte[] unmount_sh
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("unmount_sh", resourceCulture)));
            }
        }
    }
}
