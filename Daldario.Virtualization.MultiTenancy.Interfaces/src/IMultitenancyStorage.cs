/*
 * Holds a settable KscGroupId naming the group used for multitenancy.
 */
using Daldario.Ksc.Management.Model.KscGroups;

namespace Daldario.Virtualization.MultiTenancy.Interfaces
{
    public interface IMultitenancyStorage
    {
        KscGroupId MultitenancyGroupId { get; set; }
    }
}
