using System;
using System.Net.Http;

namespace Daldario.Virtualization.Proxmox;

/// <summary>
/// Represents an exception thrown when the current user doesn't have enough privileges.
/// </summary>
public sealed class ProxmoxNoPermissionsException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ProxmoxNoPermissionsException"/> class.
    /// </summary>
    /// <param name="responseMessage">A <see cref="HttpResponseMessage"/> that represents the response to the HTTP request.</param>
    /// <param name="message">A message that describes the error.</param>
    /// <param name="innerException">The inner exception.</param>
    public ProxmoxNoPermissionsException(HttpResponseMessage? responseMessage = null, string? message = null, Exception? innerException = null)
        : base(message, innerException)
    {
        // Null when privileges were found missing in the login ticket's capabilities rather than
        // from a 403 response.
        ResponseMessage = responseMessage;
    }

    /// <summary>
    /// Gets the <see cref="HttpResponseMessage"/> that represents the response to the HTTP request.
    /// </summary>
    public HttpResponseMessage? ResponseMessage { get; }
}
