/*
 * Reads the libvirt domain description of a named virtual machine and extracts its network
 * adapters, MAC addresses, disk image path and metadata node. Each public method runs
 * GetVmInformationScript through the given session itself, so every call fetches the current
 * description and nothing is kept between calls. The parsing follows the shapes
 * SvmDomainDeclaration writes: the interface type with source/@bridge or source/@network,
 * mac/@address, devices/disk/source/@file and the metadata element.
 */
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Common.Extensions.XDocumentParsing;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Libvirt.Network;
using Daldario.Viis.Hypervisors.Libvirt.Scripts;
using System.Xml.Linq;

namespace Daldario.Viis.Hypervisors.Libvirt
{
    public static class RemoteVirtualMachineManager
    {
        private const string DevicesNodeName = "devices";
        private const string InterfaceNodeName = "interface";
        private const string MacNodeName = "mac";
        private const string AddressAttributeName = "address";
        private const string MetadataNodeName = "metadata";

        /// <summary>
        /// Each interface element goes through CreateKvmNetwork. When that yields a network, it
        /// becomes a NetworkAdapter carrying the MAC from GetMacAddress. ValueOr supplies an empty
        /// sequence when the Maybe around the devices node has no value.
        /// </summary>
        public static IEnumerable<INetworkAdapter> GetNetworkAdapters(string virtualMachineName, ScriptsExecutionSessionBase scriptsExecutionSession)
        {
            var maybeDevicesNode =
                new Maybe<XElement>(
                    scriptsExecutionSession.RunScript<GetVmInformationScript, XDocument>(virtualMachineName)
                                           .SingleChild(DevicesNodeName));

            return maybeDevicesNode
                .Apply(it => it.Elements(InterfaceNodeName))
                .Apply(nodes =>
                       nodes.SelectNonDefault(networkInterfaceNode => CreateKvmNetwork(networkInterfaceNode)
                                               .Apply(attachedNetwork =>
                                                          new NetworkAdapter(attachedNetwork, GetMacAddress(networkInterfaceNode)))))
                .ValueOr(Enumerable.Empty<NetworkAdapter>());
        }

        /// <summary>
        /// Interfaces are not filtered by type here. An interface whose mac child has an address
        /// attribute gives one parsed address, and one without a mac node or without the attribute
        /// is skipped. The script runs at call time, but the Select/Where chain is deferred, so
        /// Parse runs only when the caller enumerates the result.
        /// </summary>
        public static IEnumerable<UnixPhysicalAddress> GetMacAddresses(string virtualMachineName, ScriptsExecutionSessionBase scriptsExecutionSession)
        {
            XElement maybeDevicesNode = scriptsExecutionSession.RunScript<GetVmInformationScript, XDocument>(virtualMachineName)
                                                               .SingleOrDefaultChild(DevicesNodeName);

            return maybeDevicesNode == null
                       ? Enumerable.Empty<UnixPhysicalAddress>()
                       : maybeDevicesNode.Elements(InterfaceNodeName)
                                         .Select(interfaceNode => interfaceNode.SingleOrDefaultChild(MacNodeName))
                                         .Where(macNode => macNode?.Attribute(AddressAttributeName) != null)
                                         .Select(macNodeWithAddress => UnixPhysicalAddress.Parse(macNodeWithAddress.AttributeValue(AddressAttributeName)));
        }

        /// <summary>
        /// Walks devices, then disk, then source and returns the file attribute, which is where
        /// CreateDiskNode stores the image path.
        /// </summary>
        public static UnixPath GetImageFilePath(string virtualMachineName, ScriptsExecutionSessionBase scriptsExecutionSession)
        {
            var virtualMachineInformation = scriptsExecutionSession.RunScript<GetVmInformationScript, XDocument>(virtualMachineName);
            var storageDeviceNode         = virtualMachineInformation.SingleChild(DevicesNodeName);
            var diskNode                  = storageDeviceNode.SingleChild("disk");
            var sourceNode                = diskNode.SingleChild("source");

            return new UnixPath(sourceNode.AttributeValue("file"));
        }

        /// <summary>
        /// The metadata element is the one Create builds through
        /// MetadataDomainDeclarationNode.Create(version). Here the same type's Create is applied to
        /// the element read back.
        /// </summary>
        public static Maybe<MetadataDomainDeclarationNode> GetMetadata(string virtualMachineName, ScriptsExecutionSessionBase scriptsExecutionSession)
        {
            return new Maybe<XElement>(scriptsExecutionSession.RunScript<GetVmInformationScript, XDocument>(virtualMachineName).SingleOrDefaultChild(MetadataNodeName))
                .Apply(MetadataDomainDeclarationNode.Create);
        }

        private static Maybe<string> GetMacAddress(XElement fromNetworkInterfaceNode)
        {
            return new Maybe<string>(fromNetworkInterfaceNode.SingleChild(MacNodeName).AttributeValueOrDefault(AddressAttributeName));
        }

        private static Maybe<LibvirtNetworkBase> CreateKvmNetwork(XElement fromNetworkInterfaceNode)
        {
            var networkInterfaceType = fromNetworkInterfaceNode.AttributeValue("type");
            switch (networkInterfaceType)
            {
                case "bridge":
                    var bridgeName = fromNetworkInterfaceNode.SingleChild("source").AttributeValue("bridge");
                    LibvirtNetworkBase linuxNetworkAdapter = new LibvirtNetworkAdapter(bridgeName, false);
                    return linuxNetworkAdapter;
                case "network":
                    var sharedNetworkName = fromNetworkInterfaceNode.SingleChild("source").AttributeValue("network");
                    LibvirtNetworkBase namedNetwork = new LibvirtNamedNetwork(sharedNetworkName);
                    return namedNetwork;
                default:
                    return new Maybe<LibvirtNetworkBase>();
            }
        }
    }
}
