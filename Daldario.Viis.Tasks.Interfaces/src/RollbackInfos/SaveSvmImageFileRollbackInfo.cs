/*
 * Rollback info holding two file paths. Both are set through properties, since only a
 * parameterless constructor exists.
 */
using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Interfaces.RollbackInfos
{
	[XmlType("saveSvmImageFileRollbackInfo")]
	public class SaveSvmImageFileRollbackInfo
	{
		public SaveSvmImageFileRollbackInfo()
		{
		}

		[XmlElement("imageFilePath")]
		public string ImageFilePath { get; set; }
		
		[XmlElement("imageDeclarationFilePath")]
		public string ImageDeclarationFilePath { get; set; }
	}
}
