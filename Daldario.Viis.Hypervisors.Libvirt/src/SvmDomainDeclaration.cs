/*
 * Builds the libvirt domain XML for the SVM from deployment settings and supplies the
 * interface-node builder that configuration sessions reuse. Create assembles a kvm domain root
 * with name, metadata, description, memory, vcpu, os, features, clock, lifecycle handlers and
 * devices, in that order. Most nodes have fixed content. Only the name, version, description,
 * memory size, image path, emulator path and network list come from the arguments.
 * RemoteVirtualMachineManager parses back the bridge and network interface shapes written here.
 */
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions.XDocumentParsing;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Libvirt.Network;
using System.Globalization;
using System.Xml.Linq;

namespace Daldario.Viis.Hypervisors.Libvirt
{
    public class SvmDomainDeclaration
    {
        public const string DevicesNodeName          = "devices";
        public const string NetworkInterfaceNodeName = "interface";
        /// <summary>
        /// File name of the declaration in the deployment session's directory.
        /// </summary>
        public const string XmlPath                  = "svm_domain.xml";

        /// <summary>
        /// Networks from SvmNetworks are cast to LibvirtNetworkBase, and Cast throws
        /// InvalidCastException for any other type. Because Cast is lazy, that happens when
        /// CreateDevicesNode's XElement constructor enumerates the interface sequence.
        /// </summary>
        public static XDocument Create(SvmGeneralSettings       svmGeneralSettings,
                                       NetworkListSettings      svmNetworkSettings,
                                       UnixPath                 svmImagePath,
                                       UnixPath                 virtualizationEmulatorPath)
        {
            var domainNode = CreateRootDomainNode();

            domainNode.Add(CreateGeneralDescriptionNodes(svmGeneralSettings.Name, svmGeneralSettings.Version, svmGeneralSettings.Description)
                          .Concat(CreateSystemResourcesNodes(svmGeneralSettings))
                          .Concat(CreateNodesWithConstantContent())
                          .Concat(new[]
                              {
                                  CreateDevicesNode(svmImagePath,
                                                    svmGeneralSettings.SvmNetworks.Cast<LibvirtNetworkBase>()
                                                                      .Select(kvmNetwork => new NetworkAdapter(kvmNetwork)),
                                                    virtualizationEmulatorPath)
                              }));

            return new XDocument(domainNode);
        }

        /// <summary>
        /// SvmDeclarationConfigurationSession calls this on every edit, on a description read back
        /// from libvirt rather than one built by Create.
        /// </summary>
        public static XElement GetDevicesNode(XDocument ofSvmDeclaration)
        {
            return ofSvmDeclaration.SingleChild(DevicesNodeName);
        }

        public static XElement CreateNetworkInterfaceNode(INetworkAdapter forNetworkAdapter)
        {
            var modelNode = new XElement("model");
            modelNode.SetAttributeValue("type", "virtio");

            var sourceNode = new XElement("source");

            var interfaceNode = new XElement(NetworkInterfaceNodeName, modelNode, sourceNode);
            var kvmNetwork    = (LibvirtNetworkBase)forNetworkAdapter.AttachedNetwork;

            switch (kvmNetwork.NetworkType)
            {
                case LibvirtNetworkType.NetworkAdapter:
                    interfaceNode.SetAttributeValue("type", "bridge");
                    sourceNode.SetAttributeValue("bridge", kvmNetwork.Name);
                    break;
                case LibvirtNetworkType.NamedNetwork:
                    interfaceNode.SetAttributeValue("type", "network");
                    sourceNode.SetAttributeValue("network", kvmNetwork.Name);
                    break;
                default:
                    throw new NotSupportedException($"Network type '{kvmNetwork.NetworkType}' is not supported");
            }

            // The mac element is added inside Apply on MacAddress, so whether it appears depends
            // on that Maybe holding an address.
            forNetworkAdapter.MacAddress.Apply(macAddress =>
                                               {
                                                   var macAddressNode = new XElement("mac");
                                                   macAddressNode.SetAttributeValue("address", macAddress);
                                                   interfaceNode.Add(macAddressNode);
                                               });

            return interfaceNode;
        }

        private static XElement CreateRootDomainNode()
        {
            var domainNode = new XElement("domain");
            domainNode.SetAttributeValue("type", "kvm");
            return domainNode;
        }

        private static IEnumerable<XElement> CreateGeneralDescriptionNodes(string svmName,
                                                                           Version svmVersion,
                                                                           string svmDescription)
        {
            // Metadata sits between name and description and carries the SVM version, which
            // GetMetadata reads back.
            return new[]
                {
                    CreateNameNode(svmName),
                    MetadataDomainDeclarationNode.Create(svmVersion).Node,
                    CreateDescriptionNode(svmDescription)
                };
        }

        private static IEnumerable<XElement> CreateSystemResourcesNodes(SvmGeneralSettings svmGeneralSettings)
        {
            return new[]
                {
                    CreateMemoryNode(svmGeneralSettings.RandomAccessMemorySize),
                    CreateVCpuNode()
                };
        }

        private static IEnumerable<XElement> CreateNodesWithConstantContent()
        {
            return new[] { CreateOsNode() }
                  .Concat(new[] { CreateFeaturesNode() })
                  .Concat(new[] { CreateClockNode() })
                  .Concat(CreateEventHadlerNodes());
        }

        /// <summary>
        /// Children come out as emulator, disk, the interfaces, then graphics. XElement flattens
        /// the interface sequence into separate child elements.
        /// </summary>
        private static XElement CreateDevicesNode(UnixPath svmImagePath, IEnumerable<INetworkAdapter> svmNetworkAdapters, UnixPath virtualizationEmulatorPath)
        {
            return new XElement(DevicesNodeName,
                                CreateEmulatorNode(virtualizationEmulatorPath),
                                CreateDiskNode(svmImagePath),
                                svmNetworkAdapters.Select(CreateNetworkInterfaceNode),
                                CreateGraphicsNode());
        }

        private static XElement CreateNameNode(string svmName)
        {
            return new XElement("name", svmName);
        }

        private static XElement CreateDescriptionNode(string svmDescription)
        {
            return new XElement("description", svmDescription);
        }

        /// <summary>
        /// Invariant culture writes the byte count as plain digits whatever the process culture,
        /// e.g. 4294967296 for 4 GiB.
        /// </summary>
        private static XElement CreateMemoryNode(long size)
        {
            var memoryNode = new XElement("memory");
            memoryNode.SetAttributeValue("unit", "byte");
            memoryNode.Value = size.ToString(CultureInfo.InvariantCulture);

            return memoryNode;
        }

        /// <summary>
        /// Fixed at two virtual CPUs with static placement; nothing passed to Create changes it.
        /// </summary>
        private static XElement CreateVCpuNode()
        {
            var vCpuNode = new XElement("vcpu");
            vCpuNode.SetAttributeValue("placement", "static");
            vCpuNode.Value = 2.ToString(CultureInfo.InvariantCulture);
            return vCpuNode;
        }

        /// <summary>
        /// Fixed as an x86_64 hardware-virtualised guest on the pc machine type that boots from the
        /// hard disk.
        /// </summary>
        private static XElement CreateOsNode()
        {
            var typeNode = new XElement("type");
            typeNode.SetAttributeValue("arch", "x86_64");
            typeNode.SetAttributeValue("machine", "pc");
            typeNode.Value = "hvm";

            var bootNode = new XElement("boot");
            bootNode.SetAttributeValue("dev", "hd");

            return new XElement("os", typeNode, bootNode);
        }

        private static XElement CreateFeaturesNode()
        {
            return new XElement("features", new XElement("acpi"), new XElement("apic"));
        }

        /// <summary>
        /// The guest clock follows the host's local time rather than UTC.
        /// </summary>
        private static XElement CreateClockNode()
        {
            var clock = new XElement("clock");
            clock.SetAttributeValue("offset", "localtime");

            return clock;
        }

        /// <summary>
        /// Power-off destroys the domain, while a reboot or a crash restarts it.
        /// </summary>
        private static IEnumerable<XElement> CreateEventHadlerNodes()
        {
            return new[]
                {
                    new XElement("on_poweroff", "destroy"),
                    new XElement("on_reboot", "restart"),
                    new XElement("on_crash", "restart")
                };
        }

        private static XElement CreateEmulatorNode(UnixPath emulatorPath)
        {
            return new XElement("emulator", emulatorPath.AsString);
        }

        private static XElement CreateDiskNode(UnixPath svmImagePath)
        {
            var sourceNode = new XElement("source");
            sourceNode.SetAttributeValue("file", svmImagePath.AsString);

            var driverNode = new XElement("driver");
            driverNode.SetAttributeValue("name", "qemu");
            driverNode.SetAttributeValue("type", "raw");
            driverNode.SetAttributeValue("cache", "writethrough");

            var targetNode = new XElement("target");
            targetNode.SetAttributeValue("dev", "vda");
            targetNode.SetAttributeValue("bus", "virtio");

            var diskNode = new XElement("disk", sourceNode, targetNode, driverNode);
            diskNode.SetAttributeValue("type", "file");

            return diskNode;
        }

        /// <summary>
        /// VNC listens only on the loopback address. Port -1 together with autoport yes lets
        /// libvirt pick the port when the domain starts.
        /// </summary>
        private static XElement CreateGraphicsNode()
        {
            var listenNode = new XElement("listen");
            listenNode.SetAttributeValue("type", "address");
            listenNode.SetAttributeValue("address", "127.0.0.1");

            var graphicsNode = new XElement("graphics", listenNode);
            graphicsNode.SetAttributeValue("type", "vnc");
            graphicsNode.SetAttributeValue("port", "-1");
            graphicsNode.SetAttributeValue("autoport", "yes");

            return graphicsNode;
        }
    }
}
