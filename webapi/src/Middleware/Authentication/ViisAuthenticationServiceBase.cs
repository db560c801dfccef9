using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.Caching;
using Common.ErrorHandling;
using HttpUtilities;
using Daldario.VIIS.Authorization;
using Daldario.VIIS.Logging;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Persistence.NHibernateDatabase.Scheme.Models.Users;
using Users.Core;

namespace webapi.Middleware.Authentication;

/// <inheritdoc />
public abstract class ViisAuthenticationServiceBase : IViisAuthenticationService
{
  /// <summary>
  /// MemoryCache.Default is process-wide, so sessions are shared by every instance and subclass.
  /// </summary>
  protected static readonly ObjectCache _cache = MemoryCache.Default;
  private readonly IComponentLogger _logger;
  /// <summary>
  /// Per-request state lives in fields that each Authenticate call overwrites, so one instance must
  /// not serve overlapping requests.
  /// </summary>
  private HttpContext _httpContext;
  private string _requestId;
  private string _logPrefix;
  private AuthenticationHeaderValue _authHeader;

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="logger">Logger</param>
  public ViisAuthenticationServiceBase(IComponentLogger logger)
  {
    Invariant.IsNotNull(logger);
    _logger = logger;
  }

  /// <inheritdoc />
  public bool Authenticate(HttpContext httpContext, out User modelUser)
  {
    // Initialization must come first: CheckCondition and Authenticate read the context, parsed
    // header and challenge list it sets.
    InitProcessing(httpContext);
    modelUser = CheckCondition() ? Authenticate() : null;
    return modelUser != null;
  }

  /// <inheritdoc />
  public AuthenticationTicket CreateAuthenticationTicket(User modelUser, string authenticationType)
  {
    return modelUser.CreateAuthenticationTicket(authenticationType);
  }

  /// <inheritdoc />
  public void SetCookie(AuthenticationTicket ticket)
  {
    var user = ticket.Principal?.Identity as System.Security.Claims.ClaimsIdentity;
    // The ticket must carry the User as the identity's BootstrapContext; otherwise this throws.
    var userModel = user?.BootstrapContext as User;
    if (userModel == null)
    {
      throw new Exception("SetCookie: can't get User from AuthenticationTicket");
    }

    var isForceNotAuthenticate = HttpContext.PropertyGetIgnoreSessionCookie();
    // No session is created for the internal anonymous user or when the request asks to ignore the
    // session cookie.
    if (!InternalAnonymousUserUtils.IsInternalAnonymousUser(ticket.Principal) && !isForceNotAuthenticate)
    {
      CreateAndSetSessionCookie(userModel);
    }
  }

  /// <summary>
  /// Authentication processing.
  /// </summary>
  /// <returns>
  /// The user; or <c>null</c> if single authentication attempt fails.
  /// </returns>
  /// <remarks>
  /// This method is a wrapper over internal logic that should be implemented by child classes.
  /// </remarks>
  protected abstract User Authenticate();

  /// <summary>
  /// Http context in which authentication is invoked.
  /// </summary>
  protected HttpContext HttpContext
  {
    get { return _httpContext; }
  }

  /// <summary>
  /// Authentication scheme.
  /// </summary>
  protected string AuthScheme
  {
    get { return _authHeader?.Scheme; }
  }

  /// <summary>
  /// Authentication parameters.
  /// </summary>
  protected string AuthParameters
  {
    get { return _authHeader?.Parameter; }
  }

  /// <summary>
  /// Log prefix.
  /// </summary>
  protected string LogPrefix
  {
    get { return _logPrefix; }
  }

  /// <summary>
  /// Logger.
  /// </summary>
  protected IComponentLogger Logger
  {
    get { return _logger; }
  }

  /// <summary>
  /// Methods to use in WWW-Authenticate header for challenge.
  /// </summary>
  protected abstract string[] ChallengeMethods { get; }

  /// <summary>
  /// Checks whether authentication should be performed ot not.
  /// </summary>
  /// <returns>
  /// <c>true</c> if authentication should be performed; otherwise <c>false</c>.
  /// </returns>
  protected virtual bool CheckCondition()
  {
    return true;
  }

  private void SetupChallengeMethods(params string[] challengeMethods)
  {
    if (challengeMethods is not { Length: > 0 })
    {
      return;
    }

    // Merges with methods added by other services in the same request. Union drops repeats, so
    // {"Basic"} then {"Bearer","Basic"} gives {"Basic","Bearer"}.
    var methods = (HttpContext.Items.ContainsKey(ChallengeKey) ?
                    (string[])HttpContext.Items[ChallengeKey] :
                    new string[0])
                  .Union(challengeMethods)
                  .ToArray();
    HttpContext.Items[ChallengeKey] = methods;
  }

  private void InitProcessing(HttpContext httpContext)
  {
    InitContext(httpContext);
    InitRequestIdData();
    InitAuthorizationData();
    SetupChallengeMethods(ChallengeMethods);
  }

  private void InitContext(HttpContext httpContext)
  {
    _httpContext = httpContext;
  }

  private void InitRequestIdData()
  {
    _requestId = HttpContext.PropertyGetRequestId();
    _logPrefix = "Request " + _requestId;
  }

  private void InitAuthorizationData()
  {
    var authHeader = HttpContext.Request.Headers;
    // A missing or unparsable header leaves _authHeader null, so AuthScheme and AuthParameters are
    // null.
    if (!authHeader.ContainsKey("Authorization") ||
        !AuthenticationHeaderValue.TryParse(authHeader["Authorization"], out _authHeader))
    {
      _authHeader = null;
    }
  }

  private void CreateAndSetSessionCookie(User user)
  {
    var sessionId = Guid.NewGuid().ToString();
    // The cache entry and cookie share one absolute expiry 30 minutes after creation, and use does
    // not extend it.
    var expirationTime = new DateTimeOffset(DateTime.UtcNow.AddMinutes(30));
    _logger.Debug(LogPrefix + ": Creating session");
    var userSession = new UserSession
    {
      Principal = user,
      CreationDate = DateTime.UtcNow,
    };
    // NotRemovable keeps the session from eviction under memory pressure, so only the expiry
    // removes it.
    _cache.Set("session_" + sessionId, userSession, new CacheItemPolicy {Priority = CacheItemPriority.NotRemovable, AbsoluteExpiration = expirationTime});
    // NOTE: cookie should be readable by JS code (WTS)
    //			HttpOnly==false will let JavaScript use the cookie
    //			too (but there might be security repercussions).
    HttpContext.Response.Cookies.Append("SESSION_ID", sessionId, new CookieOptions
    {
      Expires = expirationTime,
      Domain = HttpContext.Request.Host.Host,
      Path = "/",
      Secure = HttpContext.Request.IsHttps,
    });
  }

  private const string ChallengeKey = "Challenge";
}
