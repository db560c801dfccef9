/*
 * Rollback info carrying a single image id as a string, serialized as the imageId element.
 */
using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Interfaces.RollbackInfos
{
	[XmlType("saveSvmImageToDatabaseRollbackInfo")]
	public class SaveSvmImageToDatabaseRollbackInfo
	{
		public SaveSvmImageToDatabaseRollbackInfo()
		{
		}

		[XmlElement("imageId")]
		public string ImageId { get; set; }
	}
}
