using Daldario.VIIS.Authorization.Models;

namespace Daldario.VIIS.Authorization.Services.Sessions.Filters
{
    public interface ISessionFilter
    {
        /// <summary>
        /// Returns true for sessions to include. It must accept null and should not take the
        /// session service lock.
        /// </summary>
        bool CheckCondition(Session session);
    }
}
