/*
 * Describes who may control a task: either no restrictions, or only the listed roles and users.
 */
using System.Collections.Generic;
using System.Linq;

namespace Daldario.Viis.Tasks.Interfaces
{
	public class TaskAccessPolicy
	{
		public TaskAccessMode Mode { get; }
		public IReadOnlyCollection<string> SpecifiedRoles { get; }
		public IReadOnlyCollection<string> SpecifiedUsers { get; }

		public TaskAccessPolicy(
			TaskAccessMode mode,
			IEnumerable<string> specifiedRoles,
			IEnumerable<string> specifiedUsers)
		{
			Mode = mode;
			// ToArray copies the inputs, so later changes to the caller's sequences don't affect
			// the policy; a null sequence throws here.
			SpecifiedRoles = specifiedRoles.ToArray();
			SpecifiedUsers = specifiedUsers.ToArray();
		}

		/// <summary>
		/// A single shared instance with empty role and user lists.
		/// </summary>
		public static TaskAccessPolicy NoRestrictions { get; } = new TaskAccessPolicy(
			mode: TaskAccessMode.NoRestrictions,
			specifiedRoles: Enumerable.Empty<string>(),
			specifiedUsers: Enumerable.Empty<string>());

		public static TaskAccessPolicy CreateAllowSpecified(
			IEnumerable<string> allowedRoles,
			IEnumerable<string> allowedUsers)
		{
			return new TaskAccessPolicy(
				mode: TaskAccessMode.AllowSpecifiedToControl,
				specifiedRoles: allowedRoles,
				specifiedUsers: allowedUsers);
		}
		
		/// <summary>
		/// Prints only the mode, for example {Mode='NoRestrictions'}, without the roles or users.
		/// </summary>
		public override string ToString() => $"{{{nameof(Mode)}='{Mode}'}}";
	}
}
