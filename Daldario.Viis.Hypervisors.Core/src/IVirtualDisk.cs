/*
 * Identified, named disk with free space that can say whether it can host an SVM of a given
 * version.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core
{
    public interface IVirtualDisk : IIdentifiedEntity, INamedEntity
    {
        bool CanHostSvm(Version versionOfNewSvm);

        long FreeSpace { get; }
    }
}
