/*
 * Rollback info recorded either as a user id or as a VKsc id with a user name. The properties the
 * chosen constructor doesn't set remain null.
 */
using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Interfaces.RollbackInfos
{
	[XmlType("createVKscUserStageRollbackInfo")]
	public class CreateVKscUserStageRollbackInfo
	{
		public CreateVKscUserStageRollbackInfo()
		{
		}

	    public CreateVKscUserStageRollbackInfo(int userId)
	    {
		    UserId = userId;
	    }

	    public CreateVKscUserStageRollbackInfo(int vKscId, string userName)
	    {
		    VKscId = vKscId;
		    UserName = userName;
	    }

		/// <summary>
		/// Nullable, so the id-and-name form can leave this unset.
		/// </summary>
		[XmlElement("userId")]
        public int? UserId { get; set; }

        [XmlElement("vKscId")]
        public int? VKscId { get; set; }

        [XmlElement("userName")]
        public string UserName { get; set; }
    }
}
