/*
 * Rollback info of a staged task: its stage infos as recorded by StagedTaskExecutionToken,
 * serialized to XML.
 */
using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Interfaces
{
	public class StagedTaskRollbackInfo
	{
		
		[XmlArray("stageInfos")]
		[XmlArrayItem("stageInfo")]
		public StageRollbackInfo[] StageInfos { get; set; }
	}
}
