/*
 * Each comparer counts two objects as equal when they are the same reference, or when both are
 * non-null and their keys match. It hashes that same key, so Distinct or a HashSet keeps one
 * object per identifier.
 */
using System;
using System.Collections.Generic;
using OpenstackClient.Model;

namespace Daldario.Virtualization.OpenStack;

/// <summary>
/// Identity comparers for objects that several projects may return: each compares the object's
/// identifier only.
/// </summary>
public static class EqualityComparers
{
    public class VmEqualityComparer : IEqualityComparer<VmDetails>
    {
        public bool Equals(VmDetails x, VmDetails y) => ReferenceEquals(x, y) || x is not null && y is not null && x.Uuid == y.Uuid;

        /// <summary>
        /// A null Uuid hashes to 0, which agrees with Equals, since two null Uuids compare equal.
        /// </summary>
        public int GetHashCode(VmDetails obj) => obj.Uuid?.GetHashCode() ?? 0;
    }

    public class ServerGroupEqualityComparer : IEqualityComparer<ServerGroupDetails>
    {
        public bool Equals(ServerGroupDetails x, ServerGroupDetails y) => ReferenceEquals(x, y) || x is not null && y is not null && x.Id == y.Id;

        public int GetHashCode(ServerGroupDetails obj) => obj.Id?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Zones have no id: the name identifies them.
    /// </summary>
    public class AvailabilityZoneEqualityComparer : IEqualityComparer<AvailabilityZoneDetails>
    {
        /// <summary>
        /// Two zones with the same name, even from different projects, count as one zone.
        /// </summary>
        public bool Equals(AvailabilityZoneDetails x, AvailabilityZoneDetails y) => ReferenceEquals(x, y) || x is not null && y is not null && x.ZoneName == y.ZoneName;

        public int GetHashCode(AvailabilityZoneDetails obj) => obj.ZoneName?.GetHashCode() ?? 0;
    }

    public class HypervisorEqualityComparer : IEqualityComparer<HypervisorDetails>
    {
        public bool Equals(HypervisorDetails x, HypervisorDetails y) => ReferenceEquals(x, y) || x is not null && y is not null && x.Id == y.Id;

        /// <summary>
        /// The int id serves as its own hash.
        /// </summary>
        public int GetHashCode(HypervisorDetails obj) => obj.Id;
    }
}
