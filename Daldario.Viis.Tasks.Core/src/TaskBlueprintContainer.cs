/*
 * Gathers blueprint registrations from every ITaskBlueprintProvider in the service provider into
 * one list and answers lookups by blueprint type or by name. A reader/writer lock guards the list.
 * Initialize fills the list once, and Stop empties it so the next Initialize reloads it. Lookups
 * made before Initialize, or after Stop, find nothing and return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;
using Daldario.Synchronization;
using Daldario.Viis.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Daldario.Viis.Tasks.Core
{
    public class TaskBlueprintContainer : ITaskBlueprintContainer, IInitializableService
    {
        private readonly IServiceProvider _serviceProvider;
        public bool IsInitialized { get; private set; }
        private readonly List<TaskBlueprintRegistration> _blueprints = new List<TaskBlueprintRegistration>();
        /// <summary>
        /// Initialize and Stop hold this lock through WriteLocker, and both lookups hold it through
        /// ReadLocker, each for the length of its using block.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        public TaskBlueprintContainer(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        ///  This will register all blueprints supplied by the registered blueprint providers
        /// </summary>
        public void Initialize()
        {
            using (new WriteLocker(_lock))
            {
                // Checking the flag inside the write lock makes a repeated or concurrent call
                // return early. Without the check, the same blueprints would be registered again
                // and would throw as duplicates.
                if (IsInitialized)
                {
                    return;
                }

                // If a provider yields a duplicate, the ArgumentException leaves this method. The
                // entries added before it stay in the list, and IsInitialized stays false.
                foreach (TaskBlueprintRegistration registration in _serviceProvider.GetServices<ITaskBlueprintProvider>().SelectMany((x) => x.GetBlueprints()))
                {
                    RegisterBlueprint_NeedsWriteLock(registration);
                }

                IsInitialized = true;
            }
        }

        public bool TryGetBlueprint<T>(out TaskBlueprintRegistration blueprint) where T: ITaskBlueprint
        {
            using (new ReadLocker(_lock))
            {
                // SingleOrDefault throws if more than one entry matches, but registration rejects
                // a repeated type, so at most one entry matches.
                blueprint = _blueprints.SingleOrDefault(x => x.BlueprintType == typeof(T));
                return blueprint != null;
            }
        }

        public bool TryGetBlueprint(string name, out TaskBlueprintRegistration blueprint)
        {
            using (new ReadLocker(_lock))
            {
                // The name match is an ordinal, case-sensitive string equality.
                blueprint = _blueprints.SingleOrDefault(x => x.Name == name);
                return blueprint != null;
            }
        }

        /// <summary>
        /// Clears the flag and the registered blueprints, so a later Initialize registers the
        /// providers' blueprints again.
        /// </summary>
        public void Stop()
        {
            using (new WriteLocker(_lock))
            {
                if (IsInitialized is false)
                {
                    return;
                }

                _blueprints.Clear();
                IsInitialized = false;
            }
        }

        private void RegisterBlueprint_NeedsWriteLock(TaskBlueprintRegistration blueprintRegistration)
        {
            // A registration is rejected when either its name or its type is already present. For
            // example, a new name paired with an already registered type still throws.
            if (_blueprints.Any(x => x.Name == blueprintRegistration.Name || x.BlueprintType == blueprintRegistration.BlueprintType))
            {
                throw new ArgumentException("The blueprint registration must be unique.");
            }

            _blueprints.Add(blueprintRegistration);
        }
    }
}
