/*
 * Helpers on managed object references: identity and type tests, plus single-object property
 * queries built with QueryBuilder and run on a VCenterSession. Parent lookup and effective
 * privileges are each one query rooted at the reference. Privilege checks then match the returned
 * role IDs against the session's SystemRoles.
 */
namespace Daldario.Viis.Hypervisors.VmWare.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using VimApi;
    using VmWareConnector;

    using Common;
    using Common.Extensions;

    public static class ManagedObjectExtensions
    {
        /// <summary>
        /// Type and value are both compared case-sensitively; a null other is never equal, while a
        /// null receiver throws.
        /// </summary>
        public static bool IsEqual(this ManagedObjectReference it, ManagedObjectReference toOther)
        {
            if (toOther == null)
            {
                return false;
            }

            return (it.type == toOther.type) && (it.Value == toOther.Value);
        }

        /// <summary>
        /// The type string is compared case-insensitively with the enum name, so
        /// "clustercomputeresource" still matches ClusterComputeResource.
        /// </summary>
        public static bool Is(this ManagedObjectReference objectReference, VmWareObjectType type)
        {
            return objectReference.type.Equals(type.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public static T GetPropertyValue<T>(this ManagedObjectReference objectReference, VmWareObjectType propertyOwnerType, string propertyName, VCenterSession vCenterSession)
        {
            IEnumerable<T> propertyValues =
                QueryBuilder
                    .StartFromRootObject(objectReference)
                    .SelectPropertyValues(propertyOwnerType, propertyName)
                    .PerformQueryOn(vCenterSession)
                    .Select(objectContent => objectContent.GetPropertyValue<T>(propertyName));

            // Takes the first object returned. An empty result makes First throw, and a missing or
            // wrongly typed property throws from ObjectContent.GetPropertyValue.
            return propertyValues.First();
        }

        public static Maybe<ManagedObjectReference> GetParentEntity(this ManagedObjectReference objectReference,
            VCenterSession vCenterSession)
        {
            // The owner type is the reference's own type string, and Single demands exactly one
            // result. An absent parent property yields null rather than throwing, which lets
            // upward walks stop.
            return
                QueryBuilder
                    .StartFromRootObject(objectReference)
                    .SelectPropertyValues(objectReference.type, PropertyNames.ManagedEntity.Parent)
                    .PerformQueryOn(vCenterSession)
                    .Select(objectContent =>
                        objectContent.GetOptionalPropertyValue<ManagedObjectReference>(PropertyNames.ManagedEntity.Parent))
                    .Single();
        }

        public static IEnumerable<string> GetEffectivePrivileges(
            this ManagedObjectReference objectReference,
            VCenterSession vCenterSession)
        {
            // The role list is materialised here, so the query runs at call time even though the
            // privilege sequence returned below is evaluated lazily.
            List<int> effectiveRoles =
                QueryBuilder
                    .StartFromRootObject(objectReference)
                    .SelectPropertyValues(VmWareObjectType.ManagedEntity, PropertyNames.ManagedEntity.EffectiveRole)
                    .PerformQueryOn(vCenterSession)
                    .GetPropertyValues<int[]>(PropertyNames.ManagedEntity.EffectiveRole)
                    .Single()
                    .ToList();

            // Every system role whose ID is among the effective roles contributes all its
            // privileges, so a privilege shared by two roles appears twice.
            return vCenterSession
                .SystemRoles
                .Where(systemRole => effectiveRoles.Any(roleId => roleId == systemRole.RoleId))
                .SelectMany(systemRole => systemRole.Privileges);
        }

        public static bool HasPrivileges(
            this ManagedObjectReference objectReference,
            IEnumerable<string> requiredPrivileges,
            VCenterSession vCenterSession)
        {
            IEnumerable<string> effectivePrivileges = objectReference.GetEffectivePrivileges(vCenterSession);
            return effectivePrivileges.IsSupersetOf(requiredPrivileges);
        }
    }
}
