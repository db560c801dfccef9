/*
 * Pairs a rollback stage name with that stage's rollback info, serialized to XML.
 */
using Daldario.Viis.Tasks.Interfaces.RollbackInfos;
using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Interfaces
{
	public class StageRollbackInfo
	{
	    [XmlElement("stageName")]
	    public string RollbackStageName { get; set; }

		/// <summary>
		/// Declared as object[] with one XmlArrayItem per allowed type, so XmlSerializer can write
		/// and read back the concrete type. StagedTaskExecutionToken.ReportStage stores exactly one
		/// element.
		/// </summary>
		[XmlArray("rollbackInfo")]
		[XmlArrayItem(typeof(CreateDbEntriesStageRollbackInfo))]
		[XmlArrayItem(typeof(CreateTenantGroupStageRollbackInfo))]
		[XmlArrayItem(typeof(CreateMultiTenancyGroupStageRollbackInfo))]
		[XmlArrayItem(typeof(CreateVKscUserStageRollbackInfo))]
		[XmlArrayItem(typeof(CreateVKscStageRollbackInfo))]
		public object[] RollbackInfo { get; set; }
	}
}
