using Daldario.VIIS.Authorization;
using Daldario.VIIS.Logging;
using Persistence.NHibernateDatabase.Scheme.Models.Users;
using Users.Core;

namespace webapi.Middleware.Authentication;

/// <summary>
/// Authenticates by the session that <see cref="ViisAuthenticationServiceBase.SetCookie"/> opened: its id comes
/// in the SESSION_ID cookie (or header of the same name) and names the cached session.
/// </summary>
public sealed class ViisSessionTokenAuthenticationService : ViisAuthenticationServiceBase, IViisSessionTokenAuthenticationService
{
  public ViisSessionTokenAuthenticationService(IComponentLogger parentLogger)
    : base(parentLogger.CreateChildLogger(typeof(ViisSessionTokenAuthenticationService)))
  {
  }

  protected override string[] ChallengeMethods
  {
    get { return null; }
  }

  protected override User Authenticate()
  {
    var request = HttpContext.Request;
    var sessionId = request.Cookies[AuthHeaders.SessionTokenAuthenticationKey] ??
                    request.Headers[AuthHeaders.SessionTokenAuthenticationKey].ToString();
    if (string.IsNullOrWhiteSpace(sessionId))
    {
      return null;
    }

    if (_cache.Get("session_" + sessionId) is not UserSession session)
    {
      Logger.Debug(LogPrefix + ": Session " + sessionId + " was not found");
      return null;
    }

    Logger.Debug(LogPrefix + ": User " + session.Principal.Name + " has been authenticated by session");
    return session.Principal;
  }
}
