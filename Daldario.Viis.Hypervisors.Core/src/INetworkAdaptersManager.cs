/*
 * Sets or clears a set of network adapters, each call returning a job.
 */
using System.Collections.Generic;

using Daldario.Viis.Hypervisors.Core.Jobs;

namespace Daldario.Viis.Hypervisors.Core
{
    public interface INetworkAdaptersManager
    {
        IJob SetAdapters(IEnumerable<INetworkAdapter> networkAdapters);
        IJob ClearAdapters();
    }
}
