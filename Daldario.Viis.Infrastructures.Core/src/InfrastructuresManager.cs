/*
 * Keeps an in-memory dictionary of infrastructure adapters keyed by InfrastructureId, filled from
 * IInfrastructuresStorage by Initialize and kept in step with storage on add, update and remove.
 * Every public access to the dictionary takes the ReaderWriterLockSlim, and private helpers whose
 * names end in _NeedsWriteLock or _NeedsReadLock expect the caller to already hold that lock. Each
 * adapter is built by two factories from one CreateInfrastructureInfo, with the deploy side on the
 * admin account and the balancing side on the read-only account or the admin one, and it is
 * connected as soon as it is built. The NSX manager receives the loaded adapters at Initialize and
 * is told about removals and Stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Configuration;
using Daldario.Synchronization;
using Daldario.Synchronization.Extensions;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Infrastructures.Model.OpenStack;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Models;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Models.Infrastructure;
using ConnectionStatus = Daldario.Virtualization.Models.ConnectionStatus;

namespace Daldario.Viis.Infrastructures.Core
{
  public class InfrastructuresManager : IInfrastructuresManager
  {
    /// <summary>
    /// With the one-second check interval below, TestConnection waits at most about 60 seconds for
    /// both sides to settle.
    /// </summary>
    private const int TestConnectionAttemptsCount = 60;
    private readonly IComponentLogger _logger;
    private readonly IConfigDataProvider _configDataProvider;
    private readonly INsxManager _nsxManager;
    /// <summary>
    /// Read or written only while _locker is held; a key is the InfrastructureId that was also used
    /// to save the entry in storage.
    /// </summary>
    private readonly IDictionary<InfrastructureId, IInfrastructureAdapter> _infrastructureAdapters = new Dictionary<InfrastructureId, IInfrastructureAdapter>();
    private readonly IInfrastructuresStorage _infrastructuresStorage;
    private readonly ReaderWriterLockSlim _locker = new ReaderWriterLockSlim();
    private readonly Daldario.Virtualization.Interfaces.IInfrastructureFactory _infrastructureForBalancingFactory;
    private readonly Daldario.Virtualization3.Interfaces.IInfrastructureFactory _infrastructureForDeployFactory;
    private readonly TimeSpan _testConnectionCheckInverval = TimeSpan.FromSeconds(1);
    /// <summary>
    /// Checked and set outside the lock, so a second call to Stop returns at once.
    /// </summary>
    private bool _stopped;

    /// <summary>
    /// Used only by TryFindInfrastructureWithAddress so that an address without a port and one with
    /// the type's default port count as the same host; types missing here get no such matching.
    /// </summary>
    private static readonly Dictionary<InfrastructureType, ServicePort> DefaultPortOfHypervisor = new Dictionary<InfrastructureType, ServicePort>()
    {
      { InfrastructureType.Libvirt, ServicePort.SshPort },
      { InfrastructureType.Proxmox, ServicePort.DefaultProxmoxPort },
      { InfrastructureType.BasisVControl, ServicePort.HttpsPort },
      { InfrastructureType.VmWare, ServicePort.HttpsPort },
      { InfrastructureType.Rosplatforma, ServicePort.HttpsPort },
      { InfrastructureType.Xen, ServicePort.HttpsPort },
      { InfrastructureType.FusionCompute, ServicePort.DefaultFcPort },
      { InfrastructureType.NutanixPrism, ServicePort.DefaultNutanixPort },
      { InfrastructureType.OpenStack, ServicePort.DefaultOpenstackPort },
      { InfrastructureType.TionixOpenStack, ServicePort.DefaultTionixOpenstackPort },
      { InfrastructureType.VkCloudOpenStack, ServicePort.DefaultVkCloudOpenstackPort },
      { InfrastructureType.ALTVirtualizationServer, ServicePort.SshPort },
      { InfrastructureType.AstraLinux, ServicePort.SshPort },
      { InfrastructureType.NumaVServer, ServicePort.HttpsPort },
    };

    public InfrastructuresManager(
      IComponentLogger parentComponentLogger,
      IInfrastructuresStorage infrastructuresStorage,
      Daldario.Virtualization.Interfaces.IInfrastructureFactory infrastructureForBalancingFactory,
      Daldario.Virtualization3.Interfaces.IInfrastructureFactory infrastructureForDeployFactory,
      IConfigDataProvider configDataProvider,
      INsxManager nsxManager)
    {
      _configDataProvider = configDataProvider;
      _logger = parentComponentLogger.CreateChildLogger(typeof(InfrastructuresManager));
      _infrastructuresStorage = infrastructuresStorage;
      _infrastructureForBalancingFactory = infrastructureForBalancingFactory;
      _infrastructureForDeployFactory = infrastructureForDeployFactory;
      _nsxManager = nsxManager;
      _logger.Trace("Created");
    }
    
    /// <summary>
    /// Runs entirely under the write lock, so no other call sees a partly loaded dictionary. Each
    /// stored record is created and connected in turn, and an exception from CreateInfrastructure
    /// leaves the loop before the NSX manager is initialized.
    /// </summary>
    public void Initialize()
    {
      _logger.Trace("Initialize");
      using (_locker.WriteLock())
      {
        foreach (var infrastructureInfo in _infrastructuresStorage.GetInfrastructures())
        {
          AddOrUpdateInfrastructure_NeedsWriteLock(infrastructureInfo);
        }

        // The NSX manager gets a snapshot array, not the live dictionary.
        _nsxManager.Initialize(_infrastructureAdapters.Values.ToArray());
      }
    }

    /// <summary>
    /// The adapter built here gets a fresh id but is neither saved nor put in the dictionary, so
    /// Stop and RemoveInfrastructure never disconnect it and the caller has to.
    /// </summary>
    public IInfrastructureAdapter TestConnection(CreateInfrastructureInfo createInfrastructureInfo)
    {
      _logger.Trace($"Test connection to infrastructure with address: {createInfrastructureInfo.Address}");
      createInfrastructureInfo.Id = new InfrastructureId(Guid.NewGuid());
      var infrastructureAdapter = CreateInfrastructure(createInfrastructureInfo);
      // Polls until both sides have settled or 60 checks have passed; after the last check the
      // adapter is returned in whatever state it has reached.
      for (var i = 0; i < TestConnectionAttemptsCount; i++)
      {
        // A side counts as settled once it is either connected or reports a problem code other
        // than NoError, so a failed connection ends the wait as early as a successful one.
        if (
          (infrastructureAdapter.InfrastructureForDeploy.InfrastructureInfo.ConnectionInfo.ConnectionStatus == Virtualization3.Interfaces.Models.Infrastructure.ConnectionStatus.Connected ||
           infrastructureAdapter.InfrastructureForDeploy.InfrastructureInfo.ConnectionInfo.ProblemCode != Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode.NoError) &&
          (infrastructureAdapter.InfrastructureForBalancing.Model.Status == ConnectionStatus.Connected ||
           infrastructureAdapter.InfrastructureForBalancing.Model.ConnectionError != ConnectionError.NoError))
        {
          break;
        }

        Thread.Sleep(_testConnectionCheckInverval);
      }

      return infrastructureAdapter;
    }

    /// <summary>
    /// Builds a second deploy-side IInfrastructure for an existing entry with the same id, a cloned
    /// address and the stored admin name and password. It is created under the read lock with the
    /// caller's logger, is not connected here and is not added to the dictionary.
    /// </summary>
    public IInfrastructure CloneInfrastructureForDeploy(InfrastructureId id, IComponentLogger logger)
    {
      IInfrastructure infrastructure;
      using (_locker.ReadLock())
      {
        var infrastructureAdapter = FindInfrastructureOrThrow_NeedsReadLock(id);
        var infrastructureInfo = new InfrastructureInfo
        {
          Id = infrastructureAdapter.Id,
          Type = infrastructureAdapter.Type,
          Address = infrastructureAdapter.Address.Clone(),
          Account = new InfrastructureAccount
          {
            Name = infrastructureAdapter.InfrastructureForDeploy.InfrastructureInfo.Account.Name,
            Password = infrastructureAdapter.InfrastructureForDeploy.InfrastructureInfo.Account.Password,
          },
        };
        // OpenStack-family types carry OpenStackSpecificSettings, and the cast throws
        // InvalidCastException if the stored settings are of another type; the account domain is
        // copied only for these types.
        if (infrastructureAdapter.Type.IsOpenStackPlatform())
        {
          var openStack = (OpenStackSpecificSettings) infrastructureAdapter.SpecificSettings;
          infrastructureInfo.SpecificSettings = openStack;
          infrastructureInfo.Account.Domain = infrastructureAdapter.InfrastructureForDeploy.InfrastructureInfo.Account.Domain;
        }

        infrastructure = _infrastructureForDeployFactory.Create(infrastructureInfo, logger);
      }

      return infrastructure;
    }

    public void AddInfrastructure(CreateInfrastructureInfo createInfrastructureInfo)
    {
      _logger.Trace($"Adding infrastructure with address: {createInfrastructureInfo.Address}");
      using (_locker.WriteLock())
      {
        // An entry counts as a duplicate when it has the same host and an equal port, where a
        // missing port and the type's default port are treated as equal.
        if (TryFindInfrastructureWithAddress(createInfrastructureInfo.Type, createInfrastructureInfo.Address, out var infrastructure))
        {
          throw new InfrastructureAlreadyExistsException(createInfrastructureInfo.Address, infrastructure.Id);
        }

        // The id is assigned here and overwrites any id the caller set; the record is saved before
        // the adapter is created and connected.
        createInfrastructureInfo.Id = new InfrastructureId(Guid.NewGuid());
        _infrastructuresStorage.SaveInfrastructure(createInfrastructureInfo);
        AddOrUpdateInfrastructure_NeedsWriteLock(createInfrastructureInfo);
      }
    }

    public void UpdateInfrastructure(InfrastructureId id, CreateInfrastructureInfo updateInfrastructureInfo)
    {
      _logger.Trace($"Changing infrastructure with id: {id}");
      using (_locker.WriteLock())
      {
        // An unknown id throws InfrastructureNotFoundException before any check or change.
        var infrastructure = FindInfrastructureOrThrow_NeedsReadLock(id);
        // Excluding the entry's own id lets an update keep the same address without counting as a
        // conflict with itself.
        if (TryFindInfrastructureWithAddress(updateInfrastructureInfo.Type, updateInfrastructureInfo.Address, out var conflictingInfrastructure) && conflictingInfrastructure.Id != id)
        {
          throw new InfrastructureAlreadyExistsException(updateInfrastructureInfo.Address, conflictingInfrastructure.Id);
        }

        if (infrastructure.Type != updateInfrastructureInfo.Type)
        {
          _logger.Warn($"Changing the type of virtual infrastructure from {infrastructure.Type} to {updateInfrastructureInfo.Type} is not allowed");
          throw new InfrastructureTypeChangeException();
        }

        var isOpenstackInfrastructure = infrastructure.Type.IsOpenStackPlatform();
        // A null account means keep the current credentials, so they are read back from the live
        // deploy adapter before saving; the domain is kept only for OpenStack-family types.
        if (updateInfrastructureInfo.AdminAccount == null)
        {
          updateInfrastructureInfo.AdminAccount = new InfrastructureAccount()
          {
            Name = infrastructure.InfrastructureForDeploy.InfrastructureInfo.Account.Name,
            Password = infrastructure.InfrastructureForDeploy.InfrastructureInfo.Account.Password,
          };
          if (isOpenstackInfrastructure)
          {
            updateInfrastructureInfo.AdminAccount.Domain = infrastructure.InfrastructureForDeploy.InfrastructureInfo.Account.Domain;
          }
        }

        // The same rule applies to the read-only account, whose current values come from the
        // balancing side's model.
        if (updateInfrastructureInfo.ReadonlyAccount == null)
        {
          updateInfrastructureInfo.ReadonlyAccount = new InfrastructureAccount()
          {
            Name = infrastructure.InfrastructureForBalancing.Model.Account.Name,
            Password = infrastructure.InfrastructureForBalancing.Model.Account.Password,
          };
          if (isOpenstackInfrastructure)
          {
            updateInfrastructureInfo.ReadonlyAccount.Domain = infrastructure.InfrastructureForBalancing.Model.Account.Domain;
          }
        }

        // The id in the body is ignored and replaced by the one passed in, so storage and
        // dictionary keys stay the same.
        updateInfrastructureInfo.Id = id;
        _infrastructuresStorage.SaveInfrastructure(updateInfrastructureInfo);
        // This disconnects the old adapter and replaces it with a newly connected one built from
        // the merged data.
        AddOrUpdateInfrastructure_NeedsWriteLock(updateInfrastructureInfo);
      }
    }

    public IInfrastructureAdapter[] GetInfrastructures()
    {
      using (_locker.ReadLock())
      {
        // Returns a copy, so callers can iterate it after the lock has been released.
        return _infrastructureAdapters.Values.ToArray();
      }
    }

    public void CheckInfrastructureExistence(InfrastructureId id)
    {
      using (_locker.ReadLock())
      {
        if (!_infrastructureAdapters.ContainsKey(id))
        {
          throw new InfrastructureNotFoundException(id.ToString());
        }
      }
    }

    public IInfrastructureAdapter GetInfrastructure(InfrastructureId id)
    {
      using (_locker.ReadLock())
      {
        return FindInfrastructureOrThrow_NeedsReadLock(id);
      }
    }

    public ISecurityService GetSecurityService(InfrastructureId id)
    {
      using (_locker.ReadLock())
      {
        // The read lock keeps the lookup from overlapping RemoveInfrastructure and Stop, which
        // change the NSX manager under the write lock.
        return _nsxManager.GetSecurityServiceForInfrastructure(id);
      }
    }

    public void RemoveInfrastructure(InfrastructureId id)
    {
      _logger.Trace($"Deleting infrastructure with id: {id}");
      using (_locker.WriteLock())
      {
        // Throws for an unknown id before storage is touched; otherwise both connections are
        // closed before the record and the dictionary entry go.
        FindInfrastructureOrThrow_NeedsReadLock(id).Disconnect();
        _infrastructuresStorage.DeleteInfrastructure(id);
        _infrastructureAdapters.Remove(id);
        // Failing to remove the NSX connection is only logged, so the infrastructure stays removed
        // from storage and memory.
        try
        {
          _nsxManager.RemoveNsxConnection(id);
        }
        catch (Exception error)
        {
          _logger.Info(error, $"Failed to remove NSX connection for infrastructure {id}");
        }
      }
    }

    public void Stop()
    {
      if (_stopped)
      {
        return;
      }

      _stopped = true;
      // Every adapter is disconnected and then the dictionary is cleared, so later lookups throw
      // InfrastructureNotFoundException.
      using (_locker.WriteLock())
      {
        foreach (var infrastructureAdapter in _infrastructureAdapters.Values)
        {
          infrastructureAdapter.Disconnect();
        }

        _infrastructureAdapters.Clear();
        _nsxManager.Stop();
      }

      _logger.Trace("Stopped");
    }

    /// <summary>
    /// Any existing adapter with this id is disconnected before the replacement is created and
    /// connected, so the two are never connected at the same time. The new adapter then takes over
    /// the same key.
    /// </summary>
    private void AddOrUpdateInfrastructure_NeedsWriteLock(CreateInfrastructureInfo createInfrastructureInfo)
    {
      var foundInfrastructureAdapter = FindInfrastructure_NeedsReadLock(createInfrastructureInfo.Id);
      foundInfrastructureAdapter?.Disconnect();
      var infrastructureAdapter = CreateInfrastructure(createInfrastructureInfo);
      _infrastructureAdapters[createInfrastructureInfo.Id] = infrastructureAdapter;
    }

    /// <summary>
    /// If Connect throws, both sides are disconnected and the exception is rethrown, so no
    /// half-connected adapter is returned.
    /// </summary>
    private IInfrastructureAdapter CreateInfrastructure(CreateInfrastructureInfo createInfrastructureInfo)
    {
      var infrastructureForBalancing = CreateInfrastructureForBalancing(createInfrastructureInfo);
      var infrastructureForDeploy = CreateInfrastructureForDeploy(createInfrastructureInfo);
      var infrastructureAdapter = new InfrastructureAdapter(createInfrastructureInfo, infrastructureForBalancing, infrastructureForDeploy);
      try
      {
        infrastructureAdapter.Connect();
      }
      catch
      {
        infrastructureAdapter.Disconnect();
        throw;
      }

      return infrastructureAdapter;
    }

    /// <summary>
    /// Builds the balancing-side model using the read-only account when one is given and the admin
    /// account otherwise. SpecificSettings is passed on only for OpenStack-family types, and the
    /// update period is chosen by type.
    /// </summary>
    private IActiveInfrastructure CreateInfrastructureForBalancing(CreateInfrastructureInfo createInfrastructureInfo)
    {
      var infrastructure = new Infrastructure
      {
        Id = createInfrastructureInfo.Id.AsGuid,
        Type = createInfrastructureInfo.Type,
        Address = createInfrastructureInfo.Address,
        UpdatePeriod = GetUpdatePollInterval(createInfrastructureInfo.Type),
      };
      if (infrastructure.Type.IsOpenStackPlatform())
      {
        infrastructure.SpecificSettings = createInfrastructureInfo.SpecificSettings;
      }

      if (createInfrastructureInfo.ReadonlyAccount != null)
      {
        infrastructure.Account = new InfrastructureAccount()
        {
          Domain = createInfrastructureInfo.ReadonlyAccount.Domain,
          Name = createInfrastructureInfo.ReadonlyAccount.Name,
          Password = createInfrastructureInfo.ReadonlyAccount.Password,
        };
      }
      else
      {
        infrastructure.Account = new InfrastructureAccount()
        {
          Domain = createInfrastructureInfo.AdminAccount.Domain,
          Name = createInfrastructureInfo.AdminAccount.Name,
          Password = createInfrastructureInfo.AdminAccount.Password,
        };
      }

      return _infrastructureForBalancingFactory.Create(infrastructure, _logger);
    }

    /// <summary>
    /// The deploy side always uses the admin account; the domain and OpenStackSpecificSettings are
    /// added only for OpenStack-family types, where the same cast rule as in
    /// CloneInfrastructureForDeploy applies.
    /// </summary>
    private IInfrastructure CreateInfrastructureForDeploy(CreateInfrastructureInfo createInfrastructureInfo)
    {
      var infrastructureInfo = new InfrastructureInfo
      {
        Id = createInfrastructureInfo.Id,
        Type = createInfrastructureInfo.Type,
        Address = createInfrastructureInfo.Address,
        Account = new InfrastructureAccount
        {
          Name = createInfrastructureInfo.AdminAccount.Name,
          Password = createInfrastructureInfo.AdminAccount.Password,
        },
      };
      if (createInfrastructureInfo.Type.IsOpenStackPlatform())
      {
        var openStack = (OpenStackSpecificSettings) createInfrastructureInfo.SpecificSettings;
        infrastructureInfo.SpecificSettings = openStack;
        infrastructureInfo.Account.Domain = createInfrastructureInfo.AdminAccount.Domain;
      }

      return _infrastructureForDeployFactory.Create(infrastructureInfo, _logger);
    }

    private IInfrastructureAdapter FindInfrastructureOrThrow_NeedsReadLock(InfrastructureId id)
    {
      if (!_infrastructureAdapters.TryGetValue(id, out var infrastructure))
      {
        throw new InfrastructureNotFoundException(id.ToString());
      }

      return infrastructure;
    }

    /// <summary>
    /// Returns null for an unknown id, which AddOrUpdateInfrastructure_NeedsWriteLock treats as a
    /// new entry.
    /// </summary>
    private IInfrastructureAdapter FindInfrastructure_NeedsReadLock(InfrastructureId id)
    {
      _infrastructureAdapters.TryGetValue(id, out var infrastructure);
      return infrastructure;
    }

    /// <summary>
    /// Returns the first adapter whose address counts as equal to the given type and address. The
    /// type is used only to pick the default port, so an entry of another type with the same
    /// address also matches.
    /// </summary>
    private bool TryFindInfrastructureWithAddress(InfrastructureType type, ServiceAddress address, out IInfrastructureAdapter infrastructure)
    {
      /* By default, we will never see the port on the hypervisors. Also, if we have a filled in service address on input, but
       * nothing is filled in on the infrastructure, it will be impossible to compare the addresses with each other.
       * To solve this problem, if on the input the port has the same value as the default value, then first we will look for
       * the hypervisor without a filled in port.
       */
      if ((!DefaultPortOfHypervisor.TryGetValue(type, out var defaultPort) || address.Port.HasValue) && (Maybe<ServicePort>) address.Port != defaultPort)
      {
        // An explicit port other than the default, or a type with no default port in the table,
        // needs an exact address match.
        infrastructure = _infrastructureAdapters.Values.FirstOrDefault(i => i.Address.Equals(address));
      }
      else
      {
        // For example, with VmWare and host h, an input without a port or with
        // ServicePort.HttpsPort matches a stored h without a port as well as a stored h with
        // HttpsPort.
        infrastructure = _infrastructureAdapters.Values.FirstOrDefault(i => i.Address.Equals(new ServiceAddress(address.Host, new Maybe<ServicePort>())) || i.Address.Equals(new ServiceAddress(address.Host, defaultPort)));
      }

      return infrastructure != null;
    }

    private TimeSpan GetUpdatePollInterval(InfrastructureType infrastructureType)
    {
      // VMware polls at the interval set for hypervisors that support updates; every other type
      // uses the general update interval.
      return infrastructureType switch
      {
        InfrastructureType.VmWare => _configDataProvider.Behaviours.HypervisorsWithUpdatesSupportedPollInterval,
        _ => _configDataProvider.Behaviours.HypervisorsUpdatePollInterval
      };
    }
  }
}
