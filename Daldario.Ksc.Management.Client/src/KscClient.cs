/*
 * Wraps a remote management server's REST API behind typed methods. Each data method builds an
 * anonymous or DTO payload, posts it through the shared IRestClient to a path taken from
 * UrlBuilder, and maps the reply to a model type with DtoToModelConverter. Connect, Disconnect and
 * Ping go through the auth manager, which is built over the same rest client and logger. Removals
 * return an ActionId that CheckActionState or WaitActionFinalized can poll. Dispose ends the
 * session first and then releases the rest client.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Daldario.Ksc.Management.Client.Auth;
using Daldario.Ksc.Management.Client.Converters;
using Daldario.Ksc.Management.Client.Dto.RequestPayload;
using Daldario.Ksc.Management.Client.Dto.RequestPayload.HstAccessControl;
using Daldario.Ksc.Management.Client.Dto.ResponsePayload;
using Daldario.Ksc.Management.Client.Dto.ResponsePayload.HstAccessControl;
using Daldario.Ksc.Management.Client.Model;
using Daldario.Ksc.Management.Client.Model.HstAccessControl;
using Daldario.Ksc.Management.Client.Model.KscGroups;
using Daldario.Ksc.Management.Client.Model.User;
using Daldario.Ksc.Management.Client.Model.VServer;
using Daldario.Ksc.Management.Client.Rest;
using Daldario.Ksc.Management.Client.UrlBuilding;
using Daldario.VIIS.Logging;

namespace Daldario.Ksc.Management.Client
{
    public class KscClient : IKscClient, IDisposable
    {
        /// <summary>
        /// Used by AddressToUri when the address has no explicit port.
        /// </summary>
        private const int DefaultPort = 13299;

        /// <summary>
        /// Builds the session manager for each client, handing it the same rest client and child
        /// logger the client itself uses.
        /// </summary>
        internal static readonly Func<IRestClient, IComponentLogger, KscAuthManagerBase> AuthManagerFactory = 
            (restClient, logger) => new KscSessionAuthManager(restClient, logger);

        private IRestClient _restClient;
        private IComponentLogger _logger;
        private KscAuthManagerBase _authManager;

        /// <summary>
        /// The logger is a child of the caller's logger, scoped to the runtime type, and the auth
        /// manager is created last because it needs both fields.
        /// </summary>
        internal KscClient(IRestClient restClient, IComponentLogger parentLogger)
        {
            _restClient = restClient;
            _logger = parentLogger.CreateChildLogger(GetType());
            _authManager = AuthManagerFactory(_restClient, _logger);
        }

        /// <summary>
        /// Normalises the address into a URI with scheme and port before building the rest client,
        /// so the same logger serves both the rest client and this client.
        /// </summary>
        public KscClient(string address, IComponentLogger logger) : 
            this(new RestClient(AddressToUri(address), logger, null), logger)
        {
        }

        public async Task Connect(string username, string password, bool isInternal, string vKscName = null)
        {
            await _authManager.Connect(username, password, isInternal, vKscName);
        }

        public async Task Disconnect()
        {
            await _authManager.Disconnect();
        }

        public async Task Ping()
        {
            await _authManager.Ping();
        }

        /// <summary>
        /// Sends the action id in its string form and converts the reply, including the Finalized
        /// flag and NextCheckDelay that WaitActionFinalized relies on.
        /// </summary>
        public async Task<ActionState> CheckActionState(ActionId actionId)
        {
            var result = await _restClient.PostAsync<ActionStateDto>(
                UrlBuilder.Api.V10.AsyncActionStateChecker.CheckActionState,
                new { actionId = actionId.AsString() });

            return DtoToModelConverter.ToActionState(result);
        }

        /// <summary>
        /// Polls CheckActionState until the action is finalized or the timeout passes, and returns
        /// the last finalized state or null on timeout.
        /// </summary>
        public async Task<ActionState> WaitActionFinalized(ActionId actionId, TimeSpan? timeout = null)
        {
            // With no timeout given, waiting is limited to five minutes.
            timeout ??= TimeSpan.FromMinutes(5);

            Stopwatch elapsedTime = new Stopwatch();
            elapsedTime.Start();

            // The deadline is checked only before each poll, so the call can run past the timeout
            // by up to one server-chosen delay plus one request; for example, with 4:59 elapsed
            // and a 2 second delay, one more check starts at about 5:01 and is not made.
            while (elapsedTime.Elapsed < timeout)
            {
                ActionState state = await CheckActionState(actionId);
                if (state.Finalized)
                {
                    return state;
                }

                // The pause between checks comes from the server's reply rather than a fixed
                // interval.
                await Task.Delay(state.NextCheckDelay);
            }

            // Reached only when the timeout passed without a finalized state, so callers must
            // handle null.
            return null;
        }

        /// <summary>
        /// The parent group id is sent as an int and the created server is read from the
        /// ReturnValue wrapper.
        /// </summary>
        public async Task<VirtualServer> AddVServer(string displayName, KscGroupId parentGroupId)
        {
            ReturnValueDto<VServerDto> returnValue = await _restClient.PostAsync<ReturnValueDto<VServerDto>>(
                UrlBuilder.Api.V10.VServers.AddVServerInfo,
                new
                {
                    displayName,
                    parentGroupId = parentGroupId.AsInt()
                });

            return DtoToModelConverter.ToVirtualServer(returnValue.ReturnValue);
        }

        /// <summary>
        /// Deletion runs asynchronously on the server; the returned ActionId is meant for
        /// CheckActionState or WaitActionFinalized.
        /// </summary>
        public async Task<ActionId> RemoveVServer(VirtualServerId vServerId)
        {
            ActionIdDto actionIdDto = await _restClient.PostAsync<ActionIdDto>(
                UrlBuilder.Api.V10.VServers.DelVServer,
                new
                {
                    vserverId = vServerId.AsInt()
                });

            return ActionId.FromString(actionIdDto.ActionId);
        }

        public async Task<VirtualServer[]> GetVServers(KscGroupId parenGroupId)
        {
            VServersDto returnValue = await _restClient.PostAsync<VServersDto>(
                UrlBuilder.Api.V10.VServers.GetVServers,
                new
                {
                    parentGroupId = parenGroupId.AsInt()
                });

            return DtoToModelConverter.ToVirtualServers(returnValue);
        }

        public async Task<UserId> CreateUser(CreateUserInfo userInfo)
        {
            // The user fields are nested under pUser, and the new user's numeric id comes back in
            // ReturnValue.
            IntDto returnValue = await _restClient.PostAsync<IntDto>(
                UrlBuilder.Api.V10.SecurityPolicy.AddUser,
                new
                {
                    pUser = new
                    {
                        userName = userInfo.UserName,
                        password = userInfo.Password,
                        enabled = userInfo.Enabled,
                        fullName = userInfo.FullName,
                        description = userInfo.Description,
                        email = userInfo.Email,
                        phone = userInfo.Phone,
                        uis = userInfo.Uis
                    }
                });

            return UserId.FromInt(returnValue.ReturnValue);
        }

        public async Task DeleteUser(UserId userId)
        {
            var dto = new UserIdDto()
            {
                UserId = userId.AsInt(),
            };

            await _restClient.PostAsync(UrlBuilder.Api.V10.SecurityPolicy.DeleteUser, dto);
        }

        /// <summary>
        /// Either argument may be null: a null user id becomes UserId.AllUsers and a null server id
        /// becomes VirtualServerId.AllServers before conversion to int.
        /// </summary>
        public async Task<User[]> GetUsers(UserId userId, VirtualServerId vServerId)
        {
            var dto = await _restClient.PostAsync<UsersDto>(
                UrlBuilder.Api.V10.SecurityPolicy.GetUsers,
                new
                {
                    userId = (userId ?? UserId.AllUsers).AsInt(),
                    vserverId = (vServerId ?? VirtualServerId.AllServers).AsInt()
                });

            return DtoToModelConverter.ToUsers(dto);
        }

        /// <summary>
        /// Posts to the AddGroup endpoint and returns whatever id the server reports in
        /// ReturnValue.
        /// </summary>
        public async Task<KscGroupId> AddGroupOrGetId(string name, KscGroupId parentId)
        {
            var returnValue = await _restClient.PostAsync<ReturnValueDto<int>>(
                UrlBuilder.Api.V10.HostGroup.AddGroup,
                new
                {
                    pInfo = new
                    {
                        name = name,
                        parentId = parentId.AsInt(),
                    }
                });

            return KscGroupId.FromInt(returnValue.ReturnValue);
        }

        public async Task<KscGroupId> GetGroupId(string name, KscGroupId parentId)
        {
            var returnValue = await _restClient.PostAsync<ReturnValueDto<int>>(
                UrlBuilder.Api.V10.HostGroup.GetGroupId,
                new
                {
                    name = name,
                    parentId = parentId.AsInt(),
                });

            return KscGroupId.FromInt(returnValue.ReturnValue);
        }

        /// <summary>
        /// Only the attributes named in the fields array are requested, so any model value that
        /// needs another attribute must be added to this list as well.
        /// </summary>
        public async Task<KscGroup> GetGroupInfoEx(KscGroupId groupId)
        {
            var returnValue = await _restClient.PostAsync<ReturnValueDto<KscGroupDto>>(
                UrlBuilder.Api.V10.HostGroup.GetGroupInfoEx,
                new
                {
                    id = groupId.AsInt(),
                    fields = new[]
                    {
                        "id",
                        "name",
                        "parentId",
                        "creationDate",
                        "hostsNum",
                        "childGroupsNum",
                        "grp_full_name",
                        "level",
                        "KLSRVH_SRV_DN",
                        "KLVSVR_ID",
                        "KLVSVR_DN",
                    }
                });

            return DtoToModelConverter.ToKscGroup(returnValue.ReturnValue);
        }

        public async Task<KscGroupId> GetPredifinedRootGroupId()
        {
            // The endpoint takes no arguments, so an empty object is posted as the body.
            var returnValue = await _restClient.PostAsync<ReturnValueDto<int>>(UrlBuilder.Api.V10.HostGroup.GroupIdGroups, new {});
            return KscGroupId.FromInt(returnValue.ReturnValue);
        }

        /// <summary>
        /// Unless told otherwise, the EmptyOnly option is sent; like RemoveVServer, the result is
        /// an ActionId to poll.
        /// </summary>
        public async Task<ActionId> RemoveGroup(KscGroupId groupId, RemoveGroupOptions option = RemoveGroupOptions.EmptyOnly)
        {
            var actionIdDto = await _restClient.PostAsync<ActionIdDto>(
                UrlBuilder.Api.V10.HostGroup.RemoveGroup,
                new
                {
                    id = groupId.AsInt(),
                    option,
                });

            return ActionId.FromString(actionIdDto.ActionId);
        }

        public async Task<AclParameters> GetVServerAcl(VirtualServerId vServerId)
        {
            var aclParametersDto = await _restClient.PostAsync<GetVServerAclResponseDto>(
                UrlBuilder.Api.V10.HstAccessControl.GetScVServerAcl,
                new GetVServerAclDto()
                {
                    VirtualServerId = vServerId.AsInt()
                });

            return DtoToModelConverter.ToAclParameters(aclParametersDto.AclParameters);
        }

        public async Task SetVServerAcl(VirtualServerId vServerId, AclParameters aclParameters, bool checkCurrentUserAce)
        {
            // The reply is deserialized as GetVServerAclResponseDto but not used.
            await _restClient.PostAsync<GetVServerAclResponseDto>(
                UrlBuilder.Api.V10.HstAccessControl.SetScVServerAcl,
                new SetVServerAclDto()
                {
                    VirtualServerId = vServerId.AsInt(),
                    AclParameters = ModelToDtoConverter.ToAclParametersDto(aclParameters),
                    CheckCurrentUserAce = checkCurrentUserAce
                });
        }

        /// <summary>
        /// Blocks on Disconnect so the session ends before the rest client is disposed; nulling the
        /// fields afterwards makes a second call a no-op through the null-conditional operators.
        /// </summary>
        public void Dispose()
        {
            _authManager?.Disconnect().GetAwaiter().GetResult();
            
            _restClient?.Dispose();
            _restClient = null;
            _logger = null;
            _authManager = null;
        }

        private static Uri AddressToUri(string address)
        {
            // The check is case-insensitive and also matches "https", so only addresses without a
            // scheme get the https prefix.
            if (!address.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                address = "https://" + address;
            }

            var uriBuilder = new UriBuilder(address);
            bool portNotSpecified = !Regex.Match(address, @":\d+", RegexOptions.CultureInvariant).Success;
            if (portNotSpecified)
            {
                uriBuilder.Port = DefaultPort;
            }

            return uriBuilder.Uri;
        }
    }
}
