/*
 * Resolves a user from a refresh token sent in a RefreshToken header, for requests that carry no
 * Authorization scheme. The token must be valid, name an existing session, come from that
 * session's IP and hash to the value stored in the session. The user is then taken from the
 * session's user name, and on success the session id is put in the request items for later code.
 */
using Daldario.VIIS.Authorization.Services.Interfaces;
using Daldario.VIIS.Authorization.Jwt.Services.Interfaces;
using System;
using System.Linq;
using Daldario.VIIS.Logging;
using Microsoft.IdentityModel.Tokens;
using Users.Interfaces;
using Persistence.NHibernateDatabase.Scheme.Models.Users;
using HttpUtilities;
using Common;

namespace webapi.Middleware.Authentication.JWT.RefreshToken
{
  public sealed class ViisJwtRefreshTokenAuthenticationService: ViisAuthenticationServiceBase, IViisJwtAuthenticationService
  {
    private readonly ISessionService _sessionService;
    private readonly ITokenService _tokenService;
    private readonly IUsersDataProvider _usersProvider;
    
    protected override string[] ChallengeMethods
    {
      // Null contributes nothing to the challenge list, because the base skips null or empty
      // method arrays.
      get { return null; }
    }

    public ViisJwtRefreshTokenAuthenticationService(
      ISessionService sessionService,
      ITokenService tokenService,
      IUsersDataProvider usersProvider,
      IComponentLogger parentLogger)
      : base(parentLogger.CreateChildLogger(typeof(ViisJwtRefreshTokenAuthenticationService)))
    {
      _sessionService = sessionService;
      _tokenService = tokenService;
      _usersProvider = usersProvider;
    }
  
    protected override bool CheckCondition()
    {
      // AuthScheme is null both when the Authorization header is absent and when it fails to
      // parse, so either case lets this service run.
      return string.IsNullOrWhiteSpace(AuthScheme); //Accept requests without any authentication headers
    }
    
    protected override User Authenticate()
    {
      Logger.Debug("Entering refresh token authentication");
      
      //Get token from headers
      var refreshToken = HttpContext.Request.Headers["RefreshToken"].FirstOrDefault();
      if (string.IsNullOrWhiteSpace(refreshToken))
      {
        Logger.Warn("Refresh token is missing");
        return null;
      }

      //Check if token is readable and signed by right key
      var refreshTokenCheck = _tokenService.ReadRefreshToken(refreshToken).GetAwaiter().GetResult();
      if (!refreshTokenCheck.IsValid)
      {
        Logger.Warn(refreshTokenCheck.Exception, "Refresh token is not valid");
        return null;
      }

      //Get session id from token claims
      refreshTokenCheck.Claims.TryGetValue("SessionId", out object claim);
      var sessionId = claim as string;
      if (string.IsNullOrWhiteSpace(sessionId))
      {
        Logger.Warn("Refresh token does not contain session id");
        return null;
      }
      
      var session = _sessionService.GetSession(sessionId);
      if (session == null)
      {
        Logger.Warn("Session with specified id from refresh token was not found");
        return null;
      }

      //Allow authorization only from the ip of the session
      var sessionInfo = session.GetInfo();
      if (HttpContext.PropertyGetClientIp() != sessionInfo.Ip)
      {
        Logger.Warn("Trying to authenticate from ip that differs from session");
        return null;
      }
      
      //Checking if this refresh token was actually issued for this session
      var refreshTokenHashFromSession = session.GetParameter<string>("RefreshTokenHash");
      if (string.IsNullOrWhiteSpace(refreshTokenHashFromSession))
      {
        Logger.Debug("Specified session does not contain information about tokens");
        return null;
      }
      // The hash of the presented token must equal the session's stored hash, so only the refresh
      // token recorded for this session passes.
      if (Utils.GetSha256Hash(refreshToken) != refreshTokenHashFromSession)
      {
        Logger.Warn("Current refresh token is not owned by specified session");
        return null;
      }

      //Fetching user
      var userByName = _usersProvider.GetUser(sessionInfo.Username);
      if (userByName != null)
      {
        // Indexer assignment overwrites any earlier SessionId item instead of throwing.
        HttpContext.Items["SessionId"] = session.Id;
        Logger.Debug("User successfully authenticated");
      }

      return userByName;
    }
  }
}
