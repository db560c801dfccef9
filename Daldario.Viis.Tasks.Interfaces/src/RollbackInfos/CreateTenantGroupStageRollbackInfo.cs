/*
 * Rollback info for a tenant group stage, filled in one of two ways: by the group id alone, or by
 * the multi-tenancy group id plus a tenant name. Fields the chosen constructor doesn't set stay
 * null.
 */
using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Interfaces.RollbackInfos
{
	[XmlType("createTenantGroupStageRollbackInfo")]
	public class CreateTenantGroupStageRollbackInfo
	{
		public CreateTenantGroupStageRollbackInfo()
		{
		}

		public CreateTenantGroupStageRollbackInfo(
			int tenantGroupId)
		{
			TenantGroupId = tenantGroupId;
		}

		/// <summary>
		/// Records the parent group and name only, leaving TenantGroupId null.
		/// </summary>
		public CreateTenantGroupStageRollbackInfo(
			int multiTenancyGroupId,
			string tenantName)
		{
			MultiTenancyGroupId = multiTenancyGroupId;
			TenantName = tenantName;
		}

		[XmlElement("tenantGroupId")]
		public int? TenantGroupId { get; set; }

		[XmlElement("multiTenancyGroupId")]
		public int? MultiTenancyGroupId { get; set; }

		[XmlElement("tenantName")]
		public string TenantName { get; set; }
	}
}
