using Configuration;
using Daldario.Ksc.Management.Core;
using Daldario.Ksc.Management.Interfaces.Exceptions;
using Daldario.Ksc.Management.Model;
using Daldario.Ksc.Management.Model.ConnectionStatus;
using Daldario.Ksc.Management.Model.HstAccessControl;
using Daldario.Ksc.Management.Model.User;
using Daldario.Ksc.Management.Model.VServer;
using Daldario.VIIS.Logging;
using HostStandIns;
using IntegrationServer.Tests.Persistence;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace IntegrationServer.Tests.Ksc;

/// <summary>
/// A KscSession against the KSC stand-in, started in-process on 127.0.0.1.
/// </summary>
public sealed class KscSessionTests : IDisposable
{
    private static readonly IComponentLogger Logger = ComponentLogger.CreateEmptyLogger();
    /// <summary>
    /// The session's address is read back from the started app through StandInHost.Address in
    /// Connect, not written here.
    /// </summary>
    private readonly WebApplication _ksc = StandInHost.Start("ksc", 0, "--ksc:user=admin", "--ksc:password=Adm1n-pass");

    /// <summary>
    /// Settings over TestDatabase's required keys plus a one-second Ksc:ReconnectIntervalSeconds,
    /// handed to every session that Connect builds.
    /// </summary>
    private readonly ConfigDataProvider _config = TestDatabase.Settings(new() { ["Ksc:ReconnectIntervalSeconds"] = "1" });

    public void Dispose()
    {
        _config.Dispose();
        _ksc.DisposeAsync().AsTask().Wait();
    }

    private KscSession Connect(string password)
    {
        var session = new KscSession(new KscConfig
        {
            ConnectionSettings = new ConnectionSettings { Address = StandInHost.Address(_ksc), Username = "admin", Password = password }
        }, _config, Logger);
        // The session is returned before it is connected, so callers wait on ConnectionStatus
        // instead of calling it at once.
        session.RunUpdatesInBackground();
        return session;
    }

    [Fact]
    public async Task ManagesVirtualServersUsersGroupsAndAcls()
    {
        using var session = Connect("Adm1n-pass");
        Poll.Until(() => session.ConnectionStatus.ConnectionState == ConnectionState.Connected);

        var root = await session.GetPredifinedRootGroupId();
        var vServer = await session.AddVirtualServer("Tenant A", root);
        Assert.Contains(vServer, await session.GetVirtualServers(root));
        // The virtual server's Index becomes the id that the user listing and the ACL calls below
        // take.
        var vServerId = VirtualServerId.FromInt(vServer.Index);

        var userId = await session.CreateUser(new CreateUserInfo("tenant-admin", "Us3r-pass") { Enabled = true }, vServer.Name);
        // Assert.Single requires the new virtual server to hold exactly this one user.
        Assert.Equal("tenant-admin", Assert.Single(await session.GetUsers(UserId.AllUsers, vServerId)).Name);

        var groupId = await session.AddGroup("Multitenancy KSV LA");
        var subgroupId = await session.AddGroup("Tenant A", groupId);
        Assert.Equal(groupId, await session.GetGroupId("Multitenancy KSV LA"));
        var info = await session.GetGroupInfoEx(groupId);
        // A ChildGroupsNumber of 1 counts the subgroup added under the group just above.
        Assert.Equal(("Multitenancy KSV LA", 1), (info.Name, info.ChildGroupsNumber));
        // The session's default removal takes the subgroups along.
        await session.WaitFinalized(await session.RemoveGroup(groupId));
        // Both lookups must fail, because the group and its subgroup are gone once WaitFinalized
        // returns.
        await Assert.ThrowsAsync<KscServiceNotFoundException>(() => session.GetGroupInfoEx(groupId));
        await Assert.ThrowsAsync<KscServiceNotFoundException>(() => session.GetGroupInfoEx(subgroupId));

        var acl = await session.GetVServerAcl(vServerId);
        acl.Roles.Add(new AclRoles
        {
            Account = new AclAccount { DisplayName = "tenant-admin", KscInternalUserId = userId.AsInt() },
            Roles = new[] { AclRole.FromString(RoleConstants.MainAdministrator) }
        });
        await session.SetVServerAcl(vServerId, acl, true);
        // Assert.Single requires the ACL read back to hold just the entry added above.
        var role = Assert.Single((await session.GetVServerAcl(vServerId)).Roles);
        // An entry that the model leaves erasable and editable stays so on the server.
        Assert.Equal((userId.AsInt(), RoleConstants.MainAdministrator, false, false),
            (role.Account.KscInternalUserId, Assert.Single(role.Roles).AsString(), role.Inerasable, role.ReadOnly));
    }

    [Fact]
    public void AWrongPasswordIsReportedAsInvalidCredentials()
    {
        using var session = Connect("wrong password");

        // The reason is polled rather than read once, because it comes from a background attempt;
        // the state that goes with it is Reconnecting.
        Poll.Until(() => session.ConnectionStatus.ConnectionStateReason == ConnectionStateReason.InvalidCredentials);
        Assert.Equal(ConnectionState.Reconnecting, session.ConnectionStatus.ConnectionState);
    }
}
