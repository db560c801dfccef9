/*
 * Rollback info naming a multi-tenancy group id, serialized to XML inside a StageRollbackInfo.
 */
using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Interfaces.RollbackInfos
{
	[XmlType("createMultiTenancyGroupStageRollbackInfo")]
	public class CreateMultiTenancyGroupStageRollbackInfo
	{
		public CreateMultiTenancyGroupStageRollbackInfo()
		{
		}

		public CreateMultiTenancyGroupStageRollbackInfo(int multiTenancyGroupId)
		{
			MultiTenancyGroupId = multiTenancyGroupId;
		}

		/// <summary>
		/// Nullable, so an instance made through the parameterless constructor can carry no id.
		/// </summary>
		[XmlElement("multiTenancyGroupId")]
		public int? MultiTenancyGroupId { get; set; }
	}
}
