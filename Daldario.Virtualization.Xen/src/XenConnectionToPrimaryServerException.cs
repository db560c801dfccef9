namespace Daldario.Virtualization.Xen;

using System;
using System.Diagnostics.CodeAnalysis;

using Common;
using Models;

/// <summary>
/// Exception that indicates error during connection to XEN primary server.
/// </summary>
public class XenConnectionToPrimaryServerException : VirtualizationServiceFacadeException
{
	/// <summary>
	/// Initializes a new instance of the <see cref="XenConnectionToPrimaryServerException"/> class.
	/// </summary>
	/// <param name="primaryServerAddress">Primary server address.</param>
	/// <param name="error">Error.</param>
	/// <param name="innerException">Inner exception.</param>
	[SuppressMessage("Major bug", "S3877:Exceptions should not be thrown from unexpected methods", Justification = "Only constructor of exception is used")]
	public XenConnectionToPrimaryServerException(string primaryServerAddress, ConnectionError error, Exception? innerException = null)
		: base(error, innerException)
	{
		// Kept so callers can tell which primary server the facade was redirected to when the
		// follow-up login failed, since that address comes from the pool rather than from the
		// caller.
		this.PrimaryServerAddress = primaryServerAddress;
	}

	/// <summary>
	/// Gets the Primary server address.
	/// </summary>
	/// <value>
	/// The primary server address.
	/// </value>
	public string PrimaryServerAddress { get; }
}
