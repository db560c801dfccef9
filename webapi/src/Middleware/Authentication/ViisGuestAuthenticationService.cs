using Daldario.VIIS.Authorization;
using Daldario.VIIS.Logging;
using Persistence.NHibernateDatabase.Scheme.Models.Users;

namespace webapi.Middleware.Authentication;

/// <summary>
/// Authenticates a caller that presents no credentials as the anonymous guest, who holds the Guest role only.
/// </summary>
public sealed class ViisGuestAuthenticationService : ViisAuthenticationServiceBase, IViisGuestAuthenticationService
{
  public ViisGuestAuthenticationService(IComponentLogger parentLogger)
    : base(parentLogger.CreateChildLogger(typeof(ViisGuestAuthenticationService)))
  {
  }

  protected override string[] ChallengeMethods
  {
    get { return null; }
  }

  /// <summary>
  /// A caller that sent an Authorization header is not anonymous.
  /// </summary>
  protected override bool CheckCondition()
  {
    return string.IsNullOrWhiteSpace(AuthScheme);
  }

  protected override User Authenticate()
  {
    return new User { Name = DefaultUserNames.Guest, Roles = RoleNames.GuestRole, IsAnonymous = true };
  }
}
