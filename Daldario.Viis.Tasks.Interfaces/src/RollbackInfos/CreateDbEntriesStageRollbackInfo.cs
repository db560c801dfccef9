/*
 * Holds a tenant id as XML-serializable rollback info for one stage; it is one of the types
 * StageRollbackInfo accepts in its array.
 */
using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Interfaces.RollbackInfos
{
	[XmlType("createDbEntriesStageRollbackInfo")]
	public class CreateDbEntriesStageRollbackInfo
	{
		public CreateDbEntriesStageRollbackInfo()
		{
		}

		public CreateDbEntriesStageRollbackInfo(string tenantId)
		{
			TenantId = tenantId;
		}

		[XmlElement("tenantId")]
		public string TenantId { get; set; }
	}
}
