/*
 * Holds a virtual machine's names, ids and tags. The facade finds a machine by its BiosUuid and
 * then acts on its ExternalId.
 */
namespace Daldario.Viis.Infrastructures.NsxT.Model;

public class VirtualMachine
{
    public string DisplayName { get; set; }

    public string ExternalId { get; set; }

    public string LocalIdOnHost { get; set; }
    
    public List<Tag> Tags { get; set; }
    
    public string LocationId { get; set; }
    
    public string InstanceUuid { get; set; }
    
    public string BiosUuid { get; set; }
}
