/*
 * Keystone identity client that authenticates with domain, login and password to obtain an
 * unscoped session token. It installs that token as the auth header through the base class and
 * records when the token should be renewed. TestConnectionAndReconnectIfNeeded checks the current
 * token and re-authenticates with the stored credentials when the check fails as unauthorized or
 * the renew time has passed. Connect has to run first, because reconnecting reuses the credentials
 * it stores. Connection changes happen under the base class lock. The client also pages through
 * projects and reads the service version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OpenstackClient.Client.Interfaces;
using OpenstackClient.Dto;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;
using Daldario.VIIS.Logging;
using OpenstackClient.Client;
using OpenstackClient.Extensions;

namespace OpenstackClient.Client
{
    public sealed class KeystoneServiceClient : KeystoneServiceClientBase, IKeystoneServiceClient
    {
        /// <summary>
        /// Credentials from the last Connect, kept so that Reconnect_NoLock can authenticate again
        /// without the caller.
        /// </summary>
        private string Login { get; set; }
        private string Password { get; set; }
        private string Domain { get; set; }

        /// <summary>
        /// UTC time after which a successful connection test still triggers a reconnect. It starts
        /// at construction time, so a test before any Connect is already past it.
        /// </summary>
        private DateTime _sessionTokenRenewTime = DateTime.UtcNow;
        /// <summary>
        /// Subtracted from the computed validity time, so renewal happens two minutes before the
        /// token's lifespan runs out.
        /// </summary>
        private readonly TimeSpan _sessionTokenLifeTimeGap = TimeSpan.FromMinutes(2);

        public KeystoneServiceClient(Uri address, string apiVersion, string regionId,
            IEnumerable<ServiceType> servicesToConnect,
            IOpenstackSettingsProvider settingsProvider, IHttpExtensionsFactory httpExtensionsFactory,
            IComponentLogger parentLogger)
            : base(address, apiVersion, regionId, servicesToConnect, settingsProvider, httpExtensionsFactory,
                parentLogger.CreateChildLogger(typeof(KeystoneServiceClient)))
        {
            Logger.Trace($"Created '{this.Address}'.");
        }

        public ConnectionStatusInfo ConnectionStatus => base.ConnectionStatus;

        public string SessionCookie => base.SessionCookie;

        public async Task<ProjectDetails[]> GetProjectsAsync(IDictionary<string, string> parameters = null)
        {
            // Follows the next link of each page of auth/projects. It then merges every page's
            // projects into one DTO with Links cleared before converting to the model.
            var projectsPages = await InvokeAndProcessError(() => GetChunkedListItems<ProjectDetailsListDto>(
                    data => data.Links,
                    HttpClient.BaseAddress, "auth/projects", parameters))
                .ConfigureAwait(false);

            return new ProjectDetailsListDto
            {
                Projects = projectsPages.SelectMany(e => e.Projects).ToArray(),
                Links = null
            }.ToModel();
        }

        public async Task<string> GetVersionAsync()
        {
            // Returns null when the version document carries no version.
            return (await InvokeAndProcessError(() => GetVersionInfo())
                .ConfigureAwait(false))?.Id;
        }

        public void Connect(string login, string password, string domain)
        {
            Logger.Trace($"Connecting '{this.Address}'.");
            lock (Lock)
            {
                Connect_NoLock(login, password, domain);
            }

            Logger.Trace($"Connected '{this.Address}'.");
        }

        /// <summary>
        /// Returns true only when a reconnect was actually performed.
        /// </summary>
        public bool TestConnectionAndReconnectIfNeeded()
        {
            lock (Lock)
            {
                Logger.Trace($"TestConnection to {Address} processing.");
                try
                {
                    CheckConnectionNotDisposed_NoLock();
                    // Asks the service to check the current token. An unauthorized answer falls
                    // through to the reconnect below.
                    GetTokenAsync(SessionCookie, SessionCookie).GetAwaiter().GetResult();
                    SetConnectionState_NoLock(ConnectionState.Connected, ConnectionStateReason.None, string.Empty);

                    var now = DateTime.UtcNow;
                    // The token was accepted and the renew time is still ahead, so no reconnect is
                    // needed.
                    if (now < _sessionTokenRenewTime)
                    {
                        Logger.Trace($"Ping to {Address} processed.");
                        return false;
                    }

                    Logger.Trace($"TestConnection to {Address} processed. Run reconnect due to one will expire soon.");
                }
                catch (Exceptions.OpenstackUnauthorizedException e)
                {
                    Logger.Warn($"Ping to {Address} exception: {e}. Run reconnect due to unauthorized");
                }
                catch (Exception e)
                {
                    // Any other failure, such as an unreachable service, is logged and leaves the
                    // session as it is.
                    Logger.Warn($"Ping to {Address} exception: {e}. No reconnect needed.");
                    return false;
                }

                // Reached either after a successful check past the renew time or after an
                // unauthorized failure.
                Reconnect_NoLock();
                return true;
            }
        }

        private void Connect_NoLock(string login, string password, string domain)
        {
            CheckConnectionNotDisposed_NoLock();

            Domain = domain;
            Login = login;
            Password = password;

            // Captured before the request, so the validity window starts no later than the token's
            // issue and renewal errs early.
            var now = DateTime.UtcNow;
            var newSessionToken = ConnectAsUnscopedAsync(domain, login, password).GetAwaiter().GetResult();
            // If the renew time cannot be computed or applying the token fails, the new token is
            // deleted on the server. The exception is not rethrown, and the previous SessionToken
            // and renew time stay in place.
            try
            {
                var sessionTokenValidityTime = CalculateSessionTokenValidityTime(newSessionToken, now);

                SessionToken = newSessionToken;
                _sessionTokenRenewTime = sessionTokenValidityTime;

                UpdateSessionCookie_NoLock(SessionToken.AuthToken);
                SetConnectionState_NoLock(ConnectionState.Connected, ConnectionStateReason.None, string.Empty);
            }
            catch
            {
                DeleteTokenAsync_NoLock(newSessionToken.AuthToken).GetAwaiter().GetResult();
            }
        }

        private void Reconnect_NoLock()
        {
            Logger.Trace($"Reconnecting '{this.Address}'.");
            Connect_NoLock(Login, Password, Domain);
            Logger.Trace($"Reconnected '{this.Address}'.");
        }

        private DateTime CalculateSessionTokenValidityTime(SessionToken sessionToken, DateTime now)
        {
            // Example: issued 10:00, expires 11:00, local now 12:00 gives a lifespan of 1h, so
            // renew at 13:00 minus 2 min, which is 12:58. Without both timestamps, or with expiry
            // before issue, the result is MaxValue minus 2 min and time never forces a renewal.
            var sessionTokenValidityTime = DateTime.MaxValue;
            if (sessionToken.ExpiredAt.HasValue && sessionToken.IssuedAt.HasValue &&
                sessionToken.ExpiredAt.Value >= sessionToken.IssuedAt.Value)
            {
                // Only the lifespan is used, added to the local clock, so a clock offset between
                // client and server does not shift the renew time.
                var sessionTokenLifespan = sessionToken.ExpiredAt.Value - sessionToken.IssuedAt.Value;
                sessionTokenValidityTime = now + sessionTokenLifespan;
            }

            sessionTokenValidityTime -= _sessionTokenLifeTimeGap;
            Logger.Info($"Will update token at {sessionTokenValidityTime}. Now {now}");
            return sessionTokenValidityTime;
        }

        private Task<SessionToken> ConnectAsUnscopedAsync(string domain, string login, string password)
        {
            // Password authentication body naming the user within a domain, with no project scope,
            // which yields an unscoped token.
            var connectData = new AuthDto
            {
                AuthDetails = new AuthDetailsDto
                {
                    Identity = new AuthIdentityDto
                    {
                        Methods = new[] { "password" },
                        Password = new AuthIdentityPasswordDto
                        {
                            User = new UserDto
                            {
                                Name = login,
                                Domain = new DomainScopedInfoDto { Name = domain, },
                                Password = password,
                            }
                        },
                    },
                }
            };

            return CreateConnectionTokenAsync(connectData);
        }

        private async Task<ServiceVersion> GetVersionInfo()
        {
            // Requests the root relative to the default client's base address.
            var versionInfoDto = await GetAsync<KeystoneServiceVersionsDto>(this.HttpClient, "/")
                .ConfigureAwait(false);

            return versionInfoDto.Version?.ToModel();
        }
    }
}
