using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Persistence.NHibernateDatabase.Scheme.Models.Users;

namespace webapi.Middleware.Authentication;

/// <summary>
/// Authenticates the caller of one request by one scheme.
/// </summary>
public interface IViisAuthenticationService
{
  /// <summary>
  /// Authenticates the caller of <paramref name="httpContext"/>.
  /// </summary>
  /// <returns><c>true</c> and the user when the caller is authenticated; otherwise <c>false</c>.</returns>
  bool Authenticate(HttpContext httpContext, out User modelUser);

  /// <summary>
  /// Creates the ticket of <paramref name="modelUser"/> for the scheme <paramref name="authenticationType"/>.
  /// </summary>
  AuthenticationTicket CreateAuthenticationTicket(User modelUser, string authenticationType);

  /// <summary>
  /// Opens a session for the user of <paramref name="ticket"/> and sets its cookie.
  /// </summary>
  void SetCookie(AuthenticationTicket ticket);
}
