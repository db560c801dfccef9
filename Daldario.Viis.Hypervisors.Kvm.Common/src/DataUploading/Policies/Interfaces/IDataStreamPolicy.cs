using System.IO;

namespace Daldario.Viis.Hypervisors.Kvm.Common.DataUploading.Policies.Interfaces;

/// <summary>
/// Interface declaring data stream policy API.
/// </summary>
public interface IDataStreamPolicy
{
    /// <summary>
    /// Returns data stream with applied policy modification to an original one.
    /// </summary>
    /// <param name="originalDataStream">Original data stream to be modified.</param>
    /// <returns>
    /// Data stream resulted from original data stream modification by specific policy. Result stream could also be
    /// original data stream if no modification were needed.
    /// </returns>
    Stream ApplyTo(Stream originalDataStream);
}
