/*
 * Base for the steps of ActiveInfrastructure's loop. Each action shares the loop's Infrastructure
 * object and may replace the cache through ref. Process returning true tells the loop to wait
 * DelayPeriod.
 */
using System;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Models;

namespace Daldario.Virtualization.Core
{
    internal abstract class InfrastructureAction
    {
        public TimeSpan DelayPeriod { get; protected set; }

        protected Infrastructure Infrastructure { get; }
        protected IComponentLogger Logger { get; }


        protected InfrastructureAction(Infrastructure infrastructure, IComponentLogger logger)
        {
            Infrastructure = infrastructure;
            Logger = logger;
        }


        public abstract bool Process(IVirtualizationServiceFacade service, ref InventoryUpdatesCache cache);
    }
}
