/*
 * Holds polling, reconnect and inventory-cache settings that ConfigDataProvider reads under
 * Behaviours; each interval is configured in seconds.
 */
using System;
using Configuration.Settings;

namespace Configuration.Model
{
    public class BehavioursConfigDataProvider : IBehavioursConfigDataProvider
    {
        public TimeSpan HypervisorsUpdatePollInterval { get; set; }

        public TimeSpan HypervisorsWithUpdatesSupportedPollInterval { get; set; }

        public TimeSpan InfrastructuresReconnectInterval { get; set; }

        public UnknownInfrastructureBehavior UnknownInfrastructureBehavior { get; set; }

        public uint InventoryUpdatesCacheMaxValue { get; set; }
    }
}
