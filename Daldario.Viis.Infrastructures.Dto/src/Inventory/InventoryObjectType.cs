/*
 * Kinds of inventory objects, from datacenters, folders and clusters to OpenStack projects,
 * domains and VMs.
 */
namespace Daldario.Viis.Infrastructures.Dto.Inventory
{
    public enum InventoryObjectType
    {
        DataCenter,
        Folder,
        Cluster,
        Host,
        OpenstackProject,
        OpenstackDomain,
        SVM,
        VM
    }
}
