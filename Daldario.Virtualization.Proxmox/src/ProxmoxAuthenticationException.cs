using System;
using System.Net.Http;

namespace Daldario.Virtualization.Proxmox;

/// <summary>
/// Represents an exception thrown when the current user is not authorized.
/// </summary>
public sealed class ProxmoxAuthenticationException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ProxmoxAuthenticationException"/> class.
    /// </summary>
    /// <param name="responseMessage">A <see cref="HttpResponseMessage"/> that represents the response to the HTTP request.</param>
    /// <param name="message">A message that describes the error.</param>
    /// <param name="innerException">The inner exception.</param>
    public ProxmoxAuthenticationException(HttpResponseMessage? responseMessage = null, string? message = null, Exception? innerException = null)
        : base(message, innerException)
    {
        // Kept so a caller can inspect the server's status code and headers for the failed login;
        // null when the failure did not come from an HTTP response.
        ResponseMessage = responseMessage;
    }

    /// <summary>
    /// Gets the <see cref="HttpResponseMessage"/> that represents the response to the HTTP request.
    /// </summary>
    public HttpResponseMessage? ResponseMessage { get; }
}
