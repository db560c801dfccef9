/*
 * Resolves the user behind a Bearer access token by checking the token against a server-side
 * session. For each request, the base class first loads the Authorization header into AuthScheme
 * and AuthParameters, then calls CheckCondition and Authenticate. Each failed check logs and
 * returns null, which the base reports as a failed authentication.
 */
using Daldario.VIIS.Authorization.Services.Interfaces;
using Daldario.VIIS.Authorization.Jwt.Services.Interfaces;
using Daldario.VIIS.Logging;
using Users.Interfaces;
using Persistence.NHibernateDatabase.Scheme.Models.Users;
using Microsoft.IdentityModel.Tokens;
using HttpUtilities;
using Common;
using System;
using Common.ErrorHandling;
using Daldario.VIIS.Authorization;

namespace webapi.Middleware.Authentication.JWT.AccessToken
{
  public sealed class ViisJwtAccessTokenAuthenticationService: ViisAuthenticationServiceBase, IViisJwtAuthenticationService
  {
    private readonly IUsersDataProvider _usersProvider;
    private readonly ISessionService _sessionService;
    private readonly ITokenService _tokenService;

    public ViisJwtAccessTokenAuthenticationService(
      IUsersDataProvider usersProvider,
      ISessionService sessionService,
      ITokenService tokenService,
      IComponentLogger parentLogger)
      : base(parentLogger.CreateChildLogger(typeof(ViisJwtAccessTokenAuthenticationService)))
    {
      Invariant.IsNotNull(usersProvider);
      Invariant.IsNotNull(sessionService);
      Invariant.IsNotNull(tokenService);
      _usersProvider = usersProvider;
      _sessionService = sessionService;
      _tokenService = tokenService;
    }

    private bool _isJwtBearerScheme
    {
      get { return AuthScheme == "Bearer"; }
    }

    /// <summary>
    /// Не выполняем аутентификацию, если схема не Bearer.
    /// </summary>
    protected override bool CheckCondition()
    {
      return _isJwtBearerScheme;
    }

    /// <summary>
    /// Adds Bearer to the challenge list the base keeps in the request items.
    /// </summary>
    protected override string[] ChallengeMethods
    {
      get { return new string[] { "Bearer" }; }
    }

    protected override User Authenticate()
    {
      Logger.Debug("Entering access token authentication");
      
      //Get token from headers
      var accessToken = AuthParameters;
      // AuthParameters is the part of the Authorization header after the scheme word, for example
      // the token in "Bearer abc".
      if (String.IsNullOrWhiteSpace(accessToken))
      {
        Logger.Warn("Access token is missing");
        return null;
      }

      //Check if token is readable and signed by right key
      var accessTokenCheck = _tokenService.ReadAccessToken(accessToken).GetAwaiter().GetResult();
      if (!accessTokenCheck.IsValid)
      {
        Logger.Warn(accessTokenCheck.Exception, "Access token is not valid");
        return null;
      }

      //Get session id from token claims
      accessTokenCheck.Claims.TryGetValue("SessionId", out object claim);
      var sessionId = claim as string;
      if (String.IsNullOrWhiteSpace(sessionId))
      {
        Logger.Warn("Access token does not contain session id");
        return null;
      }
      
      var session = _sessionService.GetSession(sessionId);
      if (session == null)
      {
        Logger.Warn("Session with specified id from access token was not found");
        return null;
      }

      //Allow authorization only from the ip of the session
      var sessionInfo = session.GetInfo();
      // The session IP must equal the client IP exactly. A token used from another address is
      // refused even when it is otherwise valid.
      if (HttpContext.PropertyGetClientIp() != sessionInfo.Ip)
      {
        Logger.Warn("Trying to authenticate from ip that differs from session");
        return null;
      }
      
      //Checking access token with name of user
      accessTokenCheck.Claims.TryGetValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", out object usernameByClaimObject);
      var usernameByClaimFromAccessToken = usernameByClaimObject as string;
      // The name claim must equal the session's user name. This branch returns null without
      // logging.
      if (usernameByClaimFromAccessToken != sessionInfo.Username)
      {
        return null;
      }

      //Checking if this access token was actually issued for this session
      var accessTokenHash = session.GetParameter<string>("AccessTokenHash");
      if (string.IsNullOrWhiteSpace(accessTokenHash))
      {
        Logger.Debug("Specified session does not contain information about tokens");
        return null;
      }

      // The session keeps only a hash of the issued token. Hashing the presented token and
      // comparing means a different token is refused, even if it is validly signed and names the
      // same session.
      var sha256Hash = Utils.GetSha256Hash(accessToken);
      if (sha256Hash != accessTokenHash)
      {
        Logger.Warn("Current access token is not owned by specified session");
        return null;
      }

      //Fetching user
      var userByName = _usersProvider.GetUser(usernameByClaimFromAccessToken);
      if (userByName != null)
      {
        // The hash is recorded for later code in the request. Add, unlike the indexer, throws if
        // the key is already present.
        HttpContext.Items.Add("AccessTokenHash", sha256Hash);
        Logger.Debug("User successfully authenticated");
      }

      return userByName;
    }
  }
}
