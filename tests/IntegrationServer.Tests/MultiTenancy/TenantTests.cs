/*
 * Runs MultiTenancyManager inside the full service host against an in-process KSC web application.
 * The tests check that a Complete tenant gets a group, a virtual server, a user and a
 * main-administrator role on KSC, and that deleting it with its artifacts removes them. They also
 * check that a creation rejected by the database removes what it made, and that deleting an
 * unknown id fails. xUnit builds the class once per test, so each test gets a new KSC host, a new
 * service host and a connection that the constructor waits for.
 */
using Daldario.Ksc.Management.Interfaces;
using Daldario.Ksc.Management.Interfaces.Exceptions;
using Daldario.Ksc.Management.Model;
using Daldario.Ksc.Management.Model.ConnectionStatus;
using Daldario.Ksc.Management.Model.HstAccessControl;
using Daldario.Ksc.Management.Model.KscGroups;
using Daldario.Ksc.Management.Model.User;
using Daldario.Ksc.Management.Model.VServer;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Virtualization.MultiTenancy.Dto.TaskResults;
using Daldario.Virtualization.MultiTenancy.Interfaces;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;
using HostStandIns;
using IntegrationServer.Tests.Service;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace IntegrationServer.Tests.MultiTenancy;

/// <summary>
/// Tenant tasks through MultiTenancyManager against the KSC stand-in, started in-process on 127.0.0.1.
/// </summary>
public sealed class TenantTests : IDisposable
{
    /// <summary>
    /// The KSC address is read back later with StandInHost.Address and is not fixed here. The
    /// credentials must match those passed to SetKsc.
    /// </summary>
    private readonly WebApplication _ksc = StandInHost.Start("ksc", 0, "--ksc:user=admin", "--ksc:password=Adm1n-pass");
    /// <summary>
    /// The setting is placed before Start because the host reads Settings only when it starts.
    /// </summary>
    private readonly ServiceTestHost _services = new ServiceTestHost { Settings = { ["Ksc:ReconnectIntervalSeconds"] = "1" } }.Start();
    private readonly IMultiTenancyManager _tenants;
    private readonly IKscManager _kscManager;

    public TenantTests()
    {
        _tenants = _services.Get<IMultiTenancyManager>();
        _kscManager = _services.Get<IKscManager>();
        _kscManager.SetKsc(new KscConfig
        {
            ConnectionSettings = new ConnectionSettings { Address = StandInHost.Address(_ksc), Username = "admin", Password = "Adm1n-pass" }
        });
        // Blocks until the manager reports Connected. Poll fails the test after 30 seconds.
        Poll.Until(() => _kscManager.GetConnectionStatus().ConnectionState == ConnectionState.Connected);
    }

    /// <summary>
    /// The service host is stopped before the KSC host it talks to.
    /// </summary>
    public void Dispose()
    {
        _services.Dispose();
        _ksc.DisposeAsync().AsTask().Wait();
    }

    /// <summary>
    /// The VKsc user is named name + "-admin", so "acme" gives "acme-admin", as asserted below.
    /// </summary>
    private static CreateTenantInfo Tenant(string name, TenantType type) => new()
    {
        Name = name, Type = type, VKsc = new VKscInfo { User = new VKscUserInfo { Name = name + "-admin", Password = "Us3r-pass" } }
    };

    /// <summary>
    /// Passing KscGroupId.NotFound as the group lists the virtual servers without filtering by
    /// group.
    /// </summary>
    private Task<VirtualServer[]> AllVirtualServers() => _kscManager.GetVirtualServers(KscGroupId.NotFound);

    [Fact]
    public async Task CompleteTenantIsCreatedOnTheServerAndDeletedWithItsArtifacts()
    {
        // Finished waits up to 30 seconds for the task and then returns its final TaskInfo.
        var created = await _services.Finished(_tenants.CreateNewTenant(Tenant("acme", TenantType.Complete)).Id);
        Assert.Equal(TaskState.Completed, created.State);
        var tenant = _tenants.GetTenant(((CreateTenantTaskResult)created.Result).Id);

        // The tenant's group is created under the shared "Multitenancy KSV LA" group.
        var multitenancyGroup = await _kscManager.GetGroupId("Multitenancy KSV LA");
        var tenantGroup = KscGroupId.FromInt(tenant.TenantGroupId);
        Assert.Equal(tenantGroup, await _kscManager.GetGroupId("acme", multitenancyGroup));
        var vServer = Assert.Single(await _kscManager.GetVirtualServers(tenantGroup));
        Assert.Equal((vServer.Index, "acme"), (tenant.VKsc.Id, vServer.Name));
        var vServerId = VirtualServerId.FromInt(vServer.Index);
        var user = Assert.Single(await _kscManager.GetUsers(UserId.AllUsers, vServerId));
        Assert.Equal((tenant.VKsc.User.Id, "acme-admin"), (user.Id, user.Name));
        var role = Assert.Single((await _kscManager.GetVServerAcl(vServerId)).Roles);
        // The single role entry belongs to the tenant's user, and that entry holds exactly one
        // role, MainAdministrator.
        Assert.Equal((user.Id, RoleConstants.MainAdministrator), (role.Account.KscInternalUserId, Assert.Single(role.Roles).AsString()));

        var deleted = await _services.Finished(_tenants.DeleteTenant(tenant.Id, removeTenantArtifacts: true).Id);
        Assert.Equal(TaskState.Completed, deleted.State);
        Assert.Equal("acme", ((DeleteTenantTaskResult)deleted.Result).Name);
        Assert.Empty(_tenants.GetTenantList());
        Assert.Empty(await AllVirtualServers());
        // Reading the deleted group throws KscServiceNotFoundException.
        await Assert.ThrowsAsync<KscServiceNotFoundException>(() => _kscManager.GetGroupInfoEx(tenantGroup));
        // The shared parent group is removed as well once the tenant is deleted.
        Assert.Equal(KscGroupId.NotFound, await _kscManager.GetGroupId("Multitenancy KSV LA"));
    }

    [Fact]
    public async Task FailedCreationRollsBackItsServerObjectsAndUnknownTenantsFailToDelete()
    {
        // A Simple tenant is created first and takes the name "beta" in the database.
        var simple = await _services.Finished(_tenants.CreateNewTenant(Tenant("beta", TenantType.Simple)).Id);
        Assert.Equal(TaskState.Completed, simple.State);

        // The server objects are made first; the database then refuses the taken name.
        var failed = await _services.Finished(_tenants.CreateNewTenant(Tenant("beta", TenantType.Complete)).Id);
        // The failure is reported as a Failed task with the error code, not as an exception.
        Assert.Equal((TaskState.Failed, "VIRMT_TenantWithSpecifiedNameAlreadyExists"), (failed.State, failed.ErrorInfo.Code));
        // After the failure, no virtual server or parent group is left on KSC.
        Assert.Empty(await AllVirtualServers());
        Assert.Equal(KscGroupId.NotFound, await _kscManager.GetGroupId("Multitenancy KSV LA"));
        // The earlier Simple tenant is still the only tenant.
        Assert.Equal(TenantType.Simple, Assert.Single(_tenants.GetTenantList()).Type);

        // A random id matches no tenant.
        var unknown = await _services.Finished(_tenants.DeleteTenant(Guid.NewGuid().ToString()).Id);
        Assert.Equal((TaskState.Failed, "VIRMT_TenantWithSpecifiedIdNotFound"), (unknown.State, unknown.ErrorInfo.Code));
    }
}
