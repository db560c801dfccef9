/*
 * Authenticates HTTP calls to a FusionCompute endpoint from inside the handler pipeline by
 * stamping each outgoing request with a cached session token. When a call fails, its body is
 * parsed as an ErrorInfoDto. A not-logged-in code triggers AuthorizeAsync, which posts login
 * headers to the session resource and stores the returned token, and then a copy of the request is
 * sent once more. Any other error is raised as FcException. The token field is the only mutable
 * state and is shared by every request passing through this instance.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Daldario.Viis.Hypervisors.Core.AccountNameParsers;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.FusionCompute.Models;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute
{
    public class FcAuthenticationMessageHandler : DelegatingHandler
    {
        private const string AuthUserHeader = "X-Auth-User";
        private const string AuthKeyHeader = "X-Auth-Key";
        private const string AuthUserTypeHeader = "X-Auth-UserType";
        private const string AuthTokenHeader = "X-Auth-Token";
        private const string EncryptAlgorithmHeader = "X-ENCRIPT-ALGORITHM";
        private readonly ISerializer _serializer;
        private readonly IComponentLogger _logger;
        private readonly CredentialSettings _credentials;
        private readonly Func<HttpClient> _getHttpClientFunc;

        /// <summary>
        /// Null until the first successful AuthorizeAsync; each later login replaces it, and every
        /// send reads it.
        /// </summary>
        private string? _authToken;

        public FcAuthenticationMessageHandler(
            CredentialSettings credentials,
            Func<HttpClient> getHttpClientFunc,
            ISerializer serializer,
            IComponentLogger parentComponentLogger,
            HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
            _credentials = credentials;
            _getHttpClientFunc = getHttpClientFunc;
            _logger = parentComponentLogger.CreateChildLogger(typeof(FcAuthenticationMessageHandler));
            _serializer = serializer;
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // The pipeline entry always allows one re-login. The private overload then calls
            // itself with false, so a request is retried at most once and a second not-logged-in
            // reply becomes an FcException.
            return await SendAsync(request, cancellationToken, true).ConfigureAwait(false);
        }

        private async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken,
            bool authorizeIfNeeded)
        {
            // Add auth token to the request if it exists or will be available.
            if (_authToken != null)
            {
                // Removing first keeps a single value, so a request that already carries an older
                // token is sent with only the current one.
                request.Headers.Remove(AuthTokenHeader);
                request.Headers.Add(AuthTokenHeader, _authToken);
            }

            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return response;
            }

            ErrorInfoDto errorInfoDto;
            // The failed response is disposed here because no failure path returns it to the
            // caller.
            using (response)
            {
                errorInfoDto = await ReadAsErrorInfoAsync(response, cancellationToken).ConfigureAwait(false);
            }

            // Handle expired token
            if ((string.Compare(errorInfoDto.ErrorCode, KnownErrorCodes.NotLoggedIn, System.StringComparison.Ordinal) == 0)
                && authorizeIfNeeded)
            {
                await AuthorizeAsync(cancellationToken).ConfigureAwait(false);

                // The original message has already been sent once, so a copy is sent instead; the
                // copy is disposed when this method returns.
                using var requestClone = await request.CloneAsync().ConfigureAwait(false);
                return await SendAsync(requestClone, cancellationToken, false).ConfigureAwait(false);
            }

            throw new FcException(errorInfoDto);
        }

        public async Task AuthorizeAsync(CancellationToken cancellationToken)
        {
            var request = PrepareRequestMessage("session");

            var pureUser = _credentials.UserName;
            var accountNameParser = new DomainAccountNameParser();
            // Names that pass the domain parser's syntax check log in as domain users, and all
            // others as local users.
            var authUserType = accountNameParser.CheckNameSyntax(pureUser) ? AuthUserType.DomainUser : AuthUserType.LocalUser;

            string userName;
            string hash;
            EncryptAlgorithmType encryptAlgorithmType;
            switch (authUserType)
            {
                case AuthUserType.LocalUser:
                {
                    userName = pureUser;
                    // Local users send a SHA-256 hex digest of the password, while domain users
                    // below send the password itself; the algorithm header tells the server which
                    // form the key has.
                    hash = CalculatePasswordHash(_credentials.Password);
                    encryptAlgorithmType = EncryptAlgorithmType.Sha256;
                    break;
                }
                case AuthUserType.DomainUser:
                {
                    userName = accountNameParser.ExtractUserName(pureUser);
                    hash = _credentials.Password;
                    encryptAlgorithmType = EncryptAlgorithmType.PlainText;
                    break;
                }
                default:
                {
                    throw new ArgumentOutOfRangeException();
                }
            }

            request.Headers.Add(AuthUserHeader, userName);
            request.Headers.Add(AuthKeyHeader, hash);
            // Format "D" writes the enum's numeric value, so a domain user sends user type "1" and
            // algorithm "1".
            request.Headers.Add(AuthUserTypeHeader, authUserType.ToString("D"));
            request.Headers.Add(EncryptAlgorithmHeader, encryptAlgorithmType.ToString("D"));

            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                ErrorInfoDto errorInfoDto;
                using (response)
                {
                    errorInfoDto = await ReadAsErrorInfoAsync(response, cancellationToken).ConfigureAwait(false);
                }

                throw new FcException(errorInfoDto);
            }

            // GetValues throws if the token header is absent, and Single throws if it has more
            // than one value. In either case the login fails and _authToken keeps its previous
            // value.
            _authToken = response.Headers.GetValues(AuthTokenHeader).Single();
        }

        private HttpRequestMessage PrepareRequestMessage(string requestUri)
        {
            // Take default client for consider its default headers
            var client = _getHttpClientFunc();
            // The relative name is resolved against the client's base address by Uri rules, so a
            // base without a trailing slash loses its last segment.
            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(client.BaseAddress, requestUri));
            // base.SendAsync bypasses HttpClient, which would otherwise add its default headers,
            // so they are copied onto the login request by hand.
            request.Headers.Assign(client.DefaultRequestHeaders);

            return request;
        }

        private async Task<ErrorInfoDto> ReadAsErrorInfoAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            try
            {
                return await response.Content.ReadAsAsync<ErrorInfoDto>(_serializer).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _logger.Debug("The response cannot be parsed as an ErrorInfoDto, exception: " + exception.ToDetailedString());

                // The error is in the HTTP Response the default error handler will be called and handle it.
                response.EnsureSuccessStatusCode();

                // This line is reached only for a success status, since EnsureSuccessStatusCode
                // throws for every other status and callers pass only failed responses.
                throw;
            }
        }

        private static string CalculatePasswordHash(string password)
        {
            using var sha256 = SHA256.Create();
            var bytes = System.Text.Encoding.UTF8.GetBytes(password);
            var computedHash = sha256.ComputeHash(bytes);
            // The 32-byte digest becomes 64 lowercase hex characters: BitConverter yields pairs
            // such as "AB-01", then the dashes are dropped and the case lowered to "ab01".
            return BitConverter.ToString(computedHash).Replace("-", string.Empty).ToLowerInvariant();
        }

        #region Аутентификация.

        /// <summary>
        ///     Represent FusionCompute authentication user type
        /// </summary>
        private enum AuthUserType
        {
            LocalUser = 0,
            DomainUser = 1
        }

        private enum EncryptAlgorithmType
        {
            Sha256 = 0,
            PlainText = 1
        }

        #endregion
    }
}
