/*
 * Keeps one deploy clone per distinct infrastructure ID and starts each clone's connection at
 * construction, so the connections proceed concurrently before anyone asks for them. Callers look
 * up a clone by its GUID string and await its shared connection task. Disposal waits briefly for
 * each pending connection and disconnects every clone in parallel. The pool owns the clones;
 * anything handed out by GetInfrastructureAsync is disconnected when the pool is disposed.
 */
using Common;
using Common.Extensions;

using Daldario.Virtualization.Models.Exceptions;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Models.Infrastructure;
using Daldario.Virtualization3.Interfaces.Models.Scenarios;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.VIIS.Logging;
using Daldario.Viis.Infrastructures.Interfaces;

namespace Daldario.Virtualization3.Core.Tasks
{
    internal sealed class InfrastructurePool : IInfrastructureDeploymentPool, IDisposable
    {
        private readonly InfrastructureState[] _infrastructureStates;
        private readonly IComponentLogger _logger;
        private bool _disposed;

        public InfrastructurePool(
            IInfrastructuresManager infrastructuresManager,
            SvmConfig[] svmConfigs, IComponentLogger parentComponentLogger)
            : this(
                infrastructuresManager,
                svmConfigs.Select(e => new InfrastructureId(Guid.Parse(e.DeploymentInfo.DeploymentTarget.InfrastructureId)))
                .Distinct().ToArray(),
                parentComponentLogger)
        { }

        public InfrastructurePool(
            IInfrastructuresManager infrastructuresManager,
            InfrastructureId[] infrastructureIds, IComponentLogger parentLogger)
        {
            _logger = parentLogger.CreateChildLogger(typeof(InfrastructurePool));
            _logger.Info($"Created with infrastructureCount = {infrastructureIds.Length}: [{string.Join(", ", infrastructureIds.Select(e => $"{e}"))}]");
            // SelectNoThrow is given an error callback that logs each ID whose clone creation
            // threw.
            _infrastructureStates = infrastructureIds.SelectNoThrow(
                e => CreatedConnected(infrastructuresManager, e, parentLogger),
                (n, e) =>
                {
                    _logger.Error(e, $"Failed to create infrastructure clone for '{n}'");
                })
                .ToArray();
        }

        public async Task<IInfrastructure> GetInfrastructureAsync(string id)
        {
            // A non-GUID string throws FormatException here, before any lookup.
            var inventoryId = new InfrastructureId(Guid.Parse(id));
            var infrastructureState = _infrastructureStates.FirstOrDefault(e => e.Id == inventoryId);
            if (infrastructureState == null)
            {
                _logger.Info(
                    "Infrastructure not found. Available infrastructures: [" + string.Join(", ", _infrastructureStates.Select(e => $"{e.Id}")) + "]");
                throw new InfrastructureNotFoundException(id);
            }
            // Every caller for the same infrastructure awaits the same connection task, so a
            // connection is started at most once per clone.
            return await infrastructureState.GetConnectedAsync();
        }

        private InfrastructureState CreatedConnected(
            IInfrastructuresManager infrastructuresManager, InfrastructureId infrastructureId, IComponentLogger parentLogger)
        {
            _logger.Trace($"Creating infrastructure clone for infrastructure: {infrastructureId}.");
            var infrastructure = infrastructuresManager.CloneInfrastructureForDeploy(infrastructureId, parentLogger);
            try
            {
                // The connection is started but not awaited; only a synchronous throw is caught
                // below, while a faulted or slow connection surfaces later in GetConnectedAsync.
                var connectionTask = infrastructure.ConnectAsync();
                return new InfrastructureState(infrastructure, connectionTask, parentLogger.CreateChildLogger(typeof(InfrastructurePool), $"{infrastructureId}"));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed to connect infrastructure '{infrastructure.InfrastructureInfo.Id}'");
                // The partly created clone is disconnected before rethrowing so it is not left
                // connected without an owner.
                Utils.CallNoThrow(
                    () => { infrastructure.Disconnect(); },
                    exception =>
                    {
                        _logger.Error(exception,
                            $"Failed to disconnect infrastructure '{infrastructure.InfrastructureInfo.Id}'");
                    });
                throw;
            }
        }

        /// <summary>
        /// The finalizer runs only if Dispose was never called or failed before SuppressFinalize.
        /// </summary>
        ~InfrastructurePool()
        {
            Dispose(false);
        }

        /// <summary>
        /// _disposed stops a second pass; the disposing flag does not change what happens, so the
        /// finalizer also disconnects clones.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _logger.Info("Disposing");
                // Running in parallel bounds total disposal time by the slowest clone, roughly one
                // minute, instead of one minute per clone.
                Parallel.ForEach(_infrastructureStates, e => Utils.CallNoThrow(e.Dispose));
                _logger.Info("Disposed");
                _disposed = true;
            }
        }

        public void Dispose()
        {
            // Exceptions are logged and swallowed; SuppressFinalize is reached only if
            // Dispose(true) completed.
            Utils.CallNoThrow(() =>
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            },
            e => _logger.Error(e, "Exception in dispose"));
        }

        /// <summary>
        /// Pairs one clone with its in-flight connection task and a logger named by the
        /// infrastructure ID.
        /// </summary>
        private sealed class InfrastructureState : IDisposable
        {
            private readonly TimeSpan _connectTimeout = TimeSpan.FromMinutes(5);
            private readonly TimeSpan _disconnectTimeout = TimeSpan.FromMinutes(1);
            private readonly IComponentLogger _logger;
            private readonly Task _connectionTask;
            private readonly IInfrastructure _infrastructure;

            public InfrastructureId Id => _infrastructure.InfrastructureInfo.Id;

            public InfrastructureState(IInfrastructure infrastructure, Task connectionTask, IComponentLogger logger)
            {
                _infrastructure = infrastructure;
                _connectionTask = connectionTask;
                _logger = logger;
                _logger.Trace("Created");
            }

            public async Task<IInfrastructure> GetConnectedAsync()
            {
                try
                {
                    // WaitAsync throws TimeoutException after five minutes and rethrows the
                    // connection's own fault if it failed.
                    await _connectionTask.WaitAsync(_connectTimeout);
                    // A completed connection task is not enough; the clone must also report
                    // Connected status.
                    if (_infrastructure.InfrastructureInfo.ConnectionInfo.ConnectionStatus != ConnectionStatus.Connected)
                    {
                        throw new InfrastructureNotConnectedException($"{Id}");
                    }
                    _logger.Trace("Got connected infrastructure");
                    return _infrastructure;
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"Failed getting connected infrastructure: timeout={_connectTimeout.TotalSeconds} sec.");
                    throw;
                }
            }

            public void Dispose()
            {
                _logger.Trace("Disposing");
                Utils.CallNoThrow(() =>
                {
                    // Task.Wait throws AggregateException if the connection faulted, which skips
                    // Disconnect and is only logged; a plain timeout still falls through to
                    // Disconnect.
                    if (!_connectionTask.Wait(_disconnectTimeout))
                    {
                        _logger.Info($"Timeout while waiting connection to infrastructure operation: timeout={_disconnectTimeout.TotalSeconds} sec.");
                    }
                    _infrastructure.Disconnect();
                },
                e => _logger.Error(e, "Exception in dispose"));
                _logger.Trace("Disposed");
            }
        }
    }
}
