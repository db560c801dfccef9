/*
 * Keeps one NsxConnection per infrastructure and persists their NSX-T settings through
 * INsxTRepository. Initialize rebuilds connections from saved settings,
 * RegisterNsxForInfrastructure saves settings and replaces any existing connection, and
 * RemoveNsxConnection disconnects a connection and deletes its settings. Stop disconnects all
 * connections without touching saved settings, so a later Initialize restores them. The map is
 * guarded by a ReaderWriterLockSlim: lookups take the read lock and every change takes the write
 * lock. Only VmWare infrastructures with NsxType.NsxT are accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Daldario.Synchronization;
using Daldario.Synchronization.Extensions;
using Daldario.VIIS.Logging;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Infrastructures.Model.Nsx;

using Daldario.Viis.Infrastructures.NsxT;

namespace Daldario.Viis.Infrastructures.Core
{
    public class NsxManager : INsxManager
    {
        /// <summary>
        /// A settable static field, so code in this assembly can replace how facades are built;
        /// every connection created here goes through it.
        /// </summary>
        internal static Func<NsxConnectionSettings, IIdMappingsCache, IComponentLogger, INsxFacade> NsxTFacadeFactory = (nsxConnectionSettings, idMappingsCache, logger) => new NsxTFacade(nsxConnectionSettings, idMappingsCache, logger);
        private readonly IComponentLogger _logger;
        private readonly INsxTRepository _nsxTRepository;
        private readonly IIdMappingsCache _idMappingsCache;
        private readonly ReaderWriterLockSlim _locker = new ReaderWriterLockSlim();
        private readonly IReadOnlyCollection<InfrastructureType> _supportedInfrastructureTypes = new[] { InfrastructureType.VmWare };
        private readonly IDictionary<InfrastructureId, INsxConnection> _infrastructureIdToNsxConnection = new Dictionary<InfrastructureId, INsxConnection>();

        public NsxManager(INsxTRepository nsxTRepository, IIdMappingsCache idMappingsCache, IComponentLogger parentComponentLogger)
        {
            _logger = parentComponentLogger.CreateChildLogger(GetType());
            _nsxTRepository = nsxTRepository;
            _idMappingsCache = idMappingsCache;
        }

        public void Initialize(IInfrastructureAdapter[] infrastructures)
        {
            _logger.Trace($"{nameof(NsxConnectionSettings)}: initialize");
            
            using (_locker.WriteLock())
            {
                foreach (var infrastructure in infrastructures)
                {
                    // Errors are caught per infrastructure so one bad entry does not stop the
                    // others. A missing connection record is logged at Info level rather than as
                    // an error.
                    try
                    {
                        // Unsupported infrastructure types are skipped silently, and only
                        // infrastructures with saved settings get a connection.
                        if (!_supportedInfrastructureTypes.Contains(infrastructure.Type))
                        {
                            continue;
                        }

                        if (_nsxTRepository.TryGetConnectionInfo(infrastructure.Id, out NsxConnectionSettings nsxConnectionSettings))
                        {
                            // Connect only starts the background check, so the connection is
                            // stored without waiting for NSX. Calls on it throw
                            // NsxNotConnectedException until a check succeeds.
                            var newNsxConnection = new NsxConnection(NsxTFacadeFactory(nsxConnectionSettings, _idMappingsCache, _logger), _logger);
                            newNsxConnection.Connect();
                            _infrastructureIdToNsxConnection[infrastructure.Id] = newNsxConnection;
                        }
                    }
                    catch (NsxConnectionNotFoundException e)
                    {
                        _logger.Info(e, $"Nsx connection not found for infrastructure {infrastructure.Id}");
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, $"Error while loading Nsx connection settings for infrastructure {infrastructure.Id}");
                    }
                }
            }
        }

        public void CheckIsNsxSupportedForInfrastructure(IInfrastructureAdapter infrastructure, NsxConnectionSettings nsxConnectionSettings)
        {
            using (_locker.WriteLock())
            {
                ThrowIfInfrastructureNotSupported(infrastructure.Type, nsxConnectionSettings.Type);
            }
        }

        public void RegisterNsxForInfrastructure(IInfrastructureAdapter infrastructure, NsxConnectionSettings nsxConnectionSettings)
        {
            using (_locker.WriteLock())
            {
                ThrowIfInfrastructureNotSupported(infrastructure.Type, nsxConnectionSettings.Type);

                var infrastructureId = infrastructure.Id;
                // The existing connection is removed first because removal also deletes the saved
                // settings; doing it after SaveConnectionInfo would erase the new ones.
                if (_infrastructureIdToNsxConnection.TryGetValue(infrastructureId, out _))
                {
                    RemoveNsxConnection_NeedsWriteLock(infrastructureId);
                }

                if (nsxConnectionSettings.Type == NsxType.NsxT)
                {
                    _nsxTRepository.SaveConnectionInfo(infrastructureId, nsxConnectionSettings);
                    var nsxTConnection = new NsxConnection(NsxTFacadeFactory(nsxConnectionSettings, _idMappingsCache, _logger), _logger);
                    nsxTConnection.Connect();
                    _infrastructureIdToNsxConnection[infrastructure.Id] = nsxTConnection;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("NSX type", nsxConnectionSettings.Type, "Unknown NSX type");
                }
            }
        }

        public void RemoveNsxConnection(InfrastructureId infrastructureId)
        {
            using (_locker.WriteLock())
            {
                RemoveNsxConnection_NeedsWriteLock(infrastructureId);
            }
        }

        public INsxConnection GetNsxConnectionForInfrastructure(InfrastructureId infrastructureId)
        {
            using (_locker.ReadLock())
            {
                ThrowIfNsxConnectionDoesntExist(infrastructureId);
                // The existence check and the lookup run under one read lock, so no removal can
                // happen between them.
                return _infrastructureIdToNsxConnection[infrastructureId];
            }
        }

        public bool TryGetNsxConnectionForInfrastructure(InfrastructureId infrastructureId, out INsxConnection nsxConnection)
        {
            using (_locker.ReadLock())
            {
                return _infrastructureIdToNsxConnection.TryGetValue(infrastructureId, out nsxConnection);
            }
        }

        public ISecurityService GetSecurityServiceForInfrastructure(InfrastructureId infrastructureId)
        {
            using (_locker.ReadLock())
            {
                ThrowIfNsxConnectionDoesntExist(infrastructureId);
                // Returns the same object as GetNsxConnectionForInfrastructure, typed as
                // ISecurityService.
                return _infrastructureIdToNsxConnection[infrastructureId];
            }
        }

        public void Stop()
        {
            _logger.Trace($"{nameof(NsxConnectionSettings)}: stop started");
            using (_locker.WriteLock())
            {
                foreach (var connection in _infrastructureIdToNsxConnection.Values)
                {
                    connection.Disconnect();
                }

                // Saved settings stay in the repository; only the in-memory connections are
                // dropped.
                _infrastructureIdToNsxConnection.Clear();
            }

            _logger.Trace($"{nameof(NsxConnectionSettings)} stop finished");
        }

        /// <summary>
        /// The caller must hold the write lock. Throws NsxConnectionNotFoundException for an
        /// unknown id. The connection is disconnected before it leaves the map, and Disconnect can
        /// wait up to a minute for its check task while the lock is held.
        /// </summary>
        private void RemoveNsxConnection_NeedsWriteLock(InfrastructureId infrastructureId)
        {
            ThrowIfNsxConnectionDoesntExist(infrastructureId);

            var nsxFacadeToRemove = _infrastructureIdToNsxConnection[infrastructureId];
            nsxFacadeToRemove.Disconnect();
            _infrastructureIdToNsxConnection.Remove(infrastructureId);

            if (nsxFacadeToRemove.NsxConnectionSettings.Type == NsxType.NsxT)
            {
                _nsxTRepository.DeleteConnectionInfo(infrastructureId);
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(nsxFacadeToRemove.NsxConnectionSettings.Type), nsxFacadeToRemove.NsxConnectionSettings.Type, "Unknown NSX type");
            }
        }

        private void ThrowIfInfrastructureNotSupported(InfrastructureType infrastructureType, NsxType nsxType)
        {
            if (!_supportedInfrastructureTypes.Contains(infrastructureType) || nsxType != NsxType.NsxT)
            {
                throw new NsxInfrastructureNotSupportedException(infrastructureType, nsxType);
            }
        }

        private void ThrowIfNsxConnectionDoesntExist(InfrastructureId infrastructureId)
        {
            if (!_infrastructureIdToNsxConnection.TryGetValue(infrastructureId, out _))
            {
                throw new NsxConnectionNotFoundException(infrastructureId);
            }
        }
    }
}
