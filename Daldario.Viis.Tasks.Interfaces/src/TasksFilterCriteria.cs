/*
 * A mutable struct of three filter fields for task queries, each of which can be left null.
 */
using System;

namespace Daldario.Viis.Tasks.Interfaces
{
	public struct TasksFilterCriteria
	{
		public DateTimeOffset? CreatedFromTime { get; set; }
		public TaskState[] States { get; set; }
		public string Type { get; set; }
	}
}
