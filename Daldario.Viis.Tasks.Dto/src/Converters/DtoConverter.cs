/*
 * Converts task model objects into serializable DTOs, and task-state strings back into model
 * states, with DtoMappings supplying the state mapping both ways. TaskInfo conversion recurses
 * into child tasks and passes one HashSet through the whole tree, so a task met twice throws
 * instead of looping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Common;

using Daldario.Viis.Tasks.Interfaces;

namespace Daldario.Viis.Tasks.Dto.Converters
{
    public static class DtoConverter
    {
        /// <summary>
        /// One string can map to several TaskState values, and an unmapped string throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static TaskState[] ToModel(this string taskState)
        {
            if (!DtoMappings.DtoTaskStateMapper.TryGetEnumValues(taskState, out var result))
            {
                throw new ArgumentOutOfRangeException(nameof(taskState), taskState, null);
            }

            return result;
        }

        public static ErrorResponse.ErrorDto ToDto(this TaskErrorInfo errorInfo)
        {
            return new ErrorResponse.ErrorDto
            {
                Code = errorInfo.Code,
                Title = errorInfo.Title,
                Detail = errorInfo.Detail
            };
        }

        public static TaskDto ToDto(this TaskInfo taskInfo, HashSet<TaskInfo> processedNodes = null)
        {
            // The recursive calls share this one set, so it holds every task visited so far in the
            // tree, not only the ancestors. A task listed under two parents therefore also throws.
            processedNodes ??= new HashSet<TaskInfo>();

            if (!processedNodes.Add(taskInfo))
            {
                // The message lists every visited task by id, parent id and type, to help locate
                // the repeat.
                var stringItems = new StringBuilder();
                foreach (var item in processedNodes)
                {
                    stringItems.AppendLine($"[Id={item.Id}, ParentId={item.ParentTaskId}, Type={item.Type}]");
                }

                var errMessage = $"{nameof(ToDto)}" +
                                 $" Recursion occurred in {nameof(TaskInfo)} child nodes." +
                                 $" ProcessedItems: {stringItems.ToString()}";

                throw new ArgumentException(errMessage);
            }

            // Null children, parameters and error stay null. The result goes out twice: wrapped in
            // a ResultDto for XML, and as the raw object for JSON.
            var dto = new TaskDto
            {
                Id = taskInfo.Id,
                CreationTime = taskInfo.CreationTime.UtcDateTime,
                StateChangeTime = taskInfo.StateChangeTime.UtcDateTime,
                ProgressChangeTime = taskInfo.ProgressChangeTime.UtcDateTime,
                StartTime = taskInfo.StartTime?.UtcDateTime,
                State = taskInfo.State.ToDto(),
                Stage = taskInfo.Stage,
                Type = taskInfo.Type,
                Progress = taskInfo.Progress,
                Error = taskInfo.ErrorInfo?.ToDto(),
                ParentId = taskInfo.ParentTaskId,
                ChildTasks = taskInfo.ChildTasks?.Select(x => x.ToDto(processedNodes)).ToList(),
                Parameters = taskInfo.Data?.Select(x => new ParameterDto { Key = x.Key, Value = x.Value }).ToList(),
                XmlResult = new ResultDto { Entity = taskInfo.Result },
                JsonResult = taskInfo.Result
            };

            return dto;
        }

        public static TaskListDto ToDto(this IEnumerable<TaskInfo> taskInfos)
        {
            // Each top-level task starts with its own fresh set, so one task repeated in the list
            // does not throw.
            return new TaskListDto { Items = taskInfos.Select(x => x.ToDto()).ToArray() };
        }

        public static string ToDto(this TaskState taskState)
        {
            if (!DtoMappings.DtoTaskStateMapper.TryGetStringValue(taskState, out var result))
            {
                throw new ArgumentOutOfRangeException(nameof(taskState), taskState, null);
            }

            return result;
        }
    }
}
