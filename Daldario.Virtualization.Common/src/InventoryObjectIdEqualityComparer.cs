/*
 * Compares inventory objects only by their Id, so two snapshots of the same object count as equal
 * even when other fields differ. The shared Instance is created once in the static constructor.
 * Equals returns false whenever either argument is null, including when both are null, and the
 * hash is taken from the Id.
 */
using System;
using System.Collections.Generic;
using Daldario.Virtualization.Models.Inventory;

namespace Daldario.Virtualization.Common
{
    /// <summary>
    /// Inventory objects comparer by Id.
    /// </summary>
    public class InventoryObjectIdEqualityComparer : IEqualityComparer<InventoryObject>
    {
        /// <summary>
        /// Statically initializes the <see cref="InventoryObjectIdEqualityComparer"/> class.
        /// </summary>
        static InventoryObjectIdEqualityComparer()
        {
            // Instance has no setter and starts as null, so this branch always runs once when the
            // type is first used.
            if (Instance == null)
            {
                Instance = new InventoryObjectIdEqualityComparer();
            }
        }

        /// <summary>
        /// Gets instance.
        /// </summary>
        public static IEqualityComparer<InventoryObject> Instance { get; }

        /// <inheritdoc />
        public bool Equals(InventoryObject x, InventoryObject y)
        {
            if (x == null || y == null)
            {
                return false;
            }

            // Only Id decides equality, which matches GetHashCode below as hash-based sets such as
            // Except and Intersect require.
            return x.Id.Equals(y.Id);
        }

        /// <inheritdoc />
        public int GetHashCode(InventoryObject obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
