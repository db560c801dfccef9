/*
 * Rollback info with two constructors: one takes a tenant name plus a tenant group id, the other
 * takes a VKsc index alone. The properties the chosen constructor skips stay null, and all three
 * map to XML elements.
 */
using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Interfaces.RollbackInfos
{
    [XmlType("createVKscStageRollbackInfo")]
    public class CreateVKscStageRollbackInfo
    {
        public CreateVKscStageRollbackInfo()
        {
        }

	    public CreateVKscStageRollbackInfo(string tenantName, int tenantGroupId)
	    {
		    TenantName = tenantName;
		    TenantGroupId = tenantGroupId;
	    }

	    public CreateVKscStageRollbackInfo(int vKscIndex)
	    {
		    VKscIndex = vKscIndex;
	    }

        [XmlElement("tenantName")]
        public string TenantName { get; set; }

        [XmlElement("tenantGroupId")]
        public int? TenantGroupId { get; set; }

        /// <summary>
        /// Nullable, so an instance built from a name and group can leave the index unset.
        /// </summary>
        [XmlElement("vKscIndex")]
        public int? VKscIndex { get; set; }
    }
}
