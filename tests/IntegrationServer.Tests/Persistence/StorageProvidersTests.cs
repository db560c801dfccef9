/*
 * Exercises the NHibernate data providers directly on a fresh TestDatabase: the tree storage,
 * users, boards, tenants and the JWT key configuration. xUnit makes a new instance for each test,
 * so each test gets its own temporary SQLite file from _database, and Dispose deletes it. Several
 * tests read back through a second storage or provider over the same session factory, so their
 * checks cover what was stored, not what one instance holds.
 */
using Daldario.VIIS.Logging;
using IntegrationServer.Tests.Service;
using Persistence.NHibernateDatabase.Auth;
using Persistence.NHibernateDatabase.Boards;
using Persistence.NHibernateDatabase.Multitenancy;
using Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy;
using Persistence.NHibernateDatabase.Scheme.Models.Boards;
using Persistence.NHibernateDatabase.Scheme.Models.Users;
using Persistence.NHibernateDatabase.Users;
using TreeStorage.Interfaces;
using Xunit;

namespace IntegrationServer.Tests.Persistence;

public class StorageProvidersTests : IDisposable
{
    private readonly TestDatabase _database = new();
    private readonly IComponentLogger _logger = ComponentLogger.CreateEmptyLogger();

    public void Dispose() => _database.Dispose();

    [Fact]
    public void TreeStorageKeepsCommittedChangesOnly()
    {
        // GetOrCreateSubStorage makes Config on first use. The check below reopens it with
        // GetSubStorage through a second TreeStorage.
        ITreeStorage storage = new global::Persistence.NHibernateDatabase.TreeStorage.TreeStorage(_database.SessionFactory)
            .GetOrCreateSubStorage("Config");
        using (var transaction = storage.BeginUpdate())
        {
            var node = transaction.Root.GetOrCreateSubnode("KSC");
            node.Values["address"] = "ksc.example.com";
            transaction.Root.Values["version"] = "1";
            transaction.Commit();
        }

        // This transaction is disposed without Commit, so neither the Discarded subnode nor the
        // removal of version may be stored, as the last two asserts check.
        using (var transaction = storage.BeginUpdate())
        {
            transaction.Root.GetOrCreateSubnode("Discarded").Values["x"] = "y";
            transaction.Root.Values.Remove("version");
        }

        // A second TreeStorage over the same session factory reads what was stored, not the first
        // instance's state.
        var root = new global::Persistence.NHibernateDatabase.TreeStorage.TreeStorage(_database.SessionFactory).GetSubStorage("Config").Root;
        Assert.Equal(new[] { "KSC" }, root.GetSubnodeNames());
        Assert.Equal("ksc.example.com", root.GetSubnode("KSC").Values["address"]);
        Assert.True(root.Values.TryGetValue("version", out var version) && version == "1");
        Assert.False(root.TryGetSubnode("Discarded", out _));
    }

    [Fact]
    public void UsersAreCreatedReadUpdatedAndRemoved()
    {
        var users = new UsersDataProvider(_database.SessionFactory, _logger);
        var changed = new List<string>();
        users.OnUserChanged += (_, name) => changed.Add(name);

        // A new name gives a non-null result. A second user with a taken name gives null and does
        // not replace the first.
        Assert.NotNull(users.CreateUser(new User { Name = "admin", Roles = "Admin", Salt = "s", SaltedPasswordHash = "h" }));
        Assert.Null(users.CreateUser(new User { Name = "admin" }));
        users.UpdateUser("admin", new User { Name = "admin", Roles = "Admin,ValuePublisher", Salt = "s2", SaltedPasswordHash = "h2" });

        Assert.Equal("Admin,ValuePublisher", users.GetUser("admin").Roles);
        users.RemoveUser("admin");
        Assert.Null(users.GetUser("admin"));
        Assert.Empty(users.GetUserList());
        // OnUserChanged passes the user name. Contains, not Equal, leaves open how many times the
        // event fired across create, update and remove.
        Assert.Contains("admin", changed);
    }

    [Fact]
    public void BoardItemsAreFoundByMaskHostAndClusterAndOldOnesArePruned()
    {
        using (var session = _database.SessionFactory.OpenStatelessSession())
        {
            // The ksv_la board row is inserted straight into the table before the provider is
            // built, so GetKsvLaBoard has a stored board to return.
            session.Insert(new Board { Name = "ksv_la", Timeout = 60 });
        }

        using var boards = new CachingBoardsDataProvider(_database.SessionFactory, TestDatabase.Settings(), _logger);
        var board = boards.GetKsvLaBoard();
        var infrastructure = Guid.NewGuid();
        Item Item(string key, string host, uint time) => new()
        {
            Key = key, Value = "v", Host = host, Cluster = "c1", InfrastructureId = infrastructure.ToString(), LastChangeTimeInUnixTime = time
        };
        boards.UpdateBoardWithItems(board, new ItemList { Items = new List<Item> { Item("vm/1", "h1", 100), Item("vm/2", "h2", 300), Item("svm/1", "h1", 300) } });

        // The mask vm/% matches vm/1 and vm/2 but not svm/1. OrderBy makes the check independent
        // of the order the query returns.
        Assert.Equal(new[] { "vm/1", "vm/2" }, boards.GetBoardItemsByMask(board, "vm/%").Select(i => i.Key).OrderBy(k => k));
        Assert.Equal(new[] { "svm/1", "vm/1" }, boards.GetBoardItemsByHost(board, infrastructure, "h1").Select(i => i.Key).OrderBy(k => k));
        // Items changed before time 200 are removed: vm/1 at 100 goes, while vm/2 and svm/1 at 300
        // stay, as the cluster query below shows.
        boards.RemoveBoardItemsByLastChangeTimeout(200);
        Assert.Equal(new[] { "svm/1", "vm/2" }, boards.GetBoardItemsByCluster(board, infrastructure, "c1").Select(i => i.Key).OrderBy(k => k));
    }

    [Fact]
    public void BufferedBoardItemsAreSavedWhenTheProviderIsDisposed()
    {
        Board board;
        using (var boards = new CachingBoardsDataProvider(_database.SessionFactory, TestDatabase.Settings(), _logger))
        {
            board = boards.GetKsvLaBoard();
            // The call is not awaited. The items are held by the caching provider and are stored
            // by the flush that disposing the provider does.
            boards.UpdateBoardWithItemsAsync(board, new ItemList { Items = new List<Item> { new() { Key = "vm/9", Value = "v" }, new() { Key = "svm/9", Value = "v" } } });
            // A buffered item that a mask removes before the flush stays removed.
            boards.RemoveBoardItemsByMask(board, "svm/%");
        }

        // A plain BoardsDataProvider sees only what the flush wrote. The board was taken before
        // disposal so that it can be queried here.
        var saved = new BoardsDataProvider(_database.SessionFactory, _logger);
        Assert.Single(saved.GetBoardItemsByMask(board, "vm/9"));
        Assert.Empty(saved.GetBoardItemsByMask(board, "svm/9"));
    }

    [Fact]
    public void TenantsKeepTheirVirtualServerUserAndMachines()
    {
        var tenants = new TenantsDataProvider(_database.SessionFactory, _logger);
        var tenant = tenants.AddTenant(new Tenant
        {
            TenantId = Guid.NewGuid().ToString(), Name = "acme", Group = 7, Status = "Active", Type = "Complete",
            CreationDate = DateTime.UtcNow, StatusChangeDate = DateTime.UtcNow
        });
        tenants.AddVKsc(tenant, new VKsc { VKscId = 12, Name = "acme-vs" });
        tenants.AddVKscUser(tenant, new VKscUser { VKscUserId = 34, Name = "acme-admin" });
        tenants.AddTenantVirtualMachine(tenant, new VirtualMachine { VmId = "vm-1", BiosId = "BIOS-1", Name = "web" });

        // The id is passed in upper case, and below the VM is looked up by bios-1 against a stored
        // BIOS-1, so both lookups must ignore case.
        tenants.ActivateTenant(tenant.TenantId.ToUpperInvariant(), false);

        // Enum.Parse requires the stored status to be a TenantStatus name. Passing false to
        // ActivateTenant gives Inactive.
        Assert.Equal("Inactive", Enum.Parse<Daldario.Virtualization.MultiTenancy.Interfaces.Models.TenantStatus>(
            tenants.GetTenantByUid(tenant.TenantId).Status).ToString());
        Assert.Equal(12, tenants.GetVKsc(tenant.TenantId).VKscId);
        Assert.Equal("acme-admin", tenants.GetVKscUser(tenant.TenantId).Name);
        Assert.Equal("web", tenants.GetVirtualMachineByBiosId("bios-1").Name);
        // A second tenant with a new id but the same name, acme, must be refused.
        Assert.Throws<Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions.TenantAlreadyExistsException>(
            () => tenants.AddTenant(new Tenant { TenantId = Guid.NewGuid().ToString(), Name = "acme" }));
        tenants.RemoveTenantVKsc(tenant.TenantId);
        Assert.Null(tenants.GetVKsc(tenant.TenantId));
    }

    [Fact]
    public void AuthConfigurationKeepsThreeEncryptedKeys()
    {
        // With ReversingEncryption as the encryption service, a stored key can be decoded here by
        // reversing it.
        var provider = new AuthConfigDataProvider(_database.SessionFactory, new ReversingEncryption(), _logger);

        provider.Initialize();

        var stored = provider.GetAuthConfiguration().Jwt;
        // The getter returns the plain key: decrypting the stored field gives the same string.
        Assert.Equal(provider.GetAccessTokenSigningSecretKey(), new ReversingEncryption().Decrypt(stored.AccessTokenSigningSecretKeyEncrypted));
        Assert.NotEqual(provider.GetAccessTokenSigningSecretKey(), provider.GetRefreshTokenSigningSecretKey());
        Assert.False(string.IsNullOrEmpty(provider.GetAccessTokenEncryptingSecretKey()));
    }

    [Fact]
    public void AuthConfigurationStaysOneRecordAcrossRestarts()
    {
        // The first provider stands for an earlier start. The second, initialized over the same
        // file, must reuse that record rather than add one, as the count of 1 checks.
        new AuthConfigDataProvider(_database.SessionFactory, new ReversingEncryption(), _logger).Initialize();
        var provider = new AuthConfigDataProvider(_database.SessionFactory, new ReversingEncryption(), _logger);

        provider.Initialize();

        using var session = _database.SessionFactory.OpenStatelessSession();
        Assert.Equal(1, session.Query<global::Persistence.NHibernateDatabase.Scheme.Models.Authentication.AuthConfiguration>().Count());
        Assert.False(string.IsNullOrEmpty(provider.GetAccessTokenSigningSecretKey()));
    }
}
