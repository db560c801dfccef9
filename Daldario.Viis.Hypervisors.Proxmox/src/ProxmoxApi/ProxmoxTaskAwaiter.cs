/*
 * Polls a task's status once per second until it is no longer running, then turns any exit status
 * other than OK into an exception. The hypervisor client and the state controller each build one
 * over their executor, which makes their asynchronous requests synchronous for callers.
 */
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi;

/// <summary>
///     Class for waiting Proxmox tasks.
/// </summary>
public class ProxmoxTaskAwaiter
{
    private static readonly TimeSpan OneSecond = TimeSpan.FromSeconds(1);

    private readonly IProxmoxCommandExecutor _commandExecutor;
    private readonly IComponentLogger _logger;

    /// <summary>
    ///     Proxmox task awaiter constructor.
    /// </summary>
    public ProxmoxTaskAwaiter(IProxmoxCommandExecutor commandExecutor, IComponentLogger parentComponentLogger)
    {
        _commandExecutor = commandExecutor;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    /// <summary>
    ///     Waits for task by id while it is running.
    /// </summary>
    public void WaitForTask(string withId)
    {
        while (true)
        {
            var proxmoxTaskModel =
                _commandExecutor.ExecuteGetRequest<TaskModel>($"tasks/{withId}/status", isSudo: true);

            // Any status other than running, including null or an unexpected value, ends the
            // polling.
            if (proxmoxTaskModel.Status != "running")
            {
                // Only the exact string OK counts as success; a null exit status also throws.
                if (proxmoxTaskModel.ExitStatus != "OK")
                {
                    _logger.Error($"Task with id '{withId}' has exited with status '{proxmoxTaskModel.ExitStatus}'");

                    throw new Exception(
                        $"Task with id '{withId}' has exited with status '{proxmoxTaskModel.ExitStatus}'."
                    );
                }

                break;
            }

            // Sleeps the calling thread between polls, so the caller is blocked for the task's
            // whole duration.
            Thread.Sleep(OneSecond);
        }
    }
}
