/*
 * Resolves task and stage blueprint objects from an IServiceProvider by each registration's
 * BlueprintType, and carries a fixed flag telling callers whether rollback exceptions are ignored.
 */
using System;
using Daldario.Viis.Tasks.Interfaces;

namespace Daldario.Viis.Tasks.Core
{
    public class ServiceProviderBlueprintInstantiator : ITaskBlueprintInstantiator, ITaskStageBlueprintInstantiator
    {
        private readonly IServiceProvider _serviceProvider;

        public ServiceProviderBlueprintInstantiator(IServiceProvider serviceProvider, bool ignoreRollbackErrors)
        {
            _serviceProvider = serviceProvider;
            IgnoreRollbackExceptions = ignoreRollbackErrors;
        }

        /// <summary>
        /// GetService returns null for an unregistered type, and casting null gives null, so
        /// callers get null rather than an exception; a resolved object of the wrong type throws
        /// InvalidCastException.
        /// </summary>
        public ITaskBlueprint Instantiate(TaskBlueprintRegistration blueprintRegistration) => (ITaskBlueprint)_serviceProvider.GetService(blueprintRegistration.BlueprintType);
        public ITaskStageBlueprint Instantiate(TaskStageBlueprintRegistration stageBlueprintRegistration) => (ITaskStageBlueprint)_serviceProvider.GetService(stageBlueprintRegistration.BlueprintType);

        public bool IgnoreRollbackExceptions { get; }
    }
}
