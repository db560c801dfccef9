using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldario.Viis.Hypervisors.Kvm.Common.DataUploading.Policies.Interfaces;

namespace Daldario.Viis.Hypervisors.Kvm.Common.DataUploading.Policies.Extensions;

/// <summary>
/// Static class that provides useful extensions for data streams.
/// </summary>
public static class StreamExtensions
{
    /// <summary>
    /// Returns data stream that modified in a sequential manner by data stream policies applied one
    /// by one according to their order.
    /// </summary>
    /// <param name="originalStream">Original data stream that will be modified by pipeline of data stream policies.</param>
    /// <param name="dataStreamPolicySequence">Sequence of data stream policies that will be applied to a data stream.</param>
    /// <returns>
    /// Result of sequential modification of an original data stream by data stream policies.
    /// </returns>
    public static Stream ApplyPolicySequence(
        this Stream originalStream,
        IEnumerable<IDataStreamPolicy> dataStreamPolicySequence) =>
        dataStreamPolicySequence.Aggregate(
            originalStream, (stream, dataStreamPolicy) => dataStreamPolicy.ApplyTo(stream));
}
