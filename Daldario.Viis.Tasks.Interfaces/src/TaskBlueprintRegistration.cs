/*
 * An immutable description of a task blueprint: its name and description, plus the blueprint,
 * parameter, result and rollback info types.
 */
using System;

namespace Daldario.Viis.Tasks.Interfaces
{
	public class TaskBlueprintRegistration
	{
		public string Name { get; }
		public string Description { get; }
		public Type BlueprintType { get; }
		public Type ParameterType { get; }
		public Type ResultType { get; }
		public Type RollbackInfoType { get; }

		public TaskBlueprintRegistration(
			string name,
			string description,
			Type blueprintType,
			Type parameterType,
			Type resultType,
			Type rollbackInfoType)
		{
			Name = name;
			Description = description;
			BlueprintType = blueprintType;
			ParameterType = parameterType;
			ResultType = resultType;
			RollbackInfoType = rollbackInfoType;
		}
		
		/// <summary>
		/// Prints only the name, in the form {Name='value'}.
		/// </summary>
		public override string ToString() => $"{{{nameof(Name)}='{Name}'}}";
	}
}
