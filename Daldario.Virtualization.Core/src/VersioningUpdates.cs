/*
 * Pairs an array of inventory updates with a version number; both are set only in the constructor
 * and have no setters.
 */
using Daldario.Virtualization.Models.Inventory;

namespace Daldario.Virtualization.Core
{
    internal class VersioningUpdates
    {
        public Update[] Updates { get; }

        public int Version { get; }

        public VersioningUpdates(Update[] updates, int version)
        {
            Updates = updates;
            Version = version;
        }
    }
}
