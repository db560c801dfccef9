/*
 * Holds an authorization role read from vSphere as an immutable id, name and sequence of privilege
 * ids, with a null privilege array turned into an empty sequence.
 */
using System.Collections.Generic;

namespace Daldario.Viis.Hypervisors.VmWare
{
    public class Role
    {
        public Role(VimApi.AuthorizationRole role) : this(role.roleId, role.name, role.privilege ?? System.Array.Empty<string>())
        {
        }

        private Role(int id, string name, IEnumerable<string> privilegeIds)
        {
            RoleId = id;
            Name = name;
            Privileges = privilegeIds;
        }
        
        public int RoleId { get; }

        public string Name { get; }

        public IEnumerable<string> Privileges { get; }
    }
}
