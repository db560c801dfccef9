using System;
using Configuration.Settings;

namespace Configuration.Model
{
    /// <summary>
    /// Interface for behaviours configuration.
    /// </summary>
    public interface IBehavioursConfigDataProvider
    {
        /// <summary>
        /// Gets or sets kce server hypervisor update poll interval.
        /// </summary>
        /// <remarks>
        /// Max TimeSpan value equals infinity.
        /// </remarks>
        TimeSpan HypervisorsUpdatePollInterval { get; set; }

        /// <summary>
        /// Gets or sets kce server hypervisor update poll interval for supporting updates hypervisors.
        /// </summary>
        /// <remarks>
        /// Max TimeSpan value equals infinity.
        /// </remarks>
        TimeSpan HypervisorsWithUpdatesSupportedPollInterval { get; set; }

        /// <summary>
        /// Gets or sets kce server hypervisors reconnection interval.
        /// </summary>
        /// <remarks>
        /// If kce server failed to connect to some hypervisor (e.g. VC server) it will try to reconnect after this interval.
        /// Max TimeSpan value equals infinity.
        /// </remarks>
        TimeSpan InfrastructuresReconnectInterval { get; set; }

        /// <summary>
        /// Gets or sets kce server behavior on unknown infrastructure requests.
        /// </summary>
        /// <remarks>
        /// If <see cref="UnknownInfrastructureBehavior"/> equals <see cref="UnknownInfrastructureBehavior.ReturnNotFound" />
        /// then KSVA will return NotFound error on unknown infrastructure requests.
        /// If <see cref="UnknownInfrastructureBehavior"/> equals <see cref="UnknownInfrastructureBehavior.ReturnEmptyList" />
        /// then KSVA will return empty list on unknown infrastructure requests.
        /// </remarks>
        UnknownInfrastructureBehavior UnknownInfrastructureBehavior { get; set; }

        /// <summary>
        /// Gets or sets the cache maximum size for saving the number of updates.
        /// </summary>
        /// <remarks>
        /// Zero value equals no limit.
        /// </remarks>
        uint InventoryUpdatesCacheMaxValue { get; set; }
    }
}
