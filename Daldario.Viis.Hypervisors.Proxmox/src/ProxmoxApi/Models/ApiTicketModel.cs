using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models
{
    /// <summary>
    ///     Model for api ticket: token and ticket together with other useful information.
    ///     For more details see https://pve.proxmox.com/wiki/Proxmox_VE_API.
    /// </summary>
    public class ApiTicketModel
    {
        /// <summary>
        ///     This account's token; account is derived from current credential.
        /// </summary>
        /// <remarks>
        ///     Only needed in root usage to perform write requests on current account.
        /// </remarks>
        [JsonPropertyName("CSRFPreventionToken")]
        public string Token { get; set; }

        /// <summary>
        ///     Ticket.
        /// </summary>
        /// <remarks>
        ///     Only needed in root usage to perform all requests on current account.
        /// </remarks>
        [JsonPropertyName("ticket")]
        public string Ticket { get; set; }

        /// <summary>
        ///     Username that was used to authenticate and got this ticket; can be used to swicth active user to this ticket user.
        ///     For example, the user may have signed in using Proxmox Web-interface and later switch to our user using this
        ///     username and ticket.
        /// </summary>
        [JsonPropertyName("username")]
        public string UserName { get; set; }
    }
}
