/*
 * Rejects a deployment scenario before it runs if it names the same SVM twice on one
 * infrastructure, or if an unfinished task already works on one of its SVMs. Each public static
 * entry point builds a short-lived instance with a selector that picks the identifier to compare:
 * the SVM name for deploy, the SVM id for configure and delete. The constructor groups the
 * scenario's SVM configs into selected identifiers per infrastructure. CheckDuplicatedSvm then
 * looks inside each group, and CheckLockedSvm compares the groups against entries collected from
 * all unfinished tasks in the task manager. Both checks log and throw on the first hit.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Extensions;
using Daldario.VIIS.Logging;
using Daldario.Virtualization3.Core.Tasks;
using Daldario.Virtualization3.Core.Tasks.Deploy;
using Daldario.Virtualization3.Interfaces.Exceptions;
using Daldario.Virtualization3.Interfaces.Models.Scenarios;

namespace Daldario.Virtualization3.Core
{
    internal sealed class DeploymentParameterValidator
    {
        private readonly ITaskManager _taskManager;
        private readonly IComponentLogger _logger;
        /// <summary>
        /// Chooses which field of a ValidationParameters is compared. It is applied to the
        /// scenario's own entries and to entries taken from running tasks, so both sides are always
        /// compared by the same field.
        /// </summary>
        private readonly Func<ValidationParameters, string> _validationIdSelector;
        private readonly SvmScenario _svmScenario;
        /// <summary>
        /// Maps each infrastructure id to the selected identifiers of the scenario's SVMs on it, in
        /// config order. It is built once in the constructor and read by both checks.
        /// </summary>
        private readonly Dictionary<string, string[]> _validationIdsByInfrastructureId;

        private DeploymentParameterValidator(ITaskManager taskManager, IComponentLogger logger, SvmScenario svmScenario,
                                             Func<ValidationParameters, string> validationIdSelector)
        {
            _taskManager = taskManager;
            _logger = logger.CreateChildLogger(GetType());
            _svmScenario = svmScenario;
            _validationIdSelector = validationIdSelector;
            // Must stay last, because the mapper reads _svmScenario, _validationIdSelector and
            // _logger, which are assigned above it.
            _validationIdsByInfrastructureId = CreateValidationIdsByInfrastructureIdMapper();
        }

        /// <summary>
        /// One SVM reference, taken either from the scenario being validated (TaskId is null) or
        /// from a running task. SvmId and SvmName can each be null.
        /// </summary>
        internal sealed class ValidationParameters
        {
            public string TaskId { get; init; }
            public string InfrastructureId { get; init; }
            public string SvmId { get; init; }
            public string SvmName { get; init; }
        }

        /// <summary>
        /// Проверка параметров для Deploy задачи
        /// </summary>
        /// <exception cref="SvmDuplicatedException">SVM с одинаковыми ИД или именем</exception>
        /// <exception cref="SvmLockedException">SVM с одинаковыми ИД или именем уже задействован в другой задачи </exception>
        public static void CheckDeployParameters(ITaskManager taskManager, IComponentLogger logger, SvmScenario svmScenario)
        {
            // Deploy compares SVMs by name, while configure and delete below compare them by
            // SvmId.
            CheckDeploymentParameters(taskManager, logger, svmScenario, parameter => parameter.SvmName);
        }

        /// <summary>
        /// Проверка параметров для Configure задачи
        /// </summary>
        /// <exception cref="SvmDuplicatedException">SVM с одинаковыми ИД или именем</exception>
        /// <exception cref="SvmLockedException">SVM с одинаковыми ИД или именем уже задействован в другой задачи </exception>
        public static void CheckConfigureParameters(ITaskManager taskManager, IComponentLogger logger, SvmScenario svmScenario)
        {
            CheckDeploymentParameters(taskManager, logger, svmScenario, parameter => parameter.SvmId);
        }

        /// <summary>
        /// Проверка параметров для Delete задачи
        /// </summary>
        /// <exception cref="SvmDuplicatedException">SVM с одинаковыми ИД или именем</exception>
        /// <exception cref="SvmLockedException">SVM с одинаковыми ИД или именем уже задействован в другой задачи </exception>
        public static void CheckDeleteParameters(ITaskManager taskManager, IComponentLogger logger, SvmScenario svmScenario)
        {
            CheckDeploymentParameters(taskManager, logger, svmScenario, parameter => parameter.SvmId);
        }

        /// <summary>
        /// Each call builds a fresh instance, so the grouping and the selector are never shared
        /// between calls.
        /// </summary>
        private static void CheckDeploymentParameters(ITaskManager taskManager, IComponentLogger logger,
                                                      SvmScenario svmScenario, Func<ValidationParameters, string> validationIdSelector)
        {
            var validator = new DeploymentParameterValidator(taskManager, logger, svmScenario, validationIdSelector);

            validator.CheckDeploymentParameters();
        }

        private void CheckDeploymentParameters()
        {
            // Duplicates inside the scenario are checked first, so a scenario with both problems
            // raises SvmDuplicatedException rather than SvmLockedException.
            CheckDuplicatedSvm();

            CheckLockedSvm();
        }

        private void CheckDuplicatedSvm()
        {
            foreach (var infrastructureId in _validationIdsByInfrastructureId.Keys)
            {
                // A new set is made for each infrastructure, so the same identifier on two
                // different infrastructures is not treated as a duplicate.
                var valueHashSet = new HashSet<string>();
                // HashSet.Add returns false for an identifier already seen, so FirstOrDefault
                // stops at its second occurrence. For ["a","b","a"] it yields "a", and the set
                // only fills up to that point.
                var duplicates = _validationIdsByInfrastructureId[infrastructureId]
                                .FirstOrDefault(id => !valueHashSet.Add(id));

                if (duplicates != null)
                {
                    _logger.Warn($"Found duplicated SVM id '{duplicates}' for infrastructure '{infrastructureId}'");
        
                    throw new SvmDuplicatedException(infrastructureId, duplicates);
                }
            }
        }

        private void CheckLockedSvm()
        {
            // Running-task entries are grouped by infrastructure, so each scenario infrastructure
            // is matched only against tasks on that same infrastructure.
            var validationIdsByInfrastructureIdInTasks = GetTasksValidationParameters()
                                                        .GroupBy(parameter => parameter.InfrastructureId)
                                                        .ToDictionary(group => group.Key, group => group.ToArray());

            foreach (string infrastructureId in _validationIdsByInfrastructureId.Keys)
            {
                if (validationIdsByInfrastructureIdInTasks.TryGetValue(infrastructureId,
                                                                       out var validationParametersByIdInTasks))
                {
                    // Finds the first task entry whose selected identifier equals any scenario
                    // identifier on this infrastructure. For example, scenario names
                    // ["web1","db1"] and a running deploy of "db1" match on "db1".
                    ValidationParameters validationParametersInTask = validationParametersByIdInTasks
													  .FirstOrDefault(parameter => _validationIdsByInfrastructureId[infrastructureId]
                                                                        .Any(validatedId => validatedId == _validationIdSelector(parameter)));

                    if (validationParametersInTask != null)
                    {
                        // The reported identifier is the task's value, which equals the matching
                        // scenario value.
                        var svmIdentifierInName = _validationIdSelector(validationParametersInTask);
                        var taskId = validationParametersInTask.TaskId;

                        _logger.Info($"Found existing (locked) SVM id '{svmIdentifierInName}' for infrastructure '{infrastructureId}' in task = {taskId}");
  
						throw new SvmLockedException(infrastructureId, svmIdentifierInName, taskId);
                    }
                }
            }
        }

        private List<ValidationParameters> GetTasksValidationParameters()
        {
            // Only tasks whose state has not finished can lock an SVM; finished tasks are dropped
            // here.
            IEnumerable<TaskInfo> deployTasks = _taskManager.GetTasks().Where(taskInfo => !taskInfo.State.HasFinished());

            var validationParameters = new List<ValidationParameters>();

            foreach (var taskInfo in deployTasks)
            {
                // The multiple-deployment test comes first and the branches exclude each other, so
                // a task recognised as multiple is never also read as a single deploy.
                if (taskInfo.IsMultipleDeploymentTask())
                {
                    // A parameter of another type, or a null scenario, yields null here. Such a
                    // task is logged and skipped instead of failing the validation.
                    var svmScenario = (taskInfo.Parameter as MultipleSvmBlueprintParametersBase)?.SvmScenario;
                    if (svmScenario == null)
                    {
                        _logger.Warn($"Cannot get svmScenario from multiple deployment task '{taskInfo.Id}', type '{taskInfo.Type}', taskState '{taskInfo.State}'.");

                        continue;
                    }

                    validationParameters
                       .AddRange(GetValidationParametersFromMultipleDeploymentTask(taskInfo, svmScenario));

                }
                else if (taskInfo.IsDeployTask())
                {
                    // Returns null when the svmId or the infrastructure cannot be read, and that
                    // task then takes no part in the lock check.
                    ValidationParameters parameters = GetValidationParametersFromDeploymentTask(taskInfo);
                    if (parameters != null)
                        validationParameters.Add(parameters);
                }
            }

            return validationParameters;
        }

        private Dictionary<string, string[]> CreateValidationIdsByInfrastructureIdMapper()
        {
            // Reuses the task extraction with no task, so TaskId stays null for the scenario's own
            // entries. Selected values are then collected per infrastructure through
            // SelectNonDefault.
            return GetValidationParametersFromMultipleDeploymentTask(null, _svmScenario)
                            .GroupBy(parameter => parameter.InfrastructureId)
                            .ToDictionary(group => group.Key, group => group.SelectNonDefault(_validationIdSelector).ToArray());
        }

        private List<ValidationParameters> GetValidationParametersFromMultipleDeploymentTask(TaskInfo taskInfo,
                                                                                             SvmScenario svmScenario)
        {
            // If SvmConfigs is null, the ?. chain gives null and ?? substitutes an empty list. A
            // scenario without configs then yields an empty mapping, and both checks pass.
            return svmScenario.SvmConfigs
                             ?.SelectNonDefault(svmConfig =>
                                                {
                                                    try
                                                    {
                                                        // A null DeploymentInfo or DeploymentTarget throws
                                                        // here and is caught below, so a malformed config is
                                                        // logged and left out instead of aborting the whole
                                                        // check.
                                                        var infrastructureId = svmConfig.DeploymentInfo.DeploymentTarget.InfrastructureId;
                                                        var svmId = svmConfig.DeploymentInfo.DeploymentTarget.SvmId;
                                                        var svmName = svmConfig.SvmSettings?.Name;
                                    
                                                        // A config with neither an id nor a name cannot be
                                                        // matched, so it gives null. A config that has only
                                                        // one of the two is kept.
                                                        if (string.IsNullOrWhiteSpace(svmId) &&
                                                            string.IsNullOrWhiteSpace(svmName))
                                                            return null;

                                                        return new ValidationParameters()
                                                        {
                                                            TaskId = taskInfo?.Id,
                                                            InfrastructureId = infrastructureId,
                                                            SvmId = svmId,
															SvmName = svmName
                                                        };
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        _logger.Warn(ex, "Failed to extract data from SvmConfig.");

                                                        return null;
                                                    }
                                                })
                             .ToList() ??
                   new List<ValidationParameters>();
        }

        private ValidationParameters GetValidationParametersFromDeploymentTask(TaskInfo taskInfo)
        {
            // The key lookup ignores case, so "SvmId" or "SVMID" also match. For single deploy
            // tasks the id comes from the task's Data, not from its parameter.
            var svmId = taskInfo.Data?.FirstOrDefault(item => string.Equals(item.Key, "svmId", StringComparison.OrdinalIgnoreCase)).Value;
            if (string.IsNullOrWhiteSpace(svmId))
            {
                _logger.Trace($"Cannot get svmId from deployment details from task '{taskInfo.Id}', type '{taskInfo.Type}', taskState '{taskInfo.State}'.");

                return null;
            }

            // The infrastructure is read from the deploy parameter's config. A parameter of
            // another type, or any null link in the chain, gives null, and the task is skipped
            // with a warning.
            var infrastructureId = (taskInfo.Parameter as DeployBlueprintParametersBase)?.SvmConfig?.DeploymentInfo?.DeploymentTarget?.InfrastructureId;
            if (infrastructureId == null)
            {
                _logger.Warn($"Failed to get infrastructureId from task '{taskInfo.Id}', type '{taskInfo.Type}', taskState '{taskInfo.State}'.");

                return null;
            }
            
            // TaskId is filled here, unlike scenario entries, so SvmLockedException can name the
            // task that holds the SVM. SvmName comes from the parameter and may be null.
            return new ValidationParameters()
            {
                TaskId = taskInfo.Id,
                InfrastructureId = infrastructureId,
                SvmId = svmId,
                SvmName = (taskInfo.Parameter as DeployBlueprintParametersBase)?.SvmConfig?.SvmSettings?.Name
            };
        }
    }
}
