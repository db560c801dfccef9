/*
 * Extends the active infrastructure contract with a call that adds a Guid to a cache.
 */
using System;

namespace Daldario.Virtualization.Interfaces;

public interface IOpenStackActiveInfrastructure : IActiveInfrastructure
{
    void AddSvmIdToCache(Guid uuid);
}
