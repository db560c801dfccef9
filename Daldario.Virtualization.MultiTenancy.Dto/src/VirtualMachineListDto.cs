/*
 * Generic list of virtual machines under a vms root, each item a vm element in XML and an entry of
 * the vms array in JSON.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Daldario.Virtualization.MultiTenancy.Dto;

[XmlRoot("vms")]
public class VirtualMachineListDto<T>
{
    [JsonPropertyName("vms")]
    [XmlElement("vm")]
    public T[]? Items { get; set; }
}
